/*
 * Screen shown when the demo ends: one button returns to the main menu and the others open
 * external pages in the system browser through Application.OpenURL. Listeners are attached in
 * Start, and InitialiseDependencies must supply the event manager before the main menu button is
 * used.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class DemoCompletedScreenLayout : MonoBehaviour
    {
        [SerializeField] private Button _wishlistButton;
        [SerializeField] private Button _mainMenuButton;
        [SerializeField] private Button _websiteButton;
        [SerializeField] private Button _twitterButton;
        [SerializeField] private Button _discordButton;
        [SerializeField] private Button _redditButton;
        [SerializeField] private Button _facebookButton;
        [SerializeField] private Button _instagramButton;
        [SerializeField] private Button _youtubeButton;

        private EventManager _eventManager;

        public void InitialiseDependencies(EventManager eventManager)
        {
            _eventManager = eventManager;
        }

        private void Start()
        {
            // Each button gets exactly one listener, since Start runs once per component.
            _wishlistButton.onClick.AddListener(OnWishlistButton);
            _mainMenuButton.onClick.AddListener(OnMainMenuButton);
            _websiteButton.onClick.AddListener(() => Application.OpenURL("https://www.game.example/"));
            _twitterButton.onClick.AddListener(() => Application.OpenURL("https://twitter.com/ExampleGame"));
            // This address is read from Config rather than written inline like the others.
            _discordButton.onClick.AddListener(() => Application.OpenURL(Config.DISCORD_URL));
            _youtubeButton.onClick.AddListener(() =>
                Application.OpenURL("https://www.youtube.com/channel/YOUR_CHANNEL_ID"));
            _facebookButton.onClick.AddListener(() => Application.OpenURL("https://www.facebook.com/ExampleGame/"));
            _instagramButton.onClick.AddListener(() => Application.OpenURL("https://www.instagram.com/examplegame/"));
            _redditButton.onClick.AddListener(() => Application.OpenURL("https://www.reddit.com/r/ExampleGame/"));
        }

        /// <summary>
        /// Raises QuitGameEvent first, then destroys this screen's own object.
        /// </summary>
        private void OnMainMenuButton()
        {
            _eventManager.TriggerEvent(new QuitGameEvent());
            Destroy(gameObject);
        }

        private void OnWishlistButton()
        {
            Application.OpenURL("https://store.steampowered.com/app/YOUR_STEAM_APP_ID/Example_Game/");
        }
    }
}
