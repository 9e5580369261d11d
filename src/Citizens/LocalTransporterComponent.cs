/*
 * Gives a building a single local transporter and feeds it the building's transport job requests.
 * The building's hire and fire events create the transporter from the planet's citizen manager for
 * the first hired worker. When that worker is fired, the transporter is returned and replaced from
 * a remaining worker. Each frame, while the building is built and running and the transporter is
 * ready, Update walks the requests in order. It fills in a missing origin with the nearest storage
 * building found for that resource type and assigns the first request that has an origin.
 */
using UnityEngine;
using Ixmezo.Types;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Utilities;

namespace Ixmezo.Citizens
{
    public class LocalTransporterComponent : MonoBehaviour
    {
        BuildingComponent _buildingComponent;
        TransporterComponent _transporterComponent;
        LocalJobRequestComponent _localJobRequestComponent;

        /// <summary>
        /// Expects a BuildingComponent and a LocalJobRequestComponent on the same object.
        /// </summary>
        void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _localJobRequestComponent = GetComponent<LocalJobRequestComponent>();

            _buildingComponent.onHireWorker += OnHireWorker;
            _buildingComponent.onFireWorker += OnFireWorker;
        }

        private void OnHireWorker(CitizenData citizenData)
        {
            // Only one transporter exists per building; later hires leave it as it is.
            if (_transporterComponent == null)
            {
                _transporterComponent = _buildingComponent.GetCurrentPlanet().GetCitizenManager().CreateLocalTransporter(citizenData);
                // The new transporter starts at the building's local position.
                _transporterComponent.transform.localPosition = _buildingComponent.transform.localPosition;
            }
        }

        private void OnFireWorker(CitizenData citizenData)
        {
            if (_transporterComponent != null)
            {
                var transporterCitizenData = _transporterComponent.GetComponent<CitizenComponent>().GetCitizenData();

                // Firing any other worker leaves the transporter in place.
                if (citizenData == transporterCitizenData)
                {
                    _buildingComponent.GetCurrentPlanet().GetCitizenManager().ReturnLocalTransporter(_transporterComponent);
                    _transporterComponent = null;

                    // Replaces the transporter while workers remain, using the data of a
                    // remaining worker.
                    if (_buildingComponent.GetBuildingData() ._workers.Count > 0)
                    {
                        _transporterComponent = _buildingComponent.GetCurrentPlanet().GetCitizenManager().CreateLocalTransporter(_buildingComponent.GetBuildingData()._workers[0]);
                    }
                }
            }
        }

        void Update()
        {
            if (_buildingComponent.GetIsBuilt() == true && _buildingComponent.GetIsShutdown() == false)
            {
                if (_transporterComponent != null)
                {
                    var requestedJobs = _localJobRequestComponent.GetJobRequests();

                    // A busy transporter is left alone, and the requests are looked at again each
                    // frame until it is ready.
                    if (_transporterComponent.IsReady() == true)
                    {
                        foreach (var requestedJob in requestedJobs)
                        {
                            // Requests already taken by a transporter are skipped.
                            if (requestedJob._transporterComponent == null)
                            {
                                if (requestedJob._originStorageBuilding == null)
                                {
                                    // The nearest origin is measured from the transporter and
                                    // cached on the request with its local position, so later
                                    // frames skip this lookup.
                                    var originStorageBuildingPool = ResourceUtilities.GetResourceStorageBuilding(_buildingComponent.GetCurrentPlanet(), requestedJob._resourceType);

                                    if (originStorageBuildingPool.Count > 0)
                                    {
                                        var closestOriginStorageBuilding = MiscUtilities.GetNearestBuilding(_transporterComponent.transform, originStorageBuildingPool);

                                        if (closestOriginStorageBuilding != null)
                                        {
                                            requestedJob._originStorageBuilding = closestOriginStorageBuilding;
                                            requestedJob._originStorageBuildingLocalPosition = closestOriginStorageBuilding.transform.localPosition;
                                        }
                                    }
                                }

                                // Requests with no storage found stay unassigned and are tried
                                // again next frame.
                                if (requestedJob._originStorageBuilding != null)
                                {
                                    _transporterComponent.AssignJob(requestedJob);
                                    // At most one request is assigned per frame, because AssignJob
                                    // clears the transporter's ready flag.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool IsCarrying(ResourceType resourceType)
        {
            // True only when a transporter exists and its storage holds a positive amount of the
            // given type; a missing entry counts as not carrying.
            return _transporterComponent != null && _transporterComponent.GetStorage() != null && _transporterComponent.GetStorage().GetStoredResources().TryGetValue(resourceType, out var storageAmount) == true && storageAmount > 0;
        }

        public bool IsReady()
        {
            return _transporterComponent != null && _transporterComponent.IsReady();
        }
    }
}
