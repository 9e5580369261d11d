/*
 * Keeps at most one open transport job per resource type for a storage building and keeps the
 * planet's transport requests in step with them. HandleTransportRequest drops finished jobs and
 * opens a job for each stored resource with a positive amount that has none. CollectImmediately
 * reopens stalled jobs and asks the planet to prioritize the open ones. CancelTransportRequests
 * hands every job back to the planet and forgets them all. The dictionary is the only record of
 * which resources already have a job.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Types;
using Ixmezo.Utilities;

namespace Ixmezo
{
    public class OutputStorageComponent : StorageProxyComponent
    {
        private readonly Dictionary<ResourceType, TransportJob>    _currentTransportRequests    =
            new Dictionary<ResourceType, TransportJob>();

        /// <summary>
        /// Empty transporters are cancelled. A loaded transporter gets both its origin and its
        /// destination set to the storage of the city center nearest to it, so its load is
        /// delivered there instead.
        /// </summary>
        public void CancelTransportRequests(Planet currentPlanet)
        {
            List<ResourceType> finishedTransportJobResourceTypes = new List<ResourceType>();

            foreach (KeyValuePair<ResourceType, TransportJob> transportRequest in _currentTransportRequests)
            {
                if (transportRequest.Value._isDone || transportRequest.Value._transporterComponent == null)
                {
                    finishedTransportJobResourceTypes.Add(transportRequest.Key);
                }
                else
                {
                    if (ResourceUtilities.IsStorageEmpty(transportRequest.Value._transporterComponent.GetStorage()))
                    {
                        transportRequest.Value._transporterComponent.CancelTransport();
                    }
                    else
                    {
                        BuildingComponent nearestDestinationBuildingComponent =
                            MiscUtilities.GetNearestBuilding(transportRequest.Value._transporterComponent.transform.localPosition, currentPlanet.GetCityCenters());

                        StorageProxyComponent nearestStorageBuildingComponent =
                            nearestDestinationBuildingComponent.GetComponent<StorageProxyComponent>();

                        transportRequest.Value._originStorageBuilding = nearestStorageBuildingComponent;
                        transportRequest.Value._destinationStorageBuilding = nearestStorageBuildingComponent;
                    }
                }
                
                // Every job, finished or not, is cleaned from the planet before the dictionary is
                // cleared.
                currentPlanet.CleanTransportRequest(transportRequest.Value);
            }

            _currentTransportRequests.Clear();
        }
        
        public void HandleTransportRequest(Planet currentPlanet)
        {
            List<ResourceType> finishedTransportJobResourceTypes = new List<ResourceType>();
            foreach (KeyValuePair<ResourceType, TransportJob> transportRequest in _currentTransportRequests)
            {
                if (transportRequest.Value._isDone)
                {
                    finishedTransportJobResourceTypes.Add(transportRequest.Key);

                    currentPlanet.CleanTransportRequest(transportRequest.Value);
                }
            }

            // Removal waits for a second loop because a Dictionary cannot be changed while it is
            // being enumerated.
            foreach (ResourceType resourceType in finishedTransportJobResourceTypes)
            {
                _currentTransportRequests.Remove(resourceType);
            }

            Dictionary<ResourceType, int> storedResources = GetStoredResources();
            foreach (KeyValuePair<ResourceType, int> resource in storedResources)
            {
                // Example: with 5 ore stored and no ore job, one job is created with this building
                // as origin. Later calls skip ore until that job is done and removed.
                if (resource.Value > 0 && _currentTransportRequests.ContainsKey(resource.Key) == false)
                {
                    TransportJob transportJob = new TransportJob()
                    {
                        _resourceType = resource.Key,
                        _originStorageBuilding = this,
                        _originStorageBuildingLocalPosition = transform.localPosition
                    };
                    
                    currentPlanet.RequestTransport(transportJob);
                    _currentTransportRequests.Add(resource.Key, transportJob);
                }
            }
        }

        public void CollectImmediately(Planet currentPlanet)
        {
            foreach (KeyValuePair<ResourceType, TransportJob> transportRequest in _currentTransportRequests)
            {
                // A job marked done but with no transporter is set back to open, so the check
                // below prioritizes it again.
                if (transportRequest.Value._isDone && transportRequest.Value._transporterComponent == null)
                {
                    transportRequest.Value._isDone = false;
                }

                if (transportRequest.Value._isDone == false)
                {
                    currentPlanet.Prioritize(transportRequest.Value);
                }
            }
        }
    }
}
