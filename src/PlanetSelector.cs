/*
 * Forwards a pointer click on this object to the Planet found on it or a parent, which is looked
 * up once in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixmezo
{
    public class PlanetSelector : MonoBehaviour , IPointerClickHandler
    {
        private Planet _planet;
        
        private void Start()
        {
            _planet = GetComponentInParent<Planet>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _planet.SelectPlanet();
        }
    }
}
