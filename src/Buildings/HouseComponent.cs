/*
 * Tracks a house's inhabitants, level and service needs, and keeps the planet's population buckets
 * and pollution rate in step with them. Service providers are registered per service type, and
 * each add or remove rechecks the matching needs against provider ranges, raising an event only
 * when a need flips between fulfilled and not fulfilled. SetHouseLevel moves the inhabitant count
 * from the old level's population bucket to the new one, rebuilds the needs and then rechecks
 * every service need. Once the building is built, Update reports each frame whether the house can
 * level up and whether it holds more people than its need-based limit. The event manager must be
 * supplied through InitialiseDependencies before any need status can change, because UpdateService
 * publishes through it.
 */
using System.Collections.Generic;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Utilities;
using UnityEngine;

namespace Ixmezo.Buildings {
    [RequireComponent(typeof(BuildingComponent))]
    public class HouseComponent : MonoBehaviour {
        private BuildingComponent _buildingComponent;
        private UpgradableComponent _upgradableComponent;

        /// <summary>
        /// Providers are grouped by the service type they report. A list is created on the first
        /// add and is kept when it becomes empty, so a type whose providers were all removed still
        /// counts as registered, and UpdateService then marks its needs not fulfilled.
        /// </summary>
        private readonly Dictionary<Types.ServiceType, List<ServiceProviderComponent>> _serviceProviders = new Dictionary<Types.ServiceType, List<ServiceProviderComponent>>();
        /// <summary>
        /// Starts with an empty need list so the loops in SetHouseLevel and UpdateService can run
        /// before PopulationUtilities.UpdateNeeds fills it.
        /// </summary>
        private HouseData _houseData = new HouseData { _serviceNeedDatas = new List<ServiceNeedData>() };

        private readonly List<CitizenData> _inhabitants = new List<CitizenData>();

        /// <summary>
        /// Set from outside through SetNeedBasedInhabitantLimit and zero until then. With a limit
        /// of 0, a single inhabitant already raises POPULATION_LEAVING in Update.
        /// </summary>
        private int _needBasedInhabitantLimit;

        private EventManager _eventManager;

        /// <summary>
        /// Supplies the manager that UpdateService uses to publish satisfied and unsatisfied
        /// service need events.
        /// </summary>
        public void InitialiseDependencies(EventManager eventManager) {
            _eventManager = eventManager;
        }

        /// <summary>
        /// Both sibling components are looked up once here, so Update, IsUpgradable and
        /// SetHouseLevel can use them every frame without searching again.
        /// </summary>
        private void Awake() {
            _upgradableComponent = GetComponent<UpgradableComponent>();
            _buildingComponent = GetComponent<BuildingComponent>();
        }

        private void Update() {
            // Status flags are refreshed only for built houses. For example, 5 inhabitants with a
            // need-based limit of 4 sets POPULATION_LEAVING to true, and 4 sets it back to false.
            if ( _buildingComponent.GetIsBuilt() ) {
                _buildingComponent.SetBuildingStatus(Types.BuildingMessageType.LEVEL_UP, IsUpgradable());
                _buildingComponent.SetBuildingStatus(Types.BuildingMessageType.POPULATION_LEAVING, _inhabitants.Count > _needBasedInhabitantLimit);
            }
        }

        /// <summary>
        /// Returns true only when every condition holds: the building is below its max level, the
        /// house level is below both the planet's max and available population levels, the house is
        /// full by both its max inhabitant count and its need-based limit, and planet storage
        /// covers the next level's costs. For example, building level 1 of 3, house level 1,
        /// available level 2, and 6 inhabitants with both limits at 6 leads on to the cost check
        /// for level 2.
        /// </summary>
        private bool IsUpgradable() {
            var isUpgradable = false;

            var currentLevel = _upgradableComponent.GetCurrentLevel();

            if ( currentLevel < _upgradableComponent.GetMaxLevel() ) {
                var planet = _buildingComponent.GetCurrentPlanet();

                if ( _houseData._houseLevel < planet.GetPopulationManager().GetMaxPopulationLevel() &&
                    _houseData._houseLevel < planet.GetPopulationManager().GetAvailablePopulationLevel() &&
                    _inhabitants.Count >= _houseData._maxInhabitantCount &&
                    _inhabitants.Count >= _needBasedInhabitantLimit ) {

                    // Upgrade costs are fetched for the next level only after the cheaper
                    // population checks have passed.
                    var upgradeData = _upgradableComponent.GetBuildingUpgrade(currentLevel + 1);

                    if ( ResourceUtilities.HasResources(planet.GetStoredResources(), upgradeData.GetBuildingCosts()) ) {
                        isUpgradable = true;
                    }
                }
            }

            return isUpgradable;
        }

        public int GetInhabitantCount() {
            return _inhabitants.Count;
        }

        public void SetHouseLevel(int currentLevel) {
            // The inhabitant cap is refreshed from the building's worker slot count on every level
            // change.
            _houseData._maxInhabitantCount = _buildingComponent.GetMaxWorkerSlotCount();
            var planet = _buildingComponent.GetCurrentPlanet();
            if ( planet != null ) {
                var populations = planet.GetPopulationManager().GetPopulations();

                if ( _inhabitants.Count > 0 ) {
                    // Inhabitants leave the bucket of the level still stored in _houseData,
                    // because the new level is only written further down, so the planet total
                    // stays the same. For example, 4 inhabitants moving from level 1 to level 2
                    // gives populations[1] -= 4 and populations[2] += 4.
                    populations[_houseData._houseLevel] -= _inhabitants.Count;
                }

                // Adds the new level with zero first, so the += below does not throw on a missing
                // key.
                if ( !populations.ContainsKey(currentLevel) ) {
                    populations.Add(currentLevel, 0);
                }

                populations[currentLevel] += _inhabitants.Count;

                PopulationUtilities.UpdateNeeds(ref _houseData, planet.GetPopulationManager().GetPopulationNeeds(), planet);

                planet.GetPopulationManager().UpdateAvailablePopulationLimit();

                // Pollution scales with occupancy: inhabitant count times the building's max
                // pollution rate, such as 4 × 0.5 = 2.
                planet.GetPollutionManager().UpdatePollutionRate(_buildingComponent, _inhabitants.Count * _buildingComponent.GetMaxPollutionRate());
            }

            // Assigned only after the population move, since that move reads the previous level
            // from this field.
            _houseData._houseLevel = currentLevel;

            // Every service need is rechecked against the registered providers, and this runs even
            // when the building has no planet.
            foreach ( var serviceNeedData in _houseData._serviceNeedDatas ) {
                UpdateService(serviceNeedData._serviceType);
            }
        }

        public HouseData GetHouseData() {
            return _houseData;
        }

        /// <summary>
        /// Every need of the given type is checked again against the providers left. A type with no
        /// registered providers leaves its status unchanged.
        /// </summary>
        public void UpdateService(Types.ServiceType serviceType) {
            for ( var index = 0; index < _houseData._serviceNeedDatas.Count; index++ ) {
                var populationNeedData = _houseData._serviceNeedDatas[index];
                // The pattern match also skips null entries in the need list.
                if ( populationNeedData is ServiceNeedData serviceNeedData ) {
                    // The house transform is read inside the loop, but it is only needed for the
                    // distance check below.
                    var buildingTransform = transform;

                    if ( serviceNeedData._serviceType == serviceType ) {
                        var isCoveredByProvider = false;
                        var previousNeedStatus = serviceNeedData._needStatus;

                        if ( _serviceProviders.TryGetValue(serviceType, out var serviceProviders) ) {
                            foreach ( var serviceProvider in serviceProviders ) {
                                // A provider whose range has reached its maximum covers the house
                                // at any distance. Otherwise the distance between the two local
                                // positions must be within the range; for example, range 10 and
                                // distance 8 covers the house. A single covering provider is
                                // enough.
                                if ( serviceProvider.GetServiceRange() >= serviceProvider.GetMaxServiceRange() ) {
                                    isCoveredByProvider = true;
                                }
                                else {
                                    var serviceTransform = serviceProvider.transform;

                                    if ( Vector3.Distance(buildingTransform.localPosition, serviceTransform.localPosition) <= serviceProvider.GetServiceRange() ) {
                                        isCoveredByProvider = true;
                                    }
                                }
                            }

                            if ( isCoveredByProvider ) {
                                serviceNeedData._needStatus = Types.NeedStatus.FULFILLED;
                                serviceNeedData._needProgress = 1;

                            }
                            else {
                                serviceNeedData._needStatus = Types.NeedStatus.NOT_FULFILLED;
                                serviceNeedData._needProgress = 0;
                            }

                            // populationNeedData and serviceNeedData are the same object, so this
                            // compares the old status with the new one. An event fires only on a
                            // change, so repeated calls with the same outcome publish nothing.
                            if ( previousNeedStatus != populationNeedData._needStatus ) {
                                if ( populationNeedData._needStatus == Types.NeedStatus.FULFILLED ) {
                                    _eventManager.TriggerEvent(new NewSatisfiedServiceNeedEvent(_buildingComponent.GetCurrentPlanet()));
                                }
                                else if ( populationNeedData._needStatus == Types.NeedStatus.NOT_FULFILLED ) {
                                    _eventManager.TriggerEvent(new NewUnsatisfiedServiceNeedEvent(_buildingComponent.GetCurrentPlanet()));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the type's list on its first provider, then rechecks only the needs of that
        /// type. Adding the same provider twice stores it twice.
        /// </summary>
        public void AddServiceProvider(ServiceProviderComponent serviceProvider) {
            if ( !_serviceProviders.TryGetValue(serviceProvider.GetServiceType(), out var serviceProviders) ) {
                serviceProviders = new List<ServiceProviderComponent>();
                _serviceProviders.Add(serviceProvider.GetServiceType(), serviceProviders);
            }

            serviceProviders.Add(serviceProvider);

            UpdateService(serviceProvider.GetServiceType());
        }

        public void RemoveServiceProvider(ServiceProviderComponent serviceProvider) {
            // The dictionary indexer throws KeyNotFoundException if no provider of this type was
            // ever added. List.Remove drops only the first matching entry.
            _serviceProviders[serviceProvider.GetServiceType()].Remove(serviceProvider);

            UpdateService(serviceProvider.GetServiceType());
        }

        public void SetNeedBasedInhabitantLimit(int needBasedInhabitantLimit) {
            _needBasedInhabitantLimit = needBasedInhabitantLimit;
        }

        public int GetNeedBasedInhabitantLimit() {
            return _needBasedInhabitantLimit;
        }

        /// <summary>
        /// The house position comes first, followed by at most one entry per service type for the
        /// nearest provider returned. All positions are converted into the planet's local space.
        /// </summary>
        public List<CitizenLocation> GetCitizenLocations() {
            var citizenLocations = new List<CitizenLocation>();

            var planetTransform = _buildingComponent.GetCurrentPlanet().transform;

            citizenLocations.Add(new CitizenLocation {
                _locationType = Types.CitizenLocationType.HOUSE,
                _localPosition = planetTransform.InverseTransformPoint(transform.position)
            });

            foreach ( var serviceProviderPair in _serviceProviders ) {
                var nearestBuilding = MiscUtilities.GetNearestBuilding(transform, serviceProviderPair.Value);
                if ( nearestBuilding != null ) {
                    var buildingTransform = nearestBuilding.transform;
                    citizenLocations.Add(new CitizenLocation {
                        _locationType = Types.CitizenLocationType.SERVICE,
                        _localPosition = planetTransform.InverseTransformPoint(buildingTransform.position)
                    });
                }
            }

            return citizenLocations;
        }

        public void AddInhabitant(CitizenData citizenData) {
            citizenData._houseBuilding = this;
            // Sets a back-reference from the citizen to this house before adding it to the list.
            _inhabitants.Add(citizenData);

            // Recomputes pollution from the new count, so 3 inhabitants at a max rate of 0.5 gives
            // 1.5. Unity's object truth test skips this when the building component is missing or
            // destroyed.
            if ( _buildingComponent ) {
                _buildingComponent.GetCurrentPlanet().GetPollutionManager().UpdatePollutionRate(_buildingComponent, _inhabitants.Count * _buildingComponent.GetMaxPollutionRate());
            }
        }

        /// <summary>
        /// Returns the live list, so changes a caller makes to it bypass the pollution updates done
        /// in AddInhabitant and RemoveInhabitant.
        /// </summary>
        public List<CitizenData> GetInhabitants() {
            return _inhabitants;
        }

        public void RemoveInhabitant(CitizenData citizenData) {
            citizenData._houseBuilding = null;
            _inhabitants.Remove(citizenData);

            // The pollution update is skipped while the building is shut down, but the citizen is
            // still unlinked and removed.
            if ( _buildingComponent != null && !_buildingComponent.GetIsShutdown() ) {
                _buildingComponent.GetCurrentPlanet().GetPollutionManager().UpdatePollutionRate(_buildingComponent, _inhabitants.Count * _buildingComponent.GetMaxPollutionRate());
            }
        }
    }
}
