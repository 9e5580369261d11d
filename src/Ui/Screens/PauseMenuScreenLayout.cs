/*
 * Runs the pause menu. Its buttons raise game events or open sub-screens, and it answers events
 * that resume the game, show or hide the menu, or step the UI layer back. Handlers are registered
 * through an EventLifecycleManagerHelper in InitialiseDependencies and released in OnDestroy, so
 * InitialiseDependencies must have run before the object is destroyed.
 */
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.UI;
using static Ixmezo.Ui.Screens.SaveLoadUiLayout;

namespace Ixmezo.Ui.Screens {
    public class PauseMenuScreenLayout : MonoBehaviour {
        [SerializeField]
        private Button _resumeButton;

        [SerializeField]
        private Button _loadGameButton;

        [SerializeField]
        private Button _saveGameButton;

        [SerializeField]
        private Button _optionsButton;

        [SerializeField]
        private Button _quitToMainMenuButton;

        [SerializeField]
        private Button _exitGameButton;

        private EventManager _eventManager;
        private GameManager _gameManager;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private GameStateManager _gameStateManager;

        public void InitialiseDependencies(EventManager eventManager, GameStateManager gameStateManager) {
            _eventManager = eventManager;
            _gameStateManager = gameStateManager;
            // The GameManager found here is handed to the save screen when saving.
            _gameManager = FindObjectOfType<GameManager>();
            
            //Lifecycle management
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            // The options screen drives the handlers below. It raises HidePauseUiGameEvent when it
            // opens, and DecreaseUiLayerIndex plus ShowPauseUiGameEvent on Back.
            _eventLifecycleManagerHelper.RegisterManagedEvent<ResumeGameEvent>(OnResumeGameEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DecreaseUiLayerIndex>((gameEvent) => {
                _gameStateManager.DecreaseUiLayerIndex();
            });
            _eventLifecycleManagerHelper.RegisterManagedEvent<ShowPauseUiGameEvent>((gameEvent) => {
                gameObject.SetActive(true);
            });
            _eventLifecycleManagerHelper.RegisterManagedEvent<HidePauseUiGameEvent>((gameEvent) => {
                gameObject.SetActive(false);
            });
            // The UI layer index is set up once all handlers are registered.
            _gameStateManager.InitialiseUiLayerIndex();
        }

        private void Start() {
            _resumeButton.onClick.AddListener(OnResumeButton);
            _optionsButton.onClick.AddListener(OnOptionsButton);
            _loadGameButton.onClick.AddListener(OnLoadGameButton);
            _saveGameButton.onClick.AddListener(OnSaveGameButton);
            _quitToMainMenuButton.onClick.AddListener(OnQuitToMainMenuButton);
            _exitGameButton.onClick.AddListener(OnExitGameButton);
        }
        
        private void OnDestroy() {
            _eventLifecycleManagerHelper.Destroy();
        }

        private void OnResumeGameEvent(GameEvent gameEvent) {
            // Resuming closes the menu by destroying it, which also runs OnDestroy and unregisters
            // its handlers.
            Destroy(gameObject);
        }
        
        private void OnLoadGameButton() {
            // Each sub-screen raises the layer index before it opens. Loading passes no
            // GameManager; saving passes the one found during initialisation.
            _gameStateManager.IncreaseUiLayerIndex();
            _eventManager.TriggerEvent(new DisplaySaveLoadMenuEvent(Mode.LOAD, null));
        }

        private void OnSaveGameButton() {
            _gameStateManager.IncreaseUiLayerIndex();
            _eventManager.TriggerEvent(new DisplaySaveLoadMenuEvent(Mode.SAVE, _gameManager));
        }

        private void OnResumeButton() => _eventManager.TriggerEvent(new ResumeGameEvent());
        
        private void OnOptionsButton() {
            _gameStateManager.IncreaseUiLayerIndex();
            _eventManager.TriggerEvent(new DisplayOptionsMenuEvent());
        }
            

        private void OnQuitToMainMenuButton() => _eventManager.TriggerEvent(new QuitGameEvent());

        private void OnExitGameButton() => _eventManager.TriggerEvent(new ExitGameEvent());
    }
}
