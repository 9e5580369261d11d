/*
 * Tracks a global pollution level that rises with emissions from houses and other buildings and
 * falls with the planet's own dissipation plus pollution collectors. Per-building rates are kept
 * in two dictionaries, split by whether the building has a HouseComponent. Running totals are
 * updated on add, update and remove, while collector rates are summed on demand. Update turns the
 * net balance from GetPollutionVariation into a change of _pollutionValue, clamped between 0 and
 * GameplayConfig.MAX_POLLUTION_VALUE. GetCitizenHappinessValue maps that level to a factor.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using UnityEngine;

namespace Ixmezo.Managers
{
    public class PollutionManager
    {
        private float _pollutionValue = 0;
        private float _housesPollutionRate;
        private float _buildingsPollutionRate;
        private float _planetPollutionDissipationValue = 1000f;

        /// <summary>
        /// Stores rates per registered building. The running totals are kept equal to the sum of
        /// each dictionary, so rates must only change through these methods.
        /// </summary>
        private readonly Dictionary<BuildingComponent, float>          _pollutingBuildings = new Dictionary<BuildingComponent, float>();
        private readonly Dictionary<BuildingComponent, float>          _pollutingHouses    = new Dictionary<BuildingComponent, float>();
        private readonly Dictionary<PollutionCollectorComponent, float> _pollutionCollectors = new Dictionary<PollutionCollectorComponent, float>();
        
        public float GetBuildingsPollutionRate()
        {
            return _buildingsPollutionRate;
        }

        public float GetHousesPollutionRate()
        {
            return _housesPollutionRate;
        }

        public float GetScrubbersPollutionDissipationValue()
        {
            float result = 0f;
            foreach (var pair in _pollutionCollectors)
            {
                result += pair.Value;
            }

            return result;
        }

        public void AddPollutionRate(BuildingComponent pollutingBuilding, float pollutionRate)
        {
            // Whether a building is a house is decided on every call, so it must give the same
            // TryGetComponent answer for its add, updates and removal. Add throws if the building
            // is already registered.
            if(pollutingBuilding.TryGetComponent(out HouseComponent _))
            {
                _pollutingHouses.Add(pollutingBuilding, pollutionRate);
                _housesPollutionRate += pollutionRate;
            }
            else
            {
                _pollutingBuildings.Add(pollutingBuilding, pollutionRate);
                _buildingsPollutionRate += pollutionRate;
            }
        }
        
        public void UpdatePollutionRate(BuildingComponent pollutingBuilding, float pollutionRate)
        {
            if(pollutingBuilding.TryGetComponent(out HouseComponent _))
            {
                // The indexer throws if the building was never added, so an update needs a prior
                // AddPollutionRate.
                float oldValue = _pollutingHouses[pollutingBuilding];//Remove old
                _housesPollutionRate += (-oldValue + pollutionRate);//Save new
                _pollutingHouses[pollutingBuilding] = pollutionRate;
                return;
            }
            
            float oldValue2 = _pollutingBuildings[pollutingBuilding];//Remove old
            _buildingsPollutionRate += (-oldValue2 + pollutionRate);//Save new
            _pollutingBuildings[pollutingBuilding] = pollutionRate;
        }

        public void RemovePollutionRate(BuildingComponent pollutingBuilding)
        {
            if(pollutingBuilding.TryGetComponent(out HouseComponent _))
            {
                _housesPollutionRate -= _pollutingHouses[pollutingBuilding];
                _pollutingHouses.Remove(pollutingBuilding);
            }
            else
            {
                _buildingsPollutionRate -= _pollutingBuildings[pollutingBuilding];
                _pollutingBuildings.Remove(pollutingBuilding);
            }
        }

        public float GetPollutionVariation()
        {
            float result = GetBuildingsPollutionRate() + GetHousesPollutionRate();
            float pollutionTreesValue = GetPlanetPollutionDissipationValue() + GetScrubbersPollutionDissipationValue();
            // With dissipation above zero, the result is net emission relative to dissipation:
            // emissions of 1500 against dissipation of 1000 give 0.5, and emissions of 500 give
            // -0.5. With zero or negative dissipation, the raw emission sum is returned.
            if (pollutionTreesValue > 0)
            {
                result = (result - pollutionTreesValue) / pollutionTreesValue;
            }

            // Only growth is damped, by the share of headroom left below the maximum; at half the
            // maximum, 0.5 becomes 0.25. Reductions are not scaled.
            if (result > 0)
            {
                result *= (GameplayConfig.MAX_POLLUTION_VALUE - _pollutionValue) / GameplayConfig.MAX_POLLUTION_VALUE;
            }
            return result;
        }
        
        public void SetPollutionCleaningRate(PollutionCollectorComponent pollutionCollectorComponent, float cleanedPollution)
        {
            // The indexer also adds a collector that was not registered yet, unlike
            // AddPollutionCollector, which throws on a duplicate.
            _pollutionCollectors[pollutionCollectorComponent] = cleanedPollution;
        }

        public void AddPollutionCollector(PollutionCollectorComponent pollutionCollectorComponent)
        {
            // A new collector starts at a cleaning rate of 0 until SetPollutionCleaningRate gives
            // it one.
            _pollutionCollectors.Add(pollutionCollectorComponent, 0);
        }

        public void RemovePollutionCollector(PollutionCollectorComponent pollutionCollectorComponent)
        {
            _pollutionCollectors.Remove(pollutionCollectorComponent);
        }

        public void Update()
        {
            float pollution = GetPollutionVariation();
            // The variation is scaled by frame time and divided by 24 times
            // Config.GAME_HOUR_DURATION, spreading one unit of variation over 24 of those hours;
            // the result is then clamped.
            _pollutionValue = Mathf.Clamp(_pollutionValue + (pollution * Time.deltaTime / Config.GAME_HOUR_DURATION /24), 0, GameplayConfig.MAX_POLLUTION_VALUE);
        }

        public float GetPollutionValue()
        {
            return _pollutionValue;
        }

        public float GetPlanetPollutionDissipationValue()
        {
            return _planetPollutionDissipationValue;
        }

        public void AddPollution(float pollution)
        {
            // Not clamped here; the next Update pulls the value back into range.
            _pollutionValue += pollution;
        }

        public float GetCitizenHappinessValue()
        {
            // Gives 1 with no pollution and 0 at the maximum, for example 0.75 at a quarter of the
            // maximum.
            return 1 - (_pollutionValue / GameplayConfig.MAX_POLLUTION_VALUE);
        }
        
        public void IncreaseDissipationLevel()
        {
            _planetPollutionDissipationValue += 1;
        }
        
        public void DecreaseDissipationLevel()
        {
            _planetPollutionDissipationValue -= 1;
        }

        public void SetPollutionValue(float pollutionValue)
        {
            _pollutionValue = pollutionValue;
        }

        public void SetPlanetPollutionDissipationValue(int orphanTreesCount)
        {
            // Replaces the whole dissipation value, including the starting 1000, with the given
            // count; the increase and decrease methods then step it by 1.
            _planetPollutionDissipationValue = orphanTreesCount;
        }
    }
}
