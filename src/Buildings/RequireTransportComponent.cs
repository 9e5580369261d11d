using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo.Buildings
{
    /// <summary>
    /// Marks a building that needs transporters to carry its goods, and shows the
    /// NEEDS_TRANSPORTERS status while no transporter provider of the planet reaches it.
    /// </summary>
    [RequireComponent(typeof(BuildingComponent))]
    public class RequireTransportComponent : MonoBehaviour
    {
        private BuildingComponent _buildingComponent;
        private bool _isStatusUpdated;

        private void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
        }

        /// <summary>
        /// The planet refreshes the status only when transporter providers change, so a newly
        /// built building checks once on its first frame.
        /// </summary>
        private void Update()
        {
            if (!_isStatusUpdated && _buildingComponent.GetIsBuilt())
            {
                UpdateStatus();
            }
        }

        public void UpdateStatus()
        {
            _isStatusUpdated = true;
            bool isInRangeForTransport = _buildingComponent.GetCurrentPlanet().IsBuildingInRangeForTransport(this);
            _buildingComponent.SetBuildingStatus(BuildingMessageType.NEEDS_TRANSPORTERS, !isInRangeForTransport);
        }
    }
}
