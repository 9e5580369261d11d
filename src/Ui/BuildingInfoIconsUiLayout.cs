/*
 * Drives a row of building status icons plus inhabitant and pollution readouts for whichever
 * building is selected. InitialiseDependencies must run first and only once: it fills the two icon
 * lookup dictionaries and fetches the pollution and happiness tooltip layouts. SelectBuilding then
 * hides every icon, caches the building's optional components in fields and switches on just the
 * icons that apply. Each frame, Update reads those cached components to recolour the icons,
 * rewrite the value texts and swap tooltips, so SelectBuilding has to run before the first Update.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
	
	public class BuildingInfoIconsUiLayout : MonoBehaviour
	{

		#region Types

		/// <summary>
		/// Keys for both lookup dictionaries; all six have an icon, but only SPACESHIP,
		/// MISSION_CONTROL and LAUNCH_PAD get a tooltip entry, so SetIconTooltip works for those
		/// three alone.
		/// </summary>
		public enum StatusIconType
		{
			WORKERS = 1,
			INPUT_STORAGE = 2,
			OUTPUT_STORAGE = 3,
			SPACESHIP = 4,
			MISSION_CONTROL = 5,
			LAUNCH_PAD = 6
		}

		#endregion

		#region Serialised Fields

		[SerializeField]
		private Image _workerStatusIcon;

		[SerializeField]
		private Image _inputStorageStatusIcon;
		
		[SerializeField]
		private Image _outputStorageStatusIcon;
		
		/// <summary>
		/// Shows the stored output count; only the resource producer path in Update writes and
		/// colours it.
		/// </summary>
		[SerializeField]
		private TMPro.TMP_Text _outputStorageIconValueText;
		
		[SerializeField]
		private Image _spaceshipStatusIcon;
		
		[SerializeField]
		private Image _missionControlStatusIcon;
		
		[SerializeField]
		private Image _launchPadStatusIcon;

		/// <summary>
		/// Active only while a house is selected; its CustomTooltipable's custom tooltip must carry
		/// a HappinessTooltipLayout.
		/// </summary>
		[SerializeField]
		private RectTransform _inhabitantPanel;

		[SerializeField]
		private Image _inhabitantIcon;

		[SerializeField]
		private TMPro.TMP_Text _inhabitantValueText;

		/// <summary>
		/// Shared by three cases: a collector's cleaning rate, a building's own pollution rate, or
		/// a house's total; its CustomTooltipable's custom tooltip must carry a
		/// BuildingPollutionTooltip.
		/// </summary>
		[SerializeField]
		private TMPro.TMP_Text _pollutionValueText;

		#endregion

		#region Main Class

		/// <summary>
		/// Each mission icon must carry a Tooltipable, or GetComponent yields null and the
		/// following call throws; a second call throws from Dictionary.Add on duplicate keys.
		/// </summary>
		public void InitialiseDependencies(
			ResourceManager resourceManager,
			IngameUiLayout ingameUiLayout)
		{
			_resourceManager = resourceManager;

            Tooltipable spaceshipTooltip = _spaceshipStatusIcon.GetComponent<Tooltipable>();
            spaceshipTooltip.InitialiseDependencies(ingameUiLayout);
            _statusIconTooltipables.Add(
                StatusIconType.SPACESHIP,
                spaceshipTooltip);

            Tooltipable launchPadTooltip = _launchPadStatusIcon.GetComponent<Tooltipable>();
            launchPadTooltip.InitialiseDependencies(ingameUiLayout);
            _statusIconTooltipables.Add(
                StatusIconType.LAUNCH_PAD,
                launchPadTooltip);
            
            Tooltipable missionControlTooltip = _missionControlStatusIcon.GetComponent<Tooltipable>();
            missionControlTooltip.InitialiseDependencies(ingameUiLayout);
            _statusIconTooltipables.Add(
                StatusIconType.MISSION_CONTROL,
                missionControlTooltip);

            // Both chains need a CustomTooltipable whose _customTooltip holds the named layout;
            // SelectBuilding later hands each layout the selection.
            _buildingPollutionTooltip = _pollutionValueText.GetComponent<CustomTooltipable>()._customTooltip.GetComponent<BuildingPollutionTooltip>();
            _happinessTooltip = _inhabitantPanel.GetComponent<CustomTooltipable>()._customTooltip.GetComponent<HappinessTooltipLayout>();
            
            
            // Init icon map
            _statusIcons.Add(StatusIconType.WORKERS, _workerStatusIcon);
            _statusIcons.Add(StatusIconType.INPUT_STORAGE, _inputStorageStatusIcon);
            _statusIcons.Add(StatusIconType.OUTPUT_STORAGE, _outputStorageStatusIcon);
            _statusIcons.Add(StatusIconType.SPACESHIP, _spaceshipStatusIcon);
            _statusIcons.Add(StatusIconType.MISSION_CONTROL, _missionControlStatusIcon);
            _statusIcons.Add(StatusIconType.LAUNCH_PAD, _launchPadStatusIcon);
		}

		/// <summary>
		/// HideAllIcons runs first because the rest only turns icons on, so icons from the previous
		/// selection would otherwise stay visible. Example: a landing pad without a producer ends
		/// with output and input storage shown and everything else hidden.
		/// </summary>
		public void SelectBuilding(BuildingComponent selectedBuilding)
		{
			_selectedBuilding = selectedBuilding;
			HideAllIcons();

			// Null for non-houses; Update reads it only on the house branch.
			_houseComponent = _selectedBuilding.GetComponent<HouseComponent>();

			// Only show worker icon if building has worker slots and capacity
			if (selectedBuilding.GetBuildingType() != BuildingType.HOUSE
                && selectedBuilding.GetMaxWorkerSlotCount() > 0)
			{
				ShowIcon(StatusIconType.WORKERS);
			}

			_missionLauncherComponent = _selectedBuilding.GetComponent<MissionLauncherComponent>();
			// A launcher shows all three mission icons; Update fills their colours and tooltips.
			if (_missionLauncherComponent != null)
			{
				ShowIcon(StatusIconType.SPACESHIP);
				ShowIcon(StatusIconType.MISSION_CONTROL);
				ShowIcon(StatusIconType.LAUNCH_PAD);
			}

			_resourceProducerComponent = _selectedBuilding.GetComponent<ResourceProducerComponent>();
			_landingPadComponent = _selectedBuilding.GetComponent<LandingPadComponent>();
            _pollutionCollectorComponent = _selectedBuilding.GetComponent<PollutionCollectorComponent>();
			_buildingPollutionTooltip.SetSelectedBuilding(_selectedBuilding);
			_happinessTooltip.SetSelectedBuilding(_selectedBuilding);

			if (_resourceProducerComponent != null 
				|| _landingPadComponent != null)
			{
				ShowIcon(StatusIconType.OUTPUT_STORAGE);
			}

			if (_resourceProducerComponent != null)
			{
				// A producer shows the input icon only if ResourceUtilities.IsStorageEmpty reports
				// its production data's inputs as not empty.
				if (!ResourceUtilities.IsStorageEmpty(_resourceProducerComponent.GetProductionData()._inputs))
				{
					ShowIcon(StatusIconType.INPUT_STORAGE);
				}
			}

			if (_landingPadComponent != null)
			{
				// A landing pad always shows the input icon; Update colours it by spaceships
				// waiting for recovery.
				ShowIcon(StatusIconType.INPUT_STORAGE);
			}
		}

		/// <summary>
		/// Colours are set even on hidden icons, which is harmless since SetIconColor doesn't
		/// change visibility. When a building is both producer and landing pad, the landing pad
		/// block runs later and its input and output colours win.
		/// </summary>
		private void Update()
		{
			Assert.IsNotNull(_selectedBuilding);

			int workerCount = _selectedBuilding.GetWorkerCount();
			_inhabitantPanel.gameObject.SetActive(_selectedBuilding.GetBuildingType() == BuildingType.HOUSE);

			if (_selectedBuilding.GetBuildingType() != BuildingType.HOUSE)
			{
				//Set colour of worker icon if present
				if (workerCount <= 0)
				{
					// The checks run in order. With four current and four max slots, 0 workers →
					// negative, 2 → median, 4 → positive. The blue case is reached when the count
					// meets current slots but not max, e.g. 3 workers with 3 current and 4 max
					// slots.
					SetIconColor(StatusIconType.WORKERS, _resourceManager.GetNegativeColor());
				}
				else if (workerCount < _selectedBuilding.GetCurrentWorkerSlotCount())
				{
					SetIconColor(StatusIconType.WORKERS, _resourceManager.GetMedianColor());
				}
				else if (workerCount == _selectedBuilding.GetMaxWorkerSlotCount())
				{
					SetIconColor(StatusIconType.WORKERS, _resourceManager.GetPositiveColor());
				}
				else
				{
					SetIconColor(StatusIconType.WORKERS, _resourceManager.GetBlueColor());
				}

                if (_pollutionCollectorComponent != null)
				{
					float pollutionRate = _pollutionCollectorComponent.GetPollutionCleaningRate();

					_pollutionValueText.gameObject.SetActive(true);
					// F0 drops decimals and the minus marks cleaning, e.g. a rate of 12.4 displays
					// as "-12".
					_pollutionValueText.SetText(string.Format("-{0:F0}", pollutionRate));
				}
				else
				{
					float pollutionRate = _selectedBuilding.GetPollutionRate();

					// The text is hidden when the max rate is zero or less, though its value is
					// still written.
					_pollutionValueText.gameObject.SetActive(_selectedBuilding.GetMaxPollutionRate() > 0);
					_pollutionValueText.SetText(string.Format("{0:F0}", pollutionRate));
				}
			}
			else
			{
				int level = _houseComponent.GetHouseData()._houseLevel;
				float happinessValue = _selectedBuilding.GetCurrentPlanet().GetPollutionManager().GetCitizenHappinessValue();

				// The sprite depends on house level and the planet-wide happiness value from the
				// pollution manager.
				_inhabitantIcon.sprite = _resourceManager.GetPopulationIcon(level, happinessValue);

				string limitTextColor = "#FFFFFF";

				// Only a strict overshoot turns the limit red; inhabitants equal to the limit stay
				// white.
				if (_houseComponent.GetNeedBasedInhabitantLimit() < _houseComponent.GetInhabitantCount())
				{
					limitTextColor = Config.NEGATIVE_COLOR;
				}

				// TextMeshPro rich text colours just the limit, e.g. 5 inhabitants with limit 4
				// gives "5/<color=…>4</color>".
				_inhabitantValueText.SetText(string.Format("{0}/<color={1}>{2}</color>", _houseComponent.GetInhabitantCount(), limitTextColor, _houseComponent.GetNeedBasedInhabitantLimit()));
				// House pollution is inhabitants times the max rate, e.g. 5 × 2 = 10.
				_pollutionValueText.SetText(string.Format("{0}", _houseComponent.GetInhabitantCount() * _selectedBuilding.GetMaxPollutionRate()));
			}

			if (_resourceProducerComponent != null)
			{
				// Input icon
				SetIconColor(
					StatusIconType.INPUT_STORAGE,
					_resourceProducerComponent.HasInputInStorage()
					? _resourceManager.GetPositiveColor()
					: _resourceManager.GetNegativeColor());

				// Output icon
				_outputStorageIconValueText.SetText(ResourceUtilities.GetStorageCount(_resourceProducerComponent.GetOutputStorage()).ToString());

				// Full means count at or above max storage, e.g. 20 stored with max 20 turns both
				// icon and count text negative.
				if (ResourceUtilities.GetStorageCount(_resourceProducerComponent.GetOutputStorage()) >= _resourceProducerComponent.GetMaxStorage())
				{
					SetIconColor(StatusIconType.OUTPUT_STORAGE, _resourceManager.GetNegativeColor());
					_outputStorageIconValueText.color = _resourceManager.GetNegativeColor();
				}
				else
				{
					SetIconColor(StatusIconType.OUTPUT_STORAGE, _resourceManager.GetPositiveColor());
					_outputStorageIconValueText.color = _resourceManager.GetPositiveColor();
				}
			}

			// Landing pads colour the output icon but never write the count text.
			if (_landingPadComponent != null)
			{
				// Input icon
				SetIconColor(
					StatusIconType.INPUT_STORAGE,
					(_landingPadComponent.GetSpaceshipsToRecover().Count > 0)
					? _resourceManager.GetPositiveColor()
					: _resourceManager.GetNegativeColor());

				// Output icon
				if (ResourceUtilities.GetStorageCount(_landingPadComponent.GetOutputStorage()) >= _landingPadComponent.GetMaxStorage())
				{
					SetIconColor(StatusIconType.OUTPUT_STORAGE, _resourceManager.GetNegativeColor());
				}
				else
				{
					SetIconColor(StatusIconType.OUTPUT_STORAGE, _resourceManager.GetPositiveColor());
				}
			}

			if(_missionLauncherComponent != null)
			{
				// Mission Control Status icon
                Planet currentPlanet = _selectedBuilding.GetCurrentPlanet();
                // Mission control status depends on planners anywhere on the current planet, not
                // on this building.
                List<BuildingComponent> tradeRoutePlanners = currentPlanet.GetTradeRoutePlanners();

                // Planner
                if (tradeRoutePlanners.Count <= 0)
				{
					SetIconColor(
						StatusIconType.MISSION_CONTROL,
						_resourceManager.GetNegativeColor());

					SetIconTooltip(
                        StatusIconType.MISSION_CONTROL,
                        new LocalizedString(
                            LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                            "MISSING_BUILDING_ON_PLANET")
                        {
                            { "_buildingName", LocalisationManager.GetBuildingLocalisationString("SPACE_MISSION_PLANNER") }
                        });
				}
				else
				{
                    // Check whether at least one planner is fully manned
                    bool hasFullyMannedPlanner = false;

					// The flag latches after the first planner with efficiency at least 1; null
					// entries count as not manned. Example: efficiencies 0.5 then 1.0 give true.
					foreach (BuildingComponent planner in tradeRoutePlanners)
					{
						if (!hasFullyMannedPlanner)
						{
	                        hasFullyMannedPlanner = planner != null
	                            && planner.GetBuildingEfficiency() >= 1f;
						}
                    }

    				// Planners exist but none is at full efficiency, so the median colour and a
    				// "not fully manned" tooltip are shown.
    				if (!hasFullyMannedPlanner)
    				{
    					SetIconColor(
	                        StatusIconType.MISSION_CONTROL,
    						_resourceManager.GetMedianColor());

    					SetIconTooltip(
                            StatusIconType.MISSION_CONTROL,
                            new LocalizedString(
                                LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                                "BUILDING_NOT_FULLY_MANNED")
                            {
                                { "_buildingName", LocalisationManager.GetBuildingLocalisationString("SPACE_MISSION_PLANNER") }
                            });
                    }
    				else
					{
						SetIconColor(
	                        StatusIconType.MISSION_CONTROL,
						    _resourceManager.GetPositiveColor());

						SetIconTooltip(
                            StatusIconType.MISSION_CONTROL,
                            new LocalizedString(
                                LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                                "BUILDING_OPERATIONAL_STATUS")
                            {
                                { "_buildingName", LocalisationManager.GetBuildingLocalisationString("SPACE_MISSION_PLANNER") }
                            });
					}
				}


                // Spaceship Status Icon
                bool hasSpaceship =
                    _missionLauncherComponent.GetInputStorage().GetStoredResources().TryGetValue(ResourceType.SMALL_SPACESHIP, out int spaceshipCountLaunch)    &&   spaceshipCountLaunch > 0
                    || (_selectedBuilding.GetCurrentPlanet().GetStoredResources().TryGetValue(ResourceType.SMALL_SPACESHIP, out int spaceshipCountPlanet) && spaceshipCountPlanet > 0)
                    || _missionLauncherComponent.GetComponent<LocalTransporterComponent>().IsCarrying(ResourceType.SMALL_SPACESHIP);

                // && binds before ||, so any of three sources counts: more than zero in launcher
                // input storage, more than zero in planet storage, or a LocalTransporterComponent
                // on the launcher carrying one. That component must exist on the launcher, since
                // the third test runs when the first two fail.
                if (hasSpaceship)
                {
                    SetIconColor(
                        StatusIconType.SPACESHIP,
                        _resourceManager.GetPositiveColor());

                    SetIconTooltip(
                        StatusIconType.SPACESHIP,
                        new LocalizedString(
                            LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                            "SPACESHIP_AVAILABLE_ON_PLANET"));
                }
                else
                {
                    SetIconColor(
                        StatusIconType.SPACESHIP,
                        _resourceManager.GetNegativeColor());

                    SetIconTooltip(
                        StatusIconType.SPACESHIP,
                        new LocalizedString(
                            LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                            "NO_SPACESHIP_AVAILABLE_ON_PLANET"));
                }

              

                // Launch Pad Status Icon
                if (_selectedBuilding.GetBuildingEfficiency() < 1f)
				{
					// Unlike mission control, this judges the selected building's own efficiency,
					// and the tooltip names it by its building reference.
					SetIconColor(
                        StatusIconType.LAUNCH_PAD,
						_resourceManager.GetMedianColor());

					SetIconTooltip(
                        StatusIconType.LAUNCH_PAD,
                        new LocalizedString(
                            LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                            "BUILDING_NOT_FULLY_MANNED")
                        {
                            { "_buildingName", LocalisationManager.GetBuildingLocalisationString(_selectedBuilding.GetBuildingReference()) }
                        });
                }
                else
				{
					SetIconColor(
                        StatusIconType.LAUNCH_PAD,
						_resourceManager.GetPositiveColor());

                    SetIconTooltip(
                        StatusIconType.LAUNCH_PAD,
                        new LocalizedString(
                            LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                            "BUILDING_OPERATIONAL_STATUS")
                        {
                            { "_buildingName", LocalisationManager.GetBuildingLocalisationString(_selectedBuilding.GetBuildingReference()) }
                        });
                }
			}
		}

		/// <summary>
		/// Before InitialiseDependencies the map is empty, so this hides nothing.
		/// </summary>
		private void HideAllIcons()
		{
			foreach (KeyValuePair<StatusIconType, Image> statusIcon in _statusIcons)
			{
				statusIcon.Value.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// The indexer throws KeyNotFoundException if the map hasn't been filled.
		/// </summary>
		private void ShowIcon(StatusIconType statusIconType)
		{
			_statusIcons[statusIconType].gameObject.SetActive(true);
		}

		private void SetIconColor(
            StatusIconType statusIconType,
            Color color)
		{
			_statusIcons[statusIconType].color = color;
		}

		private void SetIconTooltip(
            StatusIconType statusIconType,
            LocalizedString tooltip)
		{
			// Only the three mission icon types are keys here; other types would throw.
			_statusIconTooltipables[statusIconType].SetTooltipText(tooltip);
		}
		#endregion

		#region Private Members

		/// <summary>
		/// Filled once in InitialiseDependencies; read by the show, hide and colour helpers.
		/// </summary>
		private readonly Dictionary<StatusIconType, Image> _statusIcons = new Dictionary<StatusIconType, Image>();
        
		private readonly Dictionary<StatusIconType, Tooltipable> _statusIconTooltipables = new Dictionary<StatusIconType, Tooltipable>();

        /// <summary>
        /// Supplies the status colours and population sprites used each frame.
        /// </summary>
        private ResourceManager _resourceManager;

        /// <summary>
        /// Null until SelectBuilding; Update asserts it is set.
        /// </summary>
        private BuildingComponent _selectedBuilding;

        /// <summary>
        /// Cached component fields hold null when the selected building lacks that component, and
        /// Update branches on that.
        /// </summary>
        private MissionLauncherComponent _missionLauncherComponent;

		private ResourceProducerComponent _resourceProducerComponent;
        
        private LandingPadComponent _landingPadComponent;

		private PollutionCollectorComponent _pollutionCollectorComponent;

		private HouseComponent _houseComponent;

		private BuildingPollutionTooltip _buildingPollutionTooltip;
		private HappinessTooltipLayout _happinessTooltip;

		#endregion

	}
}
