/*
 * Drives the in-game interface. InitialiseDependencies wires buttons, tooltips and child panels
 * once the managers are handed over. While the in-game state is active, Update polls the game
 * manager each frame to show or hide panels, feed the clock and milestone text, handle keyboard
 * shortcuts and age toast messages. Game events reach it through handlers registered on a
 * lifecycle helper, which OnDestroy releases. Message boxes are queued so only one shows at a
 * time. The toast panel is held open by a coroutine that restarts whenever a new message appears,
 * and child layouts call back into the public tooltip and milestone methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Structures;
using Ixmezo.Types;
using Ixmezo.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

#pragma warning disable IDE0044 // Add readonly modifier, SerializeFields cannot be readonly

namespace Ixmezo.Ui
{
    /// <summary>
    /// InitialiseDependencies must be called before the first Update, because Update dereferences
    /// the managers that method stores.
    /// </summary>
    public class IngameUiLayout : MonoBehaviour
    {
        // Interacting with buildings and citizens
        [SerializeField] private GameElementInfoUiLayout _gameElementInfoUiLayout = default;

        // Displays information in a list of messages (i.e. a Completed 'X'/Finished labouring in 'X')
        [SerializeField] private NotificationBarLayout _notificationBarLayout = default;

        // Displays popup of messages (i.e. tutorial, more serious messages)
        [SerializeField] private MessageBoxLayout _messageBox = default;

        /// <summary>
        /// Shown together with the planet info panel only while a planet is selected and the camera
        /// is not in its galaxy state.
        /// </summary>
        [SerializeField] private BuildUiLayout _buildUiLayout = default;

        // Feedback
        [SerializeField] private Button _feedbackButton = default;

        // Clock panel
        [SerializeField] private Button _clockButton = default;
        /// <summary>
        /// Expanded clock label. Its visibility follows the saved expand-clock preference, and its
        /// string exposes _year, _day and _hour variables that Update writes each frame.
        /// </summary>
        [SerializeField] private LocalizeStringEvent _clockButtonText = default;
        [SerializeField] private Button _milestoneButton = default;
        /// <summary>
        /// Opened by the milestone button or ShowMilestone and closed by HideMilestone. While it is
        /// inactive and a planet is selected, the milestone button tooltip shows the next milestone
        /// instead.
        /// </summary>
        [SerializeField] private RectTransform _milestonePanel = default;

        // Speeds buttons
        [SerializeField] private List<Button> _speedButtons = default;

        // Menu
        [SerializeField] private Button _menuButton = default;
        /// <summary>
        /// Opens the tutorial hub, as does releasing F1 in Update.
        /// </summary>
        [SerializeField] private Button _helpButton = default;

        // Building tooltip
        [SerializeField] private BuildingTooltipLayout _buildingTooltip = default;

        // General Text tooltip
        [SerializeField] private RectTransform _tooltip = default;

        // Toast Text
        [SerializeField] private TMP_Text _toastText = default;
        /// <summary>
        /// Toggled by the toast coroutine; _toastText holds one line per pending event message.
        /// </summary>
        [SerializeField] private RectTransform _toastTextPanel = default;

        // building placement tooltip
        [SerializeField] private BuildingPlacementTooltipLayout _buildingPlacementTooltip = default;

        // neighbor efficiency tooltip
        [SerializeField] private NeighborEfficiencyTooltipLayout _neighborEfficiencyTooltipPrototype = default;
        /// <summary>
        /// Receives one clone of the prototype per woodcutter. The scale factor of its Canvas
        /// converts screen points into anchored positions.
        /// </summary>
        [SerializeField] private RectTransform _neighborEfficiencyTooltipPanel = default;

        /// <summary>
        /// Active exactly when the camera is in its galaxy state, as set on each in-game frame.
        /// </summary>
        [SerializeField] private GalaxyUiLayout _galaxyUiLayout = default;

        // planet
        [SerializeField] private PlanetInfoUiLayout _planetInfoUiLayout = default;

        /// <summary>
        /// Its _nextMilestone variable is a nested localised string whose population count and
        /// level variables are cached in Start.
        /// </summary>
        [SerializeField] private LocalizeStringEvent _milestoneText = default;

        // History
        [SerializeField] private HistoryUiLayout _historyUiLayout = default;

        /// <summary>
        /// The managers below are assigned only in InitialiseDependencies.
        /// </summary>
        private GameManager _gameManager;
        private GameStateManager _gameStateManager;
        private EventManager _eventManager;
        private InputManager _inputManager;
        private SaveManager _saveManager;

        /// <summary>
        /// Message boxes waiting for the single message box to close; Update shows the next one
        /// once the box is inactive.
        /// </summary>
        private readonly Queue<MessageBoxEvent> _messageBoxQueue = new();

        /// <summary>
        /// The running toast timer, or null when none runs. It is kept so that a new message can
        /// stop and restart it.
        /// </summary>
        private Coroutine _toastCoroutine;
        
        /// <summary>
        /// Owns every event registration made in InitialiseDependencies; all of them are released
        /// together in OnDestroy.
        /// </summary>
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        /// <summary>
        /// Holds one live tooltip per woodcutter between its DISPLAY and HIDE events.
        /// Dictionary.Add throws if the same woodcutter gets a second DISPLAY before a HIDE.
        /// </summary>
        private readonly Dictionary<WoodcutterComponent, NeighborEfficiencyTooltipLayout>
            _neighborEfficiencyTooltipLayouts = new();

        /// <summary>
        /// Set when the help action opens the tutorial hub and cleared by
        /// CloseTutorialHubGameEvent, so F1 cannot reopen the hub while it is showing.
        /// </summary>
        private bool _isTutorialHubDisplayed;
        
        /// <summary>
        /// Tooltip components looked up on the buttons and kept so their text can be swapped later.
        /// </summary>
        private Tooltipable _feedbackButtonTooltipable;
        private Tooltipable _clockButtonTooltipable;
        private Tooltipable _milestoneButtonTooltipable;

        /// <summary>
        /// Cached from the clock label's string; writing them updates the expanded clock text.
        /// </summary>
        private IntVariable _yearLocalisationVariable;
        private IntVariable _dayLocalisationVariable;
        private IntVariable _hourLocalisationVariable;

        /// <summary>
        /// Cached in Start from the milestone text. Update writes the two variables below only when
        /// the next milestone changes.
        /// </summary>
        private LocalizedString _nextMilestoneLocalizedString;
        private IntVariable _milestonePopulationCountLocalisedVariable;
        private IntVariable _milestonePopulationLevelLocalisedVariable;

        /// <summary>
        /// Set to the display string of the pause binding each time the pause tooltip is requested.
        /// </summary>
        private StringVariable _pauseShortcutLocalisationVariable;
        private LocalizedString _pauseShortcutTooltipLocalizedString;

        /// <summary>
        /// Canvas of the efficiency tooltip panel, read for its scale factor.
        /// </summary>
        private Canvas _tooltipPanelCanvas;
        
        /// <summary>
        /// Planet from the latest selection event, or null after any status other than SELECTED.
        /// </summary>
        private Planet _selectedPlanet;

        /// <summary>
        /// Stores the managers, registers the event handlers, and initialises the child layouts and
        /// button tooltips. It reads saved preferences to set the framerate display and clock
        /// expansion. ShowMilestone is called only after the milestone tooltip component has been
        /// fetched, because it writes to that component.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, EventManager eventManager, GameStateManager gameStateManager, InputManager inputManager,
            LocalisationManager localisationManager, ResourceManager resourceManager, UiResourceManager uiResourceManager, SaveManager saveManager)
        {
            _gameManager = gameManager;
            _eventManager = eventManager;
            _gameStateManager = gameStateManager;
            _inputManager = inputManager;
            _saveManager = saveManager;

            // Every handler goes through this helper so OnDestroy can unregister them all at once.
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            
            _eventLifecycleManagerHelper.RegisterManagedEvent<HideUiGameEvent>(OnHideUiGameEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<ShowUiGameEvent>(OnShowUiGameEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<MessageBoxEvent>(OnMessageBoxEvent);
            // This handler only clears the flag, letting F1 open the hub again.
            _eventLifecycleManagerHelper.RegisterManagedEvent<CloseTutorialHubGameEvent>(gameEvent =>
            {
               _isTutorialHubDisplayed = false; 
            });
            _eventLifecycleManagerHelper.RegisterManagedEvent<PhotoModeToggleEvent>(OnPhotoModeToggleEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayEfficiencyTooltipGameEvent>(
                OnDisplayEfficiencyTooltipGameEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PlanetSelectionEvent>(OnPlanetSelectionEvent);

            _historyUiLayout.InitialiseDependencies(gameManager, this);

            _planetInfoUiLayout.InitialiseDependencies(gameManager, resourceManager, eventManager, this);

            _galaxyUiLayout.InitialiseDependencies(gameManager, resourceManager, _eventManager, localisationManager, this);

            _buildingTooltip.InitialiseDependencies(resourceManager);

            _feedbackButton.onClick.AddListener(OnFeedbackButton);
            _feedbackButtonTooltipable = _feedbackButton.GetComponent<Tooltipable>();
            _feedbackButtonTooltipable.InitialiseDependencies(this);
            _feedbackButtonTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                "UI_FEEDBACK_BUTTON_TOOLTIP_TEXT"));
            
            // menu
            var menuTooltipable = _menuButton.GetComponent<Tooltipable>();
            menuTooltipable.InitialiseDependencies(this);
            // The shortcut text is the display name of the F10 key, captured once here.
            var menuTooltipLocalizedString = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                "UI_MENU_BUTTON_TOOLTIP_TEXT")
            {
                {
                    "_shortcut", new StringVariable
                    {
                        Value = Keyboard.current[Key.F10].displayName
                    }
                }
            };
            menuTooltipable.SetTooltipText(menuTooltipLocalizedString);

            // help button
            var helpTooltipable = _helpButton.GetComponent<Tooltipable>();
            helpTooltipable.InitialiseDependencies(this);
            var helpTooltipLocalizedString = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                "UI_HELP_BUTTON_TOOLTIP_TEXT")
            {
                {
                    "_shortcut", new StringVariable
                    {
                        Value = Keyboard.current[Key.F1].displayName
                    }
                }
            };
            helpTooltipable.SetTooltipText(helpTooltipLocalizedString);

            _messageBox.InitialiseDependencies(uiResourceManager, _eventManager);

            // Both preferences default to false when no value has been saved.
            var displayFramerate = saveManager.GetBoolValue(SaveManager.SHOW_FRAMERATE_PREFERENCE_ID, false);
            // The search includes inactive objects. The layout's parent is what gets shown or
            // hidden, and nothing happens when no such layout exists.
            var framePerSecondLayout = FindObjectOfType<FramePerSecondLayout>(true);
            if (framePerSecondLayout != null)
            {
                framePerSecondLayout.transform.parent.gameObject.SetActive(displayFramerate);
            }

            // Applies the saved preference now; OnClockButton later flips it and saves it.
            var expandClock = saveManager.GetBoolValue(SaveManager.EXPAND_CLOCK_PREFERENCE_ID, false);
            _clockButtonText.gameObject.SetActive(expandClock);
            _clockButton.onClick.AddListener(OnClockButton);
            _clockButtonTooltipable = _clockButton.GetComponent<Tooltipable>();
            _clockButtonTooltipable.InitialiseDependencies(this);

            _milestoneButton.onClick.AddListener(OnMilestoneButton);
            _milestoneButtonTooltipable = _milestoneButton.GetComponent<Tooltipable>();
            _milestoneButtonTooltipable.InitialiseDependencies(this);

            ShowMilestone();

            // preferences
            if (expandClock)
            {
                // The expanded clock uses a fixed tooltip. When the clock is collapsed, Update
                // instead writes the current world time into this tooltip every frame.
                _clockButtonTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                    "UI_CLOCK_BUTTON_TOOLTIP_TEXT"));
            }

            // localisation variable
            _yearLocalisationVariable = _clockButtonText.StringReference["_year"] as IntVariable;
            _dayLocalisationVariable = _clockButtonText.StringReference["_day"] as IntVariable;
            _hourLocalisationVariable = _clockButtonText.StringReference["_hour"] as IntVariable;

            _notificationBarLayout.InitialiseDependencies(_gameManager, resourceManager, this);

            _buildingPlacementTooltip.InitialiseDependencies(resourceManager);
            // Hidden until ShowBuildingPlacementTooltip is called.
            _buildingPlacementTooltip.gameObject.SetActive(false);

            // The prototype stays inactive; only its clones are shown.
            _neighborEfficiencyTooltipPrototype.gameObject.SetActive(false);
        }

        /// <summary>
        /// Caches the milestone variables, wires the menu, help and speed buttons, and hides the
        /// transient panels. It requires the milestone string to contain a nested _nextMilestone
        /// string with _populationCount and _populationLevel integer variables.
        /// </summary>
        private void Start()
        {
            _nextMilestoneLocalizedString = _milestoneText.StringReference["_nextMilestone"] as LocalizedString;
            _milestonePopulationCountLocalisedVariable = _nextMilestoneLocalizedString!["_populationCount"] as IntVariable;
            _milestonePopulationLevelLocalisedVariable = _nextMilestoneLocalizedString!["_populationLevel"] as IntVariable;

            _menuButton.onClick.AddListener(OnMenuButton);
            _helpButton.onClick.AddListener(OnHelpButton);
        
            for(var i = 0; i < _speedButtons.Count; ++i)
            {
                var speedButton = _speedButtons[i];

                // Copied on each iteration. A lambda capturing the for-loop variable directly
                // would see its final value, so every button would request the same speed.
                var speed = i;
                speedButton.onClick.AddListener(() => ChangeSpeed(speed));

                var speedButtonTooltipable = speedButton.GetComponent<Tooltipable>();
                speedButtonTooltipable.InitialiseDependencies(this);
                // Button 0 is the pause button. Its tooltip is built on demand through
                // OnPauseButtonTooltip, so it shows the current binding of the pause action.
                if (i == 0)
                {
                    // Initial value, replaced on the first tooltip request.
                    _pauseShortcutLocalisationVariable = new StringVariable{Value = "Space"};
                    _pauseShortcutTooltipLocalizedString =
                        new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                            "UI_PAUSE_BUTTON_TOOLTIP")
                        {
                            {"_shortcut", _pauseShortcutLocalisationVariable}
                        };
                    speedButtonTooltipable.SetTooltipAction(OnPauseButtonTooltip);
                }
                else
                {
                    // Every other button shows its speed ratio from
                    // MiscUtilities.GetSpeedFromIndex and its own index as the shortcut. For
                    // example, button 2 lists shortcut 2, matching the Digit2 handling in Update.
                    var tooltipLocalizedString =
                        new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                            "UI_SPEED_BUTTON_TOOLTIP")
                        {
                            {
                                "_speedRatio", new IntVariable
                                {
                                    Value = MiscUtilities.GetSpeedFromIndex(i)
                                }
                            },
                            {
                                "_shortcut", new IntVariable
                                {
                                    Value = i
                                }
                            }
                        };
                    speedButtonTooltipable.SetTooltipText(tooltipLocalizedString);
                }
            }
            
            // Transient panels start hidden. They are shown later by the toast coroutine, the
            // message queue, the tooltip methods and, for the galaxy panel, by Update each frame.
            _toastTextPanel.gameObject.SetActive(false);
            _messageBox.gameObject.SetActive(false);
            _buildingTooltip.gameObject.SetActive(false);
            _tooltip.gameObject.SetActive(false);
            _galaxyUiLayout.gameObject.SetActive(false);

            _tooltipPanelCanvas = _neighborEfficiencyTooltipPanel.GetComponent<Canvas>();
        }

        /// <summary>
        /// Called by the tooltip component when the pause tooltip is shown. It refreshes the
        /// shortcut variable from the pause action's binding, then returns the same localised
        /// string each time.
        /// </summary>
        private LocalizedString OnPauseButtonTooltip()
        {
            _pauseShortcutLocalisationVariable.Value =
                _inputManager.GetPlayerActions().PauseSpeed.GetBindingDisplayString();
            return _pauseShortcutTooltipLocalizedString;
        }

        /// <summary>
        /// The helper is null if InitialiseDependencies never ran, hence the check.
        /// </summary>
        private void OnDestroy()
        {
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }

        private void OnPlanetSelectionEvent(GameEvent gameEvent)
        {
            var planetSelectionEvent = gameEvent as PlanetSelectionEvent;
            // Any status other than SELECTED clears the stored planet.
            if (planetSelectionEvent._selectionStatusType == SelectionStatusType.SELECTED)
            {
                _selectedPlanet = planetSelectionEvent._selectedPlanet;
            }
            else
            {
                _selectedPlanet = null;
            }
        }

        private void OnFeedbackButton()
        {
            _eventManager.TriggerEvent(new DisplayFeedbackScreenEvent());
        }

        /// <summary>
        /// Toggles the saved expand-clock preference and applies it at once. For example, a saved
        /// false becomes true: the label appears and true is written back.
        /// </summary>
        private void OnClockButton()
        {
            var expandClock = !_saveManager.GetBoolValue(SaveManager.EXPAND_CLOCK_PREFERENCE_ID, false);
            _clockButtonText.gameObject.SetActive(expandClock);
            _saveManager.SetBoolValue(SaveManager.EXPAND_CLOCK_PREFERENCE_ID, expandClock);

            if (expandClock)
            {
                // Only the expanded case sets a tooltip here, because Update rewrites the
                // collapsed tooltip each frame.
                _clockButtonTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                    "UI_CLOCK_BUTTON_TOOLTIP_TEXT"));
            }
        }

        /// <summary>
        /// Opens the milestone panel, gives its button the generic milestone tooltip, and closes
        /// the history panel.
        /// </summary>
        private void OnMilestoneButton()
        {
            _milestonePanel.gameObject.SetActive(true);
            _milestoneButtonTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                "UI_MILESTONE_BUTTON_TOOLTIP_TEXT"));
            _historyUiLayout.HideHistoryPanel();
        }

        /// <summary>
        /// Keeps one screen-space efficiency tooltip per woodcutter. DISPLAY creates the tooltip,
        /// UPDATE moves it and refreshes its value, and HIDE destroys it.
        /// </summary>
        private void OnDisplayEfficiencyTooltipGameEvent(GameEvent gameEvent)
        {
            var displayEfficiencyTooltipGameEvent = gameEvent as DisplayEfficiencyTooltipGameEvent;
            // WorldToScreenPoint returns pixels, while anchoredPosition is in canvas units, so
            // positions below are divided by this factor. With a factor of 2, the screen point
            // (800, 400) becomes (400, 200).
            var scaling = _tooltipPanelCanvas.scaleFactor;
            switch (displayEfficiencyTooltipGameEvent._statusType)
            {
                case DisplayEfficiencyTooltipGameEvent.EventStatusType.DISPLAY:
                {
                    // Each DISPLAY instantiates a fresh clone under the panel, keyed by the
                    // woodcutter for later UPDATE and HIDE events.
                    var neighborEfficiencyTooltipLayout = Instantiate(_neighborEfficiencyTooltipPrototype,
                        _neighborEfficiencyTooltipPanel);
                    _neighborEfficiencyTooltipLayouts.Add(displayEfficiencyTooltipGameEvent._woodcutterComponent,
                        neighborEfficiencyTooltipLayout);

                    var position = _gameManager.GetCameraController().GetCamera().WorldToScreenPoint(
                        displayEfficiencyTooltipGameEvent._woodcutterComponent.transform.position);
                    ((RectTransform)neighborEfficiencyTooltipLayout.transform).anchoredPosition = position / scaling;
                    neighborEfficiencyTooltipLayout.gameObject.SetActive(true);
                    break;
                }
                case DisplayEfficiencyTooltipGameEvent.EventStatusType.UPDATE:
                {
                    // An UPDATE for a woodcutter with no displayed tooltip is ignored.
                    if (_neighborEfficiencyTooltipLayouts.TryGetValue(displayEfficiencyTooltipGameEvent._woodcutterComponent,
                        out var neighborEfficiencyTooltipLayout))
                    {
                        var position = _gameManager.GetCameraController().GetCamera().WorldToScreenPoint(
                            displayEfficiencyTooltipGameEvent._woodcutterComponent.transform.position);
                        ((RectTransform)neighborEfficiencyTooltipLayout.transform).anchoredPosition = position / scaling;

                        // Recomputes the shown value from the woodcutter's building and that
                        // building's current planet.
                        var buildingComponent = displayEfficiencyTooltipGameEvent._woodcutterComponent.GetComponent<BuildingComponent>();
                        neighborEfficiencyTooltipLayout.SetEfficiencyValue(
                            displayEfficiencyTooltipGameEvent._woodcutterComponent.GetTheoreticalAreaEfficiency(buildingComponent, buildingComponent.GetCurrentPlanet()));
                    }

                    break;
                }
                case DisplayEfficiencyTooltipGameEvent.EventStatusType.HIDE:
                {
                    // HIDE removes the entry before destroying the clone, so a later DISPLAY for
                    // the same woodcutter can add it again.
                    if (_neighborEfficiencyTooltipLayouts.TryGetValue(displayEfficiencyTooltipGameEvent._woodcutterComponent,
                        out var neighborEfficiencyTooltipLayout))
                    {
                        neighborEfficiencyTooltipLayout.gameObject.SetActive(false);
                        _neighborEfficiencyTooltipLayouts.Remove(
                            displayEfficiencyTooltipGameEvent._woodcutterComponent);
                        Destroy(neighborEfficiencyTooltipLayout.gameObject);
                    }

                    break;
                }
                default:
                    // Any status outside the three handled values throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Photo mode disables only the Canvas component. That stops drawing the interface while
        /// this GameObject, and so its Update, stay active.
        /// </summary>
        private void OnPhotoModeToggleEvent(GameEvent gameEvent)
        {
            var photoModeToggleEvent = gameEvent as PhotoModeToggleEvent;

            var uiCanvas = GetComponent<Canvas>();
            if (uiCanvas != null)
            {
                uiCanvas.enabled = !photoModeToggleEvent._isPhotoModeEnabled;
            }
        }

        /// <summary>
        /// Shared by the help button and the F1 key in Update. It marks the hub as displayed before
        /// raising the event.
        /// </summary>
        private void OnHelpButton()
        {
            // tutorial
            _isTutorialHubDisplayed = true;
            _eventManager.TriggerEvent(new DisplayTutorialHubEvent());
        }

        /// <summary>
        /// The menu button raises a pause event and does nothing else here.
        /// </summary>
        private void OnMenuButton()
        {
            _eventManager.TriggerEvent(new PauseGameEvent());
        }

        /// <summary>
        /// Used by the speed buttons and the digit keys with a speed index. Button and digit
        /// indices match, so Digit3 and button 3 request the same speed.
        /// </summary>
        private void ChangeSpeed(int speed)
        {
            _gameManager.ChangeSpeed(speed);
        }

        private void OnShowUiGameEvent(GameEvent gameEvent)
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivating the whole GameObject also stops Update until ShowUiGameEvent reactivates
        /// it.
        /// </summary>
        private void OnHideUiGameEvent(GameEvent gameEvent)
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Queues the incoming box and shows the oldest queued one if the message box is not
        /// active. Update calls this with null to show the next queued box; then nothing is
        /// enqueued and only the dequeue happens. For example, when two boxes arrive while one is
        /// open, both wait, and Update shows them one at a time as each closes.
        /// </summary>
        private void OnMessageBoxEvent(GameEvent gameEvent)
        {
            var messageBoxEvent = gameEvent as MessageBoxEvent;
            if (gameEvent != null)
            {
                _messageBoxQueue.Enqueue(messageBoxEvent);
            }

            if (!_messageBox.isActiveAndEnabled)
            {
                _messageBox.DisplayMessage(_messageBoxQueue.Dequeue());
            }
        }
        
        /// <summary>
        /// Public so other layouts can open the panel; it also runs during initialisation. While
        /// the panel is open, the milestone button shows a generic tooltip.
        /// </summary>
        public void ShowMilestone()
        {
            _milestonePanel.gameObject.SetActive(true);
            _milestoneButtonTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                "UI_MILESTONE_BUTTON_TOOLTIP_TEXT"));
        }

        /// <summary>
        /// Only hides the panel. Update then switches the button tooltip to the next-milestone
        /// string while a planet is selected.
        /// </summary>
        public void HideMilestone()
        {
            _milestonePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing outside the in-game state. Otherwise it sets panel visibility from the
        /// current selection and camera state, ages toasts, handles the shortcuts, and refreshes
        /// the speed buttons, milestone variables and clock.
        /// </summary>
        private void Update()
        {
            if (_gameStateManager.IsCurrentState<IngameState>())
            {
                // F1 opens the tutorial hub only when the hub is not already shown and neither the
                // game manager nor the input manager locks input.
                if(!_isTutorialHubDisplayed && Keyboard.current[Key.F1].wasReleasedThisFrame && !_gameManager.GetAreInputLocked()
                   && !_inputManager.AreGameInputLocked())
                {
                    OnHelpButton();
                }

                // display message
                if (_messageBoxQueue.Count > 0 && !_messageBox.isActiveAndEnabled)
                {
                    // Shows the next queued box once the previous one has closed.
                    OnMessageBoxEvent(null);
                }

                var selectedBuilding = _gameManager.GetSelectedBuilding();
                var selectedResourceLocation = _gameManager.GetSelectedResourceLocation();
                var selectedCitizen = _gameManager.GetSelectedCitizen();
                // The info panel is visible whenever a building, resource location or citizen is
                // selected.
                _gameElementInfoUiLayout.gameObject.SetActive(selectedBuilding != null ||
                                                              selectedResourceLocation != null ||
                                                              selectedCitizen != null);

                var selectedPlanet = _gameManager.GetSelectedPlanet();
                // The planet buttons and info need a selected planet and a camera outside the
                // galaxy state. In the galaxy state only the galaxy panel shows.
                var displayPlanetButtons = selectedPlanet != null &&
                                           !_gameManager.GetCameraController()
                                               .IsCurrentState<GalaxyCameraState>();
                _buildUiLayout.gameObject.SetActive(displayPlanetButtons);
                _planetInfoUiLayout.gameObject.SetActive(displayPlanetButtons);

                _galaxyUiLayout.gameObject.SetActive(_gameManager.GetCameraController()
                    .IsCurrentState<GalaxyCameraState>());

                // Ages toast messages and removes expired ones on every in-game frame.
                DisplayLastEventMessages();

                // input manager keys
                if (_gameStateManager.IsCurrentState<IngameState>() && !_gameManager.GetAreInputLocked() && !_inputManager.AreGameInputLocked())
                {
                    // Pause works as a toggle. While paused, it raises RestoreGameSpeedEvent;
                    // otherwise it raises a change to PAUSED. The else-if chain handles at most
                    // one shortcut per frame, checking pause first.
                    if (_inputManager.GetPlayerActions().PauseSpeed.WasReleasedThisFrame())
                    {
                        if (_gameManager.GetSpeedIndex() == TimeSpeed.PAUSED)
                        {
                            _eventManager.TriggerEvent(new RestoreGameSpeedEvent());
                        }
                        else
                        {
                            _eventManager.TriggerEvent(new ChangeGameSpeedEvent(TimeSpeed.PAUSED));
                        }
                    }
                    else if (Keyboard.current[Key.Digit1].wasReleasedThisFrame)
                    {
                        // Digits 1 to 3 set the speed index directly through the game manager
                        // rather than through an event.
                        ChangeSpeed(1);
                    }
                    else if (Keyboard.current[Key.Digit2].wasReleasedThisFrame)
                    {
                        ChangeSpeed(2);
                    }
                    else if (Keyboard.current[Key.Digit3].wasReleasedThisFrame)
                    {
                        ChangeSpeed(3);
                    }
                }

                for (var i = 0; i < _speedButtons.Count; ++i)
                {
                    var speedButton = _speedButtons[i];
                    // The button for the current speed index is disabled and all others stay
                    // clickable. For example, at index 2 only button 2 cannot be pressed.
                    speedButton.interactable = i != _gameManager.GetSpeedIndex();
                }

                // milestone
                if (selectedPlanet != null)
                {
                    var milestoneInfo = selectedPlanet.GetNextMilestoneInfo();
                    // if needed update localised variables
                    if (_milestonePopulationCountLocalisedVariable.Value != milestoneInfo._populationCount ||
                        _milestonePopulationLevelLocalisedVariable.Value != milestoneInfo._populationLevel)
                    {
                        // Both variables are written between BeginUpdating and EndUpdating, so the
                        // strings using them refresh once after both change, not after each
                        // assignment.
                        PersistentVariablesSource.BeginUpdating();
                        _milestonePopulationCountLocalisedVariable.Value = milestoneInfo._populationCount;
                        _milestonePopulationLevelLocalisedVariable.Value = milestoneInfo._populationLevel;
                        PersistentVariablesSource.EndUpdating();
                    }

                    // While the milestone panel is closed, the button tooltip shows the next
                    // milestone. ShowMilestone sets the generic text when the panel opens.
                    if (!_milestonePanel.gameObject.activeSelf)
                    {
                        _milestoneButtonTooltipable.SetTooltipText(_nextMilestoneLocalizedString);
                    }
                }

                // clock
                if (!_clockButtonText.gameObject.activeSelf)
                {
                    // Collapsed clock: the tooltip receives the current world time, rebuilt every
                    // frame.
                    _clockButtonTooltipable.SetTooltipText(MiscUtilities.GetLocalisedWorldTime(_gameManager.GetWorldTime()));
                }
                else
                {
                    // Expanded clock: year, day and hour feed the label's variables, which refresh
                    // its text.
                    var worldTime = _gameManager.GetWorldTime();
                    _yearLocalisationVariable.Value = worldTime._year;
                    _dayLocalisationVariable.Value = worldTime._day;
                    _hourLocalisationVariable.Value = worldTime._hour;
                }
            }
        }

        /// <summary>
        /// Ages each pending event message and drops the expired ones. It rebuilds the toast text
        /// when the list changes or a message is new, and restarts the toast timer when any message
        /// is new.
        /// </summary>
        private void DisplayLastEventMessages()
        {
            var clearCurrentCoroutine = false;
            var shouldUpdateToastText = false;
            var messages = _gameManager.GetEventMessages();
            // Walks backwards so RemoveAt does not shift the messages not yet visited.
            for (var i = messages.Count - 1; i >= 0; --i)
            {
                var eventMessage = messages[i];
                // A display time of exactly zero marks a message not seen yet, because the time is
                // incremented after this check on every pass.
                if (eventMessage._displayTime == 0f)
                {
                    clearCurrentCoroutine = true;
                    shouldUpdateToastText = true;
                }
                else if (eventMessage._displayTime >= Config.TOAST_MESSAGE_LENGTH)
                {
                    // Messages that reach the toast length leave the list; they go to the history
                    // only when flagged.
                    if (eventMessage._shouldBeKeptInHistory)
                    {
                        _gameManager.AddToEventHistory(eventMessage);
                    }

                    messages.RemoveAt(i);
                    shouldUpdateToastText = true;
                }

                // Unscaled time keeps toasts ageing at the same rate whether the game is paused or
                // sped up. A message added this frame is at 0, triggers a restart, and is removed
                // on the first frame its time reaches TOAST_MESSAGE_LENGTH.
                eventMessage._displayTime += Time.unscaledDeltaTime;
            }

            if (shouldUpdateToastText)
            {
                // The text is rebuilt from all remaining messages, one per line, in list order.
                var stringBuilder = new StringBuilder();
                foreach (var eventMessage in messages)
                {
                    stringBuilder.AppendLine(eventMessage._messageContent);
                }

                _toastText.SetText(stringBuilder);
            }

            if (clearCurrentCoroutine)
            {
                // Stopping the old timer means the panel stays open for a full toast length after
                // the latest new message.
                if (_toastCoroutine != null)
                {
                    StopCoroutine(_toastCoroutine);
                    _toastCoroutine = null;
                }

                _toastCoroutine = StartCoroutine(DisplayMessageTimerCouroutine());
            }
        }

        /// <summary>
        /// Shows the toast panel and closes the history panel. It then waits in real time, so
        /// pausing does not hold the panel open, and finally hides the panel and clears the stored
        /// coroutine.
        /// </summary>
        private IEnumerator DisplayMessageTimerCouroutine()
        {
            _toastTextPanel.gameObject.SetActive(true);
            _historyUiLayout.HideHistoryPanel();
            yield return new WaitForSecondsRealtime(Config.TOAST_MESSAGE_LENGTH);
            _toastTextPanel.gameObject.SetActive(false);
            _toastCoroutine = null;
        }

        /// <summary>
        /// The caller fills the building tooltip through the action before it is positioned and
        /// shown. The general tooltip is hidden so only one tooltip is visible.
        /// </summary>
        public void ShowBuildingTooltip(Action<BuildingTooltipLayout> buildingTooltipAction, Vector3 tooltipPosition)
        {
            _tooltip.gameObject.SetActive(false);
            buildingTooltipAction.Invoke(_buildingTooltip);
            _buildingTooltip.transform.position = tooltipPosition;
            _buildingTooltip.gameObject.SetActive(true);
            var tooltipRect = _buildingTooltip.transform as RectTransform;
            UpdatePivot(tooltipRect, tooltipPosition);
        }

        /// <summary>
        /// Disabling the LocalizeStringEvent keeps it from overwriting the raw text with its
        /// localised string.
        /// </summary>
        public void ShowRawTooltip(string tooltipText, Vector3 tooltipPosition)
        {
            var localizeStringEvent = _tooltip.GetComponentInChildren<LocalizeStringEvent>();
            if (localizeStringEvent != null)
            {
                localizeStringEvent.enabled = false;
            }

            _tooltip.GetComponentInChildren<TMP_Text>().SetText(tooltipText);
            _tooltip.position = tooltipPosition;
            _tooltip.gameObject.SetActive(true);
            _buildingTooltip.gameObject.SetActive(false);
            UpdatePivot(_tooltip, tooltipPosition);
        }

        /// <summary>
        /// Re-enables the LocalizeStringEvent that ShowRawTooltip may have disabled, so the
        /// localised string drives the text again.
        /// </summary>
        public void ShowTooltip(LocalizedString tooltipLocalizedString, Vector3 tooltipPosition)
        {
            var localizeStringEvent = _tooltip.GetComponentInChildren<LocalizeStringEvent>();
            localizeStringEvent.StringReference = tooltipLocalizedString;
            localizeStringEvent.enabled = true;
            _tooltip.position = tooltipPosition;
            _tooltip.gameObject.SetActive(true);
            _buildingTooltip.gameObject.SetActive(false);
            UpdatePivot(_tooltip, tooltipPosition);
        }

        /// <summary>
        /// Changes the text of a tooltip that is already shown, without moving it.
        /// </summary>
        public void UpdateTooltip(LocalizedString tooltipLocalizedString)
        {
            var localizeStringEvent = _tooltip.GetComponentInChildren<LocalizeStringEvent>();
            localizeStringEvent.StringReference = tooltipLocalizedString;
            localizeStringEvent.enabled = true;
        }

        /// <summary>
        /// Writes the text directly and leaves the LocalizeStringEvent as it is, so this pairs with
        /// ShowRawTooltip.
        /// </summary>
        public void UpdateRawTooltip(string rawString)
        {
            _tooltip.GetComponentInChildren<TMP_Text>().SetText(rawString);
        }

        /// <summary>
        /// Sets the pivot so the tooltip grows away from the point. At (900, 300) the pivot becomes
        /// (1, 0), and the tooltip extends left and upward; at (100, 600) it becomes (0, 1), and it
        /// extends right and downward.
        /// </summary>
        private static void UpdatePivot(RectTransform tooltipRect, Vector3 tooltipPosition)
        {
            var pivot = tooltipRect.pivot;
            pivot.x = tooltipPosition.x > 720f ? 1f : 0f;
            pivot.y = tooltipPosition.y > 500f ? 1f : 0f;

            tooltipRect.pivot = pivot;
        }

        /// <summary>
        /// Closes whichever of the two tooltips is shown.
        /// </summary>
        public void HideTooltip()
        {
            _tooltip.gameObject.SetActive(false);
            _buildingTooltip.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Hides the toast at once; a running timer still ends later and hides the panel again.
        /// </summary>
        public void HideToastPanel()
        {
            _toastTextPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// The tooltip is filled for the given prefab and planet before it becomes visible.
        /// </summary>
        public void ShowBuildingPlacementTooltip(BuildingComponent selectedPrefab, Planet selectedPlanet)
        {
            _buildingPlacementTooltip.SetSelectedBuilding(selectedPrefab, selectedPlanet);
            _buildingPlacementTooltip.gameObject.SetActive(true);
        }

        public void HideBuildingPlacementTooltip()
        {
            _buildingPlacementTooltip.gameObject.SetActive(false);
        }
    }
}
