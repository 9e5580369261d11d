/*
 * Builds and runs the in-game build menu: a row of category buttons, and a panel of building
 * buttons for the chosen category. InitialiseDependencies groups the non-upgrade building prefabs
 * by category, creates one button per category, binds keyboard shortcuts, selects the first
 * category and subscribes to unlock and planet-selection events. Those events and category clicks
 * call RefreshCategoryIcons and RefreshBuildingPanel, which read the shared _selectedPlanet and
 * _selectedCategory. Each frame, Update enables or disables the visible buttons and fires
 * shortcuts. Clicking a button or pressing a shortcut hands the prefab to the BuildManager as the
 * current blueprint.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class BuildUiLayout : MonoBehaviour
    {
        /// <summary>
        /// Pairs a category's toolbar button with the prefabs listed under it; a prefab with
        /// several categories sits in several lists.
        /// </summary>
        private class CategoryInfo
        {
            public Button _categoryButton;
            public readonly List<BuildingComponent> _buildings = new List<BuildingComponent>();
        }

        [SerializeField]
        private IconButton _buildingCategoryButtonPrototype;
        
        [SerializeField]
        private IconButton _buildingButtonPrototype;
        
        [SerializeField]
        private RectTransform _categoryPanel;
        
        [SerializeField]
        private RectTransform _buildingPanel;
        
        [SerializeField]
        private RectTransform _panelConnector;

        [SerializeField]
        private LocalizeStringEvent _buildingPanelTitle;

        /// <summary>
        /// Keyed by every BuildingCategoryType value, so each category gets a button even if it has
        /// no buildings.
        /// </summary>
        private readonly Dictionary<BuildingCategoryType, CategoryInfo> _buildingCategories = new Dictionary<BuildingCategoryType, CategoryInfo>();
        /// <summary>
        /// Maps an input action to the prefab it places; filled only for the three building
        /// references checked in InitialiseDependencies.
        /// </summary>
        private readonly Dictionary<InputAction, BuildingComponent> _buildingShortcut = new Dictionary<InputAction, BuildingComponent>();

        /// <summary>
        /// Building buttons are reused across refreshes instead of destroyed; entries past the
        /// current count are kept but hidden.
        /// </summary>
        private readonly List<IconButton> _buildingButtonPool = new List<IconButton>();
        /// <summary>
        /// Holds only the buttons shown for the current category, so Update checks affordability
        /// just for those.
        /// </summary>
        private readonly Dictionary<BuildingComponent, Button> _buildingButtons = new Dictionary<BuildingComponent, Button>();
        
        private BuildManager _buildManager;
        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private GameStateManager _gameStateManager;
        private InputManager _inputManager;
        private IngameUiLayout _ingameUiLayout;

        private BuildingCategoryType _selectedCategory;

        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        private Planet _selectedPlanet;

        /// <summary>
        /// Must run once, before Update does anything useful. The planet selected at that moment
        /// must not be null, since RefreshCategoryIcons asserts on it.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, GameStateManager gameStateManager, InputManager inputManager, BuildManager buildManager, ResourceManager resourceManager, LocalisationManager localisationManager, EventManager eventManager, IngameUiLayout ingameUiLayout)
        {
            _buildManager = buildManager;
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _gameStateManager = gameStateManager;
            _inputManager = inputManager;
            _ingameUiLayout = ingameUiLayout;

            foreach (BuildingCategoryType buildingCategoryType in Enum.GetValues(typeof(BuildingCategoryType)))
            {
                _buildingCategories.Add(buildingCategoryType, new CategoryInfo());
            }

            foreach (BuildingComponent buildingPrefab in _resourceManager._buildingPrefabs)
            {
                // Upgrades get no button or shortcut.
                if (!buildingPrefab.GetIsUpgrade())
                {
                    List<BuildingCategoryType> buildingCategoryTypes = buildingPrefab.GetBuildingCategories();
                    Assert.IsNotNull(buildingCategoryTypes, $"{buildingPrefab.name} has no category");
                    foreach (BuildingCategoryType buildingCategoryType in buildingCategoryTypes)
                    {
                        // Catches category values that are not among the enum's named values, so
                        // they still get an entry and a button.
                        if (!_buildingCategories.TryGetValue(buildingCategoryType, out CategoryInfo categoryInfo))
                        {
                            categoryInfo = new CategoryInfo();
                            _buildingCategories.Add(buildingCategoryType, categoryInfo);
                        }

                        categoryInfo._buildings.Add(buildingPrefab);
                    }

                    // Dictionary.Add throws if two non-upgrade prefabs share one of these
                    // references.
                    if (buildingPrefab.GetBuildingReference() == "WOODEN_HOUSE")
                    {
                        _buildingShortcut.Add(_inputManager.GetPlayerActions().BuildShelter, buildingPrefab);
                    }
                    else if (buildingPrefab.GetBuildingReference() == "CITY_CENTER")
                    {
                        _buildingShortcut.Add(_inputManager.GetPlayerActions().BuildCityCenter, buildingPrefab);
                    }
                    else if (buildingPrefab.GetBuildingReference() == "WAREHOUSE")
                    {
                        _buildingShortcut.Add(_inputManager.GetPlayerActions().BuildWarehouse, buildingPrefab);
                    }
                }
            }

            foreach (KeyValuePair<BuildingCategoryType, CategoryInfo> buildingCategory in _buildingCategories)
            {
                IconButton categoryButton = Instantiate(_buildingCategoryButtonPrototype, _categoryPanel);
                Button buttonComponent = categoryButton.GetComponent<Button>();
                Tooltipable tooltipable = categoryButton.GetComponent<Tooltipable>();
                categoryButton._icon.sprite = _resourceManager.GetBuildingCategoryBigSprite(buildingCategory.Key);
                if (categoryButton._buttonOverlay != null)
                {
                    categoryButton._buttonOverlay.gameObject.SetActive(false);
                }
                categoryButton.gameObject.SetActive(true);
                // The foreach variable is scoped to each iteration, so each listener keeps its own
                // category key.
                buttonComponent.onClick.AddListener(() => OnBuildingCategoryButton(buildingCategory.Key));
                tooltipable.SetTooltipText(new LocalizedString {TableReference = LocalisationManager.BUILDING_LOCALISATION_TABLE_REFERENCE, TableEntryReference = LocalisationManager.GetBuildingCategoryLocalisationKey(buildingCategory.Key)});
                tooltipable.InitialiseDependencies(ingameUiLayout);
                buildingCategory.Value._categoryButton = buttonComponent;
            }

            _selectedPlanet = gameManager.GetSelectedPlanet();
            // _selectedCategory starts at the enum's zero value, so if LEVEL_I is that value the
            // panel title is not set by this call.
            OnBuildingCategoryButton(BuildingCategoryType.LEVEL_I);

            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<UnlockBuildingEvent>(OnUnlockBuildingEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PlanetSelectionEvent>(OnPlanetSelectionEvent);

            // Hides categories with nothing available on the planet, which may leave the selected
            // LEVEL_I button hidden.
            RefreshCategoryIcons();
        }

        void OnDestroy()
        {
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }
        
        void Start()
        {
            // The prototypes are only templates; clones made from them are switched on explicitly
            // when they are used.
            _buildingButtonPrototype.gameObject.SetActive(false);
            _buildingCategoryButtonPrototype.gameObject.SetActive(false);
        }

        void Update()
        {
            if (_gameStateManager != null && _gameStateManager.IsCurrentState<IngameState>())
            {
                if (_selectedPlanet != null)
                {
                    foreach (KeyValuePair<BuildingComponent,Button> button in _buildingButtons)
                    {
                        // Re-evaluated every frame, so the buttons follow resource changes without
                        // needing an event.
                        button.Value.interactable = button.Key.CanBuild(_selectedPlanet); 
                    }
                    
                    foreach (KeyValuePair<InputAction, BuildingComponent> buildingShortcut in _buildingShortcut)
                    {
                        // Fires on key release, and only for a building the planet has unlocked,
                        // while game input is not locked.
                        if (buildingShortcut.Key.WasReleasedThisFrame() &&
                            _selectedPlanet.IsBuildingAvailable(buildingShortcut.Value) &&
                            !_inputManager.AreGameInputLocked())
                        {
                            OnBuildBuildingButton(buildingShortcut.Value);
                        }
                    }
                }
            }
        }

        private void OnUnlockBuildingEvent(GameEvent gameEvent)
        {
            if (_selectedPlanet != null)
            {
                RefreshCategoryIcons();
                RefreshBuildingPanel(_selectedCategory);
            }
        }

        private void OnPlanetSelectionEvent(GameEvent gameEvent)
        {
            PlanetSelectionEvent planetSelectionEvent = gameEvent as PlanetSelectionEvent;
            // Any other selection status is ignored, so deselecting keeps the last planet and its
            // panel.
            if (planetSelectionEvent._selectionStatusType == SelectionStatusType.SELECTED)
            {
                _selectedPlanet = planetSelectionEvent._selectedPlanet;
                RefreshCategoryIcons();
                RefreshBuildingPanel(_selectedCategory);
            }
        }

        private void OnBuildingCategoryButton(BuildingCategoryType categoryType)
        {
            // The title entry is rewritten only when the category changes; reselecting the same
            // category just refreshes the panel.
            if (_selectedCategory != categoryType)
            {
                _buildingPanelTitle.StringReference.TableReference = LocalisationManager.BUILDING_LOCALISATION_TABLE_REFERENCE;
                _buildingPanelTitle.StringReference.TableEntryReference = LocalisationManager.GetBuildingCategoryLocalisationKey(categoryType);
            }

            _selectedCategory = categoryType;
            CategoryInfo categoryInfo = _buildingCategories[categoryType];
            // Re-parents the connector graphic under the chosen category button at a fixed 45-unit
            // x offset. Sibling index 0 draws it behind the button's own children.
            _panelConnector.SetParent(categoryInfo._categoryButton.transform, false);
            _panelConnector.anchoredPosition = new Vector2(45, 0);
            _panelConnector.SetSiblingIndex(0);
            RefreshBuildingPanel(categoryType);
        }
        
        /// <summary>
        /// A category button is shown only if at least one of its buildings is available on the
        /// selected planet, e.g. 0 of 4 available hides it.
        /// </summary>
        private void RefreshCategoryIcons()
        {
            Assert.IsNotNull(_selectedPlanet);
            foreach (KeyValuePair<BuildingCategoryType, CategoryInfo> buildingCategory in _buildingCategories)
            {
                int buildingCount = 0;
                foreach (BuildingComponent buildingComponent in buildingCategory.Value._buildings)
                {
                    if (_selectedPlanet.IsBuildingAvailable(buildingComponent))
                    {
                        buildingCount++;
                    }
                }
            
                buildingCategory.Value._categoryButton.gameObject.SetActive(buildingCount > 0);
            }
        }
        
        /// <summary>
        /// Refills the building panel from the pool, in sorted order. For example, with 5 pooled
        /// buttons and 3 available buildings, slots 0 to 2 are reused and slots 3 and 4 are hidden.
        /// With 7 available buildings, 2 new buttons are instantiated.
        /// </summary>
        private void RefreshBuildingPanel(BuildingCategoryType categoryType)
        {
            if (_buildingCategories.TryGetValue(categoryType, out CategoryInfo categoryInfo))
            {
                int index = 0;
                List<BuildingComponent> buildings = categoryInfo._buildings;
                // Sorts the category's list in place, so later refreshes and shortcuts see the
                // same order.
                buildings.Sort(MiscUtilities.CompareBuilding);
                
                _buildingButtons.Clear();
                for (int i = 0; i < buildings.Count; i++)
                {
                    BuildingComponent buildingComponent = buildings[i];
                    if (_selectedPlanet.IsBuildingAvailable(buildingComponent))
                    {
                        if (index >= _buildingButtonPool.Count)
                        {
                            IconButton buildingButton = Instantiate(_buildingButtonPrototype, _buildingPanel);
                            _buildingButtonPool.Add(buildingButton);
                        }
                    
                        IconButton iconButton = _buildingButtonPool[index];
                        Button buttonComponent = iconButton.GetComponent<Button>();
                        Tooltipable tooltipable = iconButton.GetComponent<Tooltipable>();
                        // Pooled buttons may still carry a previous building's listener, so old
                        // listeners are cleared before binding the new one.
                        buttonComponent.onClick.RemoveAllListeners();
                        buttonComponent.onClick.AddListener(() => OnBuildBuildingButton(buildingComponent));
                        tooltipable.InitialiseDependencies(_ingameUiLayout);
                        // The lambda reads the _selectedPlanet field when the tooltip opens, not
                        // when the button was built.
                        tooltipable.SetBuildingTooltipAction(buildingTooltipLayout => UpdateTooltip(buildingTooltipLayout, _selectedPlanet, buildingComponent));
                        iconButton._icon.sprite = _resourceManager.GetBuildingBigSprite(buildingComponent.GetBuildingReference());
                        
                        Dictionary<ResourceType, int> missingResource = buildingComponent.GetMissingSpecificResources(_selectedPlanet);
                        // The overlay marks buildings that still lack some specific resource.
                        // Whether the building can be clicked is decided separately, in Update.
                        bool needResource = !ResourceUtilities.IsStorageEmpty(missingResource);
                        if (iconButton._buttonOverlay != null)
                        {
                            iconButton._buttonOverlay.gameObject.SetActive(needResource);
                        }
                        iconButton.gameObject.SetActive(true);

                        // Keeps the visual order equal to the sorted order even when pooled
                        // buttons were created in another order.
                        iconButton.transform.SetSiblingIndex(index);
                        _buildingButtons.Add(buildingComponent, buttonComponent);
                        index++;
                    }
                }

                for (; index < _buildingButtonPool.Count; index++)
                {
                    _buildingButtonPool[index].gameObject.SetActive(false);
                }
            }
        }

        void OnBuildBuildingButton(BuildingComponent buildingPrefab)
        {
            // Only arms the blueprint; the placement itself is left to BuildManager.
            _buildManager.SetCurrentBlueprintPrefab(buildingPrefab);
        }

        void UpdateTooltip(BuildingTooltipLayout buildingTooltipLayout, Planet selectedPlanet, BuildingComponent buildingComponent)
        {
            buildingTooltipLayout.SetBuildingComponent(buildingComponent, selectedPlanet, true);
        }
    }
}
