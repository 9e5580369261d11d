using System.Collections.Generic;
using Ixmezo.Citizens;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Buildings
{
    /// <summary>
    /// The launch pad's part of a trade route: takes the next route from its planet, has its local
    /// transporter bring the route's cargo and a ship into the input storage, then counts down and
    /// launches the ship from the pad's launch node.
    /// </summary>
    [RequireComponent(typeof(BuildingComponent))]
    public class MissionLauncherComponent : MonoBehaviour
    {
        private BuildingComponent _buildingComponent;
        private LaunchPadComponent _launchPadComponent;
        private LocalTransporterComponent _localTransporterComponent;
        private LocalJobRequestComponent _localJobRequestComponent;
        private InputStorageComponent _inputStorage;
        private OutputStorageComponent _outputStorage;

        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;

        /// <summary>
        /// The route being processed, from the moment it is pulled until the ship takes off. Null
        /// when idle.
        /// </summary>
        private SpaceRouteData _spaceRouteData;
        /// <summary>
        /// The ship standing on the pad during the countdown; null while the cargo is gathered.
        /// </summary>
        private VehicleComponent _vehicle;

        private void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _launchPadComponent = GetComponent<LaunchPadComponent>();
            _localTransporterComponent = GetComponent<LocalTransporterComponent>();
            _localJobRequestComponent = GetComponent<LocalJobRequestComponent>();
        }

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, EventManager eventManager)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _eventManager = eventManager;
        }

        /// <summary>
        /// Called when the pad is placed, before Planet.Build looks for the output storage. An
        /// existing storage is kept, so calling it again adds nothing.
        /// </summary>
        public void InitialiseBuilding()
        {
            if (!TryGetComponent(out _inputStorage))
            {
                _inputStorage = gameObject.AddComponent<InputStorageComponent>();
            }

            if (!TryGetComponent(out _outputStorage))
            {
                _outputStorage = gameObject.AddComponent<OutputStorageComponent>();
            }
        }

        private void Update()
        {
            if (_inputStorage == null || !_buildingComponent.GetIsBuilt() || _buildingComponent.GetIsShutdown())
            {
                return;
            }

            Planet currentPlanet = _buildingComponent.GetCurrentPlanet();

            if (_spaceRouteData != null && _spaceRouteData.GetStatus() == SpaceRouteData.StopoverStatus.CANCELLED)
            {
                DropSpaceRoute(currentPlanet);
            }

            if (_spaceRouteData == null)
            {
                // Leftovers (surplus deliveries, cargo of a dropped route) go back to the planet
                // through the output storage.
                if (!ResourceUtilities.IsStorageEmpty(_inputStorage))
                {
                    MoveToOutputStorage(new Dictionary<ResourceType, int>(_inputStorage.GetStoredResources()), _inputStorage.GetStoredResources(), currentPlanet);
                }

                _spaceRouteData = currentPlanet.PullNextSpaceRoute();
                if (_spaceRouteData == null)
                {
                    return;
                }

                // A route cancelled while it waited in the queue is dropped as soon as it is pulled.
                if (_spaceRouteData.GetStatus() == SpaceRouteData.StopoverStatus.CANCELLED)
                {
                    _spaceRouteData = null;
                    return;
                }

                _spaceRouteData.SetStatus(_eventManager, SpaceRouteData.StopoverStatus.PLANNING);
            }

            if (_vehicle == null)
            {
                Dictionary<ResourceType, int> requiredResources = GetRequiredResources();
                if (ResourceUtilities.HasResources(_inputStorage.GetStoredResources(), requiredResources))
                {
                    // The route may still change while the player edits it.
                    if (!_spaceRouteData._isEdited)
                    {
                        PrepareLaunch(requiredResources);
                    }
                }
                else if (_localTransporterComponent != null && _localJobRequestComponent != null)
                {
                    TransportUtilities.HandleInputTransport(_localTransporterComponent, _localJobRequestComponent, _inputStorage, requiredResources);
                }
            }
            else
            {
                _vehicle._timeToLaunch -= Time.deltaTime;
                if (_vehicle._timeToLaunch <= 0)
                {
                    _vehicle._timeToLaunch = 0;
                    Launch();
                }
            }
        }

        /// <summary>
        /// The ship and cargo leave the pad's storage; the ship stands on the launch node with the
        /// cargo on board.
        /// </summary>
        private void PrepareLaunch(Dictionary<ResourceType, int> requiredResources)
        {
            ResourceUtilities.RemoveResources(_inputStorage.GetStoredResources(), requiredResources);
            ResourceUtilities.ClearEmptyEntries(_inputStorage.GetStoredResources());
            ResourceUtilities.AddResources(_spaceRouteData._transportedResources, GetCargo());

            // Jobs still open for this route are no longer needed.
            if (_localJobRequestComponent != null)
            {
                _localJobRequestComponent.CancelJobs(_buildingComponent.GetCurrentPlanet());
            }

            CreateVehicle();
            _spaceRouteData.SetStatus(_eventManager, SpaceRouteData.StopoverStatus.IS_LAUNCHING);
        }

        private void CreateVehicle()
        {
            VehicleComponent vehiclePrefab = _resourceManager.GetVehiclePrefab(_spaceRouteData._spaceshipType);
            Transform launchNode = _launchPadComponent.GetLaunchNode();

            _vehicle = Instantiate(vehiclePrefab, launchNode.position, launchNode.rotation, launchNode);
            _vehicle.InitialiseDependencies(_gameManager);
            _vehicle.SetSpaceRoute(_spaceRouteData);
            _vehicle._timeToLaunch = Config.SPACESHIP_LAUNCH_TIME;
        }

        /// <summary>
        /// The flight takes the ship on from here: it unloads at the destination, hands the ship to
        /// a landing pad and queues the route again there.
        /// </summary>
        private void Launch()
        {
            SpaceFlightComponent spaceFlightComponent = _vehicle.gameObject.AddComponent<SpaceFlightComponent>();
            spaceFlightComponent.InitialiseDependencies(_gameManager, _eventManager);
            spaceFlightComponent.SetSpeed(GameplayConfig.SPACESHIP_SPEED);
            spaceFlightComponent.SetDestination(GetDestinationPlanet());

            _vehicle.TakingOff();
            spaceFlightComponent.Launch();

            _gameManager.RegisterSpaceShip(_vehicle);
            _spaceRouteData.SetStatus(_eventManager, SpaceRouteData.StopoverStatus.IS_FLYING);

            // Listeners treat a count of 0 as the very first take-off, so it is sent before the
            // increment.
            int takeOffCount = _gameManager.GetTakeOffCount();
            _gameManager.AddTakeOff();
            _eventManager.TriggerEvent(new LaunchSpaceshipEvent(takeOffCount));

            _vehicle = null;
            _spaceRouteData = null;
        }

        /// <summary>
        /// Pending local jobs are cancelled; a ship waiting on the pad is taken apart, and it and
        /// its cargo return to the planet.
        /// </summary>
        private void DropSpaceRoute(Planet currentPlanet)
        {
            if (_localJobRequestComponent != null)
            {
                _localJobRequestComponent.CancelJobs(currentPlanet);
            }

            if (_vehicle != null)
            {
                Dictionary<ResourceType, int> transportedResources = _spaceRouteData._transportedResources;
                MoveToOutputStorage(new Dictionary<ResourceType, int>(transportedResources), transportedResources, currentPlanet);
                MoveToOutputStorage(new Dictionary<ResourceType, int> { { _spaceRouteData._spaceshipType, 1 } }, null, currentPlanet);

                Destroy(_vehicle.gameObject);
                _vehicle = null;
            }

            _spaceRouteData = null;
        }

        private void MoveToOutputStorage(Dictionary<ResourceType, int> resources, Dictionary<ResourceType, int> origin, Planet currentPlanet)
        {
            if (origin != null)
            {
                ResourceUtilities.RemoveResources(origin, resources);
                ResourceUtilities.ClearEmptyEntries(origin);
            }

            // Entries at 0 stay: carriers' open jobs index the output storage by resource type.
            ResourceUtilities.AddResources(_outputStorage.GetStoredResources(), resources);
            _outputStorage.HandleTransportRequest(currentPlanet);
        }

        /// <summary>
        /// Cargo is loaded only when the route's current stopover is this planet; otherwise the
        /// ship flies empty to that stopover.
        /// </summary>
        private Dictionary<ResourceType, int> GetCargo()
        {
            Dictionary<ResourceType, int> cargo = new Dictionary<ResourceType, int>();
            SpaceRouteData.Stopover currentStopover = _spaceRouteData._stopovers[_spaceRouteData._currentStopoverIndex];

            if (currentStopover._planet == _buildingComponent.GetCurrentPlanet())
            {
                foreach (KeyValuePair<ResourceType, int> loadedResource in currentStopover._loadedResources)
                {
                    if (loadedResource.Value > 0)
                    {
                        cargo.Add(loadedResource.Key, loadedResource.Value);
                    }
                }
            }

            return cargo;
        }

        /// <summary>
        /// The cargo plus one ship of the route's type.
        /// </summary>
        private Dictionary<ResourceType, int> GetRequiredResources()
        {
            Dictionary<ResourceType, int> requiredResources = GetCargo();
            ResourceUtilities.AddResources(requiredResources, new Dictionary<ResourceType, int> { { _spaceRouteData._spaceshipType, 1 } });

            return requiredResources;
        }

        /// <summary>
        /// Same rule as the launcher panel: the current stopover when the ship is elsewhere, else
        /// the next one, wrapping round.
        /// </summary>
        private Planet GetDestinationPlanet()
        {
            SpaceRouteData.Stopover currentStopover = _spaceRouteData._stopovers[_spaceRouteData._currentStopoverIndex];
            if (currentStopover._planet != _buildingComponent.GetCurrentPlanet())
            {
                return currentStopover._planet;
            }

            int nextStopoverIndex = (_spaceRouteData._currentStopoverIndex + 1) % _spaceRouteData._stopovers.Count;
            return _spaceRouteData._stopovers[nextStopoverIndex]._planet;
        }

        /// <summary>
        /// What the input storage still lacks for the processed route; empty when idle or loaded.
        /// </summary>
        public Dictionary<ResourceType, int> GetMissingResources()
        {
            if (_spaceRouteData == null || _vehicle != null)
            {
                return new Dictionary<ResourceType, int>();
            }

            return ResourceUtilities.GetMissingResources(_inputStorage.GetStoredResources(), GetRequiredResources());
        }

        public SpaceRouteData GetProcessedSpaceRoute()
        {
            return _spaceRouteData;
        }

        public VehicleComponent GetVehicle()
        {
            return _vehicle;
        }

        public InputStorageComponent GetInputStorage()
        {
            return _inputStorage;
        }

        public OutputStorageComponent GetOutputStorage()
        {
            return _outputStorage;
        }

        /// <summary>
        /// The processed route goes in _vehicleSpaceRoute when its ship stands on the pad, in
        /// _launchingSpaceRouteData while its cargo is gathered.
        /// </summary>
        public SaveData.MissionLauncherSaveData Save()
        {
            SaveData.MissionLauncherSaveData missionLauncherSaveData = new SaveData.MissionLauncherSaveData
            {
                _inputStorage = _inputStorage.GetStoredResources(),
                _outputStorage = _outputStorage.GetStoredResources()
            };

            if (_spaceRouteData != null)
            {
                if (_vehicle != null)
                {
                    missionLauncherSaveData._vehicleSpaceRoute = _spaceRouteData.Save();
                }
                else
                {
                    missionLauncherSaveData._launchingSpaceRouteData = _spaceRouteData.Save();
                }
            }

            return missionLauncherSaveData;
        }

        /// <summary>
        /// Runs after Planet.Build, so the storages and dependencies exist. A ship that stood on the
        /// pad is put back and its countdown starts again.
        /// </summary>
        public void Load(SaveData.MissionLauncherSaveData missionLauncherSaveData)
        {
            Assert.IsNull(_spaceRouteData);

            _inputStorage.Clear();
            ResourceUtilities.AddResources(_inputStorage.GetStoredResources(), missionLauncherSaveData._inputStorage);
            _outputStorage.Clear();
            ResourceUtilities.AddResources(_outputStorage.GetStoredResources(), missionLauncherSaveData._outputStorage);

            SaveData.SpaceRouteSaveData spaceRouteSaveData = missionLauncherSaveData._vehicleSpaceRoute ?? missionLauncherSaveData._launchingSpaceRouteData;
            if (spaceRouteSaveData != null)
            {
                _spaceRouteData = new SpaceRouteData();
                _spaceRouteData.Load(spaceRouteSaveData, _gameManager.GetSolarSystem());

                if (missionLauncherSaveData._vehicleSpaceRoute != null)
                {
                    CreateVehicle();
                }
            }

            // Stock waiting in the output storage is sent to the planet again.
            _outputStorage.HandleTransportRequest(_buildingComponent.GetCurrentPlanet());
        }
    }
}
