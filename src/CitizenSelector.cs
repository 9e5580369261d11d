/*
 * Forwards pointer events on a citizen to its CitizenComponent: entering and leaving show and hide
 * the highlight on whichever render is current, and a click selects the citizen. The component is
 * fetched once in Start from the same GameObject.
 */
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixmezo
{
    public class CitizenSelector : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
    {
        private Citizens.CitizenComponent _citizenComponent;
        
        void Start()
        {
            _citizenComponent = GetComponent<Citizens.CitizenComponent>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _citizenComponent.GetCurrentRender().ShowHighlight();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _citizenComponent.Select();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _citizenComponent.GetCurrentRender().HideHighlight();
        }
    }
}
