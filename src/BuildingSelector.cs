/*
 * Selects the BuildingComponent on this object or a parent when it is clicked, ignoring clicks
 * until the building is built; the component is looked up once in Start.
 */
using Ixmezo.Buildings;
using Ixmezo.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixmezo
{
    public class BuildingSelector : MonoBehaviour, IPointerClickHandler
    {
        private BuildingComponent _buildingComponent;
        
        void Start()
        {
            _buildingComponent = GetComponentInParent<BuildingComponent>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_buildingComponent.GetIsBuilt())
            {
                _buildingComponent.Select();
            }
        }
    }
}
