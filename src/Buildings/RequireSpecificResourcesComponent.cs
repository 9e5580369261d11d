using System.Collections.Generic;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;

namespace Ixmezo.Buildings
{
    /// <summary>
    /// Resources the planet must hold in its ground for this building to be placed and, for
    /// buildings that must stand on one, the resource location it occupies.
    /// </summary>
    [RequireComponent(typeof(BuildingComponent))]
    public class RequireSpecificResourcesComponent : MonoBehaviour
    {
        private Dictionary<ResourceType, int> _specificResources = new Dictionary<ResourceType, int>();
        private bool _doesRequireResourceLocation;
        private ResourceLocation _resourceLocation;

        /// <summary>
        /// Columns read: 13 required ground resources as "[Type:n]" entries (empty for none), 14
        /// whether a resource location is required, as a bool (empty counts as false).
        /// </summary>
        public void InitialiseData(string[] buildingDataColumn)
        {
            string requiredGroundResources = buildingDataColumn[(int) BuildingDataColumnType.REQUIRED_GROUND_RESOURCES];
            string doesRequireResourceLocation = buildingDataColumn[(int) BuildingDataColumnType.DOES_REQUIRE_RESOURCE_LOCATION];

            _specificResources = string.IsNullOrEmpty(requiredGroundResources)
                ? new Dictionary<ResourceType, int>()
                : ResourceUtilities.GetResources(requiredGroundResources);
            _doesRequireResourceLocation = !string.IsNullOrEmpty(doesRequireResourceLocation) && bool.Parse(doesRequireResourceLocation);
        }

        public Dictionary<ResourceType, int> GetSpecificResources()
        {
            return _specificResources;
        }

        public bool GetDoesRequireResourceLocation()
        {
            return _doesRequireResourceLocation;
        }

        /// <summary>
        /// Null until the building is placed on a location.
        /// </summary>
        public ResourceLocation GetResourceLocation()
        {
            return _resourceLocation;
        }

        /// <summary>
        /// The location is marked as occupied by this building; BuildingComponent.DestroyBuilding
        /// frees it again.
        /// </summary>
        public void SetResourceLocation(ResourceLocation resourceLocation)
        {
            _resourceLocation = resourceLocation;
            _resourceLocation.SetOccupier(GetComponent<BuildingComponent>());
        }

        /// <summary>
        /// The location is identified by its local rotation on the planet. Null when the building
        /// occupies none.
        /// </summary>
        public SaveData.ResourceLocationSaveData Save()
        {
            if (_resourceLocation == null)
            {
                return null;
            }

            return new SaveData.ResourceLocationSaveData
            {
                _localRotation = _resourceLocation.transform.localRotation
            };
        }

        /// <summary>
        /// Occupies the planet's location whose local rotation is closest to the saved one.
        /// </summary>
        public void Load(SaveData.ResourceLocationSaveData resourceLocationSaveData, Planet planet)
        {
            ResourceLocation closestResourceLocation = null;
            float closestAlignment = -1f;
            foreach (var resourceLocation in planet.GetResourceLocations())
            {
                // |dot| is 1 for the same rotation and drops as the rotations move apart.
                float alignment = Mathf.Abs(Quaternion.Dot(resourceLocation.transform.localRotation, resourceLocationSaveData._localRotation));
                if (alignment > closestAlignment)
                {
                    closestAlignment = alignment;
                    closestResourceLocation = resourceLocation;
                }
            }

            if (closestResourceLocation != null)
            {
                SetResourceLocation(closestResourceLocation);
            }
        }
    }
}
