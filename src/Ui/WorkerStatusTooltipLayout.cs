/*
 * Tooltip for a selected building's worker status, refreshed every frame: it prints workers
 * against open and max slots, colors that text and shows a reason when efficiency is limited, then
 * shows either the building's current production or its service range. InitialiseDependencies must
 * run before Update, since it fetches the range variable and sets the warning text color, and
 * SelectBuilding must supply the building that Update asserts on.
 */
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;
using Ixmezo.Managers;
using Ixmezo.Buildings;
using Ixmezo.Utilities;
using UnityEngine.Localization.Components;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Ixmezo.Types;

namespace Ixmezo.Ui
{
    public class WorkerStatusTooltipLayout : MonoBehaviour
    {
        [SerializeField] private TMP_Text _workerText;
        [SerializeField] private LocalizeStringEvent _productionEfficiencyErrorTooltipText;
        [SerializeField] private LocalizeStringEvent _serviceRangeText;
        [SerializeField] private RectTransform _productionPanel;
		[SerializeField] private ProductionUiLayout _currentProductionUiLayout;

        ResourceManager _resourceManager;
        GameManager _gameManager;

        BuildingComponent _selectedBuilding;

        ResourceProducerComponent _resourceProducerComponent;
		LandingPadComponent _landingPadComponent;
		ServiceProviderComponent _serviceProviderComponent;
        FloatVariable _rangeValueLocalisationVariable;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
            _gameManager = gameManager;

            _productionEfficiencyErrorTooltipText.GetComponent<TMP_Text>().color = resourceManager.GetNegativeColor();

            _rangeValueLocalisationVariable = _serviceRangeText.StringReference["_rangeValue"] as FloatVariable;
        }

        /// <summary>
        /// A building may have any of the three components; Update uses the first present in the
        /// order producer, landing pad, service provider.
        /// </summary>
        public void SelectBuilding(BuildingComponent building)
        {
            _selectedBuilding = building;
            _resourceProducerComponent = _selectedBuilding.GetComponent<ResourceProducerComponent>();
			_landingPadComponent = _selectedBuilding.GetComponent<LandingPadComponent>();
			_serviceProviderComponent = _selectedBuilding.GetComponent<ServiceProviderComponent>();
        }

        void Update()
        {
            Assert.IsNotNull(_selectedBuilding);

			int workerCount = _selectedBuilding.GetWorkerCount();
			int maxWorkerCount = _selectedBuilding.GetMaxWorkerSlotCount();

            _workerText.SetText($"{workerCount}/{_selectedBuilding.GetCurrentWorkerSlotCount()} [MAX:{maxWorkerCount}]");
            // Branches are tried in order: 2 workers with 4 open slots is short of workers
            // (negative color, worker message); 6 workers with 6 open of 6 max is black with no
            // message; 4 workers with 4 open of 6 max falls to white with the slot limit message.
            if (workerCount < _selectedBuilding.GetCurrentWorkerSlotCount())
            {
                // Manque d'ouvriers
                _workerText.color = _resourceManager.GetNegativeColor();
                _productionEfficiencyErrorTooltipText.gameObject.SetActive(true);
                _productionEfficiencyErrorTooltipText.StringReference.TableEntryReference = "PRODUCTION_EFFICIENCY_LIMITED_BY_WORKER_AVAILABILITY";
            }
			else if (workerCount == maxWorkerCount)
			{
				_workerText.color = Color.black;
				_productionEfficiencyErrorTooltipText.gameObject.SetActive(false);
			}
            else
            {
                _workerText.color = Color.white;
                _productionEfficiencyErrorTooltipText.gameObject.SetActive(true);
                _productionEfficiencyErrorTooltipText.StringReference.TableEntryReference = "PRODUCTION_EFFICIENCY_LIMITED_BY_SLOT_LIMITATION";
            }

            // The producer branch redraws its production panel; a landing pad shows the same panel
            // without refreshing it here; a service provider instead shows GetServiceRange times
            // the range multiplier, with no efficiency factor. With none of them, both elements
            // keep their last state.
            if (_resourceProducerComponent != null)
			{
				_currentProductionUiLayout.DisplayCurrentProduction(_selectedBuilding, _resourceProducerComponent, _resourceManager, false, null);

				_serviceRangeText.gameObject.SetActive(false);
				_productionPanel.gameObject.SetActive(true);
			}
			else if (_landingPadComponent != null)
			{
				_serviceRangeText.gameObject.SetActive(false);
				_productionPanel.gameObject.SetActive(true);
			}
			else if (_serviceProviderComponent != null)
			{
				_rangeValueLocalisationVariable.Value = _serviceProviderComponent.GetServiceRange() * Config.RANGE_UNIT_SIZE_MULTIPLIER;

				_serviceRangeText.gameObject.SetActive(true);
				_productionPanel.gameObject.SetActive(false);
			}
        }
    }
}
