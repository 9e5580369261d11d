using System.Collections.Generic;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Host;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Ui.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Ixmezo.Tests
{
    public class GameStartTests : GameTest
    {
        [Fact]
        public void NewGameButtonStartsTheGameOnTheStartingPlanetWithItsInitialResources()
        {
            GameScene.Register();
            LoadingManager loadingManager = StartupScene.Load();
            Frames(3f);
            Object.FindObjectOfType<MainMenuScreenLayout>().NewGameButton().onClick.Invoke();
            Frames(3f);

            Assert.True(loadingManager._gameStateManager.IsCurrentState<IngameState>());
            Assert.Equal("PlanetTest", SceneManager.GetActiveScene().name);
            var gameManager = Object.FindObjectOfType<GameManager>();
            Assert.Equal(GameScene.StartingPlanet, gameManager.GetSelectedPlanet().GetPlanetReference());
            Assert.Equal(new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 40, [ResourceType.PLANK] = 10 }, gameManager.GetSelectedPlanet().GetStoredResources());
            Assert.Empty(gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet).GetStoredResources());
            Assert.Equal(1, gameManager.GetSpeedIndex());
            Assert.Equal(1f, Time.timeScale);
            AssertNoError();
        }

        /// <summary>
        /// The shipped tables, read by ResourceManager when the game starts, give every building row its prefab's
        /// data, the needs of each level, and the unlock queue the empire works through.
        /// </summary>
        [Fact]
        public void TheShippedTablesGiveTheBuildingsNeedsAndUnlockQueue()
        {
            GameManager gameManager = GameScene.StartNewGame();
            var resourceManager = gameManager.GetComponentInChildren<ResourceManager>();

            BuildingComponent cityCenter = resourceManager.GetBuildingPrefab("CITY_CENTER");
            Assert.Equal(BuildingType.CITY_CENTER, cityCenter.GetBuildingType());
            Assert.Equal(new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 5 }, cityCenter.GetBuildingCosts());
            Assert.Equal(BuildingType.WONDER, resourceManager.GetBuildingPrefab("WONDER").GetBuildingType());

            var needs = resourceManager.GetPlanetPopulationNeedDatas("GENERIC")
                .Select(need => (need._populationLevel, need is ConsumptionNeedData consumption ? consumption._resourceType.ToString() : ((ServiceNeedData) need)._serviceType.ToString()));
            Assert.Equal(new[] { (1, "CITY_CENTER_ACCESS"), (1, "BASIC_FOOD"), (2, "BASIC_FAITH"), (2, "PLANK"), (3, "STONE") }, needs);

            // The rows open to a new town are used up, one a frame; the next one waits for 4 citizens of level 1.
            Frames(0.5f);
            UnlockCondition next = gameManager._empireProgressionState._lockedConditions.Peek();
            Assert.Equal((1, 4), (next._populationLevel, next._populationCount));
            AssertNoError();
        }
    }
}
