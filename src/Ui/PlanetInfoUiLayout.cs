/*
 * Fills the planet information panel: name, storage size, pollution bar, planet-specific resource
 * icons, three resource groups and a population section. InitialiseDependencies wires the
 * sub-layouts, splits every ResourceType into citizen needs, building materials and the rest, and
 * registers for planet selection events. Selection events rebuild the name and the pooled resource
 * icons. Update refreshes storage and pollution every frame for whichever planet the game manager
 * reports as selected. The resource info sub-layouts receive this instance, which offers
 * DisplayResourceGraph to show a graph anchored at a resource element.
 */
using Ixmezo.Events;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using TMPro;
using Ixmezo.Types;
using UnityEngine.Localization.Components;
using System;
using Ixmezo.Utilities;
using UnityEngine.Assertions;
using Ixmezo.Managers;
using UnityEngine.Events;

namespace Ixmezo.Ui
{
    /** 
     * Layout for displaying the info of a planet.
     * Serialised fields are set in the Unity Editor.
     */
    public class PlanetInfoUiLayout : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _planetNameText;

        [SerializeField]
        private TMP_Text _planetStorageText;

        
        [SerializeField]
        private ResourceInfoUiLayout _buildingMaterialResourceInfoUiLayout;
        
        [SerializeField]
        private ResourceInfoUiLayout _citizenNeedResourceInfoUiLayout;

        [SerializeField]
        private ResourceInfoUiLayout _otherResourceInfoUiLayout;

        
        [SerializeField]
        private PopulationInfoUiLayout _populationInfoUiLayout;

        
        [SerializeField]
        private GraphUiLayout _resourceGraph;


        [SerializeField]
        private RectTransform _planetResourcesPanel;

        [SerializeField]
        private ResourceIconUiLayout _planetResourcePrototype;

        [SerializeField]
        private SliderProgressBarLayout _pollutionProgressBar;

        /// <summary>
        /// Marks the first pollution threshold on the bar; Update recolours it according to the
        /// current pollution band.
        /// </summary>
        [SerializeField]
        private Image _pollutionFirstThreshold;
        
        /// <summary>
        /// Marks the second pollution threshold; Update recolours it the same way.
        /// </summary>
        [SerializeField]
        private Image _pollutionSecondThreshold;

        /// <summary>
        /// Tooltip filled with the selected planet's pollution figures when it is shown and on each
        /// update.
        /// </summary>
        [SerializeField]
        private CustomTooltipable _pollutionProgressBarTooltipable;

        private GameManager _gameManager;
        private ResourceManager _resourceManager;


        /// <summary>
        /// Pool of planet-specific resource icons cloned from _planetResourcePrototype and reused
        /// between selections. The prototype itself is never a pool entry.
        /// </summary>
        private readonly List<ResourceIconUiLayout> _resourceIconUiLayouts = new List<ResourceIconUiLayout>();

        private IngameUiLayout _ingameUiLayout;


        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        /// <summary>
        /// Planet from the last selection event, or null after a deselection. The click actions on
        /// the resource icons read it at click time.
        /// </summary>
        private Planet _selectedPlanet;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, EventManager eventManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _ingameUiLayout = ingameUiLayout;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PlanetSelectionEvent>(OnPlanetSelectionEvent);

            _buildingMaterialResourceInfoUiLayout.InitialiseDependencies(gameManager, resourceManager, this, ingameUiLayout);
            _citizenNeedResourceInfoUiLayout.InitialiseDependencies(gameManager, resourceManager, this, ingameUiLayout);
            _otherResourceInfoUiLayout.InitialiseDependencies(gameManager, resourceManager, this, ingameUiLayout);

            // Fixed membership lists. A type listed in both groups would be shown in both, and a
            // type listed in neither goes to the third group.
            List<ResourceType> citizenNeedResourcesToBeDisplayed = new List<ResourceType>()
            {
                ResourceType.WATER,
                ResourceType.BASIC_FOOD,
                ResourceType.BASIC_CLOTHES,
                ResourceType.BASIC_TOOLS,
                ResourceType.ADVANCED_FOOD,
                ResourceType.BASIC_KNOWLEDGE,
                ResourceType.BASIC_JEWELLERY
            };

            List<ResourceType> buildingMaterialResourcesToBeDisplayed = new List<ResourceType>()
            {
                ResourceType.WOOD,
                ResourceType.PLANK,
                ResourceType.STONE,
                ResourceType.CARBON_FIBER,
                ResourceType.GENERIC_COMPOSITE,
                ResourceType.SMALL_SPACESHIP,
                ResourceType.RED_SPACESHIP,
                ResourceType.BLUE_SPACESHIP
            };

            List<ResourceType> nonCitizenNorMaterialNeedResourcesToBeDisplayed = new List<ResourceType>();
            // Enum.GetValues covers every ResourceType, so any type not listed above lands in the
            // third group without further changes.
            foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
            {
                if (!citizenNeedResourcesToBeDisplayed.Contains(resourceType) && !buildingMaterialResourcesToBeDisplayed.Contains(resourceType))
                {
                    nonCitizenNorMaterialNeedResourcesToBeDisplayed.Add(resourceType);
                }
            }

            _citizenNeedResourceInfoUiLayout.SetManagedResources(citizenNeedResourcesToBeDisplayed);
            _buildingMaterialResourceInfoUiLayout.SetManagedResources(buildingMaterialResourcesToBeDisplayed);
            _otherResourceInfoUiLayout.SetManagedResources(nonCitizenNorMaterialNeedResourcesToBeDisplayed);

            _populationInfoUiLayout.InitialiseDependencies(gameManager, resourceManager, ingameUiLayout);

            // The storage tooltip lives on the text's parent object, so that parent needs a
            // Tooltipable component.
            Tooltipable storageTooltipable = _planetStorageText.transform.parent.GetComponent<Tooltipable>();
            storageTooltipable.InitialiseDependencies(_ingameUiLayout);
            
            storageTooltipable.SetTooltipText(new UnityEngine.Localization.LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "PLANET_INFO_STORAGE_TOOLTIP_TEXT"));

            // The same handler serves both showing and updating, so the figures stay current while
            // the tooltip is open.
            _pollutionProgressBarTooltipable.SetOnShowTooltipAction(OnPollutionTooltipShown);
            _pollutionProgressBarTooltipable.SetOnTooltipUpdateAction(OnPollutionTooltipShown);

        }

        private void Start()
        {
            // The graph starts hidden, and OnDisable hides it again, so reopening the panel also
            // starts with it hidden.
            _resourceGraph.gameObject.SetActive(false);
            _planetResourcePrototype.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            _resourceGraph.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (_eventLifecycleManagerHelper != null) _eventLifecycleManagerHelper.Destroy();
        }

        private void Update()
        {
            Planet planet = _gameManager.GetSelectedPlanet();
            // With no planet selected, the previous values remain on screen.
            if (planet != null)
            {
                _planetStorageText.SetText(planet.GetStorageSize().ToString());
                // Progress is the pollution value as a fraction of MAX_POLLUTION_VALUE.
                _pollutionProgressBar.SetProgress(planet.GetPollutionManager().GetPollutionValue() / GameplayConfig.MAX_POLLUTION_VALUE);

                // Three bands: positive below the first threshold, median below the second,
                // negative above it. Each marker contrasts with the bar: one not yet reached shows
                // the colour of the band above it, and one already passed shows the colour of the
                // band below it. With example values of maximum 100 and thresholds 0.3 and 0.6, a
                // pollution of 45 gives a median bar, a positive first marker and a negative
                // second marker.
                if(planet.GetPollutionManager().GetPollutionValue() < (GameplayConfig.MAX_POLLUTION_VALUE * GameplayConfig.FIRST_POLLUTION_THRESHOLD))
                {
                    _pollutionProgressBar.SetColor(_resourceManager.GetPositiveColor());
                    _pollutionFirstThreshold.color = _resourceManager.GetMedianColor();
                    _pollutionSecondThreshold.color = _resourceManager.GetNegativeColor();
                }
                else if(planet.GetPollutionManager().GetPollutionValue() < (GameplayConfig.MAX_POLLUTION_VALUE * GameplayConfig.SECOND_POLLUTION_THRESHOLD))
                {
                    _pollutionProgressBar.SetColor(_resourceManager.GetMedianColor());
                    _pollutionFirstThreshold.color = _resourceManager.GetPositiveColor();
                    _pollutionSecondThreshold.color = _resourceManager.GetNegativeColor();
                }
                else
                {
                    _pollutionProgressBar.SetColor(_resourceManager.GetNegativeColor());
                    _pollutionFirstThreshold.color = _resourceManager.GetPositiveColor();
                    _pollutionSecondThreshold.color = _resourceManager.GetMedianColor();
                }

            }
        }

        private void OnPlanetSelectionEvent(GameEvent gameEvent)
        {
            PlanetSelectionEvent planetSelectionEvent = gameEvent as PlanetSelectionEvent;
            // Any status other than SELECTED clears the stored planet but leaves the icons and the
            // name as they were.
            if (planetSelectionEvent._selectionStatusType == SelectionStatusType.SELECTED)
            {
                _selectedPlanet = planetSelectionEvent._selectedPlanet;

                int index = 0;

                // Creates one icon per planet-specific resource; the int value in each pair is not
                // used here.
                foreach (KeyValuePair<ResourceType, int> specificResource in _selectedPlanet.GetSpecificResources())
                {
                    if (index >= _resourceIconUiLayouts.Count)
                    {
                        ResourceIconUiLayout resourceIconUiLayout = Instantiate(_planetResourcePrototype, _planetResourcesPanel);
                        // Only clones need their tooltip wired here, because the hidden prototype
                        // is never shown.
                        resourceIconUiLayout._tooltipable.InitialiseDependencies(_ingameUiLayout);
                        _resourceIconUiLayouts.Add(resourceIconUiLayout);
                    }

                    _resourceIconUiLayouts[index]._resourceIcon.sprite = _resourceManager.GetResourceSmallSprite(specificResource.Key);
                    // The lambda captures this iteration's resource type but reads _selectedPlanet
                    // when clicked, so it cycles resource locations on the planet selected at that
                    // moment.
                    _resourceIconUiLayouts[index].SetClickAction(() => _selectedPlanet.SelectNextResourceLocation(specificResource.Key));
                    _resourceIconUiLayouts[index].gameObject.SetActive(true);

                    // The tooltip text is set again on each selection, because a reused icon may
                    // now show a different resource.
                    _resourceIconUiLayouts[index]._tooltipable.SetTooltipText(LocalisationManager.GetResourceLocalisationString(specificResource.Key));

                    index++;
                }

                // Hides icons left over from a planet that had more specific resources.
                while (index < _resourceIconUiLayouts.Count)
                {
                    _resourceIconUiLayouts[index].gameObject.SetActive(false);
                    index++;
                }

                _planetNameText.SetText(_selectedPlanet.GetPlanetName());
            }
            else
            {
                _selectedPlanet = null;
            }
        }

        private void OnPollutionTooltipShown()
        {
            // Reads the selected planet each time the tooltip is shown or updated, and looks up
            // the tooltip component on the custom tooltip object on every call.
            PlanetPollutionTooltip tooltip = _pollutionProgressBarTooltipable._customTooltip.GetComponent<PlanetPollutionTooltip>();
            Planet planet = _gameManager.GetSelectedPlanet();
            tooltip.SetPollutionValues(planet.GetPollutionManager().GetPollutionVariation(), 
                                        planet.GetPollutionManager().GetBuildingsPollutionRate(), 
                                        planet.GetPollutionManager().GetHousesPollutionRate(), 
                                        planet.GetPollutionManager().GetPlanetPollutionDissipationValue(), 
                                        planet.GetPollutionManager().GetScrubbersPollutionDissipationValue(), 
                                        planet.GetPollutionManager().GetPollutionValue());
        }
        
        /// <summary>
        /// Passing false only hides the graph. Passing true places it at the element's world
        /// position and feeds it the selected planet's data for resourceType.
        /// </summary>
        public void DisplayResourceGraph(bool doesShow, ResourceElementLayout resourceElementLayout, ResourceType resourceType)
        {
            _resourceGraph.gameObject.SetActive(doesShow);
            if(doesShow)
            {   
                Planet planet = _gameManager.GetSelectedPlanet();
                _resourceGraph.SetData(resourceElementLayout.transform.position, planet, resourceType);
            }
        }
    }
}
