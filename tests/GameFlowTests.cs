/*
 * Runs the game flow through keys and the pause menu's buttons and checks each resulting state,
 * time scale and UI visibility. The flows are pause and resume, game speed, and quitting to the
 * menu or exiting. The last test uses an EventManager on its own to check that a throwing listener
 * can still be removed.
 */
using System.Collections.Generic;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Structures;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Ixmezo.Tests
{
    /// <summary>The jobs of a running game: pause and resume, quit to the menu or exit, game speed; the event dispatch they rest on.</summary>
    public class GameFlowTests : GameTest
    {
        /// <summary>
        /// Looked up again on each read because quitting to the menu replaces the scene's objects.
        /// </summary>
        private static GameStateManager States => Object.FindObjectOfType<LoadingManager>()._gameStateManager;

        [Fact]
        public void MenuKeyPausesTheGameAndResumeRestoresItsSpeed()
        {
            GameScene.StartNewGame();
            Frames(0.5f);
            // Speed 4 before pausing, so resuming must bring back 4 rather than the default 1.
            Keyboard.current[Key.Digit2].Tap();
            Frames(0.1f);
            IngameUiLayout hud = Object.FindObjectOfType<IngameUiLayout>();

            PauseMenuScreenLayout pauseMenu = PressMenuKey();
            Assert.True(States.IsCurrentState<PausedGameState>());
            Assert.NotNull(pauseMenu);
            Assert.Equal(0f, Time.timeScale);
            Assert.False(hud.gameObject.activeSelf);
            Click(pauseMenu, "_resumeButton");
            Assert.True(States.IsCurrentState<IngameState>());
            // Unity's bool conversion is false for a destroyed object, so this checks that the
            // menu was closed and destroyed.
            Assert.False(pauseMenu);
            Assert.Equal(4f, Time.timeScale);
            Assert.True(hud.gameObject.activeSelf);

            // Escape closes the menu too, as F10 does, also after Options → Back
            pauseMenu = PressMenuKey();
            // Options hides the pause menu rather than closing it, and Back shows the same object
            // again.
            Click(pauseMenu, "_optionsButton");
            Assert.False(pauseMenu.gameObject.activeSelf);
            Click(Object.FindObjectOfType<OptionsScreenLayout>(), "_backButton");
            Assert.True(pauseMenu.gameObject.activeSelf);
            Keyboard.current[Key.Escape].Tap();
            Frames(0.2f);
            Assert.True(States.IsCurrentState<IngameState>());
            Assert.False(pauseMenu);
            Assert.Equal(4f, Time.timeScale);
            AssertNoError();
        }

        [Fact]
        public void SpeedButtonsKeysAndThePauseSpeedKeySetTheGameSpeed()
        {
            GameManager gameManager = GameScene.StartNewGame();
            Frames(0.5f);
            var speedButtons = (List<Button>) GameScene.Field(Object.FindObjectOfType<IngameUiLayout>(), "_speedButtons");
            // Pairs of button index and expected time scale; index 0 is pause, and indices 1 to 3
            // give speeds 1, 4 and 9.
            foreach (var (button, speed) in new[] { (2, 4f), (3, 9f), (0, 0f), (1, 1f) })
            {
                speedButtons[button].onClick.Invoke();
                Frames(0.1f);
                Assert.Equal(speed, Time.timeScale);
                Assert.False(speedButtons[button].interactable); // the current speed's button is disabled
            }
            // Keys 1 to 3 give speeds 1, 4 and 9. The run ends on 3 so the pause speed key below
            // has speed 9 to bring back.
            foreach (var (key, speed) in new[] { (Key.Digit3, 9f), (Key.Digit2, 4f), (Key.Digit1, 1f), (Key.Digit3, 9f) })
            {
                Keyboard.current[key].Tap();
                Frames(0.1f);
                Assert.Equal(speed, Time.timeScale);
            }

            // The pause speed key (Space by default) pauses, then brings back the speed it paused
            Keyboard.current[Key.Space].Tap();
            Frames(0.1f);
            // Comparing a tuple reports the speed index and the time scale together in one
            // failure.
            Assert.Equal((TimeSpeed.PAUSED, 0f), (gameManager.GetSpeedIndex(), Time.timeScale));
            Keyboard.current[Key.Space].Tap();
            Frames(0.1f);
            Assert.Equal((3, 9f), (gameManager.GetSpeedIndex(), Time.timeScale));
            AssertNoError();
        }

        [Fact]
        public void QuitToMenuReturnsToTheMainMenuAndExitQuits()
        {
            GameScene.StartNewGame();
            Frames(0.5f);
            Click(PressMenuKey(), "_quitToMainMenuButton");
            // RunUntil throws a TimeoutException carrying the collected log if the menu has not
            // appeared within 10 seconds.
            GameScene.RunUntil(() => Object.FindObjectOfType<MainMenuScreenLayout>() != null, 10f);
            Assert.True(States.IsCurrentState<MainMenuState>());
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Null(Object.FindObjectOfType<GameManager>());
            // Leaving the game resets the time scale to 1.
            Assert.Equal(1f, Time.timeScale);

            // A new game from there, then exit from its pause menu
            Frames(0.2f);
            Object.FindObjectOfType<MainMenuScreenLayout>().NewGameButton().onClick.Invoke();
            GameScene.RunUntil(() => States.IsCurrentState<IngameState>(), 10f);
            Click(PressMenuKey(), "_exitGameButton");
            Assert.True(Application.HasQuit);
            AssertNoError();
        }

        /// <summary>A listener that throws leaves no dispatch open: a listener removed afterwards is no longer called.</summary>
        [Fact]
        public void AListenerRemovedAfterItThrewIsNoLongerCalled()
        {
            var events = new EventManager();
            var listener = new EventManager.EventLifecycleManagerHelper(events);
            int calls = 0;
            // Counts the call and then throws, so the count shows whether a later trigger reaches
            // this listener.
            listener.RegisterManagedEvent<ExitGameEvent>(e => { calls++; throw new System.InvalidOperationException(); });
            Assert.Throws<System.InvalidOperationException>(() => events.TriggerEvent(new ExitGameEvent()));
            // Destroy unregisters the helper's managed events; the throw above must not have left
            // the dispatch in a state that ignores this.
            listener.Destroy();
            events.TriggerEvent(new ExitGameEvent());
            Assert.Equal(1, calls);
        }
    }
}
