/*
 * Moves one resource type from an origin storage building to a destination storage building as a
 * walking citizen, and keeps the planet's pending resource counts for deliveries to planet
 * storage. AssignJob marks the transporter busy and sends the citizen to the origin. Update then
 * acts only while the citizen is idle: it loads goods into a StorageProxyComponent on reaching the
 * origin and unloads them at the destination, after which the job is done and the transporter is
 * ready again. Whether the proxy is empty tells the loading leg from the delivery leg. Load and
 * then UpdateBuildingsAfterLoad restore a loaded transporter, with buildings resolved by save id
 * in the last step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Ixmezo.Buildings;
using Ixmezo.States;
using Ixmezo.Types;
using static Ixmezo.SaveData;
using Ixmezo.Utilities;

namespace Ixmezo.Citizens
{
    [RequireComponent(typeof(CitizenComponent))]
    public class TransporterComponent : MonoBehaviour
    {
        /// <summary>
        /// True while no job is held; AssignJob and Load clear it, and finishing, abandoning or
        /// cancelling a job sets it again.
        /// </summary>
        bool _isReady = true;

        /// <summary>
        /// While this component holds the job, the job's _transporterComponent points back to it.
        /// </summary>
        TransportJob                _currentTransportJob;
        /// <summary>
        /// Holds the cart contents; whether it is empty decides which leg of the job Update
        /// handles.
        /// </summary>
        StorageProxyComponent       _storageProxyComponent;
        CitizenComponent            _citizenComponent;
        TransporterRenderComponent  _transporterRenderComponent;

        public bool IsReady()
        {
            return _isReady;
        }

        void Start()
        {
            // Load may already have created the proxy, so one is added only when missing.
            if(_storageProxyComponent == null)
            {
                _storageProxyComponent = gameObject.AddComponent<StorageProxyComponent>();
            }
        }

        void OnDestroy()
        {
            // Destroy takes effect at the end of the frame, so the proxy can still be read below.
            Destroy(_storageProxyComponent);

            // An unfinished job gives back its pending reservation: 1 unit if the cart is empty,
            // or else the carried amount when it is bound for planet storage.
            if (_currentTransportJob != null && _currentTransportJob._isDone == false)
            {
                if (ResourceUtilities.IsStorageEmpty(_storageProxyComponent) == true)
                {
                    _citizenComponent.GetCurrentPlanet().RemovePendingResources(_currentTransportJob._resourceType, 1);
                }
                else if (_currentTransportJob._destinationStorageBuilding.GetIsPlanetStorage() == true)
                {
                    var currentResourceAmounts = _storageProxyComponent.GetStoredResources();

                    foreach (var resourceAmount in currentResourceAmounts)
                    {
                        // A cart only ever holds the job's resource type.
                        Assert.AreEqual(resourceAmount.Key, _currentTransportJob._resourceType);

                        _citizenComponent.GetCurrentPlanet().RemovePendingResources(_currentTransportJob._resourceType, resourceAmount.Value);
                    }
                }
            }
        }

        public void AssignJob(TransportJob transportJob)
        {
            _currentTransportJob     = transportJob;
            // Links the job back to this transporter, which is how LocalTransporterComponent sees
            // the job as taken.
            _currentTransportJob._transporterComponent = this;

            _isReady                 = false;

            // Cached here because Update only needs it once a job exists.
            _citizenComponent = GetComponent<CitizenComponent>();

            _citizenComponent.SetDestination(_currentTransportJob._originStorageBuilding.transform);

            _transporterRenderComponent = _citizenComponent.GetCurrentRender().GetComponent<TransporterRenderComponent>();

            // A plain citizen render is swapped for the transporter render before the cart is
            // hidden.
            if (_transporterRenderComponent == null)
            {
                _citizenComponent.SelectTransporterRender();

                _transporterRenderComponent = _citizenComponent.GetCurrentRender().GetComponent<TransporterRenderComponent>();
            }

            _transporterRenderComponent.HideCartContent();
        }

        void Update()
        {
            if (_currentTransportJob != null)
            {
                // Update only acts while the citizen is idle, that is, between moves.
                if (_citizenComponent.IsCurrentState<CitizenIdleState>() == true)
                {
                    // A missing road node is resolved from the destination building before its
                    // position is read.
                    if (_citizenComponent.GetDestinationNode() == null)
                    {
                        _citizenComponent.SetDestination(_currentTransportJob._destinationStorageBuilding.transform);
                    }

                    Vector3 destination = _citizenComponent.GetCurrentPlanet().transform.TransformPoint(_citizenComponent.GetDestinationNode()._localPosition);

                    // Empty cart: the citizen is heading to the origin to load.
                    if (ResourceUtilities.IsStorageEmpty(_storageProxyComponent) == true)
                    {
                        if(_currentTransportJob._originStorageBuilding != _currentTransportJob._destinationStorageBuilding)
                        {
                            _storageProxyComponent.Clear();
                            _transporterRenderComponent.HideCartContent();

                            // Within DESTINATION_REACHED_THRESHOLD of the target road node the
                            // cart is loaded; otherwise the citizen is sent to the origin again.
                            if (Vector3.Distance(destination, transform.position) <= Config.DESTINATION_REACHED_THRESHOLD)
                            {
                                bool hasNothingToCarry = false;

                                // Indexes the origin's stored amounts directly, so the origin is
                                // expected to hold an entry for this type.
                                int availableAmount = _currentTransportJob._originStorageBuilding.GetStoredResources()[_currentTransportJob._resourceType];

                                if (_currentTransportJob._destinationStorageBuilding.GetIsPlanetStorage() == true)
                                {
                                    // Releases the one-unit reservation held while the cart was
                                    // empty; below it is replaced by the amount actually loaded.
                                    _citizenComponent.GetCurrentPlanet().RemovePendingResources(_currentTransportJob._resourceType, 1);
                                }

                                if (availableAmount > 0)
                                {
                                    // The amount wanted is 5 by default, or the job's _maxValue if
                                    // positive; for planet storage the free planet space overrides
                                    // both.
                                    int requestedAmount = 5;

                                    if(_currentTransportJob._maxValue > 0)
                                    {
                                        requestedAmount = _currentTransportJob._maxValue;
                                    }

                                    if (_currentTransportJob._destinationStorageBuilding.GetIsPlanetStorage() == true)
                                    {
                                        requestedAmount = _citizenComponent.GetCurrentPlanet().GetAvailableStorage(_currentTransportJob._resourceType);
                                    }

                                    // Example: with no max value, 3 available and a capacity of
                                    // 10, min(5, 3, 10) = 3. A full planet storage gives 0, and
                                    // the job ends with nothing carried.
                                    int transportableAmount = Mathf.Min(new[] {requestedAmount, availableAmount, GameplayConfig.TRANSPORTER_STORAGE});

                                    if (transportableAmount > 0)
                                    {
                                        Dictionary<ResourceType, int> transportedResource = new Dictionary<ResourceType, int>{{_currentTransportJob._resourceType, transportableAmount}};

                                        ResourceUtilities.TransferResources(_currentTransportJob._originStorageBuilding, _storageProxyComponent, transportedResource);

                                        // Heads for the destination; the proxy is now non-empty,
                                        // so later frames take the unloading branch.
                                        _citizenComponent.SetDestination(_currentTransportJob._destinationStorageBuilding.transform);


                                        if (_transporterRenderComponent == null)
                                        {
                                            if(_citizenComponent.GetJobBuilding().GetComponent<TransporterProviderComponent>() != null)
                                            {
                                                _citizenComponent.SelectTransporterRender();
                                            }
                                            else
                                            {
                                                _citizenComponent.SelectLocalTransporterRender();
                                            }

                                            _transporterRenderComponent = _citizenComponent.GetCurrentRender().GetComponent<TransporterRenderComponent>();
                                        }

                                        _transporterRenderComponent.ShowCartContent(_currentTransportJob._resourceType);

                                        if(_currentTransportJob._destinationStorageBuilding.GetIsPlanetStorage() == true)
                                        {
                                            // Reserves the carried amount on the planet until
                                            // delivery, matching the removal at the destination or
                                            // in OnDestroy.
                                            _citizenComponent.GetCurrentPlanet().AddPendingResources(_currentTransportJob._resourceType, transportableAmount);
                                        }
                                    }
                                    else
                                    {
                                        hasNothingToCarry = true;
                                    }

                                }
                                else
                                {
                                    hasNothingToCarry = true;
                                }

                                // With nothing to carry, the job is marked done and unlinked, and
                                // the transporter becomes ready for another.
                                if(hasNothingToCarry == true)
                                {
                                    _currentTransportJob._isDone     = true;
                                    _currentTransportJob._transporterComponent = null;
                                    _currentTransportJob             = null;
                                    _isReady            = true;
                                }
                            }
                            else
                            {
                                _citizenComponent.SetDestination(_currentTransportJob._originStorageBuilding.transform);
                            }
                        }
                        else
                        {
                            // Same building at both ends: nothing is moved, and the job ends at
                            // once after releasing one pending unit.
                            _citizenComponent.GetCurrentPlanet().RemovePendingResources(_currentTransportJob._resourceType, 1);

                            _currentTransportJob._isDone = true;
                            _currentTransportJob = null;
                            _isReady = true;
                        }
                    }
                    else
                    {
                        // Loaded and at the destination, the cart is unloaded; otherwise the
                        // citizen keeps walking to the destination.
                        if (Vector3.Distance(destination, transform.position) <= Config.DESTINATION_REACHED_THRESHOLD)
                        {
                            Dictionary<ResourceType, int> transportedResource = _storageProxyComponent.GetStoredResources();

                            // The copy is what gets transferred, so the amounts passed in are
                            // separate from the proxy dictionary the transfer takes from.
                            Dictionary<ResourceType, int> transportedResourceCopy = new Dictionary<ResourceType, int>(transportedResource);

                            _currentTransportJob._isDone = true;

                            if (_currentTransportJob._destinationStorageBuilding.GetIsPlanetStorage() == true)
                            {
                                // An origin that is an OutputStorageComponent and not planet
                                // storage is told about the finished request before the pending
                                // amount is released.
                                OutputStorageComponent outputStorageComponent = _currentTransportJob._originStorageBuilding as OutputStorageComponent;

                                if(outputStorageComponent != null)
                                {
                                    if(_currentTransportJob._originStorageBuilding.GetIsPlanetStorage() == false)
                                    {
                                        outputStorageComponent.HandleTransportRequest(_citizenComponent.GetCurrentPlanet());
                                    }
                                }

                                // The cart holds exactly one type, so the loop below only reads
                                // that single pair.
                                Assert.IsTrue(transportedResource.Count == 1);

                                ResourceType resourceType = ResourceType.NONE;
                                int resourceAmount = 0;

                                foreach(var pair in transportedResource)
                                {
                                    resourceType = pair.Key;
                                    resourceAmount = pair.Value;
                                }

                                // Releases the reservation added when the cart was loaded.
                                _citizenComponent.GetCurrentPlanet().RemovePendingResources(resourceType, resourceAmount);
                            }

                            ResourceUtilities.TransferResources(_storageProxyComponent, _currentTransportJob._destinationStorageBuilding, transportedResourceCopy);

                            // Makes sure a transporter render exists before the cart is hidden,
                            // choosing the transporter or local transporter variant by whether the
                            // job building has a TransporterProviderComponent.
                            if (_transporterRenderComponent == null)
                            {
                                if (_citizenComponent.GetJobBuilding().GetComponent<TransporterProviderComponent>() != null)
                                {
                                    _citizenComponent.SelectTransporterRender();
                                }
                                else
                                {
                                   _citizenComponent.SelectLocalTransporterRender();
                                }

                                _transporterRenderComponent = _citizenComponent.GetCurrentRender().GetComponent<TransporterRenderComponent>();
                            }

                            _transporterRenderComponent.HideCartContent();

                            _currentTransportJob = null;
                            _isReady = true;
                        }
                        else
                        {
                            _citizenComponent.SetDestination(_currentTransportJob._destinationStorageBuilding.transform);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-resolves the nearest road node for the destination building; an empty cart keeps its
        /// current target.
        /// </summary>
        public void UpdateDestination()
        {
            if(IsLoaded() == true)
            {
                _citizenComponent.SetDestination(_currentTransportJob._destinationStorageBuilding.transform);
            }
        }

        public bool IsLoaded()
        {
            return ResourceUtilities.IsStorageEmpty(_storageProxyComponent) == false;
        }

        /// <summary>
        /// Allowed only with an empty cart: it releases the one-unit reservation, cancels the job
        /// and returns the citizen to idle. _citizenComponent must already have been set by
        /// AssignJob or Load.
        /// </summary>
        public void CancelTransport()
        {
            Assert.IsFalse(IsLoaded());

            if (_currentTransportJob != null)
            {
                Planet currentPlanet = _citizenComponent.GetCurrentPlanet();
                ResourceType resourceType = _currentTransportJob._resourceType;
                currentPlanet.RemovePendingResources(resourceType , 1);

                _currentTransportJob.Cancel();
            }

            _currentTransportJob = null;
            _isReady = true;

            _citizenComponent.ChangeState<CitizenIdleState>();
        }

        public TransportJob GetTransportJob()
        {
            return _currentTransportJob;
        }

        public StorageProxyComponent GetStorage()
        {
            return _storageProxyComponent;
        }

        public TransporterSaveData Save()
        {
            TransporterSaveData transporterSaveData = new TransporterSaveData();

            if (_storageProxyComponent != null)
            {
                // The proxy's stored resources are saved as given, and a job is saved only if one
                // is held.
                transporterSaveData._transportedResource = _storageProxyComponent.GetStoredResources();
            }

            if (_currentTransportJob != null)
            {
                transporterSaveData._transportJobSaveData = _currentTransportJob.Save();
            }

            return transporterSaveData;
        }

        public void Load(TransporterSaveData transporterSaveData, CitizenComponent citizenComponent)
        {
            // Load sets the citizen reference directly instead of through AssignJob.
            _citizenComponent = citizenComponent;

            // Load can run before Start, so the proxy is created here if missing, and Start then
            // keeps it.
            if (_storageProxyComponent == null)
            {
                _storageProxyComponent = gameObject.AddComponent<StorageProxyComponent>();
            }

            _storageProxyComponent.Clear();

            if (transporterSaveData._transportedResource != null)
            {
                ResourceUtilities.AddResources(_storageProxyComponent.GetStoredResources(), transporterSaveData._transportedResource);
            }

            // Only a loaded cart restores a job; an empty saved transporter comes back ready with
            // no job.
            if (ResourceUtilities.GetStorageCount(_storageProxyComponent) > 0)
            {
                _isReady = false;
                // The job points back to this transporter, just as AssignJob would set it.
                _currentTransportJob = new TransportJob() {_transporterComponent = this};
                _currentTransportJob.Load(transporterSaveData._transportJobSaveData);
            }
        }

        public void UpdateBuildingsAfterLoad(Dictionary<long, BuildingComponent> buildingsBySaveId)
        {
            // Uses the same condition as Load, so _currentTransportJob is non-null here; this must
            // run after Load.
            if (ResourceUtilities.GetStorageCount(_storageProxyComponent) > 0)
            {
                // Turns the job's saved building ids into the loaded BuildingComponents.
                _currentTransportJob.UpdateBuildingsAfterLoad(buildingsBySaveId);

                if(_currentTransportJob._destinationStorageBuilding.GetIsPlanetStorage() == true)
                {
                    var currentResourceAmounts = _storageProxyComponent.GetStoredResources();

                    foreach (var resourceAmount in currentResourceAmounts)
                    {
                        Assert.AreEqual(resourceAmount.Key, _currentTransportJob._resourceType);

                        // Re-adds the pending amounts for the carried goods, which are released
                        // again on delivery.
                        _citizenComponent.GetCurrentPlanet().AddPendingResources(_currentTransportJob._resourceType, resourceAmount.Value);
                    }
                }
            }
        }
    }
}
