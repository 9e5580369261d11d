/*
 * Queues spaceship resource types and converts each one into one unit in an output storage that
 * this component adds to its own object. While the pad is built, running, has a queue and its
 * storage is below the cap, progress grows by frame time times building efficiency; at one game
 * day's worth it emits the oldest queued type, asks the storage to request transport, and dequeues
 * it. Save and Load carry the queue, the progress and the stored resources.
 */
using System.Collections.Generic;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;

namespace Ixmezo.Buildings {
    public class LandingPadComponent : MonoBehaviour {
        private readonly float _recoveringSpeed = 1;

        /// <summary>
        /// Recovery pauses while the output storage holds this many items or more, so a new
        /// spaceship is only recovered once the previous one has been taken away.
        /// </summary>
        private readonly int _maxStorage = 1;
        private readonly List<ResourceType> _spaceshipsToRecover = new List<ResourceType>();
        private OutputStorageComponent _outputStorage;
        private BuildingComponent _buildingComponent;
        private float _recoverProgressValue;
        private float _productionEachDay;
        private float _recoveryDuration;

        private void Awake() {
            // The storage is created in Awake, so it already exists when Start and Update run.
            _outputStorage = gameObject.AddComponent<OutputStorageComponent>();
        }

        private void Start() {
            _buildingComponent = GetComponent<BuildingComponent>();

            _productionEachDay = _recoveringSpeed;

            // One game day of hours divided by the speed. For example, if a game hour lasted 10
            // seconds, speed 1 would give 240 seconds per spaceship.
            _recoveryDuration = Config.GAME_HOUR_DURATION * 24 / _recoveringSpeed;
        }

        public void RecoverSpaceship(ResourceType resourceType) {
            _spaceshipsToRecover.Add(resourceType);
        }

        private void Update() {
            if ( _buildingComponent.GetIsBuilt() ) {
                if ( !_buildingComponent.GetIsShutdown() ) {
                    if ( _spaceshipsToRecover.Count > 0 ) {
                        if ( ResourceUtilities.GetStorageCount(_outputStorage) < _maxStorage ) {
                            var efficiency = _buildingComponent.GetBuildingEfficiency();
                            // Efficiency scales progress, so at 0.5 a recovery takes twice as long
                            // in real time.
                            _recoverProgressValue += Time.deltaTime * efficiency;

                            if ( _recoverProgressValue >= _recoveryDuration ) {
                                // Progress resets to zero, so any overshoot past _recoveryDuration is dropped.
                                _recoverProgressValue = 0;

                                // The queue is handled first in, first out: index 0 is the oldest
                                // request.
                                var items = new Dictionary<ResourceType, int> {
                                    { _spaceshipsToRecover[0], 1 }
                                };
                            
                                ResourceUtilities.AddResources(_outputStorage.GetStoredResources(), items);
                                _outputStorage.HandleTransportRequest(_buildingComponent.GetCurrentPlanet());
                            
                                // The entry is dequeued only after its resource has been stored
                                // and a transport request has been made.
                                _spaceshipsToRecover.RemoveAt(0);
                            }
                        }
                    }
                }
            }
        }

        public List<ResourceType> GetSpaceshipsToRecover() {
            return _spaceshipsToRecover;
        }

        public float GetProductionProgression() {
            // Gives the fraction of the current recovery completed, from 0 up to 1.
            return _recoverProgressValue / _recoveryDuration;
        }

        public StorageProxyComponent GetOutputStorage() {
            return _outputStorage;
        }

        public int GetMaxStorage() {
            return _maxStorage;
        }

        public float GetCurrentProductionEachDay() {
            // Spaceships per day at full speed, scaled by the building's current efficiency.
            return _productionEachDay * _buildingComponent.GetBuildingEfficiency();
        }

        public SaveData.LandingPadSaveData Save() {
            // The save data holds the same list object as this component, not a copy.
            var landingPadSaveData = new SaveData.LandingPadSaveData {
                _spaceshipsToRecover = _spaceshipsToRecover,
                _recoverProgressValue = _recoverProgressValue,
                _outputStorage = _outputStorage.GetStoredResources()
            };

            return landingPadSaveData;
        }

        /// <summary>
        /// Clears the queue and the storage before refilling them, so loading replaces the current
        /// state instead of merging with it. The recovery duration is left as computed in Start.
        /// </summary>
        public void Load(SaveData.LandingPadSaveData landingPadSaveData) {
            _spaceshipsToRecover.Clear();
            _spaceshipsToRecover.AddRange(landingPadSaveData._spaceshipsToRecover);
            _recoverProgressValue = landingPadSaveData._recoverProgressValue;
            _outputStorage.Clear();
            ResourceUtilities.AddResources(_outputStorage.GetStoredResources(), landingPadSaveData._outputStorage);
        }
    }
}
