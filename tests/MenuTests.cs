/*
 * Drives the game from a fresh launch to the main menu and checks what menu actions leave behind
 * on disk, in player preferences and in engine settings. StartAtMainMenu registers a factory for
 * the main menu scene that stores the new layout in _menu, loads the startup scene and runs frames
 * until the main menu state is current. It must therefore run before OpenOptions or any Click on
 * _menu. Restart resets the frame driver while files and preferences stay, so calling
 * StartAtMainMenu again shows what a later launch reads back. Save files are written before
 * launching, because the launch itself handles the saves it finds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixmezo.Data;
using Ixmezo.Host;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Ixmezo.Tests.GameScene;

namespace Ixmezo.Tests
{
    /// <summary>The jobs reached from the main menu: saves listed there, old saves, options, controls.</summary>
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Set only by the main menu scene factory, so it is null until StartAtMainMenu has loaded
        /// that scene.
        /// </summary>
        private MainMenuScreenLayout _menu;

        /// <summary>Launches and waits at the main menu, whose scene holds the menu layout.</summary>
        private LoadingManager StartAtMainMenu()
        {
            // The factory runs when the menu scene loads and builds the menu layout under a new
            // canvas object.
            SceneManager.SetSceneContent("MainMenu", () => _menu = Placeholders.Child<MainMenuScreenLayout>(new GameObject("MainMenuCanvas").transform));
            LoadingManager loadingManager = StartupScene.Load();
            // Three seconds of frames give loading time to reach the main menu; the next assert
            // fails if it has not.
            Frames(3f);
            Assert.True(loadingManager._gameStateManager.IsCurrentState<MainMenuState>());
            return loadingManager;
        }

        /// <summary>Quits this "process" (files stay) so the next launch starts fresh.</summary>
        private void Restart()
        {
            FrameDriver.Reset();
            // Attaches a handler that adds each logged message, with its stack trace and type, to
            // Log, so messages from the next launch are collected too.
            Application.logMessageReceived += (condition, stackTrace, type) => Log.Add((condition + "\n" + stackTrace, type));
        }

        private OptionsScreenLayout OpenOptions()
        {
            // Clicking the menu's options button creates the options screen, which is then looked
            // up in the scene.
            Click(_menu, "_optionsButton");
            return Object.FindObjectOfType<OptionsScreenLayout>();
        }

        [Fact]
        public void DeletingASaveFromTheLoadListRemovesItsFileAndIndexEntry()
        {
            // A save written earlier through the game's own SaveManager, as GameManager.SaveGame builds it.
            var earlier = new SaveManager(Application.persistentDataPath, new EventManager());
            // This SaveManager is separate from the game's own and writes straight into the
            // persistent data path before any launch.
            earlier.SaveFileContent(new SaveData
            {
                _saveName = "Colony", _gameVersion = "v" + Application.version, _saveVersion = Config.CURRENT_SAVE_VERSION,
                _saveDateTime = DateTime.Now, _elapsedTime = 90f, _spaceshipSaveDatas = new List<SaveData.VehicleSaveData>(),
                _solarSystemSaveData = new SaveData.SolarSystemSaveData { _planetSaveDatas = new List<SaveData.PlanetSaveData> {
                    new SaveData.PlanetSaveData { _planetReference = "PLANET", _populationSaveData = new SaveData.PopulationSaveData { _population = new List<CitizenData> { new CitizenData() } } } } }
            }, "Colony");
            string saves = earlier.GetSaveDirectoryPath();
            // The full file path is taken before the game starts, so the test can later check that
            // the file is gone.
            string saveFile = saves + earlier.GetSaveMetaDatas().Single()._fileName;

            StartAtMainMenu();
            Click(_menu, "_loadGameButton");
            SaveLoadUiLayout saveList = Object.FindObjectOfType<SaveLoadUiLayout>();
            SaveLoadUiElementLayout row = saveList.GetComponentsInChildren<SaveLoadUiElementLayout>().Single();
            Assert.Equal("Colony", row._elementNameText.text);

            Click(row, "_deleteButton");
            // Deleting needs the message box's confirmation; only after OK are the file, the index
            // entry and the row removed.
            Click(Object.FindObjectOfType<MessageBoxLayout>(), "_okButton");

            Assert.False(File.Exists(saveFile));
            // The save index is a JSON list of save metadata; after the only save is deleted, the
            // list is empty rather than missing.
            Assert.Empty(JsonConvert.DeserializeObject<List<SaveMetaData>>(File.ReadAllText(saves + "savegames.meta")));
            Assert.Empty(saveList.GetComponentsInChildren<SaveLoadUiElementLayout>());
            AssertNoError();
        }

        [Fact]
        public void OlderAndDamagedSavesAreMovedAsideAtLaunch()
        {
            // The game converts no older format: a save of an older version goes to Obsolete/, a damaged one to Corrupted/.
            string saves = $"{Application.persistentDataPath}/v{Config.CURRENT_SAVE_VERSION}/saves/";
            // This is the current-version save folder, created by hand so files can be dropped in
            // before the game first looks at it.
            Directory.CreateDirectory(saves);
            var oldSave = new SaveDataVersion003
            {
                _saveName = "Old colony", _gameVersion = "v0.6.0", _saveVersion = 3, _saveDateTime = DateTime.Now,
                _solarSystemSaveData = new SaveDataVersion003.SolarSystemSaveData { _planetSaveDatas = new List<SaveDataVersion003.PlanetSaveData> {
                    new SaveDataVersion003.PlanetSaveData { _planetReference = "PLANET", _citizenSaveDatas = new List<SaveDataVersion003.CitizenSaveData> { new SaveDataVersion003.CitizenSaveData() } } } }
            };
            // Written as valid JSON but with save version 3, so it reads as a save from an older
            // version.
            File.WriteAllText(saves + "old_save.sav", JsonConvert.SerializeObject(oldSave, Formatting.Indented));
            // Null bytes are not valid JSON, so this file counts as damaged.
            File.WriteAllText(saves + "damaged_save.sav", "\0\0\0\0\0\0\0\0");

            LoadingManager loadingManager = StartAtMainMenu();

            // The moved file gets a bracketed prefix; for the obsolete save it holds its save
            // version, while only the closing bracket is checked for the damaged one.
            Assert.EndsWith("[save_v_003]old_save.sav", Directory.GetFiles(saves + "Obsolete/").Single());
            Assert.EndsWith("]damaged_save.sav", Directory.GetFiles(saves + "Corrupted/").Single());
            // Directory.GetFiles searches only the top folder here, so this shows both files left
            // the save folder itself.
            Assert.Empty(Directory.GetFiles(saves, "*.sav"));
            // Neither moved file shows up in the save list.
            Assert.Empty(loadingManager._saveManager.GetSaveMetaDatas());
            AssertNoError();
        }

        [Fact]
        public void OptionsAreKeptAndAppliedAgainAtTheNextLaunch()
        {
            StartAtMainMenu();
            OptionsScreenLayout options = OpenOptions();
            Field<Slider>(options, "_masterVolumeSlider").value = 0.5f;
            Field<Slider>(options, "_musicVolumeSlider").value = 0.1f;
            // The expected mixer values below equal 20·log10 of these slider values: 0.1 gives -20
            // and 0.01 gives -40.
            Field<Slider>(options, "_sfxVolumeSlider").value = 0.01f;
            Field<TMP_Dropdown>(options, "_resolutionDropdown").value = 0;
            Field<TMP_Dropdown>(options, "_refreshRateDropdown").value = 1;
            Field<TMP_Dropdown>(options, "_qualityDropdown").value = 1;
            Field<TMP_Dropdown>(options, "_windowTypeDropdown").value = (int) FullScreenMode.Windowed;
            Field<TMP_Dropdown>(options, "_languageDropdown").value = 1;
            Field<Toggle>(options, "_showFramerateToggle").isOn = true;
            Field<Toggle>(options, "_showCitizenPathToggle").isOn = true;
            Click(options, "_backButton");
            // A destroyed Unity object compares as false, so this shows that Back destroyed the
            // options screen.
            Assert.False(options);

            // Everything asserted after this point must have been read back from what the first
            // launch stored.
            Restart();
            LoadingManager loadingManager = StartAtMainMenu();

            Assert.Equal(0.5f, AudioListener.volume);
            AudioMixer mixer = Field<AudioMixer>(loadingManager._audioManager, "_audioMixer");
            Assert.True(mixer.GetFloat("MusicVolume", out float music));
            Assert.True(mixer.GetFloat("SfxVolume", out float sfx));
            Assert.Equal(-20f, music, 3);
            Assert.Equal(-40f, sfx, 3);
            // Resolution index 0 and refresh-rate index 1 are expected to come back as 1280×720 at
            // 144.
            Assert.Equal((1280, 720, 144), (Screen.currentResolution.width, Screen.currentResolution.height, Screen.currentResolution.refreshRate));
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Same(LocalizationSettings.AvailableLocales.Locales[1], LocalizationSettings.SelectedLocale);
            options = OpenOptions();
            Assert.True(Field<Toggle>(options, "_showFramerateToggle").isOn);
            Assert.True(Field<Toggle>(options, "_showCitizenPathToggle").isOn);
            Assert.Equal(0.1f, Field<Slider>(options, "_musicVolumeSlider").value);
            AssertNoError();
        }

        [Fact]
        public void RebindingAControlIsKeptUntilResetToDefault()
        {
            LoadingManager loadingManager = StartAtMainMenu();
            OptionsScreenLayout options = OpenOptions();
            // Picks the control row bound to the player's PauseSpeed action.
            ControlEntryUiLayout pauseRow = Field<RectTransform>(options, "_controlEntryPanel").GetComponentsInChildren<ControlEntryUiLayout>()
                .Single(row => Field<InputAction>(row, "_inputAction") == loadingManager._inputManager.GetPlayerActions().PauseSpeed);
            Click(pauseRow, "_keyBindingButton");
            Assert.True(Field<RectTransform>(options, "_keyRebindingPopUp").gameObject.activeSelf);
            // While the rebinding popup is open, the next key press becomes the new binding and
            // closes the popup.
            Keyboard.current[Key.P].Tap();
            Frames(0.2f);
            Assert.False(Field<RectTransform>(options, "_keyRebindingPopUp").gameObject.activeSelf);
            Assert.Equal("P", Field<TMP_Text>(pauseRow, "_keyBindingButtonText").text);
            Click(options, "_backButton");
            // The override is saved under the "rebinds" preference as a string holding the new
            // binding path.
            Assert.Contains("<Keyboard>/p", PlayerPrefs.GetString("rebinds"));

            Restart();
            loadingManager = StartAtMainMenu();
            InputAction pauseSpeed = loadingManager._inputManager.GetPlayerActions().PauseSpeed;
            Assert.Equal("P", pauseSpeed.GetBindingDisplayString());

            options = OpenOptions();
            // Resetting changes the live action at once; Back then saves that state, and the
            // relaunch below confirms the default Space binding is kept.
            Click(options, "_resetControlsToDefaultButton");
            Click(options, "_backButton");
            Assert.Equal("Space", pauseSpeed.GetBindingDisplayString());
            Restart();
            Assert.Equal("Space", StartAtMainMenu()._inputManager.GetPlayerActions().PauseSpeed.GetBindingDisplayString());
            AssertNoError();
        }
    }
}
