/*
 * Checks that launching from the startup scene ends in the main menu state and scene, with the
 * quality level saved in player preferences applied to QualitySettings.
 */
using Ixmezo.Host;
using Ixmezo.Managers;
using Ixmezo.States;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Ixmezo.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void LaunchReachesTheMainMenuWithSettingsApplied()
        {
            PlayerPrefs.SetInt(SaveManager.QUALITY_SETTINGS_PREFERENCE_ID, 1);
            PlayerPrefs.Save();

            LoadingManager loadingManager = StartupScene.Load();
            // Lets the loading run for a while before the state, scene and quality level are
            // checked.
            Frames(3f);

            Assert.True(loadingManager._gameStateManager.IsCurrentState<MainMenuState>());
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            AssertNoError();
        }
    }
}
