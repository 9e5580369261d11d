/*
 * Turns each worker the building hires into a transporter and hands waiting transport jobs to
 * those transporters. Awake adds an OutputStorageComponent and subscribes to the building's hire
 * and fire events, and InitialiseDependencies then binds that storage to the planet. Hiring asks
 * the planet's citizen manager for a TransporterComponent and records it in _transporters under
 * the worker; firing returns it and removes the entry. Each Update, while the building is built
 * and running, scans the planet's request queue and gives at most one job to a ready transporter,
 * first reserving one unit of planet storage for the carried resource.
 */
using System.Collections.Generic;
using Ixmezo.Citizens;
using Ixmezo.Data;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;

namespace Ixmezo.Buildings
{
    [RequireComponent(typeof(BuildingComponent))]
    public class TransporterProviderComponent : MonoBehaviour
    {
        /// <summary>
        /// Maps each hired worker to the transporter created for them; Update and
        /// GetAvailableOrEmptyTransportersInRange work only on the values.
        /// </summary>
        readonly Dictionary<CitizenData, TransporterComponent> _transporters = new Dictionary<CitizenData, TransporterComponent>();

        BuildingComponent _buildingComponent;
        BuildingRangeComponent _buildingRangeComponent;
        OutputStorageComponent _storageComponent;

        void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _buildingRangeComponent = GetComponent<BuildingRangeComponent>();
            // AddComponent creates a new OutputStorageComponent on every instance, and it stays
            // unbound until InitialiseDependencies links it to a planet.
            _storageComponent = gameObject.AddComponent<OutputStorageComponent>();

            _buildingComponent.onHireWorker += OnHireWorker;
            _buildingComponent.onFireWorker += OnFireWorker;
        }

        public void InitialiseDependencies(Planet planet)
        {
            _storageComponent.SetAsPlanetStorage(planet);
        }

        void OnHireWorker(CitizenData worker)
        {
            TransporterComponent transporterComponent = _buildingComponent.GetCurrentPlanet().GetCitizenManager().CreateTransporter(worker);
            transporterComponent.transform.localPosition = _buildingComponent.transform.localPosition;

            if (_transporters.ContainsKey(worker))
            {
                Debug.Log($"{worker._arrivalDate} is already assigned to the building");
            }
            
            _transporters.Add(worker, transporterComponent);
            // Marks the citizen as a transporter; OnFireWorker clears the flag again.
            worker._isTransporter = true;
        }

        void OnFireWorker(CitizenData worker)
        {
            // The indexer throws KeyNotFoundException for a worker that OnHireWorker never
            // recorded.
            TransporterComponent transporterComponent = _transporters[worker];
            _buildingComponent.GetCurrentPlanet().GetCitizenManager().ReturnTransporter(transporterComponent);
            _transporters.Remove(worker);
            worker._isTransporter = false;
        }

        void Update()
        {
            if (!_buildingComponent.GetIsBuilt() || _buildingComponent.GetIsShutdown())
            {
                return;
            }

            Planet planet = _buildingComponent.GetCurrentPlanet();
            float serviceRadius = _buildingRangeComponent.GetServiceRange();
            Vector3 ownLocalPosition = transform.localPosition;

            // Rebuilt every frame from the transporters whose IsReady is true, so it reflects any
            // hires, fires or finished jobs since the last Update.
            List<TransporterComponent> availableTransporters = new List<TransporterComponent>();
            foreach (KeyValuePair<CitizenData, TransporterComponent> candidate in _transporters)
            {
                if (candidate.Value.IsReady())
                {
                    availableTransporters.Add(candidate.Value);
                }
            }

            // The queue comes from the planet rather than this building, so TransportJobIsTaken is
            // needed to skip jobs another transporter already holds or that are done.
            List<TransportJob> transportJobs = planet.GetTransportRequestQueue();
            int transportJobCount = transportJobs.Count;

            for (int transportJobIndex = 0; transportJobIndex < transportJobCount; transportJobIndex++)
            {
                if (availableTransporters.Count <= 0)
                {
                    break;
                }

                TransportJob transportJob = transportJobs[transportJobIndex];

                if (TransportJobIsTaken(transportJob))
                {
                    continue;
                }

                if (!IsOriginInRange(ownLocalPosition, serviceRadius, transportJob))
                {
                    continue;
                }
                
                Types.ResourceType resourceType = transportJob._resourceType;
                // A job passes only if the planet reports at least one free storage unit for its
                // resource, and AddPendingResources reserves one unit before the job is assigned.
                int availableStorage = planet.GetAvailableStorage(resourceType);

                if (availableStorage < 1)
                {
                    continue;
                }

                planet.AddPendingResources(resourceType, 1);

                // The destination is this building's StorageProxyComponent; GetComponent returns
                // null when the GameObject has none.
                transportJob._destinationStorageBuilding = GetComponent<StorageProxyComponent>();
                // The first ready transporter, in dictionary enumeration order, takes the job.
                availableTransporters[0].AssignJob(transportJob);
                availableTransporters.RemoveAt(0);

                // Stops after one assignment, so at most one job is dispatched per frame even when
                // several transporters are ready; the empty-list check above only matters before
                // the first assignment.
                break;
            }
        }

        public float GetServiceRange()
        {
            return _buildingRangeComponent.GetServiceRange();
        }

        public float GetMaxServiceRange()
        {
            return _buildingRangeComponent.GetMaxServiceRange();
        }

        /// <summary>
        /// Returns every transporter that is ready or whose storage is empty, or an empty list when
        /// the job's origin lies outside the current service range. Unlike Update, it ignores
        /// whether the building is built or shut down and whether the job is already taken.
        /// </summary>
        public List<TransporterComponent> GetAvailableOrEmptyTransportersInRange(TransportJob transportJob)
        {
            List<TransporterComponent> availableTransporters = new List<TransporterComponent>();

            float serviceRange = _buildingRangeComponent.GetServiceRange();
            Vector3 ownLocalPosition = transform.localPosition;

            if (!IsOriginInRange(ownLocalPosition, serviceRange, transportJob))
            {
                return availableTransporters;
            }

            foreach (KeyValuePair<CitizenData, TransporterComponent> transporter in _transporters)
            {
                if (transporter.Value.IsReady()
                    || ResourceUtilities.IsStorageEmpty(transporter.Value.GetStorage()))
                {
                    availableTransporters.Add(transporter.Value);
                }
            }

            return availableTransporters;
        }

        /// <summary>
        /// A job counts as taken once a transporter is attached to it or it is marked done.
        /// </summary>
        static bool TransportJobIsTaken(TransportJob transportJob)
        {
            return transportJob._transporterComponent != null || transportJob._isDone;
        }

        /// <summary>
        /// Compares straight-line distance between local positions, so the origin and this building
        /// must share a parent space; a distance equal to the radius counts, so radius 4 accepts an
        /// origin exactly 4 units away.
        /// </summary>
        static bool IsOriginInRange(Vector3 ownLocalPosition, float serviceRadius, TransportJob transportJob)
        {
            return Vector3.Distance(ownLocalPosition, transportJob._originStorageBuildingLocalPosition) <= serviceRadius;
        }
    }
}
