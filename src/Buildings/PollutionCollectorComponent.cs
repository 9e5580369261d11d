using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo.Buildings
{
    /// <summary>
    /// Cleans the planet's pollution while the building runs, at a rate scaled by the building's
    /// efficiency. It registers itself with the planet's PollutionManager when the building starts
    /// and leaves it when the building stops (a demolition stops it first).
    /// </summary>
    [RequireComponent(typeof(BuildingComponent))]
    public class PollutionCollectorComponent : MonoBehaviour
    {
        private BuildingComponent _buildingComponent;
        private float _pollutionCleaningRate;

        /// <summary>
        /// The manager this collector is registered with; null while the building is not running.
        /// </summary>
        private PollutionManager _pollutionManager;

        private void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _buildingComponent.onBuildingStarted += OnBuildingStarted;
            _buildingComponent.onBuildingStopped += OnBuildingStopped;
        }

        /// <summary>
        /// Column 12 holds the pollution rate, negative for a collector: its opposite is the rate
        /// cleaned at full efficiency. An empty column cleans nothing.
        /// </summary>
        public void InitialiseData(string[] buildingDataColumn)
        {
            string pollutionRate = buildingDataColumn[(int) BuildingDataColumnType.POLLUTION];
            _pollutionCleaningRate = string.IsNullOrEmpty(pollutionRate) ? 0f : -float.Parse(pollutionRate);
        }

        /// <summary>
        /// Efficiency changes after the hire and fire events, so the rate given to the manager is
        /// refreshed every frame.
        /// </summary>
        private void Update()
        {
            if (_pollutionManager != null)
            {
                _pollutionManager.SetPollutionCleaningRate(this, GetPollutionCleaningRate());
            }
        }

        private void OnDestroy()
        {
            OnBuildingStopped();
        }

        public float GetPollutionCleaningRate()
        {
            return _pollutionCleaningRate * _buildingComponent.GetBuildingEfficiency();
        }

        private void OnBuildingStarted()
        {
            if (_pollutionManager == null)
            {
                _pollutionManager = _buildingComponent.GetCurrentPlanet().GetPollutionManager();
                _pollutionManager.AddPollutionCollector(this);
                _pollutionManager.SetPollutionCleaningRate(this, GetPollutionCleaningRate());
            }
        }

        private void OnBuildingStopped()
        {
            if (_pollutionManager != null)
            {
                _pollutionManager.RemovePollutionCollector(this);
                _pollutionManager = null;
            }
        }
    }
}
