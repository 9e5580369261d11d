/*
 * Runs the in-game scene. Awake takes shared managers from a LoadingManager, and Start wires the
 * UI, build, camera, sun and planet objects. If a save is pending, Start loads it while time is
 * frozen, then enters the in-game state. While in that state, each Update rebuilds the empire
 * population map, reports changes in population decline, steps physics by hand, ticks progression
 * and appends a resources row to a CSV log; LateUpdate autosaves on a real-time interval. The
 * class also holds the current planet, building, citizen, vehicle and resource-location selection,
 * where selecting a building, citizen or resource location clears the other selections. Its
 * message, spaceship, unlocked-resource and tutorial state is written into SaveData and read back
 * from it, and game speed changes go through ChangeSpeed with a one-level saved speed that events
 * can restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Ui;
using Ixmezo.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Ixmezo.Managers
{
    /// <summary>
    /// Awake gathers the managers, and Start, a coroutine, finishes setup over at least one frame.
    /// _cameraController stays null until Start assigns it, after any load.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Filled by SendMessageEvent, where each entry starts with a display time of 0. Readers
        /// reach it through GetEventMessages.
        /// </summary>
        private readonly List<MessageData> _eventMessages = new List<MessageData>();
        /// <summary>
        /// Filled only through AddToEventHistory. Nothing in this class moves entries from the
        /// message list into it.
        /// </summary>
        private readonly List<MessageData> _eventMessagesHistory = new List<MessageData>();
        /// <summary>
        /// Ships added by RegisterSpaceShip. SaveGame serialises each one, together with the
        /// SpaceFlightComponent on it.
        /// </summary>
        private readonly List<VehicleComponent> _spaceships = new List<VehicleComponent>();
        /// <summary>
        /// One entry per tutorial key, created locked in InitialiseGame. LoadGame can only unlock
        /// existing entries, while SaveTriggeredTutorial can append new keys.
        /// </summary>
        private readonly List<TutorialData> _tutorialDatas = new List<TutorialData> ();
        /// <summary>
        /// Set while a first launch or a demo end hides the UI. While it is true, Update ignores
        /// right-click deselection; GetAreInputLocked exposes it.
        /// </summary>
        private bool _areInputLocked = false;

        /// <summary>
        /// Each planet's populations summed per integer key, rebuilt on every in-game Update. After
        /// a rebuild it is never empty, because an empty result becomes {0: 0}.
        /// </summary>
        private readonly Dictionary<int, int> _empirePopulation = new Dictionary<int, int>();

        /// <summary>
        /// -1 means no speed is stored. Otherwise it holds the speed index in effect before the
        /// first ChangeGameSpeedEvent, which OnRestoreGameSpeedEvent returns to.
        /// </summary>
        private int _saveCurrentGameSpeed = -1;
        private bool _isDemo = false;

        /// <summary>
        /// Text that ResourceUtilities.GetResources parses into the starting planet's initial
        /// resources during InitialiseGame.
        /// </summary>
        [SerializeField]
        private string _initialResources;

        [SerializeField]
        private SolarSystem _solarSystem;

        [SerializeField]
        private Planet _startingPlanet;

        private Planet _selectedPlanet;

        /// <summary>
        /// Created in InitialiseGame from the GENERIC unlock conditions, overwritten from a save
        /// through Load, and ticked each Update with the empire population.
        /// </summary>
        public ProgressionState _empireProgressionState;

        private Ixmezo.Buildings.BuildingComponent _selectedBuilding;

        private ResourceManager _resourceManager;
        private AudioManager _audioManager;
        private InputManager _inputManager;
        private SaveManager _saveManager;

        private UiResourceManager _uiResourceManager;

        private bool _isPhotoModeEnabled = false;

        private IngameUiLayout _ingameUiLayout;
        private EventManager _eventManager;
        private LocalisationManager _localisationManager;

        private GalaxyCameraController _cameraController;
        private VehicleComponent _selectedVehicle;

        private List<Ixmezo.Types.ResourceType> _unlockedResources = new List<Ixmezo.Types.ResourceType>();

        /// <summary>
        /// Makes VictoryGameEvent fire only for the first wonder built in this session.
        /// </summary>
        private bool _hasWon;

        private string _resourceExportCsvFilePath;

        /// <summary>
        /// Seconds of scaled time since the last CSV row were written.
        /// </summary>
        private float _lastLogResourceTime;
        /// <summary>
        /// Seconds of scaled game time. It is saved, restored, converted to WorldTime and written
        /// as the first column of each CSV row.
        /// </summary>
        private float _gameElapsedTime;

        private IngameModeType _ingameMode = IngameModeType.NONE;

        /// <summary>
        /// The state last reported by CheckNeedsSatisfaction, so that PopulationDecreaseEvent fires
        /// only when the state changes.
        /// </summary>
        private bool _isEmpireLosingPopulation = false;

        private ResourceLocation _selectedResourceLocation;
        private CitizenComponent _selectedCitizenComponent;

        private string _resourcesLogDirectoryPath;
        private string _buildingExportDirectoryPath;

        /// <summary>
        /// The index given to the most recent ChangeSpeed call.
        /// </summary>
        private int _speedIndex;
        /// <summary>
        /// Restored from saves and raised only by AddTakeOff. In a demo, a positive count ends the
        /// game at StartGame.
        /// </summary>
        private int _takeOffCount;
        private GameStateManager _gameStateManager;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        /// <summary>
        /// Non-null once a demo countdown has started, so later launches do not start another one.
        /// </summary>
        private DG.Tweening.Sequence _demoCompletedCountdownSequence;
        /// <summary>
        /// Real seconds counted only while time runs. It is reset on each autosave.
        /// </summary>
        private float _timeSinceLastAutoSave = 0.0f;

        private void Awake()
        {
            // With the invariant culture, float and date text, such as the CSV rows built by
            // string concatenation, has the same format whatever the machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // The shared managers live on the LoadingManager. Without one, the scene switches to
            // EngagementScreen instead of initialising.
            LoadingManager loadingManager = FindObjectOfType<LoadingManager>();
            if (!loadingManager)
            {
                SceneManager.LoadScene("EngagementScreen");
                return;
            }

            InitialiseDependencies(loadingManager);
        }

        /// <summary>
        /// Copies the manager references and subscribes the building, launch and speed handlers
        /// through a helper. OnDestroy later calls Destroy on that helper.
        /// </summary>
        private void InitialiseDependencies(LoadingManager loadingManager)
        {
            _eventManager = loadingManager._eventManager;
            _audioManager = loadingManager._audioManager;
            _inputManager = loadingManager._inputManager;
            _localisationManager = loadingManager._localisationManager;
            _gameStateManager = loadingManager._gameStateManager;
            _saveManager = loadingManager._saveManager;
            _uiResourceManager = loadingManager._uiResourceManager;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(_eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<BuildingBuiltEvent>(OnBuildingBuiltEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<LaunchSpaceshipEvent>(OnLaunchSpaceshipEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<ChangeGameSpeedEvent>(OnChangeGameSpeedEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<RestoreGameSpeedEvent>(OnRestoreGameSpeedEvent);
            _timeSinceLastAutoSave = 0.0f;
        }

        private void OnDestroy()
        {
            // The helper is null when Awake left early for the EngagementScreen scene, so cleanup
            // is skipped in that case.
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }

        private IEnumerator Start()
        {
            // InitialiseGame creates the progression state that LoadGame loads into, so it has to
            // run first.
            InitialiseGame();

            // The pending save is read before the one-frame wait and cleared only after LoadGame
            // has finished.
            SaveData pendingSaveData = _gameStateManager.GetPendingSaveData();

            yield return null;
            
            // Time stays frozen through the load. LoadGame's final ChangeSpeed(1) and StartGame
            // set it running again.
            Time.timeScale = 0.0f;

            if (pendingSaveData != null)
            {
                // Yielding on LoadGame makes Start wait for the whole load, including the solar
                // system's own load coroutine.
                yield return LoadGame(pendingSaveData);
                _gameStateManager.CleanPendingSaveData();
            }


            // A save with a matching planet name has already selected a planet; otherwise the
            // starting planet is used. The camera controller is still null here, so
            // SetSelectedPlanet skips its camera moves.
            if (_selectedPlanet == null)
            {
                SetSelectedPlanet(_startingPlanet);
            }

            // Because the camera is found only now, every selection made during loading ran
            // without camera changes.
            _cameraController = FindObjectOfType<GalaxyCameraController>();
            _cameraController.InitialiseDependencies(this, _inputManager);

            // The build manager and build UI take the camera controller and the in-game UI layout,
            // so they are wired after both exist.
            BuildManager buildManager = GetComponentInChildren<BuildManager>();
            buildManager.InitialiseDependencies(this, _inputManager, _resourceManager, _eventManager, _cameraController);
            

            BuildUiLayout buildUiLayout = FindObjectOfType<BuildUiLayout>(true);
            buildUiLayout.InitialiseDependencies(this, _gameStateManager, _inputManager, buildManager, _resourceManager, _localisationManager,
                _eventManager, _ingameUiLayout);


            StartGame();
        }

        /// <summary>
        /// Prepares what loading and play need: the resource manager, the in-game and info layouts,
        /// the sun and planets, the log files, the progression state and the tutorial entries.
        /// LoadGame then overwrites parts of this.
        /// </summary>
        private void InitialiseGame()
        {
            // Physics is stepped by hand in FixedUpdate and Update instead, so it keeps running at
            // time scales below 1.
            Physics.autoSimulation = false;

            _audioManager.InitialiseDependencies(this);

            // The resource manager is a child component, initialised here before it is handed to
            // the layouts, sun and planets below.
            _resourceManager = GetComponentInChildren<ResourceManager>();
            _resourceManager.InitialiseDependencies(_eventManager);

            _ingameUiLayout = FindObjectOfType<IngameUiLayout>(true);
            _ingameUiLayout.InitialiseDependencies(this, _eventManager, _gameStateManager, _inputManager, _localisationManager, _resourceManager, _uiResourceManager, _saveManager);

            GameElementInfoUiLayout gameElementInfoUiLayout = FindObjectOfType<GameElementInfoUiLayout>(true);
            gameElementInfoUiLayout.InitialiseDependencies(this, _eventManager, _resourceManager, _gameStateManager, _inputManager, _localisationManager, _audioManager, _ingameUiLayout);

            List<Planet> planets = _solarSystem.GetPlanets();
            _solarSystem.GetSun().InitialiseDependencies(this, _resourceManager, _eventManager, _saveManager);
            foreach (Planet planet in planets)
            {
                planet.InitialiseDependencies(this, _resourceManager, _eventManager, _saveManager);
            }

            _startingPlanet.SetInitialResources(ResourceUtilities.GetResources(_initialResources));

            // The timestamp, formatted with Config.DATE_FORMAT, names the CSV file.
            // File.AppendAllText creates the file when missing; if the name already exists,
            // another timestamp and header are appended to that file.
            string now = DateTime.Now.ToString(Config.DATE_FORMAT);
            _resourcesLogDirectoryPath = _saveManager.GetDataPath() + "/resources-log/";
            _buildingExportDirectoryPath = _saveManager.GetDataPath() + "/buildings-log/";
            // Both log directories are created under the save manager's data path when absent.
            if (!Directory.Exists(_resourcesLogDirectoryPath))
            {
                Directory.CreateDirectory(_resourcesLogDirectoryPath);
            }

            if (!Directory.Exists(_buildingExportDirectoryPath))
            {
                Directory.CreateDirectory(_buildingExportDirectoryPath);
            }

            _resourceExportCsvFilePath = _resourcesLogDirectoryPath + now + "_resource-export.csv";
            File.AppendAllText(_resourceExportCsvFilePath, $"\n{DateTime.Now}\n");
            File.AppendAllText(_resourceExportCsvFilePath,
                "\nTIME" + ResourceUtilities.GetSpreadsheetResourcesColumnText() + "\n");
            
            
            _lastLogResourceTime = Config.RESOURCES_LOGGING_RATE; //We want the first one to be logged

            // Empire-wide progression starts from the GENERIC planet unlock conditions.
            _empireProgressionState = new ProgressionState()
            {
                _lockedConditions = _resourceManager.GetPlanetUnlockConditions("GENERIC")
            };
            // Message logging is subscribed here, before any load, so messages raised while
            // loading are collected.
            _eventLifecycleManagerHelper.RegisterManagedEvent<MessageLogEvent>(SendMessageEvent);

            // Each locked condition that shows a help screen gives a locked tutorial entry keyed
            // by its localisation key. The trade-route planning tutorial is added as well.
            foreach (UnlockCondition unlockCondition in _empireProgressionState._lockedConditions)
            {
                if (unlockCondition._unlockedFeature == UnlockType.DISPLAY_HELP_SCREEN)
                {
                    _tutorialDatas.Add (new TutorialData { _isLocked = true, _tutorialKey = unlockCondition._helpScreenContentLocalisationKey });
                }
            }
            
            _tutorialDatas.Add (new TutorialData { _isLocked = true, _tutorialKey = TradeRoutePlanningLayout.HELP_PLANNING_TRADE_ROUTE_TUTORIAL_KEY });
        }

        /// <summary>
        /// Enters the in-game state, which lets Update and FixedUpdate do their work. It then sets
        /// speed index 1, fades the screen in, hides the loading icon and announces the start.
        /// </summary>
        private void StartGame()
        {
            _gameStateManager.ChangeState<IngameState>();

            ChangeSpeed(1);
            _eventManager.TriggerEvent(new FadeScreenEvent(1.0f, 0));
            _eventManager.TriggerEvent(new LoadingIconDisplayEvent(false));
            _eventManager.TriggerEvent(new GameStartedEvent());

            // Subscribed only after any load, so unlock events raised before this point are not
            // added to the restored list.
            _eventLifecycleManagerHelper.RegisterManagedEvent<ResourceUnlockedEvent>(OnResourceUnlockedEvent);

            // A demo that already has a launch ends at once: inputs lock, the UI hides and
            // DemoCompletedEvent is raised.
            if (_isDemo && _takeOffCount > 0)
            {
                _areInputLocked = true;
                _eventManager.TriggerEvent(new HideUiGameEvent());
                _eventManager.TriggerEvent(new DemoCompletedEvent());
            }
        }

        /// <summary>
        /// Returns to the stored speed and clears the slot. With nothing stored, it does nothing.
        /// </summary>
        private void OnRestoreGameSpeedEvent(GameEvent gameEvent)
        {
            if (_saveCurrentGameSpeed != -1)
            {
                ChangeSpeed(_saveCurrentGameSpeed);
                _saveCurrentGameSpeed = -1;
            }
        }

        /// <summary>
        /// Only the first change after a restore stores the previous index. Example: at index 2,
        /// changes to 0 and then to 3 store 2, and a restore returns to 2.
        /// </summary>
        private void OnChangeGameSpeedEvent(GameEvent gameEvent)
        {
            ChangeGameSpeedEvent changeGameSpeedEvent = (ChangeGameSpeedEvent) gameEvent;
            if (_saveCurrentGameSpeed == -1)
            {
                _saveCurrentGameSpeed = _speedIndex;
            }

            ChangeSpeed(changeGameSpeedEvent._gameSpeedIndex);
        }

        private void OnBuildingBuiltEvent(GameEvent gameEvent)
        {
            BuildingBuiltEvent buildingBuiltEvent = (BuildingBuiltEvent)gameEvent;
            // Once _hasWon is set, later wonders raise no further victory event.
            if (!_hasWon && buildingBuiltEvent._buildingComponent.GetBuildingType() == BuildingType.WONDER)
            {
                _hasWon = true;
                _eventManager.TriggerEvent(new VictoryGameEvent());
            }
        }

        private void OnLaunchSpaceshipEvent(GameEvent gameEvent)
        {
            LaunchSpaceshipEvent launchSpaceshipEvent = (LaunchSpaceshipEvent)gameEvent;
            // A take-off count of 0 in the event locks inputs and hides the UI for 25 seconds.
            // SetUpdate(false) runs the sequence on DOTween's time-scaled update, so the wait is
            // in game time and changes with game speed.
            if (launchSpaceshipEvent._takeOffCount == 0)
            {
                _areInputLocked = true;
                _eventManager.TriggerEvent(new HideUiGameEvent());
                
                DOTween.Sequence().SetUpdate(false).AppendInterval(25).AppendCallback(() =>
                {
                    _areInputLocked = false;
                    // In a demo the UI is not shown again and the camera is not unlocked, because
                    // the demo countdown ends the game instead.
                    if (!_isDemo)
                    {
                        _eventManager.TriggerEvent(new ShowUiGameEvent());
                        _cameraController.UnlockCamera();   
                    }
                });
            }

            // In a demo, any launch can reach here, but the stored sequence lets the countdown
            // start only once. 25 game-time seconds later it hides the UI and raises
            // DemoCompletedEvent.
            if (_isDemo && _demoCompletedCountdownSequence == null)
            {
                _demoCompletedCountdownSequence = DOTween.Sequence().SetUpdate(false).AppendInterval(25).AppendCallback(() =>
                {
                    _eventManager.TriggerEvent(new HideUiGameEvent());
                    _eventManager.TriggerEvent(new DemoCompletedEvent());
                });
            }
        }

        private void OnResourceUnlockedEvent(GameEvent gameEvent)
        {
            ResourceUnlockedEvent resourceUnlockedEvent = (ResourceUnlockedEvent) gameEvent;
            // A resource type may be recorded only once; the assert flags a repeat when assertions
            // are enabled.
            Assert.IsTrue(!_unlockedResources.Contains(resourceUnlockedEvent._resourceType));
            _unlockedResources.Add(resourceUnlockedEvent._resourceType);
        }

        public bool GetIsPhotoModeEnabled()
        {
            return _isPhotoModeEnabled;
        }

        public void TogglePhotoMode()
        {
            _isPhotoModeEnabled = !_isPhotoModeEnabled;
            _eventManager.TriggerEvent(new PhotoModeToggleEvent(_isPhotoModeEnabled));
        }

        public GalaxyCameraController GetCameraController()
        {
            return _cameraController;
        }

        public InputManager GetMouseManager()
        {
            return _inputManager;
        }

        public IngameModeType GetIngameMode()
        {
            return _ingameMode;
        }

        /// <summary>
        /// BUILDING mode clears the selected building and shows the placement tooltip for the
        /// chosen prefab on the selected planet. Any other mode hides that tooltip.
        /// </summary>
        public void SetIngameMode(IngameModeType ingameMode, BuildingComponent selectedPrefab)
        {
            _ingameMode = ingameMode;

            if (_ingameMode == IngameModeType.BUILDING)
            {
                SetSelectedBuilding(null);
                _ingameUiLayout.ShowBuildingPlacementTooltip(selectedPrefab, _selectedPlanet);
            }
            else
            {
                _ingameUiLayout.HideBuildingPlacementTooltip();
            }
        }

        public Planet GetSelectedPlanet()
        {
            return _selectedPlanet;
        }

        /// <summary>
        /// Clears the other selections first. The camera block runs when the planet changes, or
        /// when the camera is in galaxy view, so picking the current planet from galaxy view zooms
        /// back onto it.
        /// </summary>
        public void SetSelectedPlanet(Planet selectedPlanet)
        {
            // These calls pass null, and a setter given null never clears other kinds, so the
            // calls do not recurse.
            SetSelectedBuilding(null);
            SetSelectedCitizen(null);
            SetSelectedVehicle(null);
            SetSelectedResourceLocation(null);

            if ((_cameraController != null && _cameraController.IsCurrentState<GalaxyCameraState>()) ||
                _selectedPlanet != selectedPlanet)
            {
                if (_selectedPlanet != selectedPlanet)
                {
                    if (_selectedPlanet != null)
                    {
                        // The old planet's DESELECTED event is raised before the new planet's
                        // SELECTED event.
                        DeselectPlanet();
                    }

                    _selectedPlanet = selectedPlanet;
                    _eventManager.TriggerEvent(new PlanetSelectionEvent(selectedPlanet, SelectionStatusType.SELECTED));
                }

                _selectedVehicle = null;
                if (_cameraController != null)
                {
                    // The camera is detached, switched to galaxy state, zoomed to planet radius
                    // times CAMERA_INITIAL_ZOOM_LEVEL, then put in planet state. Example: radius 2
                    // and a factor of 3 give zoom 6.
                    _cameraController.transform.SetParent(null);
                    _cameraController.ChangeState<GalaxyCameraState>();
                    _cameraController.SetZoomLevel(selectedPlanet._radius * Config.CAMERA_INITIAL_ZOOM_LEVEL);
                    _cameraController.ChangeState<PlanetCameraState>();
                }
            }
        }

        public BuildingComponent GetSelectedBuilding()
        {
            return _selectedBuilding;
        }

        /// <summary>
        /// Passing the current citizen again does nothing. Otherwise DESELECTED goes to the old
        /// citizen. A non-null new citizen first clears the building, vehicle and resource
        /// location, then gets SELECTED.
        /// </summary>
        public void SetSelectedCitizen(CitizenComponent selectedCitizenComponent)
        {
            if (_selectedCitizenComponent != selectedCitizenComponent)
            {
                if (_selectedCitizenComponent != null)
                {
                    _eventManager.TriggerEvent(new CitizenSelectionEvent(_selectedCitizenComponent,
                        SelectionStatusType.DESELECTED));
                }

                if (selectedCitizenComponent != null)
                {
                    SetSelectedBuilding(null);
                    SetSelectedVehicle(null);
                    SetSelectedResourceLocation(null);
                    _eventManager.TriggerEvent(new CitizenSelectionEvent(selectedCitizenComponent,
                        SelectionStatusType.SELECTED));
                }

                _selectedCitizenComponent = selectedCitizenComponent;
            }
        }

        public CitizenComponent GetSelectedCitizen()
        {
            return _selectedCitizenComponent;
        }

/// <summary>
/// Follows SetSelectedCitizen's pattern, and also hides the old location's highlight and shows the
/// new one's.
/// </summary>
public void SetSelectedResourceLocation(ResourceLocation selectedResourceLocation)
        {
            if (_selectedResourceLocation != selectedResourceLocation)
            {
                if (_selectedResourceLocation != null)
                {
                    _eventManager.TriggerEvent(new ResourceLocationSelectionEvent(_selectedResourceLocation,
                        SelectionStatusType.DESELECTED));
                    _selectedResourceLocation.HideHighlight();
                }

                if (selectedResourceLocation != null)
                {
                    SetSelectedBuilding(null);
                    SetSelectedVehicle(null);
                    SetSelectedCitizen(null);
                    _eventManager.TriggerEvent(new ResourceLocationSelectionEvent(selectedResourceLocation,
                        SelectionStatusType.SELECTED));
                    selectedResourceLocation.ShowHighlight();
                }

                _selectedResourceLocation = selectedResourceLocation;
            }
        }

        public ResourceLocation GetSelectedResourceLocation()
        {
            return _selectedResourceLocation;
        }

        /// <summary>
        /// Selecting a building clears the other kinds and selects its overlay. The previous
        /// building then loses its range display, gets DESELECTED and has its overlay deselected.
        /// Finally the planet the new building stands on is selected.
        /// </summary>
        public void SetSelectedBuilding(BuildingComponent selectedBuilding)
        {
            if (_selectedBuilding != selectedBuilding)
            {
                if (selectedBuilding != null)
                {
                    SetSelectedVehicle(null);
                    SetSelectedResourceLocation(null);
                    SetSelectedCitizen(null);
                    selectedBuilding._buildingOverlayLayout.Select();
                }

                if (_selectedBuilding != null)
                {
                    if (_selectedBuilding.TryGetComponent(out BuildingRangeComponent buildingRangeComponent))
                    {
                        buildingRangeComponent.HideRange();
                    }

                    _eventManager.TriggerEvent(new BuildingSelectionEvent(_selectedBuilding,
                        SelectionStatusType.DESELECTED));
                    _selectedBuilding._buildingOverlayLayout.Deselect();
                }

                _selectedBuilding = selectedBuilding;

                if (_selectedBuilding != null)
                {
                    Planet planet = selectedBuilding.GetCurrentPlanet();
                    if (planet != null)
                    {
                        _eventManager.TriggerEvent(new SoundGameEvent(SoundGameEvent.SoundType.BUILDING_SELECTED));
                        // SetSelectedPlanet calls SetSelectedBuilding(null), which deselects the
                        // building assigned above. The next lines therefore assign it again and
                        // redo the overlay selection, the SELECTED event and the range display.
                        SetSelectedPlanet(planet);
                        _selectedBuilding = selectedBuilding;
                        selectedBuilding._buildingOverlayLayout.Select();
                        _eventManager
                            .TriggerEvent(new BuildingSelectionEvent(selectedBuilding, SelectionStatusType.SELECTED));

                        if (_selectedBuilding.TryGetComponent(out BuildingRangeComponent buildingRangeComponent))
                        {
                            buildingRangeComponent.ShowRange(false);
                        }
                    }
                    else
                    {
                        // A building with no current planet is destroyed instead of being
                        // selected.
                        Destroy(selectedBuilding.gameObject);
                    }
                }
            }
        }


        /// <summary>
        /// Maps the index to Time.timeScale through MiscUtilities.GetSpeedFromIndex and keeps the
        /// index for GetSpeedIndex and the saved-speed slot.
        /// </summary>
        public void ChangeSpeed(int speedIndex)
        {
            Time.timeScale  = MiscUtilities.GetSpeedFromIndex(speedIndex);
            _speedIndex = speedIndex;
        }

        /// <summary>
        /// Autosaves under the name AutoSave. The timer counts real seconds, but only while time
        /// scale is above 0, so a paused game never autosaves and a faster speed does not save more
        /// often. Example: an interval of 5 minutes saves after 300 seconds of running play.
        /// </summary>
        private void LateUpdate()
        {        
            if (Time.timeScale > 0)
            {
                _timeSinceLastAutoSave += Time.unscaledDeltaTime;

                if (_timeSinceLastAutoSave > Config.AUTO_SAVE_INTERVAL_IN_MINUTES * 60)
                {
                    _timeSinceLastAutoSave = 0.0f;
                    SaveData autoSaveData = SaveGame("AutoSave");
                    _saveManager.SaveFileContent(autoSaveData, autoSaveData._saveName);
                }
            }
        }

        /// <summary>
        /// Steps physics at the fixed step only when time scale is at least 1. FixedUpdate does not
        /// run while time scale is 0, so paused and slow speeds are handled in Update.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_gameStateManager.IsCurrentState<IngameState>())
            {
                return;
            }

            if (Time.timeScale >= 1.0f)
            {
                Physics.Simulate(Time.fixedDeltaTime);
            }

        }

        /// <summary>
        /// Does work only in the in-game state. Below time scale 1 it steps physics by unscaled
        /// frame time, so bodies keep moving in real time even while paused.
        /// </summary>
        private void Update()
        {
            if (!_gameStateManager.IsCurrentState<IngameState>())
            {
                return;
            }

            // The population map is rebuilt before progression reads it later in the same frame.
            UpdateEmpirePopulation();

            CheckNeedsSatisfaction();

            if (Time.timeScale < 1.0f)
            {
                Physics.Simulate(Time.unscaledDeltaTime);
            }

            _inputManager.Update();
            _empireProgressionState.Update(GetEmpirePopulation(), this, _resourceManager, _eventManager);

            // Subtracting the rate instead of zeroing keeps a fixed cadence. Example: rate 10 and
            // accumulator 10.3 write a row and leave 0.3. The accumulator starts at the rate, so
            // the first in-game Update writes a row. Time.deltaTime is scaled, so no rows are
            // written while paused.
            if (_lastLogResourceTime >= Config.RESOURCES_LOGGING_RATE)
            {
                _lastLogResourceTime -= Config.RESOURCES_LOGGING_RATE;
                File.AppendAllText(_resourceExportCsvFilePath, _gameElapsedTime + ResourceUtilities.GetSpreadsheetResourcesText(_startingPlanet.GetStoredResources()) + "\n");
            }
            _lastLogResourceTime += Time.deltaTime;
            _gameElapsedTime += Time.deltaTime;

            // Releasing the right mouse button clears the resource-location and citizen selections
            // unless inputs are locked here or in the input manager. Buildings, vehicles and
            // planets stay selected.
            if (Mouse.current.rightButton.wasReleasedThisFrame && !_areInputLocked && !_inputManager.AreGameInputLocked())
            {
                if (_selectedResourceLocation != null)
                {
                    SetSelectedResourceLocation(null);
                }

                if (_selectedCitizenComponent != null)
                {
                    SetSelectedCitizen(null);
                }
            }
        }

        /// <summary>
        /// Edge-triggered: START fires when any planet's trend becomes LOSING_POPULATION, END fires
        /// when no planet is losing, and nothing fires while the state holds. Example: one planet
        /// starts losing and START fires; once it recovers, END fires.
        /// </summary>
        private void CheckNeedsSatisfaction()
        {
            bool isEmpireLosingPopulation = false;
            
            foreach (Planet planet in _solarSystem.GetPlanets())
            {
                PopulationVariationType populationVariationType = planet.GetPopulationManager().GetPopulationTrend();
                if (populationVariationType == PopulationVariationType.LOSING_POPULATION)
                {
                    isEmpireLosingPopulation = true;
                }
            }

            if (_isEmpireLosingPopulation != isEmpireLosingPopulation)
            {
                if (isEmpireLosingPopulation)
                {
                    _eventManager.TriggerEvent(new PopulationDecreaseEvent(EventLifecycleType.START));
                }
                else
                {
                    _eventManager.TriggerEvent(new PopulationDecreaseEvent(EventLifecycleType.END));
                }

                _isEmpireLosingPopulation = isEmpireLosingPopulation;
            }
        }

        /// <summary>
        /// Sums each key's value across planets. Example: planets {0: 10, 1: 5} and {1: 3} give {0:
        /// 10, 1: 8}.
        /// </summary>
        private void UpdateEmpirePopulation()
        {
            _empirePopulation.Clear();


            foreach (Planet planet in _solarSystem.GetPlanets())
            {
                foreach (KeyValuePair<int, int> pair in planet.GetPopulationManager().GetPopulations())
                {
                    if (!_empirePopulation.TryGetValue(pair.Key, out _))
                    {
                        _empirePopulation.Add(pair.Key, 0);
                    }

                    _empirePopulation[pair.Key] += pair.Value;
                }
            }


            if (_empirePopulation.Count == 0)
            {
                _empirePopulation.Add(0, 0);
            }
        }

        /// <summary>
        /// Returns the same instance that each in-game Update clears and refills, not a copy.
        /// </summary>
        public Dictionary<int, int> GetEmpirePopulation()
        {
            return _empirePopulation;
        }

        /// <summary>
        /// Snapshots the session for the caller to write, as LateUpdate does. The selected planet
        /// is stored by name, and each registered ship stores its vehicle state with its flight
        /// state attached.
        /// </summary>
        public SaveData SaveGame(string savegameName)
        {
            SaveData save = new SaveData
            {
                _saveName = savegameName,
                _gameVersion = "v" + Application.version,
                _saveVersion = Config.CURRENT_SAVE_VERSION,
                _saveDateTime = DateTime.Now,
                _elapsedTime = _gameElapsedTime,
                _solarSystemSaveData = _solarSystem.Save(),
                _spaceshipSaveDatas = new List<SaveData.VehicleSaveData>(),
                _empireProgressionState = _empireProgressionState,
                _takeOffCount = _takeOffCount,
                _unlockedResource = _unlockedResources,
                _audioManagerState = _audioManager.Save(),
                _tutorialSaveData = _tutorialDatas
            };

            if (_selectedPlanet != null)
            {
                save._selectedPlanetName = _selectedPlanet.GetPlanetName();
            }

            foreach (VehicleComponent spaceship in _spaceships)
            {
                SaveData.VehicleSaveData saveData = spaceship.Save();
                save._spaceshipSaveDatas.Add(saveData);

                // Every registered ship must carry a SpaceFlightComponent; LoadGame adds one to
                // each restored ship.
                saveData._flightSaveData = spaceship.GetComponent<SpaceFlightComponent>().Save();
            }

            return save;
        }

        /// <summary>
        /// Restores the session over what InitialiseGame built: the counters, the progression state
        /// through Load, and the unlocked resource list, which is replaced by the saved one.
        /// </summary>
        private IEnumerator LoadGame(SaveData gameToLoad)
        {
            _gameElapsedTime = gameToLoad._elapsedTime;
            _takeOffCount = gameToLoad._takeOffCount;
            _empireProgressionState.Load(gameToLoad._empireProgressionState);
            _unlockedResources = gameToLoad._unlockedResource;

            // Each ship is rebuilt from the prefab for its saved type and parented here. It is
            // loaded, started and given a new SpaceFlightComponent that loads its flight data
            // against the solar system, then registered so it is saved again.
            foreach (SaveData.VehicleSaveData vehicleSaveData in gameToLoad._spaceshipSaveDatas)
            {
                //Load vehicle type
                VehicleComponent spaceshipPrefab = _resourceManager.GetVehiclePrefab(vehicleSaveData._vehicleType);

                //Instance Spaceship
                VehicleComponent spaceshipInstance = Instantiate(spaceshipPrefab, transform);
                spaceshipInstance.InitialiseDependencies(this);
                spaceshipInstance.Load(vehicleSaveData);

                spaceshipInstance.StartEngine();

                SpaceFlightComponent spaceFlightComponent = spaceshipInstance.gameObject.AddComponent<SpaceFlightComponent>();
                spaceFlightComponent.InitialiseDependencies(this, _eventManager);
                spaceFlightComponent.Load(vehicleSaveData._flightSaveData, _solarSystem);

                RegisterSpaceShip(spaceshipInstance);
            }

            // Audio state is optional in a save and is applied only when present.
            if (gameToLoad._audioManagerState != null)
            {
                _audioManager.Load(gameToLoad._audioManagerState);
            }

            // Waits for the solar system's load coroutine before tutorials and selection are
            // restored.
            yield return _solarSystem.Load(gameToLoad._solarSystemSaveData);

            // Only unlocks entries built in InitialiseGame whose saved copy is unlocked. Saved
            // keys missing from the current list are dropped, and no entry is locked again.
            if (gameToLoad._tutorialSaveData != null)
            {
                foreach (TutorialData tutorialData in _tutorialDatas)
                {
                    foreach (TutorialData tutorialSaveData in gameToLoad._tutorialSaveData)
                    {
                        if (tutorialData._tutorialKey == tutorialSaveData._tutorialKey &&  !tutorialSaveData._isLocked)
                        {
                            tutorialData._isLocked = false;
                            break;
                        }
                    }
                }
            }

            // Matches the saved name against the current planets. With no match the selection
            // stays empty, and Start fills it with the starting planet.
            if (!string.IsNullOrWhiteSpace(gameToLoad._selectedPlanetName))
            {
                foreach (Planet planet in _solarSystem.GetPlanets())
                {
                    if (planet.GetPlanetName() == gameToLoad._selectedPlanetName)
                    {
                        SetSelectedPlanet (planet);
                        break;
                    }
                }
            }

            // Time starts running at index 1 here, before StartGame makes its own call.
            ChangeSpeed(1);
        }

        public SolarSystem GetSolarSystem()
        {
            return _solarSystem;
        }

        public VehicleComponent GetSelectedVehicle()
        {
            return _selectedVehicle;
        }

        /// <summary>
        /// DESELECTED goes to the previous vehicle. A new vehicle detaches the camera and deselects
        /// the planet, which clears the building too, then switches the camera to spaceship state
        /// and raises SELECTED. This path uses _cameraController directly, so it relies on Start
        /// having assigned it.
        /// </summary>
        public void SetSelectedVehicle(VehicleComponent vehicleComponent)
        {
            if (_selectedVehicle != vehicleComponent)
            {
                if (_selectedVehicle != null)
                {
                    _eventManager.TriggerEvent(new VehicleSelectionEvent(_selectedVehicle,
                        SelectionStatusType.DESELECTED));
                }

                _selectedVehicle = vehicleComponent;
                if (vehicleComponent != null)
                {
                    _cameraController.transform.SetParent(null);
                    DeselectPlanet();
                    _cameraController.ChangeState<SpaceShipCameraState>();
                    SetSelectedResourceLocation(null);
                    SetSelectedCitizen(null);
                    _eventManager.TriggerEvent(new VehicleSelectionEvent(vehicleComponent,
                        SelectionStatusType.SELECTED));
                }
            }
        }

        /// <summary>
        /// Clears the selections tied to a planet and raises DESELECTED for it. Does nothing when
        /// no planet is selected.
        /// </summary>
        private void DeselectPlanet()
        {
            if (_selectedPlanet != null)
            {
                SetSelectedBuilding(null);
                SetSelectedCitizen(null);
                SetSelectedResourceLocation(null);
                _eventManager.TriggerEvent(new PlanetSelectionEvent(_selectedPlanet, SelectionStatusType.DESELECTED));
                _selectedPlanet = null;
            }
        }

        public WorldTime GetWorldTime()
        {
            return MiscUtilities.GetWorldTime(_gameElapsedTime);
        }

        /// <summary>
        /// Localises the text at once and queues it with display time 0. A beep plays unless the
        /// event is silent.
        /// </summary>
        private void SendMessageEvent(GameEvent gameEvent)
        {
            MessageLogEvent messageLogEvent = (MessageLogEvent)gameEvent;

            _eventMessages.Add(new MessageData
            {
                _messageContent = messageLogEvent._localizedString.GetLocalizedString(),
                _displayTime = 0.0f,
                _shouldBeKeptInHistory = messageLogEvent._shouldBeKeptInHistory
            });

            if (!messageLogEvent._isSilent)
            {
                _audioManager.PlayMessageBeepSound();
            }
        }

        public List<MessageData> GetEventMessages()
        {
            return _eventMessages;
        }

        public void AddToEventHistory(MessageData eventMessage)
        {
            _eventMessagesHistory.Add(eventMessage);
        }

        public List<MessageData> GetEventMessagesHistory()
        {
            return _eventMessagesHistory;
        }

        public void RegisterSpaceShip(VehicleComponent spaceship)
        {
            _spaceships.Add(spaceship);
        }

        public void RemoveSpaceship(VehicleComponent spaceship)
        {
            _spaceships.Remove(spaceship);
        }

        public List<VehicleComponent> GetSpaceships()
        {
            return _spaceships;
        }

        public ProgressionState GetEmpireProgressionState()
        {
            return _empireProgressionState;
        }

        public int GetSpeedIndex()
        {
            return _speedIndex;
        }

        public int GetTakeOffCount()
        {
            return _takeOffCount;
        }

        public void AddTakeOff()
        {
            _takeOffCount++;
        }

        public bool IsResourceUnlocked(Ixmezo.Types.ResourceType resourceType)
        {
            return _unlockedResources.Contains(resourceType);
        }

        public List <TutorialData> GetTutorialDatas ()
        {
            return _tutorialDatas;
        }
        
        /// <summary>
        /// Unlocks every entry with the key and raises a MessageBoxEvent for each match, even one
        /// already unlocked. An unknown key does nothing.
        /// </summary>
        public void UnlockTutorial(string tutorialKey)
        {
            foreach (TutorialData tutorialData in GetTutorialDatas())
            { 
                if (tutorialData._tutorialKey == tutorialKey)
                {
                    tutorialData._isLocked = false;
                    _eventManager.TriggerEvent(new MessageBoxEvent(tutorialData._tutorialKey));
                }
            }
        }

        /// <summary>
        /// The divider is (4 - quality level + population^(-1/8))^2. Example: quality 2 and
        /// population 256 give 0.5, a divider of 2.5^2 = 6.25, and ceil(256 / 6.25) = ceil(40.96) =
        /// 41. A population of 0 makes 1/0 infinite, so the divider is infinite and the result is
        /// 0.
        /// </summary>
        public int GetAllowedMoveTokenCount()
        {
            int empirePop = 0;

            foreach (var levelPopulation in GetEmpirePopulation())
            {
                empirePop += levelPopulation.Value;
            }

            float popDivider = Mathf.Pow(4 - QualitySettings.GetQualityLevel() + Mathf.Pow(1.0f / empirePop, 0.125f), 2);

            int movementToken = Mathf.CeilToInt(empirePop / popDivider);
            return movementToken;
        }

        public bool GetAreInputLocked()
        {
            return _areInputLocked;
        }
        
        /// <summary>
        /// True when any entry with the key is unlocked. A missing key counts as not triggered.
        /// </summary>
        public bool HasTriggeredTutorial(string tutorialKey)
        {
            bool hasTriggeredTutorial = false;
            foreach (TutorialData tutorialData in _tutorialDatas)
            {
                if (tutorialData._tutorialKey == tutorialKey && !tutorialData._isLocked)
                {
                    hasTriggeredTutorial = true;
                    break;
                }
            }

            return hasTriggeredTutorial;
        }

        /// <summary>
        /// Unlocks the key's entry without raising a MessageBoxEvent, adding a new entry when the
        /// key is unknown. The assert flags duplicate keys in the list.
        /// </summary>
        public void SaveTriggeredTutorial(string tutorialKey)
        {
            TutorialData tutorialData = null;
            foreach (TutorialData tutorial in _tutorialDatas)
            {
                if (tutorial._tutorialKey == tutorialKey)
                {
                    Assert.IsNull(tutorialData);
                    tutorialData = tutorial;
                }
            }

            if (tutorialData == null)
            {
                tutorialData = new TutorialData { _tutorialKey = tutorialKey};
                _tutorialDatas.Add (tutorialData);
            }
            
            tutorialData._isLocked = false;
        }
    }
}
