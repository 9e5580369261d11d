/*
 * Opens UI screens in answer to game events. InitialiseDependencies must run first: it stores the
 * managers and, through an EventLifecycleManagerHelper, subscribes one handler per event type, and
 * each handler instantiates a screen prefab and passes it what it needs, partly taken from the
 * event itself. The fade and loading-icon canvases are created on first use, kept across scene
 * loads and then reused, while the other screens are instantiated anew on each event.
 * AddDependencies supplies the GameStateManager separately for the pause menu. Other code can also
 * ask this class for tutorial and error screen prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Ixmezo.Events;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.UI;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using UnityEngine.Localization;

namespace Ixmezo.Managers
{
	public class UiResourceManager : MonoBehaviour
	{
		[SerializeField]
		Canvas _fadeScreenPrefab;

		[SerializeField]
		OptionsScreenLayout _optionsScreenPrefab;

		[SerializeField]
		SaveLoadUiLayout _saveLoadScreenPrefab;

		[SerializeField]
		Ixmezo.Ui.Screens.PauseMenuScreenLayout _pauseMenuScreenPrefab;

		[SerializeField]
		VictoryScreenLayout _victoryScreenPrefab;

        [SerializeField]
        DemoCompletedScreenLayout _demoCompletedScreenPrefab;

        [SerializeField]
        VersionScreenLayout _versionScreenPrefab;
        
		[SerializeField]
		TutorialHubScreenLayout _tutorialHubScreenPrefab;

		[SerializeField]
		Canvas _loadingIconScreenPrefab;

		[SerializeField]
		TradeRoutePlanningLayout _tradeRoutePlanningPrefab;
		
		[SerializeField]
		TradeRouteQueueLayout _tradeRouteQueuePrefab;

		[SerializeField]
		TradeRouteOverviewLayout _tradeRouteOverviewPrefab;
		
		[SerializeField]
		ErrorScreenLayout _errorScreenPrefab;

		[SerializeField]
		MessageBoxLayout _messageBoxScreenPrefab;

		[SerializeField]
		UiTutorialScreenLayout _uiTutorialScreenPrefab;

		[SerializeField]
		FeedbackScreenLayout _feedbackScreenPrefab;
		
		/// <summary>
		/// Searched by key in GetTutorialPrefab, where the first prefab with a matching key wins.
		/// </summary>
		[SerializeField]
		List<TutorialLayout> _tutorialPrefabs;

		/// <summary>
		/// Created on the first FadeScreenEvent, kept across scene loads and reused by every later
		/// fade.
		/// </summary>
		Canvas _fadeScreen;
		/// <summary>
		/// Created on the first LoadingIconDisplayEvent and afterwards only shown or hidden.
		/// </summary>
		Canvas _loadingIconScreen;
		/// <summary>
		/// OnDisplaySaveLoadMenuEvent asserts this is still null before it creates the save/load
		/// screen.
		/// </summary>
		SaveLoadUiLayout _saveLoadUiLayout;
		EventManager _eventManager;
		/// <summary>
		/// Set by AddDependencies rather than InitialiseDependencies, so the pause menu gets null
		/// if it opens before that call.
		/// </summary>
		GameStateManager _gameStateManager;
		AudioManager _audioManager;
		SaveManager _saveManager;
		InputManager _inputManager;

		/// <summary>
		/// Holds every event registration so that OnDestroy can release them together.
		/// </summary>
		EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

		/// <summary>
		/// The running fade, kept so that the next fade can kill it before starting its own.
		/// </summary>
		TweenerCore<float, float, FloatOptions> _fadeScreenTween;

		/// <summary>
		/// Must run before any handled event is raised, because the handlers use the managers
		/// stored here; it also creates a version screen that survives scene loads.
		/// </summary>
		public void InitialiseDependencies(EventManager eventManager, AudioManager audioManager, SaveManager saveManager, InputManager inputManager)
		{
			_eventManager = eventManager;
			_audioManager = audioManager;
			_saveManager = saveManager;
			_inputManager = inputManager;

			// The helper is created here, so OnDestroy depends on this method having run.
			_eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(_eventManager);
			_eventLifecycleManagerHelper.RegisterManagedEvent<DisplayPauseMenuEvent>(OnDisplayPauseMenu);
			_eventLifecycleManagerHelper.RegisterManagedEvent<DisplayOptionsMenuEvent>(OnDisplayOptionsMenu);
			_eventLifecycleManagerHelper.RegisterManagedEvent<LoadingIconDisplayEvent>(OnLoadingEvent);
			_eventLifecycleManagerHelper.RegisterManagedEvent<FadeScreenEvent>(OnFadeScreenEvent);
			_eventLifecycleManagerHelper.RegisterManagedEvent<DisplaySaveLoadMenuEvent>(OnDisplaySaveLoadMenuEvent);
			_eventLifecycleManagerHelper.RegisterManagedEvent<DisplayTutorialHubEvent>(OnDisplayTutorialHubEvent);
			_eventLifecycleManagerHelper.RegisterManagedEvent<VictoryGameEvent>(OnVictoryGameEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DemoCompletedEvent>(OnDemoCompletedGameEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayTradeRoutePlanningScreenEvent>(OnDisplayTradeRoutePlanningScreen);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayTradeRouteQueueScreenEvent>(OnDisplayTradeRouteQueueScreen);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayTradeRouteOverviewScreenEvent>(OnDisplayTradeRouteOverviewScreen);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayConfirmationMessageScreenEvent>(OnDisplayConfirmationMessageScreen);
            _eventLifecycleManagerHelper.RegisterManagedEvent<TriggerTutorialGameEvent>(OnTriggerTutorialGameEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayFeedbackScreenEvent>(OnDisplayFeedbackScreenEvent);

            VersionScreenLayout versionLayout = Instantiate(_versionScreenPrefab);
            // Keeps the version overlay alive when scenes change.
            DontDestroyOnLoad(versionLayout);
		}

		public void AddDependencies(GameStateManager gameStateManager)
		{
			_gameStateManager = gameStateManager;
		}

		void OnDestroy()
		{
			// Unregisters all handlers added in InitialiseDependencies, so no event reaches this
			// object after it is destroyed.
			_eventLifecycleManagerHelper.Destroy();
		}

		void OnDisplaySaveLoadMenuEvent(GameEvent gameEvent)
		{
			// Shows the loading icon first; the screen is built inside a DOTween sequence
			// callback, which runs when DOTween plays the sequence rather than within this
			// handler, and the icon is hidden once the screen is initialised.
			_eventManager.TriggerEvent(new LoadingIconDisplayEvent(true));

			DOTween.Sequence().AppendCallback(() => {
				// The cast assumes the event is a DisplaySaveLoadMenuEvent, which supplies the
				// game manager and the menu mode.
				DisplaySaveLoadMenuEvent saveLoadMenuEvent = gameEvent as DisplaySaveLoadMenuEvent;

				Assert.IsNull(_saveLoadUiLayout);
				
				_saveLoadUiLayout = Instantiate(_saveLoadScreenPrefab);
				_saveLoadUiLayout.Initialise(_eventManager, saveLoadMenuEvent._gameManager, _saveManager, saveLoadMenuEvent._saveLoadMenuMode);
				_eventManager.TriggerEvent(new LoadingIconDisplayEvent(false));
			});
		}

		void OnLoadingEvent(GameEvent gameEvent)
		{
			LoadingIconDisplayEvent loadingIconDisplayEvent = gameEvent as LoadingIconDisplayEvent;

			// The canvas is made once; for example, a true event creates and shows it, and a later
			// false event hides that same instance.
			if (_loadingIconScreen == null)
			{
				_loadingIconScreen = Instantiate(_loadingIconScreenPrefab);
				DontDestroyOnLoad(_loadingIconScreen.gameObject);
			}

			_loadingIconScreen.gameObject.SetActive(loadingIconDisplayEvent._doesDisplayScreen);
		}

		void OnVictoryGameEvent(GameEvent gameEvent)
		{
			// A new victory screen is created each time the event arrives.
			VictoryScreenLayout victoryScreen = Instantiate(_victoryScreenPrefab);
			victoryScreen.InitialiseDependencies(_eventManager);
		}

        void OnDemoCompletedGameEvent(GameEvent gameEvent)
        {
            DemoCompletedScreenLayout demoCompletedScreen = Instantiate(_demoCompletedScreenPrefab);
            demoCompletedScreen.InitialiseDependencies(_eventManager);
        }

        void OnDisplayFeedbackScreenEvent(GameEvent gameEvent)
        {
            var feedbackScreen = Instantiate(_feedbackScreenPrefab);
			feedbackScreen.InitialiseDependencies(_eventManager);
        }

		void OnDisplayTutorialHubEvent(GameEvent gameEvent)
		{
			TutorialHubScreenLayout tutorialHubScreen = Instantiate(_tutorialHubScreenPrefab);
			// The game manager is found by a scene search on each call, since this class never
			// receives one.
			GameManager gameManager = FindObjectOfType<GameManager>();
			// The hub receives this class too, so that it can request tutorial prefabs through
			// GetTutorialPrefab.
			tutorialHubScreen.InitialiseDependencies(gameManager, _eventManager, this);
		}

		void OnFadeScreenEvent(GameEvent gameEvent)
		{
			FadeScreenEvent fadeScreenEvent = gameEvent as FadeScreenEvent;

			if(_fadeScreen == null)
			{
				_fadeScreen = Instantiate(_fadeScreenPrefab);
				DontDestroyOnLoad(_fadeScreen.gameObject);
			}
			// The alpha is driven through the first CanvasGroup found under the fade canvas.
			CanvasGroup fadeScreenCanvas = _fadeScreen.GetComponentInChildren<CanvasGroup>();
	
			_fadeScreen.gameObject.SetActive(true);
			// The alpha jumps to the start value before tweening, so an event 0 -> 1 always fades
			// in from full transparency even if an earlier fade stopped midway.
			fadeScreenCanvas.alpha = fadeScreenEvent._initialAlphaValue;

			// Clicks are blocked for any fade whose target is not exactly 0: a fade 0 -> 1 blocks
			// them, while 1 -> 0 lets them through at once.
			fadeScreenCanvas.blocksRaycasts = !(fadeScreenEvent._finalAlphaValue == 0.0f);

			if (_fadeScreenTween != null)
			{
				// Stops an unfinished fade from competing with the new one over the same alpha.
				_fadeScreenTween.Kill();
			}
			_fadeScreenTween = fadeScreenCanvas.DOFade(fadeScreenEvent._finalAlphaValue, Config.SCENE_TRANSITION_DURATION);
			_fadeScreenTween.onComplete += (() => {
				// Only a fade ending at 0 deactivates the canvas; a fade to any other value leaves
				// it shown.
				if(fadeScreenEvent._finalAlphaValue == 0.0f)
				{
					_fadeScreen.gameObject.SetActive(false);
				}
			});
		}

		void OnDisplayOptionsMenu(GameEvent gameEvent)
		{
			OptionsScreenLayout layout = Instantiate(_optionsScreenPrefab);
			// The options screen receives the audio, save and input managers so it can change and
			// store settings.
			layout.InitialiseDependencies(_eventManager, _audioManager, _saveManager, _inputManager);
		}

		void OnDisplayPauseMenu(GameEvent gameEvent)
		{
			Ixmezo.Ui.Screens.PauseMenuScreenLayout pauseMenuLayout = Instantiate(_pauseMenuScreenPrefab);
			// Passes the stored GameStateManager, which is only set once AddDependencies has been
			// called.
			pauseMenuLayout.InitialiseDependencies(_eventManager, _gameStateManager);
		}

		void OnDisplayTradeRoutePlanningScreen(GameEvent gameEvent)
		{
			// The cast assumes the event type; the event supplies most of the screen's
			// dependencies, and only the event manager comes from this class.
			DisplayTradeRoutePlanningScreenEvent tradeRoutePlanningScreenEvent = gameEvent as DisplayTradeRoutePlanningScreenEvent;
			
			var tradeRoutePlanningScreen = Instantiate(_tradeRoutePlanningPrefab);
			tradeRoutePlanningScreen.InitialiseDependencies(tradeRoutePlanningScreenEvent._gameManager, tradeRoutePlanningScreenEvent._resourceManager, _eventManager, tradeRoutePlanningScreenEvent._ingameUiLayout);
			// Initialise runs after InitialiseDependencies and receives the selected building, the
			// completion action and the route data from the event.
			tradeRoutePlanningScreen.Initialise(tradeRoutePlanningScreenEvent._selectedBuilding, tradeRoutePlanningScreenEvent._onCompleteAction, tradeRoutePlanningScreenEvent._spaceRouteData);
		}

		void OnDisplayTradeRouteQueueScreen(GameEvent gameEvent)
		{
			DisplayTradeRouteQueueScreenEvent tradeRouteQueueScreenEvent = gameEvent as DisplayTradeRouteQueueScreenEvent;

			TradeRouteQueueLayout tradeRouteQueueLayout = Instantiate(_tradeRouteQueuePrefab);
			tradeRouteQueueLayout.InitialiseDependencies(
				tradeRouteQueueScreenEvent._gameManager,
				_eventManager,
				tradeRouteQueueScreenEvent._resourceManager,
				tradeRouteQueueScreenEvent._localisationManager,
				tradeRouteQueueScreenEvent._ingameUiLayout);
			
			// The queue opens for the planet of the building carried by the event.
			tradeRouteQueueLayout.Initialise(tradeRouteQueueScreenEvent._selectedBuilding.GetCurrentPlanet());
		}
		
		void OnDisplayTradeRouteOverviewScreen(GameEvent gameEvent)
		{
			DisplayTradeRouteOverviewScreenEvent tradeRouteOverviewScreenEvent = gameEvent as DisplayTradeRouteOverviewScreenEvent;
			TradeRouteOverviewLayout tradeRouteOverviewLayout = Instantiate(_tradeRouteOverviewPrefab);
			tradeRouteOverviewLayout.InitialiseDependencies(
				tradeRouteOverviewScreenEvent._gameManager, 
				tradeRouteOverviewScreenEvent._resourceManager, 
				_eventManager, 
				tradeRouteOverviewScreenEvent._localisationManager, 
				tradeRouteOverviewScreenEvent._ingameUiLayout);
			// Unlike the planning and queue screens, this overview takes no argument from the
			// event beyond its dependencies.
			tradeRouteOverviewLayout.Initialise();
		}

		void OnDisplayConfirmationMessageScreen(GameEvent gameEvent)
		{
			DisplayConfirmationMessageScreenEvent messageScreenEvent = gameEvent as DisplayConfirmationMessageScreenEvent;
			MessageBoxLayout messageBoxLayout = Instantiate(_messageBoxScreenPrefab);

			messageBoxLayout.InitialiseDependencies(this);
			// The event's message and OK action are wrapped in a MessageBoxEvent and shown
			// directly on the new message box.
			messageBoxLayout.DisplayMessage(new MessageBoxEvent(messageScreenEvent._confirmationMessage, messageScreenEvent._onOkAction));
		}

		void OnTriggerTutorialGameEvent(GameEvent gameEvent)
		{
			TriggerTutorialGameEvent tutorialEvent = gameEvent as TriggerTutorialGameEvent;

			// Only two tutorial keys are handled: the UI tutorial key opens its dedicated screen,
			// the trade-route planning key is raised again as a MessageBoxEvent, and any other key
			// is ignored.
			if (tutorialEvent._tutorialKey == "HELP_SHOW_UI_TUTORIAL")
			{
				Instantiate(_uiTutorialScreenPrefab);
			}
			else if (tutorialEvent._tutorialKey == TradeRoutePlanningLayout.HELP_PLANNING_TRADE_ROUTE_TUTORIAL_KEY)
			{
				_eventManager.TriggerEvent(new MessageBoxEvent(tutorialEvent._tutorialKey));
			}
		}

		public TutorialLayout GetTutorialPrefab(string tutorialKey)
		{
			TutorialLayout tutorialPrefab = null;

			// A linear search that returns the first prefab whose key equals the given one, or
			// null when no prefab matches.
			foreach (TutorialLayout tutorialLayout in _tutorialPrefabs)
			{
				if (tutorialLayout._tutorialKey == tutorialKey)
				{
					tutorialPrefab = tutorialLayout;
					break;
				}
			}

			return tutorialPrefab;
		}

		public ErrorScreenLayout GetErrorScreenPrefab()
		{
			return _errorScreenPrefab;
		}
	}
}
