/*
 * Bootstraps the game's managers and keeps them alive across scene loads. Start runs as a
 * coroutine: it hooks the log handler, builds the save manager, and wires the audio, input and UI
 * managers found among its children to the shared event manager. It then waits for Unity
 * Localization to finish initialising before building the GameStateManager and handing it to the
 * UI resource manager. Update drives the state manager once it exists. Any error-level log message
 * triggers an emergency save when a GameManager is present, then shows an error screen.
 */
using System;
using System.Collections;
using Ixmezo.Events;
using Ixmezo.Ui.Screens;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Ixmezo.Managers
{
    public class LoadingManager: MonoBehaviour
    {
        [NonSerialized]
        public AudioManager      _audioManager;
        [NonSerialized]
        public InputManager      _inputManager;
        public GameStateManager  _gameStateManager;
        public SaveManager       _saveManager;
        [NonSerialized]
        public UiResourceManager _uiResourceManager;
        
        public readonly EventManager _eventManager = new EventManager();
        public readonly LocalisationManager _localisationManager = new LocalisationManager();
        
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        private IEnumerator Start()
        {
            Application.logMessageReceived += ApplicationOnLogMessageReceived;

            _saveManager = new SaveManager(Application.persistentDataPath, _eventManager);

            DontDestroyOnLoad(this);
            
            _audioManager = GetComponentInChildren<AudioManager>();
            _audioManager.InitialiseDependencies(_eventManager);
            
            _inputManager = GetComponentInChildren<InputManager>();
            _inputManager.InitialiseDependencies(_eventManager);
            
            _uiResourceManager = GetComponentInChildren<UiResourceManager>();
            _uiResourceManager.InitialiseDependencies(_eventManager, _audioManager, _saveManager, _inputManager);
                        
            // Wait for all the dependencies to be loaded before requesting the other managers
            while (!LocalizationSettings.InitializationOperation.IsDone)
            {
                yield return null;
            }
            
            // Built only after the wait, so the main menu state entered in its constructor starts
            // with localisation initialised.
            _gameStateManager = new GameStateManager(_eventManager, _audioManager, _saveManager, _inputManager);

            _uiResourceManager.AddDependencies(_gameStateManager);

            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(_eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<ExitGameEvent>(OnExitGameEvent);
        }

        private void ApplicationOnLogMessageReceived(string condition, string stacktrace, LogType type)
        {
            // Only Error, Assert and Exception messages go on; ordinary logs and warnings are
            // ignored, as are messages containing the given marker.
            if (type == LogType.Log || type == LogType.Warning) return;
            
            if (condition.Contains("<RI.Hid>")) return;

            // Unsubscribing first shows the screen once and stops errors raised while saving or
            // building the screen from repeating this handler.
            Application.logMessageReceived -= ApplicationOnLogMessageReceived;

            SaveData emergencySaveData = null;
            
            GameManager gameManager = FindObjectOfType<GameManager>();
            if (gameManager != null)
            {
                // The file name carries the current local time, so each emergency save gets its
                // own name.
                string saveFileName = $"EMERGENCY_SAVE_{DateTime.Now}";
                emergencySaveData = gameManager.SaveGame(saveFileName);
                // The same save data is passed to the error screen, which receives null when no
                // GameManager was found.
                _saveManager.SaveFileContent(emergencySaveData, saveFileName);
            }
            
            ErrorScreenLayout errorScreenLayout = Instantiate(_uiResourceManager.GetErrorScreenPrefab());
            errorScreenLayout.InitialiseDependencies(_eventManager, _saveManager);
            errorScreenLayout.SetError(condition, stacktrace, type, emergencySaveData);
        }
        
        private void OnExitGameEvent(GameEvent gameEvent)
        {
            Application.Quit();
        }

        private void Update()
        {
            // The state manager stays null until the localisation wait in Start ends, so frames
            // before that skip it.
            if (_gameStateManager != null)
            {
                _gameStateManager.Update();
            }
        }
    }
}
