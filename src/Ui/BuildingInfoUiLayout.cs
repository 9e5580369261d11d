using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace Ixmezo.Ui {
	/// <summary>
	/// Owns the selection state shared by SelectBuilding and Update. The button handlers act on the
	/// game manager's selected building rather than the cached _selectedBuilding.
	/// </summary>
	public class BuildingInfoUiLayout : MonoBehaviour {
		// Settings
		[SerializeField] private BuildingInfoIconsUiLayout     _buildingInfoIconsUiLayout;
		[SerializeField] private WorkerStatusTooltipLayout     _workerStatusTooltipLayout;
		[SerializeField] private OutputStorageTooltipLayout    _outputStorageTooltipLayout;
		[SerializeField] private InputStorageTooltipLayout     _inputStorageTooltipLayout;
		[SerializeField] private Tooltipable                   _informationIcon;
		[SerializeField] private Button                        _informationTab;
		[SerializeField] private Button                        _employmentTab;
		[SerializeField] private Button                        _productionTab;
		[SerializeField] private RectTransform                 _tabsPanel;
		[SerializeField] private RectTransform                 _isPausedOverlay;
		[SerializeField] private RectTransform                 _informationContentPanel;
		[SerializeField] private RectTransform                 _employmentContentPanel;
		[SerializeField] private RectTransform                 _productionContentPanel;
		[SerializeField] private Button                        _shutdownBuildingButton;
		/// <summary>
		/// Child visuals of the shutdown button. Update swaps them every frame to match the
		/// building's shutdown state.
		/// </summary>
		[SerializeField] private RectTransform                 _activeShutdownBuildingButton;
		[SerializeField] private RectTransform                 _inactiveShutdownBuildingButton;
		[SerializeField] private Button                        _destroyBuildingButton;
		[SerializeField] private Button                        _upgradeBuildingButton;
		/// <summary>
		/// Shown whenever the upgrade button is not interactable, as decided in Update.
		/// </summary>
		[SerializeField] private RectTransform                 _upgradeNotAvailableNotification;
		[SerializeField] private Button                        _collectImmediatelyButton;
		[SerializeField] private RectTransform                 _generalInformationPanel;
		/// <summary>
		/// The Tooltipable for this counter sits on the text's parent, not on the text itself, and
		/// is fetched there in InitialiseDependencies.
		/// </summary>
		[SerializeField] private TMP_Text                      _inProgressTransportCountText;
		[SerializeField] private TMP_Text                      _pendingTransportCountText;
		[SerializeField] private HouseUiLayout                 _houseUiLayout;
		[SerializeField] private ResourceProducerUiLayout      _resourceProducerUiLayout;
		[SerializeField] private MissionPlannerUiLayout        _missionPlannerUiLayout;
		[SerializeField] private MissionLauncherUiLayout       _missionLauncherUiLayout;
		[SerializeField] private WorkerInfoUiLayout            _workersInfoUiPanel;

		// Dependencies
		private GameManager   _gameManager;
		private EventManager  _eventManager;
		private GameStateManager _gameStateManager;
		private InputManager  _inputManager;
		private AudioManager _audioManager;
		
		/// <summary>
		/// Passed to every Tooltipable and child layout during initialisation.
		/// </summary>
		private IngameUiLayout _ingameUiLayout;
		/// <summary>
		/// Receives the building's localised title on each selection.
		/// </summary>
		private GameElementInfoUiLayout _gameElementInfoUiLayout;

		// Internal State
		private CustomTooltipable            _upgradeBuildingButtonToolTip;
		private Tooltipable                  _shutdownBuildingButtonTooltipable;
		/// <summary>
		/// The last tab the player opened, kept across selections. It is reused only if that tab is
		/// still active for the newly selected building.
		/// </summary>
		private Button                       _previouslySelectedTab;
		private RectTransform                _previouslySelectedContentPanel;
		/// <summary>
		/// Null while nothing is selected. Update reads it every frame without a null guard, so the
		/// panel must be inactive whenever this is null.
		/// </summary>
		private BuildingComponent            _selectedBuilding;
		/// <summary>
		/// Written by TryGetComponent on every selection, which leaves it null for non-producers.
		/// Update checks it to decide whether to refresh the collect button.
		/// </summary>
		private ResourceProducerComponent    _resourceProducerComponent;

		/// <summary>
		/// Must run before SelectBuilding or Update, because both use the managers and child
		/// layouts wired here. Reads Keyboard.current for shortcut names, so a keyboard device must
		/// be present at that point.
		/// </summary>
		public void InitialiseDependencies(GameManager            gameManager,
		                                   EventManager           eventManager,
		                                   ResourceManager        resourceManager,
		                                   GameStateManager       gameStateManager,
		                                   InputManager           inputManager,
		                                   LocalisationManager    localisationManager,
		                                   AudioManager          audioManager,
		                                   IngameUiLayout         ingameUiLayout,
		                                   GameElementInfoUiLayout gameElementInfoUiLayout) {
			_gameManager   = gameManager;
			_eventManager  = eventManager;
			_audioManager = audioManager;
			_gameStateManager = gameStateManager;
			_inputManager  = inputManager;

			_ingameUiLayout = ingameUiLayout;
			_gameElementInfoUiLayout = gameElementInfoUiLayout;

			//      Initialise Building Panel ↓↓↓↓↓
			_houseUiLayout.InitialiseDependencies(resourceManager, ingameUiLayout);
			_resourceProducerUiLayout.InitialiseDependencies(resourceManager, ingameUiLayout);
			_missionPlannerUiLayout.InitialiseDependencies(gameManager, eventManager, resourceManager, localisationManager, ingameUiLayout);
			_missionLauncherUiLayout.InitialiseDependencies(resourceManager, eventManager, ingameUiLayout);
			_workersInfoUiPanel.InitialiseDependencies(gameManager, ingameUiLayout);
			
			
			// The upgrade button uses a custom tooltip. Its UpgradeButtonTooltip child is refilled
			// by OnUpgradeButtonShowTooltip each time it is shown, so costs reflect current stock.
			_upgradeBuildingButtonToolTip = _upgradeBuildingButton.GetComponent<CustomTooltipable>();
			_upgradeBuildingButtonToolTip._customTooltip.GetComponentInChildren<UpgradeButtonTooltip>().InitialiseDependencies(resourceManager);
			_upgradeBuildingButtonToolTip.SetOnShowTooltipAction(OnUpgradeButtonShowTooltip);
			_informationIcon.InitialiseDependencies(ingameUiLayout);
			// Filled when the tooltip opens, from whatever building is selected at that moment.
			_informationIcon.SetBuildingTooltipAction(buildingTooltipLayout => UpdateBuildingTooltip(buildingTooltipLayout));
			// The text set below is only a default. UpdateShutdownButtonTooltip replaces it with
			// the shutdown or resume text on every selection and toggle.
			_shutdownBuildingButtonTooltipable = _shutdownBuildingButton.GetComponent<Tooltipable>();
			_shutdownBuildingButtonTooltipable.InitialiseDependencies(_ingameUiLayout);
			_shutdownBuildingButtonTooltipable
				.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
				                                    "UI_TOOLTIP_SHUTDOWN_BUILDING_BUTTON"));
			Tooltipable destroyBuildingButtonTooltipable = _destroyBuildingButton.GetComponent<Tooltipable>();
			destroyBuildingButtonTooltipable.InitialiseDependencies(_ingameUiLayout);
			LocalizedString destroyBuildingButtonTooltipText = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
			                                                                       "UI_TOOLTIP_DESTROY_BUILDING_BUTTON");
			// The Delete key's display name is captured once here and fills the "_shortcut"
			// variable of the localised text.
			destroyBuildingButtonTooltipText.Add("_shortcut", new StringVariable(){ Value = Keyboard.current.deleteKey.displayName});
			destroyBuildingButtonTooltipable.SetTooltipText(destroyBuildingButtonTooltipText);
			
			Tooltipable collectImmediatelyButtonTooltipable = _collectImmediatelyButton.GetComponent<Tooltipable>();
			collectImmediatelyButtonTooltipable.InitialiseDependencies(_ingameUiLayout);
			collectImmediatelyButtonTooltipable.SetTooltipText(new LocalizedString
			{
				TableReference      = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
				TableEntryReference = "UI_TOOLTIP_COLLECT_IMMEDIATELY_BUTTON"
			});
			
			// Both transport counters get their tooltips from their parent objects. Update fills
			// in the numbers.
			Tooltipable inProgressTransportCountTooltipable = _inProgressTransportCountText.transform.parent.GetComponent<Tooltipable>();
			inProgressTransportCountTooltipable.InitialiseDependencies(ingameUiLayout);
			inProgressTransportCountTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
				"BUILDING_INFO_IN_PROGRESS_TRANSPORT_TEXT"));
			
			Tooltipable pendingTransportCountTooltipable = _pendingTransportCountText.transform.parent.GetComponent<Tooltipable>();
			pendingTransportCountTooltipable.InitialiseDependencies(ingameUiLayout);
			pendingTransportCountTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
				"BUILDING_INFO_PENDING_TRANSPORT_TEXT"));
			

			//      Initialise Tooltips ↓↓↓↓↓
			_workerStatusTooltipLayout.InitialiseDependencies(gameManager, resourceManager);
			_outputStorageTooltipLayout.InitialiseDependencies(resourceManager);
			_inputStorageTooltipLayout.InitialiseDependencies(gameManager, resourceManager);

			//      Initialise Icons Sections ↓↓↓↓↓
			_buildingInfoIconsUiLayout.InitialiseDependencies(resourceManager, ingameUiLayout);
		}

		/// <summary>
		/// Unity calls Start once per component, so each listener is added a single time.
		/// </summary>
		private void Start() {
			// Register Buttons
			_informationTab.onClick.AddListener(OnInformationTab);
			_productionTab.onClick.AddListener(OnProductionTab);
			_employmentTab.onClick.AddListener(OnEmploymentTab);
			_shutdownBuildingButton.onClick.AddListener(OnBuildingShutdownButton);
			_destroyBuildingButton.onClick.AddListener(OnBuildingDestroyButton);
			_upgradeBuildingButton.onClick.AddListener(OnUpgradeBuildingButton);
			_collectImmediatelyButton.onClick.AddListener(OnCollectImmediatelyButton);
		}

		/// <summary>
		/// Deselection only clears the cached building and hides the panel. Selection rebuilds
		/// every visible section from the building's components. The child layouts are given the
		/// building even when they stay hidden.
		/// </summary>
		public void SelectBuilding(BuildingComponent selectedBuilding, SelectionStatusType selectionStatusType) {
			if (selectionStatusType == SelectionStatusType.SELECTED) {
				_selectedBuilding = selectedBuilding;
				
				_gameElementInfoUiLayout.SetTitle(new LocalizedString()
				{
					TableReference      = LocalisationManager.BUILDING_LOCALISATION_TABLE_REFERENCE,
					TableEntryReference = LocalisationManager.GetBuildingLocalisationKey(selectedBuilding.GetBuildingReference())
				});
				
				_buildingInfoIconsUiLayout.SelectBuilding(selectedBuilding);

				// This also overwrites _resourceProducerComponent, clearing a producer left over
				// from the previous selection.
				bool isResourceProducerBuilding = selectedBuilding.TryGetComponent(out _resourceProducerComponent);
				bool isLandingPadBuilding       = selectedBuilding.TryGetComponent(out LandingPadComponent _);
				
				bool isHouseBuilding = selectedBuilding.TryGetComponent(out HouseComponent _);
				bool isMissionPlannerBuilding  = selectedBuilding.TryGetComponent(out MissionPlannerComponent _);
				bool isMissionLauncherBuilding = selectedBuilding.TryGetComponent(out MissionLauncherComponent _);
				// Transporter providers count as mission buildings, which gives them the
				// information tab and, below, the general information panel.
				bool isMissionBuilding   = isMissionPlannerBuilding ||
				                         isMissionLauncherBuilding ||
				                         selectedBuilding.TryGetComponent(out TransporterProviderComponent _);
				
				// Houses never get the worker status tooltip updated.
				if (selectedBuilding.GetBuildingType() is not BuildingType.HOUSE) {
					_workerStatusTooltipLayout.SelectBuilding(selectedBuilding);
				}
				
				_outputStorageTooltipLayout.SelectBuilding(selectedBuilding);

				// Show and hide UI sections
				_collectImmediatelyButton.gameObject.SetActive(isResourceProducerBuilding);

				// A house hides the whole tabs panel. A mine-like producer shows Production, plus
				// Employment if it has at least one worker slot.
				_productionTab.gameObject.SetActive(isResourceProducerBuilding || isLandingPadBuilding);
				_employmentTab.gameObject.SetActive(!isHouseBuilding && selectedBuilding.GetMaxWorkerSlotCount() > 0);
				_informationTab.gameObject.SetActive(isMissionBuilding);
				_tabsPanel.gameObject.SetActive(!isHouseBuilding);

				_resourceProducerUiLayout.SelectBuilding(selectedBuilding);
				_resourceProducerUiLayout.gameObject.SetActive(isResourceProducerBuilding || isLandingPadBuilding);
				
				// In effect shown only for transporter providers that are not houses, planners,
				// launchers or landing pads. This is where Update writes the transport counts.
				_generalInformationPanel.gameObject.SetActive(isMissionBuilding && 
				                                              !isHouseBuilding && 
				                                              !isMissionPlannerBuilding &&
				                                              !isMissionLauncherBuilding &&
				                                              selectedBuilding.GetBuildingType() is not BuildingType.SPACESHIP_LANDING_PAD);

				_houseUiLayout.gameObject.SetActive(isHouseBuilding);
				_houseUiLayout.SelectBuilding(selectedBuilding);

				_missionPlannerUiLayout.gameObject.SetActive(isMissionPlannerBuilding);
				_missionPlannerUiLayout.SelectBuilding(selectedBuilding);

				_missionLauncherUiLayout.gameObject.SetActive(isMissionLauncherBuilding);
				_missionLauncherUiLayout.SelectBuilding(selectedBuilding);

				// Always hide for these buildings
				_shutdownBuildingButton.gameObject.SetActive(!isHouseBuilding);
				
				// Only show when there are worker slots
				_workersInfoUiPanel.gameObject.SetActive(!isHouseBuilding && selectedBuilding.GetMaxWorkerSlotCount() > 0);

				_workersInfoUiPanel.SelectBuilding(selectedBuilding);

				// Brings the shutdown tooltip in line with the new building's current state.
				UpdateShutdownButtonTooltip(selectedBuilding);

				// The tab objects were just toggled above, so activeSelf reflects the new
				// building. For example, if Production was last open and a mission planner is now
				// selected, Production is inactive, so the Information tab opens instead.
				if (_previouslySelectedTab == null || !_previouslySelectedTab.gameObject.activeSelf) {
					if (isResourceProducerBuilding || isLandingPadBuilding) {
						OnProductionTab();
					} else if (isMissionBuilding || isHouseBuilding) {
						// Houses also land here. Their tabs panel is hidden, but this still picks
						// which content panel is shown.
						OnInformationTab();
					} else {
						OnEmploymentTab();
					}
				} else {
					// Reapplies the remembered tab so the right content panel is visible for this
					// building.
					UpdateTabs(_previouslySelectedTab, _previouslySelectedContentPanel);
				}
			}
			else {
				_selectedBuilding = null;
			}
			
			// Deactivating the panel also stops Update from running, which keeps its non-null
			// assertion valid after deselection.
			gameObject.SetActive(selectionStatusType == SelectionStatusType.SELECTED);
		}

		private void Update() {
			Assert.IsNotNull(_selectedBuilding);

			// Polled every frame, so the overlay follows shutdowns and resumes made elsewhere.
			_isPausedOverlay.gameObject.SetActive(_selectedBuilding.GetIsShutdown());

			Planet planet = _selectedBuilding.GetCurrentPlanet();

			bool hasUpgrade = _selectedBuilding.GetBuildingUpgrade() != null;

			_upgradeBuildingButton.gameObject.SetActive(hasUpgrade);

			// Collect is enabled if any stored output type has a positive amount and the planet
			// still has free storage for that type. For example, 5 stored iron with 0 free iron
			// storage and nothing else stored leaves the button disabled.
			if (_resourceProducerComponent != null) {
				bool hasStoredResources = false;
				
				foreach (KeyValuePair<ResourceType,int> storedResource in _resourceProducerComponent.GetOutputStorage().GetStoredResources()) {
					if (storedResource.Value > 0 && planet.GetAvailableStorage(storedResource.Key) > 0) {
						hasStoredResources = true;
					}
				}
				
				_collectImmediatelyButton.interactable = hasStoredResources;
			}

			// The checks run in order. Max level disables the button; otherwise affordability
			// decides, and the house-only checks below can then only disable it.
			if (hasUpgrade) {
				UpgradableComponent upgradable = _selectedBuilding.GetComponent<UpgradableComponent>();
				if (upgradable.GetCurrentLevel() >= upgradable.GetMaxLevel()) {
					_upgradeBuildingButton.interactable = false;
				} else {
					int currentLevel = upgradable.GetCurrentLevel();
					// The cost checked is that of the building for the next level, not the current
					// one.
					BuildingComponent buildingUpgrade = upgradable.GetBuildingUpgrade(currentLevel + 1);
					
					Dictionary<ResourceType, int> buildingCosts    = buildingUpgrade.GetBuildingCosts();
					Dictionary<ResourceType, int> storedResources  = planet.GetStoredResources();

					if (ResourceUtilities.HasResources(storedResources, buildingCosts)) {
						_upgradeBuildingButton.interactable = true;
					} else {
						_upgradeBuildingButton.interactable = false;
					}

					if (_selectedBuilding.GetBuildingType() == BuildingType.HOUSE) {
						HouseComponent houseComponent = _selectedBuilding.GetComponent<HouseComponent>();

						HouseData houseData = houseComponent.GetHouseData();
						
						// A house cannot go beyond the population level currently unlocked on its
						// planet.
						if (houseData._houseLevel >= planet.GetPopulationManager().GetAvailablePopulationLevel()) {
							_upgradeBuildingButton.interactable = false;
						}

						// A house must be at full occupancy before it can upgrade.
						if (houseComponent.GetInhabitantCount() < houseData._maxInhabitantCount) {
							_upgradeBuildingButton.interactable = false;
						}
						
						if (!PopulationUtilities.AreNeedsFulfilled( planet.GetPopulationManager().GetConsumptionNeeds(), houseData._serviceNeedDatas, houseData._houseLevel )) {
							_upgradeBuildingButton.interactable = false;
						}
					}
				}

				// Evaluated after all checks, so the notification reflects the final interactable
				// state.
				_upgradeNotAvailableNotification.gameObject.SetActive(!_upgradeBuildingButton.interactable);

				// The U shortcut is handled only for upgradable buildings. It needs the in-game
				// state and no input locks, and it plays the unavailable sound instead of
				// upgrading when the button is disabled.
				if (Keyboard.current[Key.U].wasReleasedThisFrame &&
				    _gameStateManager.IsCurrentState<IngameState>() &&
				    !_gameManager.GetAreInputLocked() &&
				    !_inputManager.AreGameInputLocked()) {
					if (_upgradeBuildingButton.interactable) {
						OnUpgradeBuildingButton();
					} else {
						_audioManager.PlayShortcutUnavailableSound();
					}
				}
			}
			
			// Delete works for every building type. While a destruction confirmation is open the
			// button is disabled, so a second press only plays the unavailable sound.
			if (Keyboard.current[Key.Delete].wasReleasedThisFrame &&
			    _gameStateManager.IsCurrentState<IngameState>() &&
			    !_gameManager.GetAreInputLocked() &&
			    !_inputManager.AreGameInputLocked()) {
				if (_destroyBuildingButton.interactable) {
					OnBuildingDestroyButton();
				} else {
					_audioManager.PlayShortcutUnavailableSound();
				}
			}

			if (_selectedBuilding.GetBuildingType() != BuildingType.HOUSE) {
				if (_generalInformationPanel.gameObject.activeSelf) {
					if (_selectedBuilding.TryGetComponent(out TransporterProviderComponent _)) {
						// These counts come from the planet, not from the selected building.
						Planet.TransportInfo transportInfo = planet.GetTransportsInfo();
						_inProgressTransportCountText.SetText(transportInfo._inProgressTransportCount.ToString(), true);
						_pendingTransportCountText.SetText(transportInfo._pendingTransportCount.ToString(), true);
					}
				}

				// Shows the inactive visual while the building is shut down, and the active visual
				// otherwise.
				if (_selectedBuilding.GetIsShutdown()) {
					_activeShutdownBuildingButton.gameObject.SetActive(false);
					_inactiveShutdownBuildingButton.gameObject.SetActive(true);
				} else {
					_activeShutdownBuildingButton.gameObject.SetActive(true);
					_inactiveShutdownBuildingButton.gameObject.SetActive(false);
				}

				if (Keyboard.current[Key.I].wasReleasedThisFrame &&
				    _gameStateManager.IsCurrentState<IngameState>() &&
				    !_gameManager.GetAreInputLocked() &&
				    !_inputManager.AreGameInputLocked()) {
					if (_shutdownBuildingButton.interactable) {
						OnBuildingShutdownButton();
					} else {
						_audioManager.PlayShortcutUnavailableSound();
					}
				}
			}
		}
		
		/// <summary>
		/// Hands the currently cached building to the information icon's tooltip when it opens.
		/// </summary>
		private void UpdateBuildingTooltip(BuildingTooltipLayout buildingTooltipLayout) {
			buildingTooltipLayout.SetBuildingComponent(_selectedBuilding, null, false);
		}

		private void UpdateShutdownButtonTooltip(BuildingComponent selectedBuilding) {
			if (!selectedBuilding.GetIsShutdown()) {
				LocalizedString localisationKey = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "UI_TOOLTIP_BUILDING_SHUTDOWN_BUTTON_SHUTDOWN_TEXT");
				localisationKey.Add("_shortcut", new StringVariable(){ Value = Keyboard.current[Key.I].displayName});
				_shutdownBuildingButtonTooltipable.SetTooltipText(localisationKey);
			} else {
				LocalizedString localisationKey = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "UI_TOOLTIP_BUILDING_SHUTDOWN_BUTTON_RESUME_TEXT");
				localisationKey.Add("_shortcut", new StringVariable(){ Value = Keyboard.current[Key.I].displayName});
				_shutdownBuildingButtonTooltipable.SetTooltipText(localisationKey);
			}
		}
		

		/// <summary>
		/// The selected tab is made non-interactable to mark it as current. Only the content panel
		/// that is the same reference as tabContentPanel stays active, and all others are hidden.
		/// </summary>
		private void UpdateTabs(Button selectedTab, RectTransform tabContentPanel) {
			_employmentTab.interactable         = _employmentTab != selectedTab;
			_productionTab.interactable         = _productionTab != selectedTab;
			_informationTab.interactable        = _informationTab != selectedTab;
			_employmentContentPanel.gameObject.SetActive(_employmentContentPanel == tabContentPanel);
			_productionContentPanel.gameObject.SetActive(_productionContentPanel == tabContentPanel);
			_informationContentPanel.gameObject.SetActive(_informationContentPanel == tabContentPanel);
		}

		/// <summary>
		/// Each tab handler also records its tab and panel, so the next selection can reopen the
		/// same tab.
		/// </summary>
		private void OnEmploymentTab() {
			UpdateTabs(_employmentTab, _employmentContentPanel);
			_previouslySelectedTab          = _employmentTab;
			_previouslySelectedContentPanel = _employmentContentPanel;
		}

		private void OnProductionTab() {
			UpdateTabs(_productionTab, _productionContentPanel);
			_previouslySelectedTab          = _productionTab;
			_previouslySelectedContentPanel = _productionContentPanel;
		}

		private void OnInformationTab() {
			UpdateTabs(_informationTab, _informationContentPanel);
			_previouslySelectedTab          = _informationTab;
			_previouslySelectedContentPanel = _informationContentPanel;
		}

		/// <summary>
		/// Acts on the game manager's selected building. The assertions repeat the level and cost
		/// checks from Update, which keeps the button disabled when they fail.
		/// </summary>
		private void OnUpgradeBuildingButton() {
			BuildingComponent       selectedBuilding      = _gameManager.GetSelectedBuilding();
			Assert.IsNotNull(selectedBuilding);
			UpgradableComponent upgradable          = selectedBuilding.GetComponent<UpgradableComponent>();
			int                 currentLevel        = upgradable.GetCurrentLevel();
			int                 maxLevel = upgradable.GetMaxLevel();
			Assert.IsTrue(currentLevel < maxLevel); // We should never be here, the button should be disabled
			Planet              currentPlanet       = selectedBuilding.GetCurrentPlanet();
			Dictionary<ResourceType, int> storedResources     = currentPlanet.GetStoredResources();
			BuildingComponent       buildingUpgrade     = upgradable.GetBuildingUpgrade(currentLevel + 1);
			Dictionary<ResourceType, int> buildingCost        = buildingUpgrade.GetBuildingCosts();

			Assert.IsTrue(ResourceUtilities.HasResources(storedResources, buildingCost)); // We should never be here, the button should be disabled
			
			// The cost is taken out of the dictionary returned for the planet's stored resources
			// before the level is raised.
			ResourceUtilities.RemoveResources(storedResources, buildingCost);

			upgradable.SetCurrentLevel(currentLevel + 1);
			
			_eventManager.TriggerEvent(new SoundGameEvent(SoundGameEvent.SoundType.BUILDING_UPGRADED));

			// Employment is recalculated after the level change.
			currentPlanet.GetPopulationManager().UpdatePopulationEmployment();
		}

		private void OnCollectImmediatelyButton() {
			// Assumes the selected building has a ResourceProducerComponent. The button is only
			// shown for such buildings.
			_gameManager.GetSelectedBuilding().GetComponent<ResourceProducerComponent>().CollectImmediately();
		}
		
		/// <summary>
		/// The building is captured now, so confirming destroys this building even if the selection
		/// changes while the message box is open.
		/// </summary>
		private void OnBuildingDestroyButton() {
			BuildingComponent selectedBuilding = _gameManager.GetSelectedBuilding();
			Assert.IsNotNull(selectedBuilding);

			// Disabled until the message box is answered, which blocks repeat clicks and Delete
			// presses. Both the confirm and cancel callbacks re-enable it.
			_destroyBuildingButton.interactable = false;
			
			_eventManager.TriggerEvent(new MessageBoxEvent(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "CONFIRM_BUILDING_DESTRUCTION"),
				() => {
					selectedBuilding.DestroyBuilding();
					_destroyBuildingButton.interactable = true;
				},
				() =>  _destroyBuildingButton.interactable = true
			));
		}

		/// <summary>
		/// Toggles between shutdown and resume, then refreshes the tooltip so its text matches the
		/// new state.
		/// </summary>
		private void OnBuildingShutdownButton() {
			BuildingComponent selectedBuilding = _gameManager.GetSelectedBuilding();
			Assert.IsNotNull(selectedBuilding);
			
			if (!selectedBuilding.GetIsShutdown()) {
				selectedBuilding.Shutdown();
			} else {
				selectedBuilding.ResumeActivity(true);
			}
			UpdateShutdownButtonTooltip(selectedBuilding);
		}

		/// <summary>
		/// Rebuilt on every show. At max level, the cost is hidden and only the max-level line
		/// appears. Otherwise the next level's cost is shown with its missing resources. Houses get
		/// one red line for each failing condition, mirroring Update's checks, and other buildings
		/// get the next level's description if it is non-empty.
		/// </summary>
		private void OnUpgradeButtonShowTooltip() {
			LocalizedString localisationKey;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			BuildingComponent selectedBuilding = _gameManager.GetSelectedBuilding();
			Assert.IsNotNull(selectedBuilding);
			Planet currentPlanet = selectedBuilding.GetCurrentPlanet();
			UpgradableComponent upgradable = selectedBuilding.GetComponent<UpgradableComponent>();
			UpgradeButtonTooltip upgradeButtonTooltip = _upgradeBuildingButtonToolTip._customTooltip.GetComponentInChildren<UpgradeButtonTooltip>();
			// The shortcut label is set again on each show from the U key's current display name.
			upgradeButtonTooltip.SetShortcut(Keyboard.current[Key.U]);
			
			if (upgradable.GetCurrentLevel() >= upgradable.GetMaxLevel()) {
				localisationKey = new LocalizedString() {
					TableReference      = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
					TableEntryReference = "BUILDING_INFO_MAX_LEVEL_REACHED"
				};
				upgradeButtonTooltip.HideCost();
				sb.AppendLine(localisationKey.GetLocalizedString());
			} else {
				int                 currentLevel        = upgradable.GetCurrentLevel();
				BuildingComponent upgradeBuilding   = upgradable.GetBuildingUpgrade(currentLevel + 1);
				Dictionary<ResourceType, int> buildingCosts    = upgradeBuilding.GetBuildingCosts();
				Dictionary<ResourceType, int> storedResources  = currentPlanet.GetStoredResources();
				Dictionary<ResourceType, int> missingResources = ResourceUtilities.GetMissingResources(storedResources, buildingCosts);
				
				upgradeButtonTooltip.SetCost(buildingCosts, missingResources);

				if (selectedBuilding.GetBuildingType() == BuildingType.HOUSE) {
					HouseComponent houseComponent = selectedBuilding.GetComponent<HouseComponent>();

					HouseData houseData = houseComponent.GetHouseData();

					if (houseData._houseLevel >= currentPlanet.GetPopulationManager().GetAvailablePopulationLevel()) {
						// The unlock milestone's population count and level are nested as
						// "_unlockConditionText" inside the locked-level message.
						Planet.MilestoneInfo  milestoneInfo = currentPlanet.GetNextPopulationLevelUnlockText();
						LocalizedString localizedMilestoneInfo = new LocalizedString(
							LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
							LocalisationManager.MILESTONE_TEXT)
						{
							{
								"_populationCount", new IntVariable()
								{
									Value = milestoneInfo._populationCount
								}
							},
							{
								"_populationLevel", new IntVariable()
								{
									Value = milestoneInfo._populationLevel
								}
							}
						};
						LocalizedString localizedNextLevelLockedText = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "HOUSE_BUTTON_TOOLTIP_NEXT_LEVEL_LOCKED")
						{
							{
								"_unlockConditionText",
								localizedMilestoneInfo
							}
						};
						// Failing house conditions are wrapped in TextMesh Pro colour tags so they
						// render in red.
						sb.AppendLine($"<color=red>{localizedNextLevelLockedText.GetLocalizedString()}</color>");
					}
					
					if (houseComponent.GetInhabitantCount() < houseData._maxInhabitantCount) {
						localisationKey = new LocalizedString
						{
							TableReference      = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
							TableEntryReference = "HOUSE_BUTTON_TOOLTIP_HOUSE_NOT_FILLED"
						};
						sb.AppendLine($"<color=red>{localisationKey.GetLocalizedString()}</color>");
					}
					
					if (!PopulationUtilities.AreNeedsFulfilled(currentPlanet.GetPopulationManager().GetConsumptionNeeds(), houseData._serviceNeedDatas,
					                                           houseData._houseLevel)) {
						localisationKey = new LocalizedString
						{
							TableReference      = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
							TableEntryReference = "HOUSE_BUTTON_TOOLTIP_NEEDS_NOT_FULFILLED"
						};
						sb.AppendLine($"<color=red>{localisationKey.GetLocalizedString()}</color>");
					}
				} else {
					string buildingDescription = upgradeBuilding.GetBuildingDescription();
					if (!string.IsNullOrEmpty(buildingDescription)) {
						sb.AppendLine(buildingDescription);
					}
				}
			}

			// All gathered lines are joined into one block. It is empty when a non-house upgrade
			// has no description.
			upgradeButtonTooltip.SetBottomText(sb.ToString());
		}
	}
}
