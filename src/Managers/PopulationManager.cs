/*
 * Tracks one planet's citizens: the arrival-ordered population, the unemployed, a count per house
 * level, and a limit on inhabitants summed from each house's satisfied needs. Update runs each
 * frame and compares that limit with the headcount; once a timer fills, it either adds a homeless
 * citizen at level 0 or removes the oldest citizen, then rehouses and re-employs through
 * UpdatePopulationHousing. InitialiseDependencies must run first, because it sets the planet and
 * manager references and registers handlers for unlock and need-satisfaction events. Satisfaction
 * events recompute the limit. Save writes building save ids onto the citizens, and
 * ReassignBuildingsAfterLoad must follow Load to rebuild house membership, level counts and jobs.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using static Ixmezo.Managers.EventManager;

namespace Ixmezo.Managers
{

    public class PopulationManager
    {
        //Dynamic variables
        private readonly List<CitizenData> _unemployedCitizens = new();
        /// <summary>
        /// Kept in arrival order, so index 0 is always the citizen who leaves when the population
        /// shrinks.
        /// </summary>
        private readonly List<CitizenData> _population = new();

        //Persistent variables
        private readonly Dictionary<int, int> _populationLevels = new() {
            {0, 0}
        };

        /// <summary>
        /// Both timers add Time.deltaTime in Update, capped at the current interval. Each is reset
        /// to zero whenever the population is not moving in its direction.
        /// </summary>
        private float _timeSinceLastInhabitantIncrease;
        private float _timeSinceLastInhabitantDecrease;

        //Not saved
        private int _availablePopulationLimit;


        /// <summary>
        /// Holds its own copy of the level counts, refreshed at the start of each Update, together
        /// with the need data and the progression state.
        /// </summary>
        private readonly PopulationInfo _populationInfo = new();
        /// <summary>
        /// The same list instance is given to callers by GetConsumptionNeeds and used in
        /// UpdateAvailablePopulationLimit to compute each house's limit.
        /// </summary>
        private readonly List<ConsumptionNeedData> _consumptionNeedDatas = new();

        /// <summary>
        /// Per resource, the fraction of a whole unit already consumed. That unit was taken from
        /// storage when its entry was created.
        /// </summary>
        private readonly Dictionary<ResourceType, float> _currentConsumption = new();

        /// <summary>
        /// Stays GAINING_POPULATION whenever the headcount equals the limit.
        /// </summary>
        private PopulationVariationType _populationStatus = PopulationVariationType.GAINING_POPULATION;

        //References
        private EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;
        private Planet _planet;

        /// <summary>
        /// Both sets are rebuilt by UpdateAvailablePopulationLimit. They only hold needs from
        /// houses that have more inhabitants than their need-based limit.
        /// </summary>
        private readonly HashSet<ResourceType> _unsatisfiedResources = new();
        private readonly HashSet<ServiceType> _unsatisfiedServices = new();

        /// <summary>
        /// Must run before any of the registered events fire, because every handler reads _planet.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager,
                                           ResourceManager resourceManager,
                                           EventManager eventManager,
                                           Planet planet)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _eventManager = eventManager;
            _planet = planet;

            // Replaces any earlier progression state. Locked conditions are only loaded when the
            // planet has a non-empty reference.
            _populationInfo._progressionState = new ProgressionState();
            string planetReference = _planet.GetPlanetReference();
            if (!string.IsNullOrEmpty(planetReference))
            {
                _populationInfo._progressionState._lockedConditions = resourceManager.GetPlanetUnlockConditions(planetReference);
            }

            // The helper holds the event subscriptions; Destroy releases them through it.
            _eventLifecycleManagerHelper = new EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<UnlockPopulationLevelEvent>(OnUnlockPopulationLevelEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<UnlockPopulationNeedEvent>(OnUnlockPopulationNeedEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<NewSatisfiedConsumptionNeedEvent>(OnNewSatisfiedConsumptionNeedEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<NewUnsatisfiedConsumptionNeedEvent>(OnNewUnsatisfiedConsumptionNeedEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<NewSatisfiedServiceNeedEvent>(OnNewSatisfiedServiceNeedEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<NewUnsatisfiedServiceNeedEvent>(OnNewUnsatisfiedServiceNeedEvent);
        }

        public void Destroy()
        {
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }

        /// <summary>
        /// Appends a clone of each "GENERIC" need to the existing list, so calling it twice would
        /// duplicate every need.
        /// </summary>
        private void InitialisePopulationNeedsFromFileData()
        {
            foreach (PopulationNeedData populationNeedData in _resourceManager.GetPlanetPopulationNeedDatas("GENERIC"))
            {
                _populationInfo._populationNeedDatas.Add(populationNeedData.Clone());
            }
        }

        /// <summary>
        /// Accepts events meant for "GENERIC" or for this planet only.
        /// </summary>
        private void OnUnlockPopulationLevelEvent(GameEvent gameEvent)
        {
            UnlockPopulationLevelEvent populationLevelEvent = gameEvent as UnlockPopulationLevelEvent;
            if (populationLevelEvent._planetReference == "GENERIC"
                || populationLevelEvent._planetReference == _planet.GetPlanetReference())
            {
                //Public so might get a wrong value
                int populationLevel = populationLevelEvent._populationLevel;
                // Levels must unlock one at a time: with level 2 available, only an event for
                // level 3 passes.
                Assert.AreEqual(_populationInfo._availablePopulationLevel + 1, populationLevel);
                _populationInfo._availablePopulationLevel = populationLevel;

                // Generic planet, init population consumption data before the first planet
                if (_populationInfo._populationNeedDatas.Count == 0)
                {
                    InitialisePopulationNeedsFromFileData();
                }
                Debug.Log($"Unlock population level {populationLevel} on planet {_planet.GetPlanetReference()}");
            }
        }

        /// <summary>
        /// Every need data is offered the unlocked need and decides for itself whether it matches.
        /// </summary>
        private void OnUnlockPopulationNeedEvent(GameEvent gameEvent)
        {
            UnlockPopulationNeedEvent populationNeedEvent = gameEvent as UnlockPopulationNeedEvent;
            if (populationNeedEvent._planetReference == "GENERIC"
                || populationNeedEvent._planetReference == _planet.GetPlanetReference())
            {
                //Public so might get a wrong value
                foreach (PopulationNeedData populationNeedData in _populationInfo._populationNeedDatas)
                {
                    populationNeedData.TryToUnlock(populationNeedEvent._populationNeedData);
                }

                // Also update satisfaction now that new service are available, only happen if this is a service need data
                ServiceNeedData serviceNeedData = populationNeedEvent._populationNeedData as ServiceNeedData;
                // For a service need, each house's LOCKED need of the same service type becomes
                // NOT_FULFILLED, and the house re-evaluates that service.
                if (serviceNeedData != null)
                {
                    foreach (HouseComponent houseComponent in _planet.GetHouses())
                    {
                        foreach (ServiceNeedData houseServiceNeedData in houseComponent.GetHouseData()._serviceNeedDatas)
                        {
                            if (houseServiceNeedData._needStatus == NeedStatus.LOCKED
                                && houseServiceNeedData._serviceType == serviceNeedData._serviceType)
                            {
                                houseServiceNeedData._needStatus = NeedStatus.NOT_FULFILLED;
                                houseComponent.UpdateService(houseServiceNeedData._serviceType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All four satisfaction handlers ignore events from other planets and recompute the limit
        /// from scratch.
        /// </summary>
        private void OnNewUnsatisfiedConsumptionNeedEvent(GameEvent gameEvent)
        {
            NewUnsatisfiedConsumptionNeedEvent newUnsatisfiedConsumptionNeedEvent = gameEvent as NewUnsatisfiedConsumptionNeedEvent;
            if (newUnsatisfiedConsumptionNeedEvent._planet == _planet)
            {
                UpdateAvailablePopulationLimit();
            }
        }

        private void OnNewSatisfiedConsumptionNeedEvent(GameEvent gameEvent)
        {
            NewSatisfiedConsumptionNeedEvent newSatisfiedConsumptionNeedEvent = gameEvent as NewSatisfiedConsumptionNeedEvent;
            if (newSatisfiedConsumptionNeedEvent._planet == _planet)
            {
                UpdateAvailablePopulationLimit();
            }
        }

        private void OnNewUnsatisfiedServiceNeedEvent(GameEvent gameEvent)
        {
            NewUnsatisfiedServiceNeedEvent newUnsatisfiedServiceNeedEvent = gameEvent as NewUnsatisfiedServiceNeedEvent;
            if (newUnsatisfiedServiceNeedEvent._planet == _planet)
            {
                UpdateAvailablePopulationLimit();
            }
        }

        private void OnNewSatisfiedServiceNeedEvent(GameEvent gameEvent)
        {
            NewSatisfiedServiceNeedEvent newSatisfiedServiceNeedEvent = gameEvent as NewSatisfiedServiceNeedEvent;
            if (newSatisfiedServiceNeedEvent._planet == _planet)
            {
                UpdateAvailablePopulationLimit();
            }
        }


        //Getters
        public int GetPopulationCount()
        {
            return _population.Count;
        }

        public List<PopulationNeedData> GetPopulationNeeds()
        {
            return _populationInfo._populationNeedDatas;
        }

        public int GetAvailablePopulationLevel()
        {
            return _populationInfo._availablePopulationLevel;
        }

        public PopulationVariationType GetPopulationTrend()
        {
            return _populationStatus;
        }

        public List<ConsumptionNeedData> GetConsumptionNeeds()
        {
            return _consumptionNeedDatas;
        }

        public int GetMaxPopulationLevel()
        {
            return GameplayConfig.MAX_POPULATION_LEVEL;
        }

        public HashSet<ResourceType> GetUnsatisfiedResourceNeeds()
        {
            return _unsatisfiedResources;
        }

        public HashSet<ServiceType> GetUnsatisfiedServiceNeeds()
        {
            return _unsatisfiedServices;
        }

        /// <summary>
        /// The elapsed fraction of the arrival interval for the given number of free slots.
        /// </summary>
        public float GetInhabitantIncreaseProgress(int houseFreeSlots)
        {
            return _timeSinceLastInhabitantIncrease / GetTimeBetweenHouseInhabitantIncrease(houseFreeSlots);
        }

        public float GetInhabitantDecreaseProgress()
        {
            return _timeSinceLastInhabitantDecrease / GameplayConfig.TIME_BETWEEN_HOUSE_INHABITANT_DECREASE;
        }

        /// <summary>
        /// Missing resources get a base of -1, so the result is negative. Otherwise the rate is
        /// scaled to a day: with a base of 0.5, GAME_HOUR_DURATION of 10 and a malus of 1, the
        /// result is 0.5 × 10 × 24 × 1 = 120.
        /// </summary>
        public float GetCurrentConsumptionEachDay(ResourceType resourceType)
        {
            Dictionary<ResourceType, float> consumption = PopulationUtilities.GetPopulationConsumption(_populationInfo._populationLevels, _populationInfo._populationNeedDatas);
            if (!consumption.TryGetValue(resourceType, out float baseConsumption))
            {
                baseConsumption = -1;
            }
            return baseConsumption * Config.GAME_HOUR_DURATION * 24 * _planet.GetCitizenConsumptionMalus();
        }

        public Dictionary<int, int> GetPopulations()
        {
            return _populationLevels;
        }

        // Return false if the resource couldn't be consummed
        public bool Consume(ResourceType resourceType, float quantity)
        {
            bool isSuccessful = true;

            Dictionary<ResourceType, int> needs = new() { { resourceType, 1 } };
            Dictionary<ResourceType, int> availableResources = _planet.GetStoredResources();

            // Each pass handles one whole unit, whether or not it was available.
            while (quantity >= 1)
            {
                if (ResourceUtilities.HasResources(availableResources, needs))
                {
                    ResourceUtilities.RemoveResources(availableResources, needs);
                }
                else
                {
                    isSuccessful = false;
                }
                quantity--;
            }

            // Partial consumption
            if (quantity > 0)
            {
                // Only an existing entry can absorb the fraction. With an entry of 0.5 and a
                // quantity of 0.3, the entry becomes 0.8 and nothing more is taken.
                if (_currentConsumption.TryGetValue(resourceType, out float consumption))
                {
                    // Enough to construct
                    if (consumption + quantity >= 1)
                    {
                        quantity -= (1 - consumption);
                        _currentConsumption.Remove(resourceType);
                    }
                    // Not enough to construct
                    else
                    {
                        _currentConsumption[resourceType] += quantity;
                        quantity = 0;
                    }
                }
            }

            // No resources used and not finished, init this one
            if (quantity > 0)
            {
                // Any previous entry was either absent or removed just above, so Add cannot
                // collide.
                Assert.IsFalse(_currentConsumption.ContainsKey(resourceType));
                if (ResourceUtilities.HasResources(availableResources, needs))
                {
                    ResourceUtilities.RemoveResources(availableResources, needs);
                    _currentConsumption.Add(resourceType, quantity);
                }
                else
                {
                    // When storage is empty, the fraction is not recorded.
                    isSuccessful = false;
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// Order per frame: snapshot the level counts and fire appearance events, update need
        /// statuses, move one citizen in or out, then run consumption and progression. The last two
        /// use the snapshot taken before this frame's arrival or departure.
        /// </summary>
        public void Update()
        {
            Dictionary<int, int> oldPopulations = _populationInfo._populationLevels;
            // GetPopulations returns the _populationLevels field, so the info object keeps its own
            // copy of this frame's counts to compare against next frame.
            _populationInfo._populationLevels = new Dictionary<int, int>(GetPopulations());

            // Without a previous snapshot, no appearance events fire.
            if (oldPopulations != null)
            {
                // Check for missing population level inside the new (only positive value are kept, no need to verify that the value is positive)
                foreach (KeyValuePair<int, int> pair in _populationInfo._populationLevels)
                {
                    // A level fires when it is positive now but was absent or zero before. With
                    // old {0:3} and new {0:3, 1:2}, only level 1 fires. A level that drops to zero
                    // and comes back fires again.
                    if (pair.Value > 0 && (!oldPopulations.TryGetValue(pair.Key, out int count) || count <= 0))
                    {
                        _eventManager.TriggerEvent(new NewPopulationLevelAppearsEvent(pair.Key, _planet.GetPlanetReference()));
                    }
                }
            }


            PopulationUtilities.UpdateConsumptionNeedStatus(_planet, Time.deltaTime, _eventManager);

            // This limit is only recalculated by UpdateAvailablePopulationLimit, which here runs
            // on satisfaction events.
            int availablePopulationLimit = GetAvailablePopulationLimit();
            if (availablePopulationLimit < GetPopulationCount())
            {
                _populationStatus = PopulationVariationType.LOSING_POPULATION;
                _timeSinceLastInhabitantIncrease = 0;
                // Capping at the interval lets the equality check trigger exactly once, after
                // which the timer restarts from zero.
                _timeSinceLastInhabitantDecrease = Mathf.Min(_timeSinceLastInhabitantDecrease + Time.deltaTime, GameplayConfig.TIME_BETWEEN_HOUSE_INHABITANT_DECREASE);
                if (_timeSinceLastInhabitantDecrease >= GameplayConfig.TIME_BETWEEN_HOUSE_INHABITANT_DECREASE)
                {
                    _timeSinceLastInhabitantDecrease = 0;
                    // The oldest citizen leaves. Their house level indexes _populationLevels, so
                    // this citizen is expected to have a house.
                    CitizenData citizenLeaving = _population[0];
                    // Impact population level
                    _populationLevels[citizenLeaving._houseBuilding.GetHouseData()._houseLevel]--;
                    citizenLeaving._houseBuilding.RemoveInhabitant(citizenLeaving);
                    if (citizenLeaving._jobBuilding != null)
                    {
                        PopulationUtilities.FireWorker(citizenLeaving, citizenLeaving._jobBuilding.GetBuildingData());
                    }
                    _population.RemoveAt(0);
                    if (_unemployedCitizens.Contains(citizenLeaving))
                    {
                        _unemployedCitizens.Remove(citizenLeaving);
                    }
                    // Rehousing also refreshes employment after the departure.
                    UpdatePopulationHousing();
                }
            }
            else if (availablePopulationLimit > GetPopulationCount())
            {
                _populationStatus = PopulationVariationType.GAINING_POPULATION;
                _timeSinceLastInhabitantDecrease = 0;
                // Free slots are the limit minus the headcount, so more room shortens the wait
                // between arrivals.
                float timeBetweenHouseInhabitantIncrease = GetTimeBetweenHouseInhabitantIncrease(_availablePopulationLimit - GetPopulationCount());
                _timeSinceLastInhabitantIncrease = Mathf.Min(_timeSinceLastInhabitantIncrease + Time.deltaTime, timeBetweenHouseInhabitantIncrease);
                if (_timeSinceLastInhabitantIncrease >= timeBetweenHouseInhabitantIncrease)
                {
                    _timeSinceLastInhabitantIncrease = 0;
                    // The newcomer has no house or job yet and is counted at level 0 until housing
                    // assigns one.
                    CitizenData citizenArriving = new()
                    {
                        _arrivalDate = _gameManager.GetWorldTime(),
                    };
                    _population.Add(citizenArriving);
                    _unemployedCitizens.Add(citizenArriving);
                    // Impact population level, not impacted by missing house as it randomly assign it
                    _populationLevels[0]++;

                    // If no house can take the newcomer, UpdatePopulationHousing removes them
                    // again as homeless.
                    UpdatePopulationHousing();
                }
            }
            // No one arrived or left this frame
            else
            {
                _populationStatus = PopulationVariationType.GAINING_POPULATION;
                _timeSinceLastInhabitantDecrease = 0;
                _timeSinceLastInhabitantIncrease = 0;
            }

            // Uses the level snapshot from the start of this frame.
            PopulationUtilities.HandlePopulationConsumption(_planet, _populationInfo._populationLevels, _populationInfo._populationNeedDatas, Time.deltaTime);

            _populationInfo._progressionState.Update(_populationInfo._populationLevels, _gameManager, _resourceManager, _eventManager);
        }

        /// <summary>
        /// Interval = max(MIN, T / (max(slots, F) / F)), where F is the free-slot threshold. Up to
        /// F free slots the interval is T; beyond that it shrinks in proportion. With T = 10, F = 5
        /// and 20 slots, it is 10 / 4 = 2.5, unless MIN is larger.
        /// </summary>
        private float GetTimeBetweenHouseInhabitantIncrease(int houseFreeSlots)
        {
            return Mathf.Max(GameplayConfig.MIN_TIME_BETWEEN_HOUSE_INHABITANT_INCREASE,
                             GameplayConfig.TIME_BETWEEN_HOUSE_INHABITANT_INCREASE
                               / (((float)Mathf.Max(houseFreeSlots, GameplayConfig.FREE_HOUSE_SLOT_BEFORE_REDUCING_MIN_TIME_BETWEEN_HOUSE_INHABITANT_INCREASE))
                                  / GameplayConfig.FREE_HOUSE_SLOT_BEFORE_REDUCING_MIN_TIME_BETWEEN_HOUSE_INHABITANT_INCREASE));
        }

        //Getters
        public List<CitizenData> GetPopulation()
        {
            // The live list, not a copy; changes by callers affect this manager.
            return _population;
        }

        public int GetAvailablePopulationLimit()
        {
            return _availablePopulationLimit;
        }

        public PopulationInfo GetPopulationInfo()
        {
            return _populationInfo;
        }

        //Setters

        /*
         * Update the limit imposed by houses based on their needs satisfaction, and collect the unsatisfied needs
         * of houses that hold more inhabitants than their limit.
         */
        public void UpdateAvailablePopulationLimit()
        {
            // Initialise this frame values
            _availablePopulationLimit = 0;
            // Cleared first, so only houses that are over their limit this time contribute needs.
            _unsatisfiedResources.Clear();
            _unsatisfiedServices.Clear();

            // Houses needs limit
            // Whose housing data and services need data
            foreach (HouseComponent houseComponent in _planet.GetHouses())
            {
                HouseData houseData = houseComponent.GetHouseData();

                // Computed per house from the shared consumption needs, the house's own service
                // needs and its maximum inhabitant count.
                int populationLimit = PopulationUtilities.GetNeedBasedInhabitantLimit(_consumptionNeedDatas, houseData._serviceNeedDatas, houseData._maxInhabitantCount);
                // Only a house holding more inhabitants than its limit reports which resources and
                // services are missing.
                if (populationLimit < houseComponent.GetInhabitantCount())
                {
                    // Eventual population displacement, inform the player that some resources or services are missing
                    PopulationUtilities.GetUnsatisfiedNeeds(_consumptionNeedDatas, houseData._serviceNeedDatas, houseComponent.GetInhabitantCount(), _unsatisfiedResources, _unsatisfiedServices);
                }

                houseComponent.SetNeedBasedInhabitantLimit(populationLimit);
                // The planet-wide limit is the plain sum of every house's need-based limit.
                _availablePopulationLimit += populationLimit;
            }
        }

        public void UpdatePopulationEmployment()
        {
            PopulationUtilities.HandlePopulationEmployment(_population, _planet.GetBuildingDatas(), _unemployedCitizens);
        }

        /*
         * Assign citizen to a free building if they lack one after existing or being built
         *
         * Needs to be called any time a building get built or removed
         */
        public void UpdatePopulationHousing()
        {
            // Runs housing first; citizens it could not place remain with no house.
            PopulationUtilities.HandlePopulationHousing(_population, _planet.GetHouses(), _populationLevels);

            // Remove homeless after building something (most likely a house, but might be a workshop and the citizen doesn't have a house :/)
            if (_populationLevels.ContainsKey(0) && _populationLevels[0] > 0)
            {
                // Iterates backwards so RemoveAt does not shift unvisited citizens.
                for (int i = _population.Count - 1; i >= 0; --i)
                {
                    CitizenData citizenData = _population[i];
                    // Homeless citizen confirmed
                    if (citizenData._houseBuilding == null)
                    {
                        // Fire from job
                        if (citizenData._jobBuilding != null)
                        {
                            PopulationUtilities.FireWorker(citizenData, citizenData._jobBuilding.GetBuildingData());
                        }
                        _population.RemoveAt(i);
                        // Each removed homeless citizen was counted at level 0.
                        _populationLevels[0]--;
                    }
                }
            }

            // Employment runs after removals so only remaining citizens are placed.
            UpdatePopulationEmployment();
        }

        /// <summary>
        /// The save object holds references to this manager's live collections and progression
        /// state, not copies.
        /// </summary>
        public SaveData.PopulationSaveData Save()
        {
            SaveData.PopulationSaveData populationSaveData = new()
            {
                _availablePopulationLevel = _populationInfo._availablePopulationLevel,
                _planetProgressionState = _populationInfo._progressionState,
                _currentConsumption = _currentConsumption,

                //Outdated but to restore in given order
                _populationNeedDatas = _populationInfo._populationNeedDatas
            };

            // Save building reference instead of ID cause the ID can change on loading
            foreach (CitizenData citizenData in _population)
            {
                // A building always need to have a save ID
                citizenData._houseBuildingSaveId = citizenData._houseBuilding.GetComponent<BuildingComponent>().GetSaveId();
                // A citizen may not have a job
                if (citizenData._jobBuilding != null)
                {
                    // Jobs store the building's save id directly, while houses go through their
                    // BuildingComponent.
                    citizenData._jobBuildingSaveId = citizenData._jobBuilding.GetSaveId();
                }
                else
                {
                    // -1 marks no job; ReassignBuildingsAfterLoad only restores ids above -1.
                    citizenData._jobBuildingSaveId = -1;
                }
            }
            populationSaveData._population = _population;
            return populationSaveData;
        }

        //Need to be initialised before ReassignBuildingsAfterLoad
        public void Load(SaveData.PopulationSaveData populationSaveData)
        {
            // The progression state created in InitialiseDependencies must exist before this call.
            _populationInfo._progressionState.Load(populationSaveData._planetProgressionState);
            _populationInfo._availablePopulationLevel = populationSaveData._availablePopulationLevel;
            // Replaced entry by entry, because the dictionary field is readonly.
            _currentConsumption.Clear();
            foreach (KeyValuePair<ResourceType, float> pair in populationSaveData._currentConsumption)
            {
                _currentConsumption.Add(pair.Key, pair.Value);
            }

            // rebuild 'empty' needs from file data with proper order then restore values
            InitialisePopulationNeedsFromFileData();
            // Each freshly cloned need picks its saved values out of the saved list, so needs keep
            // the file-data order.
            foreach (PopulationNeedData populationNeedData in _populationInfo._populationNeedDatas)
            {
                populationNeedData.Load(populationSaveData._populationNeedDatas);
            }

            // Citizens' buildings are restored later by ReassignBuildingsAfterLoad, which needs
            // the building lookup.
            _population.Clear();
            if (populationSaveData._population != null)
            {
                _population.AddRange(populationSaveData._population);
                // Every loaded citizen starts as unemployed; ReassignBuildingsAfterLoad removes
                // those whose job is restored.
                _unemployedCitizens.AddRange(populationSaveData._population);
            }
        }

        /// <summary>
        /// Every citizen's house id, and any job id above -1, must be a key in the dictionary, or
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        public void ReassignBuildingsAfterLoad(Dictionary<long, BuildingComponent> buildingsBySaveId)
        {
            foreach (CitizenData citizenData in _population)
            {
                BuildingComponent houseBuilding = buildingsBySaveId[citizenData._houseBuildingSaveId];
                HouseComponent houseComponent = houseBuilding.GetComponent<HouseComponent>();
                int houseLevel = houseComponent.GetHouseData()._houseLevel;

                houseComponent.AddInhabitant(citizenData);
                // Levels not seen yet get a zero entry before counting.
                if (!_populationLevels.ContainsKey(houseLevel))
                {
                    _populationLevels.Add(houseLevel, 0);
                }
                _populationLevels[houseLevel] += 1;

                if (citizenData._jobBuildingSaveId > -1)
                {
                    BuildingComponent jobBuilding = buildingsBySaveId[citizenData._jobBuildingSaveId];
                    // Confirm that the building was not shutdown, was a worker but un-renumberabingfully fired from it
                    if (!jobBuilding.GetIsShutdown())
                    {
                        // Hires only when the citizen is not already linked to a job building.
                        if (citizenData._jobBuilding == null)
                        {
                            PopulationUtilities.HireWorker(citizenData, jobBuilding.GetBuildingData());
                        }
                        _unemployedCitizens.Remove(citizenData);
                    }
                    else
                    {
                        Debug.LogWarning($"Citizen {citizenData._arrivalDate} were employed in a shutdown building {jobBuilding.GetBuildingReference()} on {jobBuilding.GetCurrentPlanet().GetPlanetName()}");
                        // Pauses the Unity editor; the citizen stays in the unemployed list.
                        Debug.Break();
                    }
                }
            }
        }
    }
}
