/*
 * Static helpers that share no state: comparison functions that order save metadata latest first,
 * buildings by their order id and version strings by their numeric parts; a converter from elapsed
 * game seconds to a year, day and hour plus a localized rendering of that result; a raycast that
 * snaps a transform onto a planet's surface; a nearest-building search; worker-based efficiency
 * and its mapping to a color; and a progression step that checks the head of a locked-condition
 * queue against population counts, fires the matching unlock event and moves that condition to the
 * unlocked queue.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ixmezo;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Localization;
using static UnityEngine.Localization.SmartFormat.Smart;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using System.Linq;
using UnityEngine.Assertions;

namespace Ixmezo.Utilities
{
    public static class MiscUtilities
    {
        // A wrapper to compare Ixmezo.SaveMetaData objects by comparing their date & time.
        public static int CompareSaveData(SaveMetaData leftData, SaveMetaData rightData)
        {
            // rightData is compared against leftData, the reverse of ascending order, so a sort
            // using this comparison puts the most recent save first.
            return rightData._saveDateTime.CompareTo(leftData._saveDateTime);
        }

        public static int GetSpeedFromIndex(int speedIndex)
        {
            // The speed is the square of the index: 0→0, 1→1, 2→4, 3→9. A negative index gives the
            // same result as its positive counterpart.
            int speed = speedIndex * speedIndex;
            return speed;
        }

        /// <summary>
        /// Returns true only when the queue has at least one entry and every entry equals the
        /// first; an empty queue returns false. The queue is only read through Peek and
        /// enumeration, never modified.
        /// </summary>
        public static bool IsConstant(Queue<bool> boolHistory)
        {
            bool constant = false;
            
            if(boolHistory.Count > 0)
            {
                bool firstBoolInHistory = boolHistory.Peek();
                constant = true;
                foreach(bool historyBool in boolHistory)
                {
                    if (historyBool != firstBoolInHistory)
                    {
                        constant = false;
                        break;
                    }
                }
            }
            
            return constant;
        }

        /// <summary>
        /// Cast a Ray out from the given entity on the direction of the planet until it hits a collider.
        /// When it hits, position the entity's transform at this location.
        /// </summary>
        /// <param name="transform">The transform of the entity.</param>
        /// <param name="planetPosition">The position of the planet center.</param>
        /// <param name="planetRadius">The size of the planet.</param>
        public static void GroundEntity(Transform transform, Vector3 planetPosition, float planetRadius)
        {
            // Unit vector from the entity toward the planet center; the ray below reuses it for
            // both its start point and its direction.
            Vector3 entityToPlanet = (planetPosition - transform.position).normalized;
            
            // The cast starts just outside the planet surface, on the entity's side, and goes toward the planet center.
            Ray groundEntityRay = new Ray(planetPosition - entityToPlanet * (planetRadius + 1.0f), entityToPlanet);
            // Editor-only visual aid that draws a one-unit line from the ray origin.
            Debug.DrawRay(groundEntityRay.origin, groundEntityRay.direction, Color.red);

            // Cast the Ray.
            if (Physics.Raycast(groundEntityRay, out RaycastHit hitInfo))
            {
                // Move the entity and rotate it to match the collised surface.
                transform.position = hitInfo.point;
                // Raycast takes the first collider of any layer along the ray, as no layer mask is
                // passed. Setting up aligns the entity's local up axis with the surface normal.
                // When nothing is hit, position and rotation stay unchanged.
                transform.up = hitInfo.normal;
            }
        }

        /// <summary>
        /// Compare the distance of all buildings of a given type to the given position and return
        /// the nearest building.
        /// </summary>
        /// <typeparam name="TYPE_BUILDING_COMPONENT">Any type derived from MonoBehaviour.</typeparam>
        /// <param name="localPosition">The position to compare all buildings to.</param>
        /// <param name="buildings">The list of buildings to compare.</param>
        public static TYPE_BUILDING_COMPONENT GetNearestBuilding<TYPE_BUILDING_COMPONENT>(Vector3 localPosition, List<TYPE_BUILDING_COMPONENT> buildings) where TYPE_BUILDING_COMPONENT : MonoBehaviour
        {
            // Stays null when the list is empty, so callers receive null in that case.
            TYPE_BUILDING_COMPONENT nearestBuilding = default(TYPE_BUILDING_COMPONENT);
            float nearestDistance = float.PositiveInfinity;
            foreach (TYPE_BUILDING_COMPONENT building in buildings)
            {
                // Distance uses each building's localPosition, so the given position must be in
                // the same parent space as the buildings for the result to mean anything.
                float currentDistance = Vector3.Distance(localPosition, building.transform.localPosition);

                // Strict less-than keeps the earliest building in list order when two are equally
                // near.
                if (currentDistance < nearestDistance)
                {
                    nearestBuilding = building;
                    nearestDistance = currentDistance;
                }
            }

            return nearestBuilding;
        }

        public static TYPE_BUILDING_COMPONENT GetNearestBuilding<TYPE_BUILDING_COMPONENT>(Transform entityTransform, List<TYPE_BUILDING_COMPONENT> buildings) where TYPE_BUILDING_COMPONENT : MonoBehaviour
        {
            // Passes the entity's local position, so the entity and the buildings need a shared
            // parent for the distances to be comparable.
            return GetNearestBuilding(entityTransform.localPosition, buildings);
        }

        public static WorldTime GetWorldTime(float gameTimeInSeconds)
        {
            // Worked example: 9000 game hours gives day floor(9000/24)=375, year floor(375/365)=1,
            // hour 9000%24=0, and the day wraps below to 375%365=10.
            float gameTimeInHours = gameTimeInSeconds / Config.GAME_HOUR_DURATION;
            
            int gameDay = Mathf.FloorToInt(gameTimeInHours / 24.0f);
            int gameYear = Mathf.FloorToInt(gameDay / 365.0f);
            
            int gameHour = Mathf.FloorToInt(gameTimeInHours % 24.0f);

            // Wraps the day count into the current year, giving a 0-based day from 0 to 364; the
            // year was taken from the unwrapped count above.
            gameDay = Mathf.FloorToInt(gameDay % 365);

            return new WorldTime
            {
                _year = gameYear,
                _day = gameDay,
                _hour = gameHour
            };
        }

        public static LocalizedString GetLocalisedWorldTime(WorldTime worldTime)
        {

            // Uses the DATE_FORMAT entry of the UI text table, whose smart format can refer to the
            // three variables added below by their names _year, _day and _hour.
            LocalizedString localisedWorldTime = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "DATE_FORMAT");
            // Values are copied into IntVariable instances now, so later changes to worldTime do
            // not update the returned string.
            localisedWorldTime.Add("_year", new IntVariable{Value = worldTime._year});
            localisedWorldTime.Add("_day", new IntVariable{Value = worldTime._day});
            localisedWorldTime.Add("_hour", new IntVariable{Value = worldTime._hour});
            return localisedWorldTime;
        }

        public static int CompareBuilding(BuildingComponent leftBuildingComponent, BuildingComponent rightBuildingComponent)
        {
            // Subtraction orders buildings by ascending order id: ids 3 and 7 give -4, so the
            // first building sorts before the second.
            return leftBuildingComponent.GetBuildingOrderId() - rightBuildingComponent.GetBuildingOrderId();
        }

        public static Color GetEfficiencyColor(Color negativeColor, Color medianColor, Color positiveColor, float buildingEfficiency)
        {
            Color efficiencyColor = medianColor;
            // Two linear blends meet at 0.5: efficiency 0 gives negativeColor, 0.25 a half mix of
            // negative and median, 0.5 medianColor, 0.75 a half mix of median and positive, and 1
            // positiveColor. Color.Lerp clamps its factor, so values outside 0..1 give the end
            // colors.
            if (buildingEfficiency < 0.5f)
            {
                efficiencyColor = Color.Lerp(negativeColor, medianColor, buildingEfficiency * 2);
            }
            else
            {
                efficiencyColor = Color.Lerp(medianColor, positiveColor, (buildingEfficiency - 0.5f) * 2);
            }

            return efficiencyColor;
        }

        // Check progress conditions and unlock next game features
        public static void ProcessUnlockConditions(string planetReference,
                                            ProgressionState progressionState,
                                            Dictionary<int, int> empirePopulation,
                                            GameManager gameManager,
                                            ResourceManager resourceManager,
                                            EventManager eventManager)
        {
            // Peek requires a non-empty queue. Only the head condition is examined on each call,
            // so conditions unlock strictly in queue order and a later one waits until the head is
            // met.
            UnlockCondition unlockCondition = progressionState._lockedConditions.Peek();

            int popCount;

            // A population level absent from the dictionary stops processing, except a level-1
            // condition requiring 0 people; then popCount is left at 0, which passes the count
            // check below.
            if(!empirePopulation.TryGetValue(unlockCondition._populationLevel, out popCount)
                && !(unlockCondition._populationLevel == 1 && unlockCondition._populationCount == 0))
                //we need this for the "first launch" scenario, person levels would be empty
            {
                return;
            }

            // For example, a condition needing 50 people at level 2 waits while that level holds
            // 49.
            if(popCount < unlockCondition._populationCount)
            {
                return;
            }

            switch (unlockCondition._unlockedFeature)
            {
                case UnlockType.UNLOCK_BUILDING:
                {
                    string buildingReference = unlockCondition._buildingReferenceParameter;
                    
                    // An event is fired for every prefab whose reference matches, so duplicate
                    // prefabs fire several events and no match fires none; the condition is still
                    // moved to the unlocked queue below either way.
                    foreach(BuildingComponent buildingComponent in resourceManager._buildingPrefabs)
                    {
                        string prefabBuildingReference = buildingComponent.GetBuildingReference();
                        if (prefabBuildingReference == buildingReference)
                        {
                            eventManager.TriggerEvent<UnlockBuildingEvent>(new UnlockBuildingEvent(planetReference, prefabBuildingReference));
                        }
                    }
                    break;
                }
                case UnlockType.UNLOCK_NEXT_POPULATION_LEVEL:
                {
                    // Unlocks the level directly above the one whose population satisfied the
                    // condition.
                    eventManager.TriggerEvent<UnlockPopulationLevelEvent>(new UnlockPopulationLevelEvent(planetReference, unlockCondition._populationLevel + 1));
                    break;  
                }
                case UnlockType.UNLOCK_POPULATION_NEED:
                {
                    // The need name is tried as a ResourceType first; the assertion flags a name
                    // that would also parse as a ServiceType, since that one could never be
                    // reached.
                    if (System.Enum.TryParse(unlockCondition._needTypeParameter, out ResourceType resourceType))
                    {
                        Assert.IsFalse(System.Enum.TryParse(unlockCondition._needTypeParameter, out ServiceType _), "_needTypeParameter is both a ResourceType and a ServiceType");
                        eventManager.TriggerEvent<UnlockPopulationNeedEvent>(
                            new UnlockPopulationNeedEvent(planetReference, new ConsumptionNeedData{ _resourceType = resourceType }, unlockCondition._populationLevel));
                    }
                    else if (System.Enum.TryParse(unlockCondition._needTypeParameter, out ServiceType serviceType))
                    {
                        eventManager.TriggerEvent<UnlockPopulationNeedEvent>(
                            new UnlockPopulationNeedEvent(planetReference, new ServiceNeedData{ _serviceType = serviceType }, unlockCondition._populationLevel));
                    }
                    else
                    {
                        // An unknown name is only logged; control still reaches the dequeue below,
                        // so the condition is marked unlocked without any event.
                        Debug.LogError(unlockCondition._needTypeParameter + " is not a known Need!");
                    }
                    break;
                }
                case UnlockType.DISPLAY_HELP_SCREEN:
                {
                    // The localisation key of the help screen content is handed to the game
                    // manager.
                    gameManager.UnlockTutorial(unlockCondition._helpScreenContentLocalisationKey);
                    break;    
                }
            }

            // Runs after every switch outcome, including unit types with no case, so the head is
            // consumed once its population requirement is met.
            progressionState._lockedConditions.Dequeue();
            progressionState._unlockedConditions.Enqueue(unlockCondition);

        }

        public static float ComputeBuildingEfficiency(int currentWorkerCount, int maxWorkerCount)
        {
            float buildingLocalEfficiency = 1.0f;
            
            // With no worker slots (maxWorkerCount of zero or less), the building counts as fully
            // efficient at 1.0.
            if (maxWorkerCount > 0) 
            {
                // Squaring lowers partial staffing: 3 of 4 workers gives 0.75, then 0.5625. A
                // count above the maximum gives a value above 1.
                buildingLocalEfficiency = currentWorkerCount / (float) maxWorkerCount;
                
                // We could use a animation curve but as the only goal is to make bigger workforce less valuable than it should, we just use a squared value
                buildingLocalEfficiency *= buildingLocalEfficiency;
            }

            return buildingLocalEfficiency;
        }

        public static int CompareVersionNumber(string leftVersion, string rightVersion)
        {
            // Expects a "v" followed by three numeric parts and an optional fourth hotfix part,
            // e.g. v1.4.2 or v1.4.2.3. Match finds the first occurrence anywhere in the string; if
            // there is none, the groups are empty and int.Parse throws.
            Regex versionRegex = new Regex(@"v(?<major>[\d]+).(?<minor>[\d]+).(?<revision>[\d]+)(.(?<hotfix>[\d]+))?");
            Match leftMatch = versionRegex.Match(leftVersion);
            Match rightMatch = versionRegex.Match(rightVersion);


            int leftMajor = int.Parse(leftMatch.Groups["major"].Value);
            int rightMajor = int.Parse(rightMatch.Groups["major"].Value);

            // Only the sign matters. Later parts are compared only while all earlier parts are
            // equal, so v2.0.0 against v1.9.9 returns 1 from the major part alone.
            int compare = leftMajor - rightMajor;

            if (compare == 0)
            {
                int leftMinor = int.Parse(leftMatch.Groups["minor"].Value);
                int rightMinor = int.Parse(rightMatch.Groups["minor"].Value);

                compare = leftMinor - rightMinor;

                if(compare == 0)
                {
                    int leftRevision = int.Parse(leftMatch.Groups["revision"].Value);
                    int rightRevision = int.Parse(rightMatch.Groups["revision"].Value);

                    compare = leftRevision - rightRevision;

                    if(compare == 0)
                    {
                        int leftHotfix = 0;
                        Group leftHotfixGroup = leftMatch.Groups["hotfix"];
                        if (leftHotfixGroup.Success)
                        {
                            leftHotfix = int.Parse(leftHotfixGroup.Value);
                        }

                        int rightHotfix = 0;
                        Group rightHotfixGroup = rightMatch.Groups["hotfix"];
                        if (rightHotfixGroup.Success)
                        {
                            rightHotfix = int.Parse(rightHotfixGroup.Value);
                        }

                        compare = leftHotfix - rightHotfix;
                    }
                }
            }

            return compare;
        }
    }
}
