/*
 * Starts a game from the startup scene through the main menu's New Game button and checks where it
 * lands: in-game state, planet scene, selected planet and its stock, speed, and loaded data
 * tables.
 */
using System.Collections.Generic;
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
            // Runs 3 s of frames at the default 1/30 s step, so 90 frames, letting the main menu
            // appear before it is looked up.
            Frames(3f);
            Object.FindObjectOfType<MainMenuScreenLayout>().NewGameButton().onClick.Invoke();
            // Gives the new game another 90 frames to load its scene and enter the in-game state.
            Frames(3f);

            Assert.True(loadingManager._gameStateManager.IsCurrentState<IngameState>());
            Assert.Equal("PlanetTest", SceneManager.GetActiveScene().name);
            var gameManager = Object.FindObjectOfType<GameManager>();
            Assert.Equal(GameScene.StartingPlanet, gameManager.GetSelectedPlanet().GetPlanetReference());
            // Dictionary equality compares entries, so the planet must hold exactly these two
            // stocks.
            Assert.Equal(new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 40, [ResourceType.PLANK] = 10 }, gameManager.GetSelectedPlanet().GetStoredResources());
            Assert.Empty(gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet).GetStoredResources());
            Assert.Equal(1, gameManager.GetSpeedIndex());
            Assert.Equal(1f, Time.timeScale);

            // ResourceManager has read the shipped tables: a building's row, the needs and the unlock queue
            var resourceManager = gameManager.GetComponentInChildren<ResourceManager>();
            Assert.Equal(BuildingType.CITY_CENTER, resourceManager.GetBuildingPrefab("CITY_CENTER").GetBuildingType());
            Assert.Contains(resourceManager.GetPlanetPopulationNeedDatas("GENERIC"), need => need is ConsumptionNeedData { _resourceType: ResourceType.BASIC_FOOD });
            Assert.NotEmpty(gameManager._empireProgressionState._lockedConditions);
            // Fails on any error, assert or exception logged since the constructor subscribed to
            // the log.
            AssertNoError();
        }
    }
}
