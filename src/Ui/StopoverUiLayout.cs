/*
 * Edits one stopover of a trade route: its destination planet, the cargo bays loaded there and the
 * bays unloaded there. InitialiseDependencies must run before Initialise. Initialise rebuilds the
 * bay lists from the route's stopover data and selects the planet in the dropdown. Bays are copies
 * of a hidden CargoBayLayout prototype, kept in two lists and reused or hidden rather than
 * destroyed. A planet change is written straight into the shared SpaceRouteData, while bay
 * contents only reach it when PersistData runs; the owning TradeRoutePlanningLayout is told about
 * planet changes and bay removals.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Managers;
using Ixmezo.Types;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using Ixmezo.Utilities;

namespace Ixmezo.Ui
{
    public class StopoverUiLayout : MonoBehaviour
    {
        [SerializeField] private TMP_Text _shipPayloadText;
        [SerializeField] private LocalizeStringEvent _stopoverLabel;
        [SerializeField] private TMP_Dropdown _planetDropdown;
        [SerializeField] private Tooltipable _dropdownTooltipable;
        [SerializeField] private Button _addResourceToLoadButton;
        [SerializeField] private Button _cancelStopoverButton;
        [SerializeField] private RectTransform _loadingResourcePanel;
        [SerializeField] private RectTransform _unloadingResourcePanel;
        [SerializeField] private CargoBayLayout _cargoBayLayoutPrototype;

        /// <summary>
        /// Loaded bays in display order; bays removed by RemoveBay or trimmed in Initialise are
        /// hidden and also dropped from this list.
        /// </summary>
        private readonly List<CargoBayLayout> _loadedResourcesLayouts = new List<CargoBayLayout>();
        /// <summary>
        /// Read-only unloaded bays; unlike the loaded list, spare entries stay here for reuse and
        /// are marked NONE.
        /// </summary>
        private readonly List<CargoBayLayout> _unloadedResourcesLayouts = new List<CargoBayLayout>();
        
        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private SpaceRouteData _spaceRouteData;
        /// <summary>
        /// Position of this stopover in the route's _stopovers list; 0 is the initial stopover.
        /// </summary>
        private int _stopoverIndex;
        /// <summary>
        /// Planet names in dropdown order, so a dropdown index maps back to a name.
        /// </summary>
        private List<string> _dropdownContent;

        private IngameUiLayout _ingameUiLayout;
        private TradeRoutePlanningLayout _tradeRoutePlanningLayout;
        private IntVariable _stopoverIndexVariable;  

        /// <summary>
        /// Stores the managers and the in-game UI, and starts the dropdown tooltip disabled so it
        /// only appears once SetErrorTooltip enables it.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
        {        
            (_gameManager, _resourceManager, _ingameUiLayout) = (gameManager, resourceManager, ingameUiLayout);
            
            _dropdownTooltipable.InitialiseDependencies(ingameUiLayout);
            _dropdownTooltipable.enabled = false;
            
            // Caches the label's persistent variable named _stopoverIndex so Initialise can set
            // it; the as-cast yields null if the entry is not an IntVariable.
            _stopoverIndexVariable = _stopoverLabel.StringReference["_stopoverIndex"] as IntVariable;
        }

        private void Start()
        {        
            // Listeners are registered once here, while Initialise may run several times on the
            // same layout and reuse its bays.
            _planetDropdown.onValueChanged.AddListener(OnPlanetDropdownValueChanged);        
            // The prototype sits inactive; each copy is activated explicitly when it is added.
            _cargoBayLayoutPrototype.gameObject.SetActive(false);          
            // The add button opens the new bay's resource choice straight away, unlike bays
            // created by Initialise.
            _addResourceToLoadButton.onClick.AddListener(() => OnAddCargoBayButton(true));
        }

        public void Initialise(TradeRoutePlanningLayout tradeRoutePlanningLayout, SpaceRouteData spaceRouteData,
            int stopoverIndex)
        {
            _spaceRouteData = spaceRouteData;
            _stopoverIndex = stopoverIndex;
            _tradeRoutePlanningLayout = tradeRoutePlanningLayout;
            // The listener reads the field, not the parameter, so a later SetStopoverIndex changes
            // which stopover gets removed. Each call to Initialise replaces the previous listener.
            _cancelStopoverButton.onClick.RemoveAllListeners();
            _cancelStopoverButton.onClick.AddListener(() => tradeRoutePlanningLayout.RemoveStopover(_stopoverIndex));
            // Index 0 uses the initial-stopover text; other stopovers use a label that shows their
            // index through the cached variable.
            if (_stopoverIndex == 0)
            {
                _stopoverLabel.StringReference.TableEntryReference = "MISSION_PLANNING_INITIAL_STOPOVER_TEXT";
            }
            else
            {
                _stopoverLabel.StringReference.TableEntryReference =
                    "MISSION_PLANNING_STOPOVER_DESTINATION_LABEL";
                _stopoverIndexVariable.Value = _stopoverIndex;
            }

            var loadedResourceLayoutIndex = 0;
            // Fills existing loaded bays in order and creates one more whenever the list runs out;
            // the new bay's starting capacity is then overwritten by the stored quantity.
            foreach (var loadedResourceKvp in spaceRouteData._stopovers[stopoverIndex]._loadedResources)
            {
                if(loadedResourceLayoutIndex >= _loadedResourcesLayouts.Count) OnAddCargoBayButton(false);
                _loadedResourcesLayouts[loadedResourceLayoutIndex].Initialise(loadedResourceKvp.Value);
                _loadedResourcesLayouts[loadedResourceLayoutIndex].SetSelectedResource(loadedResourceKvp.Key);
                loadedResourceLayoutIndex++;
            }

            // Bays left over from an earlier call with more entries are hidden and removed from
            // the list, not destroyed.
            while (_loadedResourcesLayouts.Count > loadedResourceLayoutIndex)
            {
                _loadedResourcesLayouts[loadedResourceLayoutIndex].gameObject.SetActive(false);
                _loadedResourcesLayouts.RemoveAt(loadedResourceLayoutIndex);
            }

            // A stopover with nothing loaded still gets one empty bay to start from.
            if (loadedResourceLayoutIndex == 0)
            {
                OnAddCargoBayButton(false);
            }
            
            var unloadedResourceLayoutIndex = 0;
            // Unloaded bays are shown read-only via SetInteractable(false); new ones come from the
            // same prototype but go under the unloading panel.
            foreach (var unloadedResourceKvp in spaceRouteData._stopovers[stopoverIndex]._unloadedResources)
            {
                if (unloadedResourceLayoutIndex >= _unloadedResourcesLayouts.Count)
                {
                    var unloadedResourceInstance =
                        Instantiate(_cargoBayLayoutPrototype, _unloadingResourcePanel);
                    unloadedResourceInstance.InitialiseDependencies(_resourceManager, this, _tradeRoutePlanningLayout, _ingameUiLayout);
                    _unloadedResourcesLayouts.Add(unloadedResourceInstance);
                }
                
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].Initialise(unloadedResourceKvp.Value);
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].SetSelectedResource(unloadedResourceKvp.Key);
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].SetInteractable(false);
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].gameObject.SetActive(true);
                unloadedResourceLayoutIndex++;
            }

            // Spare unloaded bays are cleared to NONE and hidden, so PersistData skips them.
            for (; unloadedResourceLayoutIndex < _unloadedResourcesLayouts.Count; unloadedResourceLayoutIndex++)
            {
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].SetSelectedResource(ResourceType.NONE);
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].gameObject.SetActive(false);
            }

            // The cancel button shows only when the route has more than two stopovers, so removing
            // one still leaves at least two.
            _cancelStopoverButton.gameObject.SetActive(_spaceRouteData._stopovers.Count > 2);

            var spaceshipIsOneShot = _resourceManager.GetVehiclePrefab(_spaceRouteData._spaceshipType)
                .GetIsOneShotSpaceship();
            _dropdownContent = _gameManager.GetSolarSystem().GetPlanetNames();
            // The first stopover of a one-shot spaceship keeps its planet fixed; every other
            // stopover can change planet.
            _planetDropdown.interactable = _stopoverIndex != 0 || !spaceshipIsOneShot;

            // Finds the stored planet's position by name; IndexOf gives -1 if the name is not in
            // the list.
            var index = _dropdownContent.IndexOf(_spaceRouteData._stopovers[_stopoverIndex]._planet.GetPlanetName());
            _planetDropdown.ClearOptions();
            _planetDropdown.AddOptions(_dropdownContent);
            // Setting value fires onValueChanged when it differs from the current selection, which
            // runs OnPlanetDropdownValueChanged for that name.
            _planetDropdown.value = index;

            // Refreshes the payload text and each bay's available capacity once all bays are in
            // place.
            UpdateShipPayload();
        }

        /// <summary>
        /// Appends a loaded bay whose capacity is the ship's cargo size minus the quantities of all
        /// active loaded bays, including bays with no resource chosen. For example, cargo size 100
        /// with active bays of 30 and 20 gives the new bay 50.
        /// </summary>
        private void OnAddCargoBayButton(bool doesShowResourceSelectionPanel = false)
        {
            var spaceshipPrefab = _resourceManager.GetVehiclePrefab(_spaceRouteData._spaceshipType);
            var cumulativeShipPayload = 0;
            foreach (var cargoBayLayout in _loadedResourcesLayouts)
            {
                if (cargoBayLayout.isActiveAndEnabled)
                {
                    cumulativeShipPayload += cargoBayLayout.GetQuantity();
                }
            }
            var instance =
                Instantiate(_cargoBayLayoutPrototype, _loadingResourcePanel);
            // Taking the add button's sibling index puts the bay where the button was and pushes
            // the button one slot later, so the button stays after the bays.
            instance.transform.SetSiblingIndex(_addResourceToLoadButton.transform.GetSiblingIndex());
            instance.InitialiseDependencies(_resourceManager, this, _tradeRoutePlanningLayout,_ingameUiLayout);
            instance.Initialise(spaceshipPrefab.GetCargoSize() - cumulativeShipPayload);
            instance.gameObject.SetActive(true);
            _loadedResourcesLayouts.Add(instance);
            if (doesShowResourceSelectionPanel)
            {
                instance.OnBayButton();
            }
        }

        /// <summary>
        /// Writes the chosen planet into the route data at once, then asks the planning layout to
        /// re-check validity and loopability.
        /// </summary>
        private void OnPlanetDropdownValueChanged(int planetValue)
        {
            var planetName = _dropdownContent[planetValue];
            var selectedPlanet = _gameManager.GetSolarSystem().GetPlanetByName(planetName);
            _spaceRouteData._stopovers[_stopoverIndex]._planet = selectedPlanet;

            _tradeRoutePlanningLayout.CheckTradeRouteValidity();
            _tradeRoutePlanningLayout.UpdateLoopableStatus();
        }

        public Planet GetDestination()
        {
            return _spaceRouteData._stopovers[_stopoverIndex]._planet;
        }

        /// <summary>
        /// Rebuilds this stopover's loaded and unloaded dictionaries from the bays on screen,
        /// replacing whatever was stored before.
        /// </summary>
        public void PersistData()
        {
            var loadedResources = _spaceRouteData._stopovers[_stopoverIndex]._loadedResources;
            var unloadedResources = _spaceRouteData._stopovers[_stopoverIndex]._unloadedResources;
            loadedResources.Clear();
            unloadedResources.Clear();
            
            // Bays with no resource chosen are skipped; each other bay is passed to
            // ResourceUtilities.AddResources as a one-entry dictionary.
            foreach (var resourceUi in _loadedResourcesLayouts)
            {
                var resourceType = resourceUi.GetSelectedResourceType();
                if (resourceType == ResourceType.NONE) continue;
                var resourceQuantity = resourceUi.GetQuantity();
                var resourcesUi = new Dictionary<ResourceType, int>() {{resourceType, resourceQuantity}};
                ResourceUtilities.AddResources(loadedResources, resourcesUi);
            }

            // Spare unloaded bays carry NONE, so this check keeps them out of the data.
            foreach (var unloadedResourcesUi in _unloadedResourcesLayouts)
            {
                var resourceType = unloadedResourcesUi.GetSelectedResourceType();
                if (resourceType == ResourceType.NONE) continue;
                var resourceQuantity = unloadedResourcesUi.GetQuantity();
                var resourcesUi = new Dictionary<ResourceType, int>() {{resourceType, resourceQuantity}};
                ResourceUtilities.AddResources(unloadedResources, resourcesUi);
            }
        }

        /// <summary>
        /// Only the field changes; the label, dropdown and bays are not refreshed, but the cancel
        /// listener, dropdown handler and PersistData all read the new index.
        /// </summary>
        public void SetStopoverIndex(int stopoverIndex)
        {
            _stopoverIndex = stopoverIndex;
        }

        /// <summary>
        /// Caption colour for a destination without an error; SetErrorColor turns it red.
        /// </summary>
        public void SetDefaultColor()
        {
            _planetDropdown.captionText.color = Color.black;
        }
        
        public void SetErrorColor()
        {
            _planetDropdown.captionText.color = Color.red;
        }

        /// <summary>
        /// Copies the previous stopover's cargo into this stopover's read-only unloaded bays. Each
        /// loaded bay there that is active, has a resource and holds more than zero becomes one
        /// unloaded bay here, reusing existing bays before creating new ones. For example, previous
        /// bays Iron 30, an empty bay and Water 0 give a single unloaded bay of Iron 30.
        /// </summary>
        public void UpdateUnloadedResources(StopoverUiLayout previousStopover)
        {
            var unloadedResourceLayoutIndex = 0;
            for (var loadedResourceLayoutIndex = 0;
                loadedResourceLayoutIndex < previousStopover._loadedResourcesLayouts.Count;
                loadedResourceLayoutIndex++)
            {
                var loadedResourceLayout = previousStopover._loadedResourcesLayouts[loadedResourceLayoutIndex];
                if (!loadedResourceLayout.isActiveAndEnabled) continue;
                if (loadedResourceLayout.GetSelectedResourceType() == ResourceType.NONE) continue;
                if (loadedResourceLayout.GetQuantity() <= 0) continue;
                
                if (unloadedResourceLayoutIndex >= _unloadedResourcesLayouts.Count)
                {
                    var unloadedResourceInstance =
                        Instantiate(_cargoBayLayoutPrototype, _unloadingResourcePanel);
                    unloadedResourceInstance.InitialiseDependencies(_resourceManager, this, _tradeRoutePlanningLayout,_ingameUiLayout);
                    _unloadedResourcesLayouts.Add(unloadedResourceInstance);
                }
                
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].Initialise(loadedResourceLayout.GetQuantity());
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].SetSelectedResource(loadedResourceLayout.GetSelectedResourceType());
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].SetInteractable(false);
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].gameObject.SetActive(true);
                unloadedResourceLayoutIndex++;
            }

            // Remaining bays are cleared to NONE, which keeps them out of PersistData; their
            // visibility is left as it was.
            for (; unloadedResourceLayoutIndex < _unloadedResourcesLayouts.Count; unloadedResourceLayoutIndex++)
            {
                _unloadedResourcesLayouts[unloadedResourceLayoutIndex].SetSelectedResource(ResourceType.NONE);
            }
        }

        /// <summary>
        /// Sums the active loaded bays that have a resource chosen, shows that total against the
        /// ship's cargo size, and gives every loaded bay the remaining capacity. For example, cargo
        /// size 100 with active bays Iron 40 and an unselected 25 shows 40/100 and gives each bay
        /// 60.
        /// </summary>
        public void UpdateShipPayload()
        {
            var cumulativeShipPayload = 0;
            for (var index = 0; index < _loadedResourcesLayouts.Count; index++)
            {
                var cargoBayLayout = _loadedResourcesLayouts[index];
                if (cargoBayLayout.isActiveAndEnabled)
                {
                    if (cargoBayLayout.GetSelectedResourceType() == ResourceType.NONE) continue;
                    cumulativeShipPayload += cargoBayLayout.GetQuantity();
                }
            }

            var spaceshipPrefab = _resourceManager.GetVehiclePrefab(_spaceRouteData._spaceshipType);
            _shipPayloadText.SetText($"{cumulativeShipPayload}/{spaceshipPrefab.GetCargoSize()}");

            for (var index = 0; index < _loadedResourcesLayouts.Count; index++)
            {
                var cargoBayLayout = _loadedResourcesLayouts[index];
                cargoBayLayout.SetAvailablePayload(spaceshipPrefab.GetCargoSize() - cumulativeShipPayload);
            }
        }
        
        /// <summary>
        /// Hides the bay and drops it from the list, refreshes unloaded resources through the
        /// planning layout, then recomputes payload so the freed capacity reaches the other bays.
        /// </summary>
        public void RemoveBay(CargoBayLayout cargoBayLayout)
        {
            _loadedResourcesLayouts.Remove(cargoBayLayout);
            cargoBayLayout.gameObject.SetActive(false);

            _tradeRoutePlanningLayout.UpdateUnloadedResources();
            UpdateShipPayload();
        }

        /// <summary>
        /// Disabling the Tooltipable runs its OnDisable, which hides the shared tooltip.
        /// </summary>
        public void HideTooltip()
        {
            _dropdownTooltipable.enabled = false;
        }

        /// <summary>
        /// Enabling the component and setting the text lets the dropdown show the error on hover; a
        /// tooltip already on screen is updated in place.
        /// </summary>
        public void SetErrorTooltip(LocalizedString localisedTooltip)
        {
            _dropdownTooltipable.enabled = true;
            _dropdownTooltipable.SetTooltipText(localisedTooltip);
        }
    }
}
