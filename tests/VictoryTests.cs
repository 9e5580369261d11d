/*
 * Starts a game with a city center, places a wonder and checks that finishing it enters the
 * victory state, freezes time and locks game input. The theory then presses one of the victory
 * screen's two buttons. Continuing restores in-game play at normal speed, and a second wonder
 * brings no new victory. Quitting ends in the main menu scene with its screen shown.
 */
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Structures;
using Ixmezo.Types;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Ixmezo.Tests
{
    public class VictoryTests : GameTest
    {
        /// <summary>
        /// A built wonder wins the game once: the victory screen freezes it (speed 0, inputs locked); "continue
        /// playing" gives the game back at its speed (a later wonder wins nothing more), "back to menu" quits to
        /// the main menu.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BuildingAWonderShowsTheVictoryScreenWhoseButtonsContinueOrQuit(bool continuePlaying)
        {
            GameManager gameManager = GameScene.StartWithCityCenter();
            LoadingManager loadingManager = Object.FindObjectOfType<LoadingManager>();
            // The game state machine is read from the LoadingManager found in the scene, not from
            // the GameManager.
            GameStateManager states = loadingManager._gameStateManager;
            Planet planet = gameManager.GetSelectedPlanet();
            planet.GetStoredResources()[ResourceType.STONE] = 10; // as a quarry would have gathered
            Frames(0.5f);
            Assert.Null(Object.FindObjectOfType<VictoryScreenLayout>());

            // The stone stock set above comes first, because the wonder is expected to be fully
            // built within the short wait that follows.
            BuildingComponent wonder = GameScene.Place(gameManager, "WONDER", new Vector2(120, 0));
            Frames(0.2f);

            Assert.True(wonder.GetIsBuilt());
            Assert.True(states.IsCurrentState<VictoryGameState>());
            VictoryScreenLayout screen = Object.FindObjectOfType<VictoryScreenLayout>();
            Assert.NotNull(screen);
            // The pause is checked both as the game's speed index and as Unity's Time.timeScale.
            Assert.Equal(TimeSpeed.PAUSED, gameManager.GetSpeedIndex());
            Assert.Equal(0f, Time.timeScale);
            Assert.True(loadingManager._inputManager.AreGameInputLocked());

            ((Button) GameScene.Field(screen, continuePlaying ? "_playMoreButton" : "_mainMenuButton")).onClick.Invoke();
            // The wait is long enough for the main menu scene to load in the quitting case.
            Frames(3f);
            Assert.Null(Object.FindObjectOfType<VictoryScreenLayout>());
            Assert.False(loadingManager._inputManager.AreGameInputLocked());
            Assert.Equal(1f, Time.timeScale);
            if (continuePlaying)
            {
                Assert.True(states.IsCurrentState<IngameState>());
                // Speed index 1 together with a timeScale of 1 shows that play resumed rather than
                // staying paused.
                Assert.Equal(1, gameManager.GetSpeedIndex());
                GameScene.Place(gameManager, "WONDER", new Vector2(-120, 0));
                Frames(0.2f);
                // Three buildings are the city center and the two wonders. This shows the second
                // wonder was placed but raised no victory screen.
                Assert.Equal(3, planet.GetBuildings().Count);
                Assert.True(states.IsCurrentState<IngameState>());
                Assert.Null(Object.FindObjectOfType<VictoryScreenLayout>());
            }
            else
            {
                Assert.True(states.IsCurrentState<MainMenuState>());
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
                Assert.NotNull(Object.FindObjectOfType<MainMenuScreenLayout>());
            }
            AssertNoError();
        }
    }
}
