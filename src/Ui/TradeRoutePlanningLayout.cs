/*
 * Drives the screen where a spaceship route is planned or edited: the player picks a ship, appends
 * destination planets as stopovers, assigns cargo through a shared resource picker, and then
 * submits or closes. InitialiseDependencies must come first, because it builds the per-planet
 * destination buttons, pauses the game and locks input; Initialise then resets or loads the route.
 * _spaceRouteData._stopovers and _stopoverUiLayouts are kept in step by index, and each change to
 * them reruns the validity, payload, unload and loop checks across the stopover layouts. Closing
 * restores speed and input and sends SpaceRouteEditionCompletedEvent before the object destroys
 * itself.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.Structures;
using Ixmezo.Types;
using Ixmezo.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class TradeRoutePlanningLayout : MonoBehaviour
    {
        /// <summary>
        /// Serves both as the tutorial to trigger and as the key saved in the game manager, so the
        /// help opens by itself only the first time.
        /// </summary>
        public static readonly string HELP_PLANNING_TRADE_ROUTE_TUTORIAL_KEY = "HELP_PLANNING_TRADE_ROUTE";

        [SerializeField] private TitleBarLayout _titleBar;
        [SerializeField] private Button _helpButton;

        [SerializeField] private Button _shipButtonPrototype;
        [SerializeField] private RectTransform _shipSelectionPanel;
        [SerializeField] private RectTransform _nextDestinationSelectionPanel;
        [SerializeField] private TextIconButtonLayout _nextDestinationPlanetButtonPrototype;
        [SerializeField] private StopoverUiLayout _stopoverPrototype;
        [SerializeField] private RectTransform _stopoversPanel;
        [SerializeField] private Toggle _repeatToggle;
        [SerializeField] private Button _planMissionButton;
        [SerializeField] private LocalizeStringEvent _planMissionButtonText;

        [SerializeField] private Button _resourceSelectionPanelBackgroundButton;
        [SerializeField] private RectTransform _resourceSelectionPanel;
        [SerializeField] private ResourceButtonLayout _resourceSelectionButtonPrototype;

        /// <summary>
        /// Built on the first call to ShowResourceSelectionPanel and reused afterwards; only their
        /// click listeners are replaced on each opening.
        /// </summary>
        private readonly List<ResourceButtonLayout> _selectableResourceButtons = new List<ResourceButtonLayout>();

        private readonly List<ResourceType> _spaceshipTypes = new List<ResourceType>()
            {ResourceType.SMALL_SPACESHIP, ResourceType.RED_SPACESHIP, ResourceType.BLUE_SPACESHIP};

        /// <summary>
        /// One button per ship type, created lazily in Initialise and reused if Initialise runs
        /// again.
        /// </summary>
        private readonly Dictionary<ResourceType, Button> _spaceshipButtons = new Dictionary<ResourceType, Button>();

        /// <summary>
        /// Parallel to _spaceRouteData._stopovers: the layout at index i edits stopover i, and
        /// RemoveStopover removes from both at the same index to keep that true.
        /// </summary>
        private readonly List<StopoverUiLayout> _stopoverUiLayouts = new List<StopoverUiLayout>();
        private readonly List<TextIconButtonLayout> _planetButtons = new List<TextIconButtonLayout>();

        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;
        private IngameUiLayout _ingameUiLayout;
        private SpaceRouteData _spaceRouteData;
        private Action<SpaceRouteData> _onCompleteAction;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private BuildingComponent _selectedBuilding;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager,
            EventManager eventManager,
            IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _eventManager = eventManager;
            _ingameUiLayout = ingameUiLayout;

            // Each planet gets a button that appends it as a new stopover; C# gives each foreach
            // iteration its own planet variable, so each lambda adds the planet it was built for.
            foreach (var planet in _gameManager.GetSolarSystem().GetPlanets())
            {
                TextIconButtonLayout nextDestinationButton =
                    Instantiate(_nextDestinationPlanetButtonPrototype, _nextDestinationSelectionPanel);
                nextDestinationButton._text.SetText(planet.GetPlanetName());
                nextDestinationButton._icon.sprite = resourceManager.GetPlanetIcon(planet.GetPlanetReference());

                nextDestinationButton._button.onClick.AddListener(() => OnNextDestinationClicked(planet));
                _planetButtons.Add(nextDestinationButton);
            }

            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<LaunchSpaceshipEvent>(OnLaunchSpaceshipEvent);
            _nextDestinationPlanetButtonPrototype.gameObject.SetActive(false);
            // The game stays paused and input locked while this screen exists; ClosePlanningPanel
            // sends the matching restore and unlock events.
            _eventManager.TriggerEvent(new ChangeGameSpeedEvent(TimeSpeed.PAUSED));
            _eventManager.TriggerEvent(new LockGameInputEvent());

            Tooltipable repeatToggleTooltipable = _repeatToggle.GetComponent<Tooltipable>();
            repeatToggleTooltipable.InitialiseDependencies(ingameUiLayout);
            repeatToggleTooltipable.SetTooltipText(new LocalizedString(
                LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                "MISSION_PLANNING_REPEAT_TOGGLE_TOOLTIP_TEXT"));

            // Saving the key right after showing the help stops it from opening again on later
            // visits.
            if (!_gameManager.HasTriggeredTutorial(HELP_PLANNING_TRADE_ROUTE_TUTORIAL_KEY))
            {
                OnHelpButton();
                _gameManager.SaveTriggeredTutorial(HELP_PLANNING_TRADE_ROUTE_TUTORIAL_KEY);
            }
        }

        #region Unity Monobehaviour methods

        private void Start()
        {
            _planMissionButton.onClick.AddListener(OnQueueMissionButton);
            _helpButton.onClick.AddListener(OnHelpButton);
            _resourceSelectionPanelBackgroundButton.onClick.AddListener(OnCancelResourceSelectionButton);
            _titleBar.Initialise(ClosePlanningPanel);

            // Prototypes are hidden so only their clones appear; each clone is activated when it
            // is created, so hiding the source does not affect it.
            _shipButtonPrototype.gameObject.SetActive(false);
            _stopoverPrototype.gameObject.SetActive(false);
            _resourceSelectionButtonPrototype.gameObject.SetActive(false);
            HideResourceSelectionPanel();
        }

        private void OnDestroy()
        {
            // Ends the helper created in InitialiseDependencies, which holds the
            // LaunchSpaceshipEvent registration.
            _eventLifecycleManagerHelper.Destroy();
        }

        private void OnHelpButton()
        {
            _eventManager.TriggerEvent(new TriggerTutorialGameEvent(HELP_PLANNING_TRADE_ROUTE_TUTORIAL_KEY));
        }

        private void OnLaunchSpaceshipEvent(GameEvent gameEvent)
        {
            LaunchSpaceshipEvent launchSpaceshipEvent = gameEvent as LaunchSpaceshipEvent;

            // The planner closes only when the event reports a _takeOffCount of zero; any other
            // count leaves it open.
            if (launchSpaceshipEvent._takeOffCount == 0)
            {
                ClosePlanningPanel();
            }
        }

        private void OnNextDestinationClicked(Planet planet)
        {
            // Stopovers are only appended, so the new layout's index is Count - 1.
            _spaceRouteData._stopovers.Add(new SpaceRouteData.Stopover {_planet = planet});
            CreateNewStopoverLayout(_spaceRouteData._stopovers.Count - 1);
        }

        private void OnCancelResourceSelectionButton()
        {
            HideResourceSelectionPanel();
        }

        private void Update()
        {
            // Escape closes one layer at a time: while the resource picker is open, Escape or a
            // right-click release only hides the picker; otherwise Escape closes the whole
            // planner.
            if (_resourceSelectionPanel.gameObject.activeSelf)
            {
                if (Mouse.current.rightButton.wasReleasedThisFrame ||
                    Keyboard.current[Key.Escape].wasReleasedThisFrame)
                {
                    HideResourceSelectionPanel();
                }
            }
            else
            {
                if (Keyboard.current[Key.Escape].wasReleasedThisFrame)
                {
                    ClosePlanningPanel();
                }
            }
        }

        #endregion

        #region Initialisation

        public void Initialise(BuildingComponent selectedBuilding, Action<SpaceRouteData> onCompleteAction,
            SpaceRouteData spaceRouteData = null)
        {
            _selectedBuilding = selectedBuilding;
            _onCompleteAction = onCompleteAction;

            // Without a building, no ship button is made and OnShipButton is not called, so no
            // starting stopover is created here.
            if (selectedBuilding != null)
            {
                Planet planet = selectedBuilding.GetCurrentPlanet();
                HashSet<ResourceType> displayedResources = planet.GetDisplayedResources();
                // Only the small spaceship gets a button, and that button is shown only when the
                // building's planet displays that resource.
                ResourceType spaceshipType = ResourceType.SMALL_SPACESHIP;
                if (!_spaceshipButtons.ContainsKey(spaceshipType))
                {
                    Button shipButton = Instantiate(_shipButtonPrototype, _shipSelectionPanel);
                    shipButton.GetComponentInChildren<LocalizeStringEvent>().StringReference.TableEntryReference =
                        LocalisationManager.GetResourceLocalisationKey(spaceshipType);
                    shipButton.onClick.AddListener(() => OnShipButton(spaceshipType));
                    shipButton.gameObject.SetActive(true);
                    _spaceshipButtons.Add(spaceshipType, shipButton);
                }

                _spaceshipButtons[spaceshipType].gameObject.SetActive(displayedResources.Contains(spaceshipType));
                // Selecting the ship resets the route: _spaceRouteData becomes a fresh route that
                // starts at the building's planet and has one stopover layout.
                OnShipButton(spaceshipType);
            }

            if (spaceRouteData != null)
            {
                // Existing mission is edited
                _spaceRouteData = spaceRouteData;
                // The passed route replaces the fresh one from OnShipButton; _isEdited stays true
                // until ClosePlanningPanel clears it.
                _spaceRouteData._isEdited = true;
                int stopoverIndex = 0;

                _titleBar._titleText.StringReference.TableEntryReference = "MISSION_EDITING_TITLE";
                _planMissionButtonText.StringReference.TableEntryReference = "MISSION_EDITING_EDIT_BUTTON_TEXT";

                // Existing layouts are reused and the rest are created. For a three-stopover route
                // opened from a building, OnShipButton left one layout, so index 0 is reused and
                // indices 1 and 2 are created; CreateNewStopoverLayout already initialises each
                // one with this route before it is initialised again below.
                while (stopoverIndex < spaceRouteData._stopovers.Count)
                {
                    StopoverUiLayout stopoverUiLayout;

                    if (stopoverIndex < _stopoverUiLayouts.Count)
                    {
                        stopoverUiLayout = _stopoverUiLayouts[stopoverIndex];
                    }
                    else
                    {
                        CreateNewStopoverLayout(stopoverIndex);
                        stopoverUiLayout = _stopoverUiLayouts[stopoverIndex];
                    }

                    stopoverUiLayout.Initialise(this, spaceRouteData, stopoverIndex);
                    stopoverIndex++;
                }

                // Sets the toggle without firing its change callbacks; UpdateLoopableStatus then
                // turns it off if any destination lacks a landing pad.
                _repeatToggle.SetIsOnWithoutNotify(spaceRouteData._doesLoop);
                UpdateLoopableStatus();
            }
            else
            {
                _titleBar._titleText.StringReference.TableEntryReference = "MISSION_PLANNING_TITLE";
                _planMissionButtonText.StringReference.TableEntryReference = "MISSION_PLANNING_PLAN_BUTTON_TEXT";
            }
        }

        private void OnQueueMissionButton()
        {
            // Each stopover layout writes its edits into the shared route before the route object
            // is handed to the caller's callback.
            foreach (var stopoverUiLayout in _stopoverUiLayouts)
            {
                stopoverUiLayout.PersistData();
            }

            _spaceRouteData._doesLoop = _repeatToggle.isOn;
            _onCompleteAction.Invoke(_spaceRouteData);

            ClosePlanningPanel();
        }

        private void OnShipButton(ResourceType spaceshipType)
        {
            // The chosen ship's button becomes non-interactable and every other ship button
            // becomes interactable.
            foreach (KeyValuePair<ResourceType, Button> spaceshipButtonKvp in _spaceshipButtons)
            {
                spaceshipButtonKvp.Value.interactable = spaceshipButtonKvp.Key != spaceshipType;
            }

            // Switching ship discards the whole route: layouts are destroyed and the list is
            // cleared, so no old layout stays indexed.
            foreach (var stopoverUiLayout in _stopoverUiLayouts)
            {
                Destroy(stopoverUiLayout.gameObject);
            }

            _stopoverUiLayouts.Clear();

            _spaceRouteData = new SpaceRouteData
            {
                _currentStopoverIndex = 0,
                _spaceshipType = spaceshipType
            };
            _spaceRouteData.SetStatus(_eventManager, SpaceRouteData.StopoverStatus.ASSIGNED);

            Planet startingPlanet = _selectedBuilding.GetCurrentPlanet();
            Assert.IsNotNull(startingPlanet);
            // The building's planet is always the first stopover, at index 0.
            _spaceRouteData._stopovers.Add(new SpaceRouteData.Stopover {_planet = startingPlanet});
            CreateNewStopoverLayout(0);
        }

        public void RemoveStopover(int stopoverToRemoveIndex)
        {
            // Data and layout are removed at the same index so the two lists stay aligned. The
            // rest are then renumbered, so removing index 1 of four turns old indices 2 and 3 into
            // 1 and 2.
            _spaceRouteData._stopovers.RemoveAt(stopoverToRemoveIndex);
            Destroy(_stopoverUiLayouts[stopoverToRemoveIndex].gameObject);
            _stopoverUiLayouts.RemoveAt(stopoverToRemoveIndex);

            for (int stopoverIndex = 0; stopoverIndex < _stopoverUiLayouts.Count; stopoverIndex++)
            {
                StopoverUiLayout stopoverUiLayout = _stopoverUiLayouts[stopoverIndex];
                stopoverUiLayout.SetStopoverIndex(stopoverIndex);
            }

            // All four checks rerun because a removal changes the neighbours of the stopovers that
            // remain.
            CheckTradeRouteValidity();
            UpdateShipPayload();
            UpdateUnloadedResources();
            UpdateLoopableStatus();
        }

        private void CreateNewStopoverLayout(int stopoverIndex)
        {
            StopoverUiLayout stopoverUiLayout = Instantiate(_stopoverPrototype, _stopoversPanel);
            // The layout is added before the checks run so they include it; callers pass its
            // position in the list as the index.
            _stopoverUiLayouts.Add(stopoverUiLayout);
            stopoverUiLayout.InitialiseDependencies(_gameManager, _resourceManager, _ingameUiLayout);
            stopoverUiLayout.Initialise(this, _spaceRouteData, stopoverIndex);
            stopoverUiLayout.gameObject.SetActive(true);
            CheckTradeRouteValidity();
            UpdateShipPayload();
            UpdateUnloadedResources();
            UpdateLoopableStatus();
            // Moves the destination picker last among its siblings, which places it after the new
            // stopover when both share a parent.
            _nextDestinationSelectionPanel.SetAsLastSibling();
        }

        private void ClosePlanningPanel()
        {
            // Clears the edited flag on the current route and undoes the pause and input lock;
            // SpaceRouteEditionCompletedEvent tells the trade route queue that editing has ended.
            _spaceRouteData._isEdited = false;
            _eventManager.TriggerEvent(new RestoreGameSpeedEvent());
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            _eventManager.TriggerEvent(new SpaceRouteEditionCompletedEvent());
            Destroy(gameObject);
        }

        #endregion

        public void ShowResourceSelectionPanel(CargoBayLayout cargoBayLayout, Vector3 position)
        {
            // Clicking the background button hides the picker, as wired in Start.
            _resourceSelectionPanelBackgroundButton.gameObject.SetActive(true);
            _resourceSelectionPanel.gameObject.SetActive(true);
            _resourceSelectionPanel.position = position;

            if (_selectableResourceButtons.Count == 0)
            {
                List<ResourceType> transportableResources = ResourceUtilities.GetTransportableResources();
                // NONE is inserted at the front so it is the first choice in the picker.
                transportableResources.Insert(0, ResourceType.NONE);

                foreach (ResourceType resourceType in transportableResources)
                {
                    ResourceButtonLayout selectResourceButton =
                        Instantiate(_resourceSelectionButtonPrototype, _resourceSelectionPanel);
                    Tooltipable tooltipable = selectResourceButton.GetComponent<Tooltipable>();
                    tooltipable.InitialiseDependencies(_ingameUiLayout);
                    tooltipable.SetTooltipText(LocalisationManager.GetResourceLocalisationString(resourceType));
                    selectResourceButton._icon.sprite = _resourceManager.GetResourceSprite(resourceType);
                    selectResourceButton._resourceType = resourceType;
                    selectResourceButton.gameObject.SetActive(true);
                    _selectableResourceButtons.Add(selectResourceButton);
                }
            }

            foreach (ResourceButtonLayout resourceButtonLayout in _selectableResourceButtons)
            {
                bool isResourceUnlocked = _gameManager.IsResourceUnlocked(resourceButtonLayout._resourceType);
                // Each opening targets a different cargo bay, so old listeners are removed;
                // otherwise one click would also update every cargo bay the picker was opened for
                // before.
                resourceButtonLayout._button.onClick.RemoveAllListeners();
                // Locked resources are hidden and get no listener.
                resourceButtonLayout.gameObject.SetActive(isResourceUnlocked);

                if (isResourceUnlocked)
                {
                    resourceButtonLayout._button.onClick.AddListener(() =>
                    {
                        // A new cargo choice changes what is carried and unloaded, so both are
                        // recomputed for all stopovers before the picker closes.
                        cargoBayLayout.SetSelectedResource(resourceButtonLayout._resourceType);
                        UpdateShipPayload();
                        UpdateUnloadedResources();
                        HideResourceSelectionPanel();
                    });
                }
            }
        }

        private void HideResourceSelectionPanel()
        {
            _resourceSelectionPanelBackgroundButton.gameObject.SetActive(false);
            _resourceSelectionPanel.gameObject.SetActive(false);
        }

        public void UpdateUnloadedResources()
        {
            // With fewer than two stopovers there is no other stopover to compare with, so nothing
            // is updated.
            if (_stopoverUiLayouts.Count > 1)
            {
                for (int stopoverIndex = 0; stopoverIndex < _stopoverUiLayouts.Count; stopoverIndex++)
                {
                    // The previous stopover wraps around: with three stopovers, index 0 takes (0 +
                    // 3 - 1) % 3 = 2, index 1 takes 0, and index 2 takes 1. Adding Count first
                    // keeps the left operand non-negative for index 0.
                    StopoverUiLayout previousStopoverUiLayout = _stopoverUiLayouts[(stopoverIndex +
                                                                                    _stopoverUiLayouts.Count -
                                                                                    1) %
                                                                                   _stopoverUiLayouts.Count];
                    StopoverUiLayout currentStopoverUiLayout = _stopoverUiLayouts[stopoverIndex];
                    currentStopoverUiLayout.UpdateUnloadedResources(previousStopoverUiLayout);
                }
            }
        }

        public void UpdateLoopableStatus()
        {
            // The route is loopable only if every destination has at least one spaceship landing
            // pad; with no stopovers it counts as loopable.
            bool isMissionLoopable = true;
            for (var stopoverIndex = 0; stopoverIndex < _stopoverUiLayouts.Count; stopoverIndex++)
            {
                StopoverUiLayout stopoverUiLayout = _stopoverUiLayouts[stopoverIndex];
                if (stopoverUiLayout.GetDestination().GetBuildingsOfType(BuildingType.SPACESHIP_LANDING_PAD).Count == 0)
                {
                    isMissionLoopable = false;
                }
            }

            // The AND can switch the toggle off but never on, so the player's choice is kept while
            // the route stays loopable.
            _repeatToggle.isOn &= isMissionLoopable;
            _repeatToggle.interactable = isMissionLoopable;
        }

        public void UpdateShipPayload()
        {
            for (int stopoverIndex = 0; stopoverIndex < _stopoverUiLayouts.Count; stopoverIndex++)
            {
                StopoverUiLayout stopoverUiLayout = _stopoverUiLayouts[stopoverIndex];
                stopoverUiLayout.UpdateShipPayload();
            }
        }

        public void CheckTradeRouteValidity()
        {
            bool isValid = true;
            int stopoverCount = _stopoverUiLayouts.Count;

            for (int stopoverIndex = 0; stopoverIndex < stopoverCount; stopoverIndex++)
            {
                // Every layout is reset first so errors from an earlier check do not linger.
                _stopoverUiLayouts[stopoverIndex].SetDefaultColor();
                _stopoverUiLayouts[stopoverIndex].HideTooltip();
            }

            // A single stopover has no destination beyond the start, so it is an error. With no
            // stopovers the loop below does nothing and the route counts as valid.
            if (stopoverCount == 1)
            {
                _stopoverUiLayouts[0].SetErrorColor();
                _stopoverUiLayouts[0]
                    .SetErrorTooltip(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                        "MISSION_PLANNING_NO_DESTINATION_DROPDOWN_ERROR_TOOLTIP_TEXT"));

                isValid = false;
            }
            else
            {
                for (int currentStopoverIndex = 0; currentStopoverIndex < stopoverCount; currentStopoverIndex++)
                {
                    // Pairs wrap around, so three stopovers give (0,1), (1,2) and (2,0). A route
                    // whose last destination equals its first is flagged too.
                    int nextStopoverIndex = (currentStopoverIndex + 1) % stopoverCount;
                    StopoverUiLayout currentStopoverUiLayout = _stopoverUiLayouts[currentStopoverIndex];
                    StopoverUiLayout nextStopoverUiLayout = _stopoverUiLayouts[nextStopoverIndex];

                    if (currentStopoverUiLayout.GetDestination() == nextStopoverUiLayout.GetDestination())
                    {
                        isValid = false;
                        currentStopoverUiLayout.SetErrorColor();
                        currentStopoverUiLayout
                            .SetErrorTooltip(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                                "MISSION_PLANNING_DUPLICATED_DESTINATION_DROPDOWN_ERROR_TOOLTIP_TEXT"));
                        nextStopoverUiLayout.SetErrorColor();
                        nextStopoverUiLayout
                            .SetErrorTooltip(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                                "MISSION_PLANNING_DUPLICATED_DESTINATION_DROPDOWN_ERROR_TOOLTIP_TEXT"));
                    }
                }
            }

            // Planning or saving is possible only when no error was found.
            _planMissionButton.interactable = isValid;
        }
    }
}
