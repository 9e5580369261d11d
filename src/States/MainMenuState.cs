/*
 * Brings up the main menu. Enter applies saved settings to the audio and input managers and shows
 * the loading icon. After the scene transition delay it registers handlers for state-change and
 * load events, then either jumps to EnterGameState when save data is pending or fades the screen.
 * It also starts loading the MainMenu scene and restarts the menu music. Load requests, and
 * state-change requests naming EnterGameState, lead into play. Exit fades the screen and general
 * audio and drops the handlers.
 */
using DG.Tweening;
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine.SceneManagement;

namespace Ixmezo.States
{
    public class MainMenuState : State<GameStateManager>
    {
        private AudioManager _audioManager;
        private SaveManager _saveManager;
        private InputManager _inputManager;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        public MainMenuState(AudioManager audioManager, SaveManager saveManager, InputManager inputManager)
        {
            _audioManager = audioManager;
            _saveManager = saveManager;
            _inputManager = inputManager;
        }

        private UnityEngine.Events.UnityAction<Scene, LoadSceneMode> _onSceneLoaded;

        public override void Enter(GameStateManager owner, EventManager eventManager)
        {
            _saveManager.LoadSettings(_audioManager);
            _saveManager.LoadSettings(_inputManager);

            eventManager.TriggerEvent(new LoadingIconDisplayEvent(true));
            DOTween.Sequence()
                .AppendInterval(Config.SCENE_TRANSITION_DURATION)
                .AppendCallback(() =>
                {
                    // Registration happens inside the delayed callback, so events raised during
                    // the transition delay are not handled here. The helper field also stays unset
                    // until this point.
                    _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
                    _eventLifecycleManagerHelper.RegisterManagedEvent<StateChangeGameEvent>(gameEvent =>
                        OnStateChangeGameEvent(owner, gameEvent));
                    _eventLifecycleManagerHelper.RegisterManagedEvent<LoadGameEvent>(gameEvent =>
                        OnLoadGameEvent(owner, gameEvent));

                    if (owner.GetPendingSaveData() != null)
                    {
                        owner.ChangeState<EnterGameState>();
                    }
                    else
                    {
                        eventManager.TriggerEvent(new FadeScreenEvent(1f, 0f));
                    }
                    SceneManager.LoadSceneAsync("MainMenu");

                    // As in EnterGameState, the handler is stored so the same delegate can be
                    // removed once the scene has loaded.
                    _onSceneLoaded = (scene, loadSceneMode) => OnSceneLoaded(scene, loadSceneMode, owner, eventManager);
                    SceneManager.sceneLoaded += _onSceneLoaded;

                    _audioManager.ResetAllChannel();
                    _audioManager.PlayMenuMusic();
                });
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode, GameStateManager gameStateManager, EventManager eventManager)
        {
            SceneManager.sceneLoaded -= _onSceneLoaded;
            // Hides the loading icon that was shown at the start of Enter.
            eventManager.TriggerEvent(new LoadingIconDisplayEvent(false));
        }

        public override void Update(GameStateManager owner, EventManager eventManager)
        {
        }

        private void OnLoadGameEvent(GameStateManager owner, GameEvent gameEvent)
        {
            owner.ChangeState<EnterGameState>();
        }

        private void OnStateChangeGameEvent(GameStateManager owner, GameEvent gameEvent)
        {
            var stateChangeGameEvent = gameEvent as StateChangeGameEvent;
            // Requests for any other state type are ignored.
            if (stateChangeGameEvent._newStateType == typeof(EnterGameState))
            {
                owner.ChangeState<EnterGameState>();
            }
        }

        public override void Exit(GameStateManager owner, EventManager eventManager)
        {
            eventManager.TriggerEvent(new FadeScreenEvent(0f, 1f));
            _audioManager.FadeGeneralChannel();

            // Relies on the helper created in the delayed callback of Enter.
            _eventLifecycleManagerHelper.Destroy();
        }
    }
}
