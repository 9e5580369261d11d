/*
 * Drives the main menu: wires each menu button to a handler that raises a game event, opens a
 * link, or toggles the credits panel. Start shows the early-access warning until its agree button
 * is pressed, then looks up a LoadingManager to borrow its event manager; if none exists it loads
 * the EngagementScreen scene instead. The event-raising handlers go through that borrowed event
 * manager, so they rely on the lookup having succeeded.
 */
using Newtonsoft.Json;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Ixmezo.Ui.Screens
{
    public class MainMenuScreenLayout : MonoBehaviour
    {
        [SerializeField] private Button _continueButton = null;
        [SerializeField] private Button _newGameButton = null;
        [SerializeField] private Button _loadGameButton = null;
        [SerializeField] private Button _optionsButton = null;
        [SerializeField] private Button _exitButton = null;
        [SerializeField] private Button _creditsButton = null;
        [SerializeField] private Button _discordButton = null;
        
        [SerializeField] private RectTransform _earlyAccessWarningPanel = null;
        [SerializeField] private Button _earlyAccessWarningPanelAgreeButton = null;
        [SerializeField] private RectTransform _creditsPanel = null;
        

        private EventManager _eventManager = null;
        private LoadingManager _loadingManager = null;

        void Start()
        {
            // Shown on every Start and hidden only by its agree button.
            _earlyAccessWarningPanel.gameObject.SetActive(true);
            
            _newGameButton.onClick.AddListener(OnNewGameButton);
            _loadGameButton.onClick.AddListener(OnLoadGameButton);
            _optionsButton.onClick.AddListener(OnOptionsButton);
            _creditsButton.onClick.AddListener(OnCreditsButton);
            _exitButton.onClick.AddListener(OnExitButton);
            _discordButton.onClick.AddListener(OnDiscordButton);
            
            _earlyAccessWarningPanelAgreeButton.onClick.AddListener(() => _earlyAccessWarningPanel.gameObject.SetActive(false));

            // All menu events go through the event manager held by the LoadingManager found here.
            _loadingManager = FindObjectOfType<LoadingManager>();
            if (!_loadingManager)
            {
                // DONT destroy bcs it means we're trying to load the mainMenu from a scene other than the engagement screen
                SceneManager.LoadScene("EngagementScreen");
            }
            else
            {
                InitialiseDependencies(_loadingManager);
            }
        }

        private void InitialiseDependencies(LoadingManager loadingManager)
        {
            _eventManager = loadingManager._eventManager;
        }

        void OnNewGameButton()
        {
            // Requests a switch to EnterGameState through the event system rather than loading a
            // scene directly.
            _eventManager.TriggerEvent(new StateChangeGameEvent(typeof(States.EnterGameState)));
        }
    
        void OnLoadGameButton()
        {
            // Opens the save/load menu in LOAD mode, passing null as the second argument.
            _eventManager.TriggerEvent(new DisplaySaveLoadMenuEvent(SaveLoadUiLayout.Mode.LOAD, null));
        }
    
        void OnOptionsButton()
        {
            _eventManager.TriggerEvent(new DisplayOptionsMenuEvent());
        }

        private void Update()
        {
            // Escape closes the credits panel only while it is open, checked on key release rather
            // than press.
            if (_creditsPanel.gameObject.activeSelf && Keyboard.current[Key.Escape].wasReleasedThisFrame)
            {
                _creditsPanel.gameObject.SetActive(false);
            }
        }

        void OnCreditsButton()
        {
            _creditsPanel.gameObject.SetActive(true);
        }

        void OnExitButton()
        {
            _eventManager.TriggerEvent(new ExitGameEvent());
        }

        void OnDiscordButton()
        {
            // Hands the Discord address held in Config to the platform's default URL handler.
            Application.OpenURL(Config.DISCORD_URL);
        }
    }   
}
