/*
 * Runs a planet's population rules: moving citizens into houses, spreading workers over job
 * buildings, tracking whether needs are met, summing resource consumption, and keeping service
 * coverage tables current. Housing keeps houses with free room in buckets keyed by their current
 * inhabitant count and fills the emptiest one first, re-filing a house after each move; the room a
 * house offers comes from its need-based limit, which depends on need statuses. Employment first
 * sets a target worker count per building, then fires down and hires up to it through FireWorker
 * and HireWorker, which update both building data and building components. The service coverage
 * methods share one table from service type to each provider and the set of houses in its range,
 * changing provider sets and house links together on each build or destroy.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Enums;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Utilities
{
    public static class PopulationUtilities
    {
        #region Method

        /// <summary>
        /// Rehouses citizens in two passes over one bucket table: first every homeless citizen,
        /// then residents above their house's need-based limit, each moved into the emptiest house
        /// with room. populationStats counts citizens per level, with the homeless count under the
        /// integer value of PopulationLevel.HOMELESS and house levels as the other keys, and is
        /// updated in place on every move. Citizens who find no room stay where they were.
        /// </summary>
        public static void HandlePopulationHousing(List<CitizenData> citizens, List<HouseComponent> houses, Dictionary<int , int> populationStats)
        {
            // Out of Home
            List<CitizenData> outOfHomeInhabitants = new List<CitizenData>();
            for (int i = 0; i < citizens.Count; i++)
            {
                CitizenData citizenData = citizens[i];
                if (citizenData._houseBuilding == null)
                {
                    outOfHomeInhabitants.Add(citizenData);
                }
            }
            // The homeless entry must already exist and match this scan; a missing key makes the
            // indexer throw.
            Assert.AreEqual(populationStats[(int) PopulationLevel.HOMELESS], outOfHomeInhabitants.Count);
            
                
            // Scanning keys from 0 upward finds the emptiest house with room. maxInhabitantCount
            // stays -1 when no house has room, so both placement loops then run zero times.
            Dictionary<int, List<HouseComponent>> compatibleHouses = new Dictionary<int, List<HouseComponent>>();
            int maxInhabitantCount = -1;
            foreach (HouseComponent houseComponent in houses)
            {
                TryAddToSortedHouse(houseComponent, compatibleHouses, ref maxInhabitantCount);
                    
                // Gives every house level a zero entry so the later += on populationStats never
                // meets a missing key.
                int houseLevel = houseComponent.GetHouseData()._houseLevel;
                if (!populationStats.ContainsKey(houseLevel))
                {
                    populationStats.Add(houseLevel, 0);
                }
            }
            
            // Walks backwards so RemoveAt(j) only shifts entries already visited.
            for (int j = outOfHomeInhabitants.Count - 1 ; j >= 0; j--)
            {
                CitizenData outOfHomeInhabitant = outOfHomeInhabitants[j];

                // Scans the keys from 0 upward and stops at the first bucket that still holds a
                // house, so a bucket emptied earlier in this pass is skipped.
                for (int i = 0; i < maxInhabitantCount + 1; i++)
                {
                    if (compatibleHouses.TryGetValue(i, out List<HouseComponent> possibleHouses))
                    {
                        if (possibleHouses.Count > 0)
                        {
                            // Example: with buckets {0: [A], 2: [B]} the citizen goes to the empty
                            // house A before B is considered.
                            possibleHouses[0].AddInhabitant(outOfHomeInhabitant);
                            outOfHomeInhabitants.RemoveAt(j);
                            populationStats[(int) PopulationLevel.HOMELESS] -=  1;
                            int newHouseLevel = possibleHouses[0].GetHouseData()._houseLevel;
                            populationStats[newHouseLevel] += 1;

                            // Re-files the house under its inhabitant count as read after
                            // AddInhabitant, only if it still has room, and only then removes it
                            // from the bucket it came from, because the re-file reads
                            // possibleHouses[0]. A house filled to its limit drops out of the
                            // table.
                            TryAddToSortedHouse(possibleHouses[0], compatibleHouses, ref maxInhabitantCount);
                            possibleHouses.RemoveAt(0);
                            break;
                        }
                    }
                }
            }
            
            // In Home
            List<CitizenData> peopleTooMuchInHome = new List<CitizenData>();
            // Takes each house's excess residents from the end of its inhabitant list; a house at
            // or under its limit gives a non-positive count and adds no one.
            foreach (HouseComponent houseComponent in houses)
            {
                int peopleTooMuch = houseComponent.GetInhabitantCount() - houseComponent.GetNeedBasedInhabitantLimit();
                for (int i = 0; i < peopleTooMuch; i++)
                {
                    // Example: 5 inhabitants and a limit of 3 take indices 4 and 3.
                    peopleTooMuchInHome.Add(houseComponent.GetInhabitants()[houseComponent.GetInhabitantCount() - 1 - i]);
                }
            }
            
            // Uses the buckets as left by the homeless pass, so a house filled there is not
            // offered again; over-limit houses had no free room when the table was built and were
            // never filed as targets.
            for (int j = peopleTooMuchInHome.Count - 1 ; j >= 0; j--)
            {
                CitizenData peopleTooMuch = peopleTooMuchInHome[j];
                for (int i = 0 ; i < maxInhabitantCount + 1 ; i++)
                {
                    if (compatibleHouses.TryGetValue(i, out List<HouseComponent> possibleHouses))
                    {
                        if (possibleHouses.Count > 0)
                        {
                            // Read before the citizen is removed and re-added, so it names the
                            // source house.
                            int oldHouseLevel = peopleTooMuch._houseBuilding.GetHouseData()._houseLevel;
                            peopleTooMuch._houseBuilding.RemoveInhabitant(peopleTooMuch);
                            possibleHouses[0].AddInhabitant(peopleTooMuch);
                            peopleTooMuchInHome.RemoveAt(j);
                            populationStats[oldHouseLevel] -= 1;
                            int newHouseLevel = possibleHouses[0].GetHouseData()._houseLevel;
                            populationStats[newHouseLevel] += 1;

                            TryAddToSortedHouse(possibleHouses[0], compatibleHouses, ref maxInhabitantCount);
                            possibleHouses.RemoveAt(0);
                            break;
                        }
                    }
                }
            }

            Assert.AreEqual(populationStats[(int) PopulationLevel.HOMELESS], outOfHomeInhabitants.Count);
        }
        
        /// <summary>
        /// Files a house under its current inhabitant count when its need-based limit leaves room,
        /// and raises maxInhabitantCount to cover that key. Example: limit 4 with 1 inhabitant
        /// gives 3 free slots, so the house joins bucket 1; full or over-limit houses are left out.
        /// </summary>
        private static void TryAddToSortedHouse(HouseComponent houseComponent, Dictionary<int, List<HouseComponent>> sortedFreeHouses, ref int maxInhabitantCount)
        {
            int houseFreeSlotCount = houseComponent.GetNeedBasedInhabitantLimit() - houseComponent.GetInhabitantCount();
            if (houseFreeSlotCount > 0)
            {
                if (!sortedFreeHouses.TryGetValue(houseComponent.GetInhabitantCount(), out List<HouseComponent> houseList))
                {
                    houseList = new List<HouseComponent>();
                    sortedFreeHouses.Add(houseComponent.GetInhabitantCount(), houseList);
                }
                houseList.Add(houseComponent);
                maxInhabitantCount = Mathf.Max(maxInhabitantCount, houseComponent.GetInhabitantCount());
            }
        }

        /// <summary>
        /// Sets a target worker count per job building, then fires and hires to meet it; houses are
        /// skipped, and shut-down buildings or those with no slots lose all workers. Fired citizens
        /// are appended to the caller's unemployedCitizens and hires are taken from its end, so
        /// that list serves as the pool of free workers.
        /// </summary>
        public static void HandlePopulationEmployment(List<CitizenData> citizens, List<BuildingData> buildings, List<CitizenData> unemployedCitizens)
        {
            // Key n lists every open building with at least n slots, so a 3-slot building sits in
            // lists 1, 2 and 3; keys are first added in rising order.
            Dictionary<int, List<BuildingData>> sortedJobSlots = new Dictionary<int, List<BuildingData>>(); 
            Dictionary<BuildingData, int> totalWorkingSlots = new Dictionary<BuildingData, int>();
            
            foreach (BuildingData buildingData in buildings)
            {
                if (buildingData._type == BuildingType.HOUSE)
                {
                    continue;
                }
                
                int maxWorkerCount = buildingData._currentWorkerSlotCount;
                if (!buildingData._isShutdown && maxWorkerCount > 0)
                {
                    if (!totalWorkingSlots.ContainsKey(buildingData))
                    {
                        totalWorkingSlots.Add(buildingData, 0);
                    }
                    
                    for (int i = 0; i < maxWorkerCount; i++)
                    {
                        if (!sortedJobSlots.TryGetValue(i + 1, out List<BuildingData> workerCountBuildingList))
                        {
                            workerCountBuildingList = new List<BuildingData>();
                            sortedJobSlots.Add(i + 1, workerCountBuildingList);
                        }
                        workerCountBuildingList.Add(buildingData);
                    }
                }
                else
                {
                    // Backwards because FireWorker removes the worker from _workers.
                    for (int i = buildingData._workers.Count - 1; i >= 0 ; i--)
                    {
                        CitizenData worker = buildingData._workers[i];
                        unemployedCitizens.Add(worker);
                        FireWorker(worker, buildingData);
                    }
                }
            }

            // Hands out one slot per building per round until the total reaches the citizen count.
            // Example: 4 citizens, A with 3 slots and B with 2: round 1 gives A and B one each,
            // round 2 one more each, and A's third slot is not given. Round order follows the
            // order the dictionary yields its keys.
            int totalDispatchedSlots = 0;
            foreach (var jobSlotPair in sortedJobSlots)
            {
                var jobSlots = jobSlotPair.Value;
                foreach (var buildingData in jobSlots)
                {
                    if (totalDispatchedSlots < citizens.Count)
                    {
                        totalWorkingSlots[buildingData] += 1;
                        totalDispatchedSlots++;
                    }
                }
            }

            // All surplus workers are fired before any hiring, so those from one building can fill
            // another.
            foreach (var workingSlotPair in totalWorkingSlots)
            {
                while (workingSlotPair.Key._workers.Count > workingSlotPair.Value)
                {
                    CitizenData citizenData = workingSlotPair.Key._workers[workingSlotPair.Key._workers.Count - 1];
                    unemployedCitizens.Add(citizenData);
                    FireWorker(citizenData, workingSlotPair.Key);
                }
            }

            // Fills each building from the end of the unemployed list until its target is met or
            // the list is empty, so buildings reached later may stay short.
            foreach (var workingSlotPair in totalWorkingSlots)
            {
                while (workingSlotPair.Key._workers.Count < workingSlotPair.Value)
                {
                    if (unemployedCitizens.Count > 0 )
                    {
                        CitizenData unemployedCitizen = unemployedCitizens[unemployedCitizens.Count - 1];
                        unemployedCitizens.RemoveAt(unemployedCitizens.Count - 1);
                        HireWorker(unemployedCitizen, workingSlotPair.Key);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        
        /// <summary>
        /// Adds the worker to the building data and, when a scene component exists, sets the
        /// worker's job building and informs the component. A worker already in the list is not
        /// added again; a warning is logged and Debug.Break pauses the editor instead.
        /// </summary>
        public static void HireWorker(CitizenData worker, BuildingData building)
        {
            if (!building._workers.Contains(worker))
            {
                building._workers.Add(worker);
                if (building._buildingComponent != null)
                {
                    worker._jobBuilding = building._buildingComponent;
                    building._buildingComponent.HireWorker(worker);
                }
            }
            else
            {
                Debug.LogWarning($"Worker {worker._arrivalDate} is already working in {building._buildingComponent.name} building on {building._buildingComponent.GetCurrentPlanet()}");
                Debug.Break();
            }
        }

        /// <summary>
        /// _jobBuilding is cleared even if the worker was not in this building's list; the
        /// component is informed only when present.
        /// </summary>
        public static void FireWorker(CitizenData worker, BuildingData building)
        {
            worker._jobBuilding = null;
            building._workers.Remove(worker);
            if (building._buildingComponent != null)
            {
                building._buildingComponent.FireWorker(worker);
            }
        }

        /// <summary>
        /// Returns false when any service or consumption need at or below houseLevel is
        /// NOT_FULFILLED; higher-level needs are ignored, other statuses such as LOCKED never count
        /// against it, and empty lists give true. Example: houseLevel 1 with a NOT_FULFILLED
        /// level-2 need still returns true.
        /// </summary>
        public static bool AreNeedsFulfilled(List<ConsumptionNeedData> consumptionNeeds, List<ServiceNeedData> serviceNeeds, int houseLevel)
        {
            bool areNeedFulfilled = true;
            
            // Service Needs
            for (int i = 0; i < serviceNeeds.Count; i++)
            {
                PopulationNeedData serviceNeed = serviceNeeds[i];
                
                if (serviceNeed._populationLevel > houseLevel)
                {
                    continue;
                }
                
                if (serviceNeed._needStatus == NeedStatus.NOT_FULFILLED)
                {
                    areNeedFulfilled = false;
                }
            }
            
            // Consumption Needs
            for (int i = 0; i < consumptionNeeds.Count; i++)
            {
                PopulationNeedData consumptionNeed = consumptionNeeds[i];
                
                if (consumptionNeed._populationLevel > houseLevel)
                {
                    continue;
                }
                
                if (consumptionNeed._needStatus == NeedStatus.NOT_FULFILLED)
                {
                    areNeedFulfilled = false;
                }
            }

            return areNeedFulfilled;
        }
        
        /// <summary>
        /// Adds to the caller's sets the types of needs that are not FULFILLED, LOCKED included,
        /// once the inhabitant count reaches their _houseMaxFill. Example: a need with
        /// _houseMaxFill 3 is skipped for 2 inhabitants and reported at 3 or more. The sets are not
        /// cleared and ignore duplicates, so several houses can be gathered into one pair.
        /// </summary>
        public static void GetUnsatisfiedNeeds(List<ConsumptionNeedData> consumptionNeedDatas, List<ServiceNeedData> serviceNeedDatas, int inhabitantCount, HashSet<ResourceType> unsatisfiedResources, HashSet<ServiceType> unsatisfiedServices)
        {
            for (int i = 0 ; i < consumptionNeedDatas.Count ; i++)
            {
                ConsumptionNeedData consumptionNeedData = consumptionNeedDatas[i];

                if (consumptionNeedData._needStatus == NeedStatus.FULFILLED || inhabitantCount < consumptionNeedData._houseMaxFill)
                {
                    continue;
                }
                unsatisfiedResources.Add(consumptionNeedData._resourceType);
            }
            
            for (int i = 0 ; i < serviceNeedDatas.Count ; i++)
            {
                ServiceNeedData serviceNeedData = serviceNeedDatas[i];

                if (serviceNeedData._needStatus == NeedStatus.FULFILLED || inhabitantCount < serviceNeedData._houseMaxFill)
                {
                    continue;
                }
                unsatisfiedServices.Add(serviceNeedData._serviceType);
            }
        }
        
        /// <summary>
        /// Each FULFILLED need raises the allowance to its _houseMaxFill; each need in any other
        /// status caps the result one below its own _houseMaxFill, and the house maximum caps it
        /// too. Example: house maximum 5, fulfilled fills 2 and 4, an unfulfilled fill of 3: level
        /// 4, cap 2, result 2. With no fulfilled need the result is 0, and a negative cap is raised
        /// to 0, so the result is never negative.
        /// </summary>
        public static int GetNeedBasedInhabitantLimit(List<ConsumptionNeedData> consumptionNeedDatas, List<ServiceNeedData> serviceNeedDatas, int houseMaxInhabitantCount)
        {
            int level = 0;
            int fallbackMaxInhabitant = houseMaxInhabitantCount;
           
            for (int i = 0 ; i < consumptionNeedDatas.Count ; i++)
            {
                ConsumptionNeedData consumptionNeedData = consumptionNeedDatas[i];
                
                if (consumptionNeedData._needStatus != NeedStatus.FULFILLED)
                {
                    fallbackMaxInhabitant = Mathf.Min(fallbackMaxInhabitant, consumptionNeedData._houseMaxFill - 1);
                    continue;
                }
                
                level = Mathf.Max(level, consumptionNeedData._houseMaxFill);
            }
            
            for (int i = 0 ; i < serviceNeedDatas.Count ; i++)
            {
                PopulationNeedData serviceNeedData = serviceNeedDatas[i];
                
                if (serviceNeedData._needStatus != NeedStatus.FULFILLED)
                {
                    fallbackMaxInhabitant = Mathf.Min(fallbackMaxInhabitant, serviceNeedData._houseMaxFill - 1);
                   
                    continue;
                }
                level = Mathf.Max(level, serviceNeedData._houseMaxFill);
            }
            
            return Mathf.Min(level, Mathf.Max(0, fallbackMaxInhabitant));
        }

        #region About Consumption of resources for the population

        /// <summary>
        /// A need counts as met while ResourceUtilities.HasResources accepts a request for one unit
        /// of its resource and the player has not locked it. Events fire only when the status
        /// flips: two on a change to NOT_FULFILLED, one on a change to FULFILLED.
        /// </summary>
        public static void UpdateConsumptionNeedStatus(Planet planet, float timeStep, EventManager eventManager)
        {
            List<ConsumptionNeedData> consumptionNeedDatas = planet.GetPopulationManager().GetConsumptionNeeds();
            Dictionary<ResourceType, int> storedResources = planet.GetStoredResources();
            
            for (int i = 0 ; i < consumptionNeedDatas.Count ; i++)
            {
                ConsumptionNeedData consumptionNeedData = consumptionNeedDatas[i];
                
                if (consumptionNeedData._needStatus == NeedStatus.LOCKED)
                {
                    continue;
                }

                NeedStatus oldStatus = consumptionNeedData._needStatus;
                bool isNeedSatisfied =
                    ResourceUtilities.HasResources(storedResources,
                    new Dictionary<ResourceType, int> { { consumptionNeedData._resourceType , 1 } }) 
                    && !consumptionNeedData._isPlayerLocked;

                UpdateNeedSatisfaction(consumptionNeedData, isNeedSatisfied, timeStep, GameplayConfig.TIME_TO_REACH_FULFILLED_STATE, GameplayConfig.TIME_TO_REACH_NOT_FULFILLED_STATE);
                
                if (oldStatus != consumptionNeedData._needStatus)
                {
                    if (consumptionNeedData._needStatus == NeedStatus.NOT_FULFILLED)
                    {
                        eventManager.TriggerEvent(new NewUnsatisfiedConsumptionNeedEvent(consumptionNeedData._resourceType, planet));
                        eventManager.TriggerEvent(new NeedNotSatisfiedAnymoreEvent(consumptionNeedData._resourceType, consumptionNeedData._populationLevel, planet.GetPlanetName()));
                    }
                    else if(consumptionNeedData._needStatus == NeedStatus.FULFILLED)
                    {
                        eventManager.TriggerEvent(new NewSatisfiedConsumptionNeedEvent(consumptionNeedData._resourceType, planet));
                    }
                }
            }
        }
        /// <summary>
        /// Moves _needProgress toward 1 while met and toward 0 while not, changing status only at
        /// the ends, so between them the previous status holds and does not flip each tick.
        /// Example: timeStep 0.5 with a duration of 10 adds 0.05 per call, so 20 met calls take
        /// progress from 0 to 1 and set FULFILLED. Progress is clamped only at an end.
        /// </summary>
        public static void UpdateNeedSatisfaction(ConsumptionNeedData consumptionNeedData ,bool isNeedSatisfied, float timeStep, float timeToReachFulfilledState, float timeToReachNotFulfilledState)
        {
            if (consumptionNeedData._needStatus == NeedStatus.LOCKED)
            {
                return;
            }
            
            if (isNeedSatisfied)
            {
                // Satisfaction progress
                consumptionNeedData._needProgress += timeStep / timeToReachFulfilledState;
                // Change status
                if (consumptionNeedData._needProgress >= 1.0f )
                {
                    consumptionNeedData._needStatus = NeedStatus.FULFILLED;
                    consumptionNeedData._needProgress = 1.0f;
                }
            }
            else
            {
                // Dissatisfaction progress
                consumptionNeedData._needProgress -= timeStep / timeToReachNotFulfilledState;
                // Change status
                if (consumptionNeedData._needProgress <= 0.0f )
                {
                    consumptionNeedData._needStatus = NeedStatus.NOT_FULFILLED;
                    consumptionNeedData._needProgress = 0.0f;
                }
            }
        }
        
        /// <summary>
        /// For each unlocked consumption need, every (level, rate) pair in _consumptionSpeed is
        /// multiplied by that level's population and summed per resource. Example: rates {1: 0.5,
        /// 2: 1.0} and populations {1: 10, 2: 4} give 5 + 4 = 9. Service needs fail the cast, needs
        /// sharing a resource add into one entry, levels without a population entry add nothing,
        /// and null populations give an empty result.
        /// </summary>
        public static Dictionary<ResourceType, float> GetPopulationConsumption(Dictionary<int, int> populations, List<PopulationNeedData> populationNeedDatas)
        {
            Dictionary<ResourceType, float> populationConsumption = new Dictionary<ResourceType, float>();
            if (populations != null)
            {
                foreach (PopulationNeedData populationNeedData in populationNeedDatas)
                {
                    if (populationNeedData._needStatus == NeedStatus.LOCKED)
                    {
                        continue;
                    }
                    
                    ConsumptionNeedData consumptionNeedData = populationNeedData as ConsumptionNeedData;
                    if (consumptionNeedData != null)
                    {
                        // Player-locked needs still get an entry, left at 0.
                        if (!populationConsumption.ContainsKey(consumptionNeedData._resourceType))
                        {
                            populationConsumption.Add(consumptionNeedData._resourceType, 0);
                        }

                        if (!consumptionNeedData._isPlayerLocked)
                        {
                            foreach (var pair in consumptionNeedData._consumptionSpeed)
                            {
                                if (populations.TryGetValue(pair.Key, out int populationSize))
                                {
                                    populationConsumption[consumptionNeedData._resourceType] += pair.Value * populationSize;
                                }
                            }
                        }
                    }
                }
            }
            return populationConsumption;
        }
        /// <summary>
        /// Example: a total of 9 with timeStep 0.5 and malus 1.2 consumes 5.4; zero totals are
        /// still passed to Consume.
        /// </summary>
        public static void HandlePopulationConsumption(Planet planet, Dictionary<int , int> populations, List<PopulationNeedData> populationNeedDatas, float timeStep)
        {
            Dictionary<ResourceType, float> populationConsumption = GetPopulationConsumption(populations, populationNeedDatas);

            foreach (var resourceToConsumption in populationConsumption)
            {
                planet.GetPopulationManager().Consume(resourceToConsumption.Key,resourceToConsumption.Value * timeStep * planet.GetCitizenConsumptionMalus());
            }
        }

        #endregion

        /// <summary>
        /// A service need is cloned into the house's own list when its service type is missing
        /// there, giving each house its own copy; a consumption need is added to the planet's
        /// consumption list when its resource type is missing, as the same object rather than a
        /// clone.
        /// </summary>
        public static void UpdateNeeds(ref HouseData houseData ,List<PopulationNeedData> populationNeedDatas, Planet currentPlanet)
        {
            foreach (var need in populationNeedDatas)
            {
                if (need is ServiceNeedData service)
                {
                    bool doesHouseCopyContainServiceType = false;
                        
                    foreach (var serviceNeedData in houseData._serviceNeedDatas)
                    {
                        Assert.IsNotNull(serviceNeedData);
                            
                        if (serviceNeedData._serviceType == service._serviceType)
                        {
                            doesHouseCopyContainServiceType = true;
                            break;
                        }
                    }
                
                    if (!doesHouseCopyContainServiceType)
                    {
                        ServiceNeedData serviceNeedDataCopy = need.Clone() as ServiceNeedData;
                        houseData._serviceNeedDatas.Add(serviceNeedDataCopy);
                    }
                }
                else
                {
                    ConsumptionNeedData consumption = need as ConsumptionNeedData;
                    List<ConsumptionNeedData> consumptionNeedDatas = currentPlanet.GetPopulationManager().GetConsumptionNeeds();
                    bool doesConsumptionContainsThisResource = false;
                    foreach (ConsumptionNeedData thisConsumptionNeedData in consumptionNeedDatas)
                    {
                        if (thisConsumptionNeedData._resourceType == consumption._resourceType)
                        {
                            doesConsumptionContainsThisResource = true;
                        }
                    }

                    if (!doesConsumptionContainsThisResource)
                    {
                        consumptionNeedDatas.Add(consumption);
                    }
                }
            }
        }
        
        /// <summary>
        /// Links a new house to every provider of any service type whose range reaches it, adding
        /// the house to the provider's set and the provider to the house. Distances compare both
        /// transforms' localPosition, and a distance equal to the range counts as within.
        /// </summary>
        public static void UpdateNewHouseInServiceProvidersMaxRange(Dictionary<ServiceType, List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>>> housesInServiceProvidersMaxRangeByServiceType, HouseComponent builtHouse)
        {
            foreach (var pair in housesInServiceProvidersMaxRangeByServiceType)
            {
                var serviceProviderComponentToHousesWithinRangeList = pair.Value;
                
                foreach (var serviceProviderToHousesWithinRange in serviceProviderComponentToHousesWithinRangeList)
                {
                    ServiceProviderComponent currentServiceProviderComponent = serviceProviderToHousesWithinRange.Item1;
                    float maxServiceRange = currentServiceProviderComponent.GetMaxServiceRange();
                    Vector3 serviceProviderPosition = currentServiceProviderComponent.transform.localPosition;
                    bool isWithinRange = Vector3.Distance(builtHouse.transform.localPosition, serviceProviderPosition) <= maxServiceRange;
                    if (isWithinRange)
                    {
                        serviceProviderToHousesWithinRange.Item2.Add(builtHouse);
                        builtHouse.AddServiceProvider(currentServiceProviderComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the type's list if needed, then links the provider both ways with each house in
        /// range. The tuple is stored before the scan and holds the same set the scan fills, so the
        /// table sees every match.
        /// </summary>
        public static void UpdateHousesInNewServiceProvidersMaxRange(Dictionary<ServiceType, List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>>> housesInServiceProvidersMaxRangeByServiceType, ServiceProviderComponent builtServiceProvider, List<HouseComponent> houseComponents)
        {
            if (!housesInServiceProvidersMaxRangeByServiceType.TryGetValue(builtServiceProvider.GetServiceType(), out List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>> serviceProviders))
            {
                serviceProviders = new List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>>();
                housesInServiceProvidersMaxRangeByServiceType.Add(builtServiceProvider.GetServiceType(), serviceProviders);
            }

            float maxServiceRange = builtServiceProvider.GetMaxServiceRange();
            Vector3 serviceProviderPosition = builtServiceProvider.transform.localPosition;

            HashSet<HouseComponent> housesWithinNewServiceProviderMaxRange = new HashSet<HouseComponent>();
            serviceProviders.Add(new Tuple<ServiceProviderComponent, HashSet<HouseComponent>>(builtServiceProvider, housesWithinNewServiceProviderMaxRange));

            foreach (HouseComponent houseComponent in houseComponents)
            {
                bool isWithinRange = Vector3.Distance(houseComponent.transform.localPosition, serviceProviderPosition) <= maxServiceRange;
                if (isWithinRange)
                {
                    housesWithinNewServiceProviderMaxRange.Add(houseComponent);
                    houseComponent.AddServiceProvider(builtServiceProvider);
                }
            }
        }

        /// <summary>
        /// Only provider sets change; the providers stored on the destroyed house are left as they
        /// are.
        /// </summary>
        public static void UpdateHousesInServiceProvidersMaxRangeOnHouseDestroyed(Dictionary<ServiceType, List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>>> housesInServiceProvidersMaxRangeByServiceType, HouseComponent destroyedHouse)
        {
            foreach (var pair in housesInServiceProvidersMaxRangeByServiceType)
            {
                var serviceProviderComponentToHousesWithinRangeList = pair.Value;
                
                foreach (var serviceProviderToHousesWithinRange in serviceProviderComponentToHousesWithinRangeList)
                {
                    if (serviceProviderToHousesWithinRange.Item2.Contains(destroyedHouse))
                    {
                        serviceProviderToHousesWithinRange.Item2.Remove(destroyedHouse);
                    }
                }
            }
        }

        /// <summary>
        /// The indexer throws if the provider's service type was never registered. Every tuple for
        /// this provider is removed, each house in its set is told to drop it, and the backwards
        /// loop keeps RemoveAt from skipping entries.
        /// </summary>
        public static void UpdateHousesInServiceProvidersMaxRangeOnServiceProviderDestroyed(Dictionary<ServiceType, List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>>> housesInServiceProvidersMaxRangeByServiceType, ServiceProviderComponent destroyedServiceProvider)
        {
            List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>> serviceProviderComponents = housesInServiceProvidersMaxRangeByServiceType[destroyedServiceProvider.GetServiceType()];

            for (int i = serviceProviderComponents.Count - 1; i >= 0; i--)
            {
                Tuple<ServiceProviderComponent, HashSet<HouseComponent>> tuple = serviceProviderComponents[i];
                if (tuple.Item1 == destroyedServiceProvider)
                {
                    foreach (HouseComponent houseComponent in tuple.Item2)
                    {
                        houseComponent.RemoveServiceProvider(destroyedServiceProvider);
                    }
                    serviceProviderComponents.RemoveAt(i);
                }
            }
        }
        #endregion
    }
}
