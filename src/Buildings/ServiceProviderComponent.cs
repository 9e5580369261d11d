/*
 * Exposes a building's configured service type and forwards range queries to the
 * BuildingRangeComponent on the same GameObject, which Start looks up once. GetMaxServiceRange
 * fetches that component itself when it is called before Start has run, while GetServiceRange
 * depends on Start having run.
 */
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo.Buildings
{
    public class ServiceProviderComponent : MonoBehaviour
    {
        /// <summary>
        /// Left unset in the Inspector, this reads as NONE, the enum's zero value.
        /// </summary>
        [SerializeField]
        ServiceType _serviceType;

        BuildingRangeComponent _buildingRangeComponent;
        BuildingComponent _buildingComponent;
        
        void Start()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _buildingRangeComponent = GetComponent<BuildingRangeComponent>();
        }

        public ServiceType GetServiceType()
        {
            return _serviceType;
        }

        public float GetServiceRange()
        {
            return _buildingRangeComponent.GetServiceRange();
        }

        public float GetMaxServiceRange()
        {
            if (_buildingRangeComponent == null)
            {
                _buildingRangeComponent = GetComponent<BuildingRangeComponent>();
            }
            return _buildingRangeComponent.GetMaxServiceRange();
        }
    }
}
