using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixmezo
{
    /// <summary>
    /// Entity class for an vehicle.
    /// Handle the pointer click event.
    /// </summary>
    public class VehicleSelector : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Looked up on a parent, so the clickable collider can sit on a child of the ship.
        /// </summary>
        private VehicleComponent _vehicleComponent;
        
        void Start()
        {
            _vehicleComponent = GetComponentInParent<VehicleComponent>();
        }

        /// <summary>
        /// Forwards the click so the game manager records this ship as the selected vehicle.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            _vehicleComponent.SelectVehicle();
        }
    }
}
