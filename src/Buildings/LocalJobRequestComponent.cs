/*
 * Keeps the transport jobs requested for this building, pruning them each frame through
 * TransportUtilities and cancelling them together when asked. Save stores only the resource type
 * of each unfinished job. Load rebuilds each saved type as a new job with no origin and this
 * object's input storage as the destination.
 */
using System.Collections.Generic;
using Ixmezo.Utilities;
using UnityEngine;

namespace Ixmezo.Buildings {
    public class LocalJobRequestComponent : MonoBehaviour {
        private readonly List<TransportJob> _jobRequests = new List<TransportJob>();

        private void Update() {
            // Runs every frame, so the list holds only the jobs that CleanTransportJobs keeps.
            TransportUtilities.CleanTransportJobs(_jobRequests);
        }

        public List<TransportJob> GetJobRequests() {
            return _jobRequests;
        }

        public void AddJobRequest(TransportJob transportJob) {
            _jobRequests.Add(transportJob);
        }

        public void CancelJobs(Planet currentPlanet) {
            TransportUtilities.CancelTransportJobs(_jobRequests, currentPlanet);
        }

        public SaveData.LocalJobRequestSaveData Save() {
            var localJobRequestSaveData = new SaveData.LocalJobRequestSaveData {
                _requestedResources = new List<Types.ResourceType>()
            };

            foreach ( var transportJob in _jobRequests ) {
                // Finished jobs are not saved, so only outstanding requests survive a reload.
                if ( !transportJob._isDone ) {
                    localJobRequestSaveData._requestedResources.Add(transportJob._resourceType);
                }
            }

            return localJobRequestSaveData;
        }

        public void Load(SaveData.LocalJobRequestSaveData localJobRequestSaveData) {
            // Appends to the existing requests without clearing them first. The input storage is
            // looked up again for each saved entry.
            foreach ( var requestedResource in localJobRequestSaveData._requestedResources ) {
                _jobRequests.Add(new TransportJob {
                    _resourceType = requestedResource,
                    _originStorageBuilding = null,
                    _destinationStorageBuilding = GetComponent<InputStorageComponent>()
                });
            }
        }
    }
}
