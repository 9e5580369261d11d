/*
 * Swaps a building's visuals and stats between the levels of an upgrade chain.
 * InitialiseDependencies walks the chain once from the building's prefab through
 * GetBuildingUpgrade and stores each level's prefab and render node so that level n sits at index
 * n - 1. SetCurrentLevel, which Load also uses, replaces the current render with a copy of that
 * level's render under the original dock, passes the level's worker slots and pollution rate to
 * BuildingComponent.Upgrade, and updates the house level or planet pollution. The chain must be
 * built before SetCurrentLevel or GetBuildingUpgrade is called.
 */
using Ixmezo.Managers;
using Ixmezo.Types;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Buildings
{
    public class UpgradableComponent : MonoBehaviour
    {
        readonly List<BuildingRendererComponent> _upgradeRenders = new List<BuildingRendererComponent>();
        readonly List<BuildingComponent> _upgrades = new List<BuildingComponent>();

        Transform _renderDock;
        BuildingRendererComponent _currentRender;
        /// <summary>
        /// Levels are 1-based, so level 1 maps to index 0 of both lists.
        /// </summary>
        int _currentLevel = 1;
        /// <summary>
        /// Not derived from the chain length: it holds whatever SetMaxLevel last set, and 0 until
        /// then.
        /// </summary>
        int _maxLevel;

        BuildingComponent _buildingComponent;

        void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _currentRender = _buildingComponent.GetRenderNode();
            // The dock is the parent of the initial render, and every later render is instantiated
            // under it.
            _renderDock = _currentRender.transform.parent;
        }

        public void InitialiseDependencies(ResourceManager resourceManager)
        {
            // The lists are filled once, so later calls keep the chain that already exists.
            if (_upgrades.Count == 0 || _upgradeRenders.Count == 0)
            {
                BuildingComponent nextUpgrade = resourceManager.GetBuildingPrefab(_buildingComponent.GetBuildingReference());
                // The starting building must not itself be an upgrade, so that the walk begins at
                // level 1.
                Assert.IsFalse(_buildingComponent.GetIsUpgrade());
                do
                {
                    _upgradeRenders.Add(nextUpgrade.GetRenderNode());
                    _upgrades.Add(nextUpgrade);

                    nextUpgrade = nextUpgrade.GetBuildingUpgrade();
                }
                while (nextUpgrade != null);
            }

        }

        public void SetCurrentLevel(int level)
        {
            _currentLevel = level;

            if (_currentRender != null)
            {
                // Destroy only takes effect at the end of the frame, so the old render is also
                // detached at once and the dock then holds only the new one.
                Destroy(_currentRender.gameObject);
                _currentRender.transform.SetParent(null);
            }

            BuildingComponent upgrade = GetBuildingUpgrade(_currentLevel);
            int maxWorkerSlotCount = upgrade.GetMaxWorkerSlotCount();
            _buildingComponent.Upgrade(maxWorkerSlotCount, upgrade.GetMaxPollutionRate());

            // Houses receive the level directly; other buildings report their new pollution rate
            // only while they are running on a planet.
            if (TryGetComponent(out HouseComponent houseComponent))
            {
                houseComponent.SetHouseLevel(_currentLevel);
            }
            else if (!_buildingComponent.GetIsShutdown() && _buildingComponent.GetCurrentPlanet() != null)
            {
                _buildingComponent.GetCurrentPlanet()
                    .GetPollutionManager()
                    .UpdatePollutionRate(_buildingComponent, _buildingComponent.GetPollutionRate());
            }

            _currentRender = Instantiate(_upgradeRenders[level - 1], _renderDock);
            _buildingComponent.GetComponent<LightDetectorComponent>().UpdateLights();

            _buildingComponent.SetInfoDockPosition(_currentRender._renderSpecificInfoDock);
            _buildingComponent._buildingOverlayLayout.SetParentToHighlight(_currentRender._parentToHighlight);
        }

        public int GetCurrentLevel()
        {
            return _currentLevel;
        }

        public int GetMaxLevel()
        {
            return _maxLevel;
        }

        public void SetMaxLevel(int maxLevel)
        {
            _maxLevel = maxLevel;
        }

        public SaveData.UpgradableSaveData Save()
        {
            SaveData.UpgradableSaveData upgradableSaveData = new SaveData.UpgradableSaveData()
            {
                _currentLevel = _currentLevel
            };

            return upgradableSaveData;
        }

        public void Load(SaveData.UpgradableSaveData upgradableSaveData)
        {
            SetCurrentLevel(upgradableSaveData._currentLevel);
        }

        public BuildingComponent GetBuildingUpgrade(int level)
        {
            return _upgrades[level - 1];
        }
    }
}
