/*
 * Tests saving and loading through the real menus. SaveThroughPauseMenu and LoadTheSave drive the
 * UI and are shared with other test classes, while Index reads savegames.meta straight from the
 * save directory to check what was written. The load test builds up the starting planet and saves
 * it. It then compares a text Snapshot taken before saving with the snapshot after loading, first
 * from the pause menu and then from the main menu. Each load must replace the scene, so
 * LoadTheSave receives the previous planet and waits for it to be destroyed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixmezo.Data;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Ixmezo.Tests
{
    /// <summary>Saving a game from its pause menu, the autosave, and loading a save back.</summary>
    public class SaveLoadTests : GameTest
    {
        /// <summary>Pause menu → save → new save named as given (confirming the overwrite of a save of that name) → back at the pause menu.</summary>
        internal static void SaveThroughPauseMenu(string name, bool overwrite = false)
        {
            PauseMenuScreenLayout pauseMenu = PressMenuKey();
            Click(pauseMenu, "_saveGameButton");
            SaveLoadUiLayout saveScreen = Object.FindObjectOfType<SaveLoadUiLayout>();
            // While the save screen is open, it takes the place of the pause menu.
            Assert.False(pauseMenu.gameObject.activeSelf);
            Click(saveScreen, "_newSaveButton");
            ((TMP_InputField) GameScene.Field(saveScreen, "_saveNameInputField")).text = name;
            Click(saveScreen, "_saveNameSaveButton");
            // A name already in use raises a confirmation box, and its OK button confirms the
            // overwrite. Callers pass overwrite only when they expect that box.
            if (overwrite) Click(Object.FindObjectOfType<MessageBoxLayout>(), "_okButton");
            // Unity's bool conversion is false for a destroyed object, so this checks that the
            // save screen is gone and the pause menu is shown again.
            Assert.False(saveScreen);
            Assert.True(pauseMenu.gameObject.activeSelf);
        }

        /// <summary>
        /// The path is concatenated directly, so the directory path must end with a separator. The
        /// list keeps the file's entry order, which the autosave check relies on.
        /// </summary>
        private static List<SaveMetaData> Index(string saves) => JsonConvert.DeserializeObject<List<SaveMetaData>>(File.ReadAllText(saves + "savegames.meta"));

        [Fact]
        public void PauseMenuSavesTheGameAndTheGameAutosaves()
        {
            GameManager gameManager = GameScene.StartWithCityCenter();
            SaveManager saveManager = Object.FindObjectOfType<LoadingManager>()._saveManager;
            string saves = saveManager.GetSaveDirectoryPath();

            SaveThroughPauseMenu("Colony");

            SaveMetaData entry = Index(saves).Single();
            Assert.Equal("Colony", entry._saveName);
            SaveData save = saveManager.LoadSave(entry);
            // The game version is recorded with a leading v.
            Assert.Equal(("Colony", Config.CURRENT_SAVE_VERSION, "v" + Application.version), (save._saveName, save._saveVersion, save._gameVersion));
            SaveData.PlanetSaveData planet = save._solarSystemSaveData._planetSaveDatas.Single(p => p._planetReference == GameScene.StartingPlanet);
            Assert.Equal("CITY_CENTER", planet._buildingSaveDatas.Single()._buildingReference);

            // Saved again under that name, it replaces the first save
            Click(Object.FindObjectOfType<PauseMenuScreenLayout>(), "_resumeButton");
            // A second building tells the overwritten save apart from the first one, which must
            // now hold two buildings.
            GameScene.Place(gameManager, "WOODEN_HOUSE", new Vector2(120, 0));
            SaveThroughPauseMenu("Colony", overwrite: true);
            entry = Index(saves).Single();
            Assert.Equal(2, saveManager.LoadSave(entry)._solarSystemSaveData._planetSaveDatas.Single(p => p._planetReference == GameScene.StartingPlanet)._buildingSaveDatas.Count);
            // Overwriting replaces the file instead of adding a new one.
            Assert.Single(Directory.GetFiles(saves, "*.sav"));

            // Resumed, the game saves itself every AUTO_SAVE_INTERVAL_IN_MINUTES of play
            Click(Object.FindObjectOfType<PauseMenuScreenLayout>(), "_resumeButton");
            // This stops five seconds short of the interval, when no autosave may exist yet. The
            // next five seconds cross it, and the autosave is appended as the second index entry.
            Frames(Config.AUTO_SAVE_INTERVAL_IN_MINUTES * 60 - 5f, 0.5f);
            Assert.Single(Index(saves));
            Frames(5f, 0.5f);
            Assert.Equal(new[] { "Colony", "AutoSave" }, Index(saves).Select(m => m._saveName));
            // The autosave's index entry must point at a file that exists.
            Assert.True(File.Exists(saves + Index(saves)[1]._fileName));
            AssertNoError();
        }

        /// <summary>What a save must bring back of the starting planet: buildings, stock, roads, population, needs, routes.</summary>
        private static string Snapshot(Planet planet) => string.Join("\n",
            string.Join(" ", planet.GetBuildings().Select(b => b.GetBuildingReference() + b.transform.localPosition)),
            string.Join(" ", planet.GetStoredResources().OrderBy(r => r.Key).Select(r => r.Key + ":" + r.Value)),
            $"roads {planet.GetNavigationGraph().GetUniqueRoads().Count}/{planet.GetNavigationGraph().GetSize()} nodes, {planet.transform.Find("Roads").childCount} segments",
            $"population {planet.GetPopulationManager().GetPopulationCount()} housed {planet.GetPopulationManager().GetPopulation().Count(c => c._houseBuilding)}",
            string.Join(" ", planet.GetPopulationManager().GetPopulationNeeds().Select(n => n.GetType().Name + ":" + n._needStatus)),
            string.Join(" ", planet.GetMissionQueue().Select(r => $"{r._spaceshipType} {r.GetStatus()} loop:{r._doesLoop} " +
                string.Join(">", r._stopovers.Select(s => s._planet.GetPlanetReference() + string.Concat(s._loadedResources))))));

        /// <summary>Clicks the save list's only row, then runs frames until the game runs again on a new scene.</summary>
        internal static Planet LoadTheSave(Planet current)
        {
            Frames(0.2f);
            // Single fails unless the list holds exactly one row.
            Object.FindObjectOfType<SaveLoadUiLayout>().GetComponentsInChildren<SaveLoadUiElementLayout>().Single()._elementButton.onClick.Invoke();
            GameStateManager states = Object.FindObjectOfType<LoadingManager>()._gameStateManager;
            // The old planet turning null shows the scene was replaced, and the state check shows
            // play has resumed. The wait lasts 20 seconds at most.
            GameScene.RunUntil(() => !current && states.IsCurrentState<IngameState>(), 20f);
            return Object.FindObjectOfType<GameManager>().GetSelectedPlanet();
        }

        [Fact]
        public void ASavedGameLoadsBackItsPlanetBuildingsRoadsPopulationAndRoutes()
        {
            GameManager gameManager = GameScene.StartWithCityCenter();
            Planet planet = gameManager.GetSelectedPlanet();
            GameScene.Place(gameManager, "WOODEN_HOUSE", new Vector2(120, 0));
            GameScene.Place(gameManager, "WAREHOUSE", new Vector2(0, 120));
            GameScene.Place(gameManager, "WOODCUTTER", new Vector2(-120, 0));
            Keyboard.current[Key.Digit3].Tap();
            // This waits for a first citizen, so the snapshot covers population and needs.
            GameScene.RunUntil(() => planet.GetPopulationManager().GetPopulationCount() > 0, 60f);
            // A route as the trade route planner queues it: wood loaded on the starting planet, on to the other planet
            var route = new SpaceRouteData { _spaceshipType = ResourceType.SMALL_SPACESHIP, _doesLoop = true };
            // The route is built by hand with the planner's status, two stopovers and 5 wood
            // loaded at the first stop, so the snapshot's route line is not empty.
            route.SetStatus(Object.FindObjectOfType<LoadingManager>()._eventManager, SpaceRouteData.StopoverStatus.ASSIGNED);
            route._stopovers.Add(new SpaceRouteData.Stopover { _planet = planet });
            route._stopovers.Add(new SpaceRouteData.Stopover { _planet = gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet) });
            route._stopovers[0]._loadedResources[ResourceType.WOOD] = 5;
            planet.QueueSpaceRoute(route);

            SaveThroughPauseMenu("Colony");
            string saved = Snapshot(planet);
            // This makes sure the needs line has content, so the comparison after loading really
            // tests needs.
            Assert.Contains(nameof(ConsumptionNeedData), saved);

            // Loaded from the pause menu
            Click(Object.FindObjectOfType<PauseMenuScreenLayout>(), "_loadGameButton");
            Planet loaded = LoadTheSave(planet);
            Assert.Equal(GameScene.StartingPlanet, loaded.GetPlanetReference());
            // Buildings are compared in list order, so the load must restore them in the same
            // order, while Snapshot sorts resources by key.
            Assert.Equal(saved, Snapshot(loaded));
            // After loading, time runs at normal speed.
            Assert.Equal(1f, Time.timeScale);

            // Loaded from the main menu
            Click(PressMenuKey(), "_quitToMainMenuButton");
            GameScene.RunUntil(() => Object.FindObjectOfType<MainMenuScreenLayout>() != null, 10f);
            Frames(0.2f);
            Click(Object.FindObjectOfType<MainMenuScreenLayout>(), "_loadGameButton");
            // This time the planet from the first load is the one that must be destroyed.
            Assert.Equal(saved, Snapshot(LoadTheSave(loaded)));
            AssertNoError();
        }
    }
}
