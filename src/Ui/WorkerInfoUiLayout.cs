/*
 * Panel for the selected building's workers, redrawn every frame from the building: worker and
 * slot gauges, a colored count text, production and service range values scaled by efficiency, and
 * buttons that raise or lower the building's open worker slots. InitialiseDependencies sets up the
 * four tooltips, Start picks up the localized float variables and hooks the buttons, and
 * SelectBuilding must be called before the first Update, which reads the building. Each click
 * changes the slot count on the building itself, and the next Update shows it.
 */
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;
using Ixmezo.Managers;
using Ixmezo.Buildings;
using Ixmezo.Utilities;
using UnityEngine.UI;
using UnityEngine.Localization.Components;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Ixmezo.Types;

namespace Ixmezo.Ui
{
    public class WorkerInfoUiLayout : MonoBehaviour
    {
        [SerializeField] private Button _decreaseAvailableWorkerSlotButton;
        [SerializeField] private Button _increaseAvailableWorkerSlotButton;

        [SerializeField] private TMP_Text _workerText;
        [SerializeField] private Image _maxWorkerGauge;
        [SerializeField] private Image _currentWorkerGauge;
        [SerializeField] private Image _currentWorkerSlotGauge;

        [SerializeField] private RectTransform _productionCapPanel;
        [SerializeField] private Tooltipable _productionCapTooltip;
        [SerializeField] private LocalizeStringEvent _productionCapText;
        [SerializeField] private RectTransform _rangeCapPanel;
        [SerializeField] private Tooltipable _rangeCapTooltip;
        [SerializeField] private LocalizeStringEvent _rangeCapText;

        GameManager _gameManager;

        BuildingComponent _selectedBuilding;

        FloatVariable _productionValueLocalisationVariable;
        FloatVariable _rangeValueLocalisationVariable;
        ResourceProducerComponent _resourceProducerComponent;
        ServiceProviderComponent _serviceProviderComponent;

        /// <summary>
        /// Each tooltip gets the in-game UI layout and a key from the UI text table; the two
        /// buttons' tooltips come from a Tooltipable on the buttons themselves.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;

			_productionCapTooltip.InitialiseDependencies(ingameUiLayout);
			_productionCapTooltip.SetTooltipText(new LocalizedString
			{
				TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
				TableEntryReference = "WORKER_INFO_LAYOUT_PRODUCTION_TOOLTIP_TEXT"
			});
			_rangeCapTooltip.InitialiseDependencies(ingameUiLayout);
			_rangeCapTooltip.SetTooltipText(new LocalizedString
			{
				TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
				TableEntryReference = "WORKER_INFO_LAYOUT_RANGE_TOOLTIP_TEXT"
			});
			_decreaseAvailableWorkerSlotButton.GetComponent<Tooltipable>().InitialiseDependencies(ingameUiLayout);
            _decreaseAvailableWorkerSlotButton.GetComponent<Tooltipable>().SetTooltipText(new LocalizedString
            {
                TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                TableEntryReference = "WORKER_INFO_LAYOUT_DECREASE_WORKER_SLOTS"
            });
			_increaseAvailableWorkerSlotButton.GetComponent<Tooltipable>().InitialiseDependencies(ingameUiLayout);
			_increaseAvailableWorkerSlotButton.GetComponent<Tooltipable>().SetTooltipText(new LocalizedString
			{
				TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
				TableEntryReference = "WORKER_INFO_LAYOUT_INCREASE_WORKER_SLOTS"
			});
        }

		void Start()
        {
            // The casts pull the _productionValue and _rangeValue variables out of the localized
            // strings; writing their Value in Update is how the numbers reach the text.
            _productionValueLocalisationVariable = _productionCapText.StringReference["_productionValue"] as FloatVariable;
            _rangeValueLocalisationVariable = _rangeCapText.StringReference["_rangeValue"] as FloatVariable;

            _decreaseAvailableWorkerSlotButton.onClick.AddListener(OnDecreaseWorkerSlot);
            _increaseAvailableWorkerSlotButton.onClick.AddListener(OnIncreaseWorkerSlot);
        }

        /// <summary>
        /// Caches the producer and service provider components once per selection; either may be
        /// null, which hides its panel in Update.
        /// </summary>
        public void SelectBuilding(BuildingComponent selectedBuilding)
        {
            _selectedBuilding = selectedBuilding;
            _resourceProducerComponent = selectedBuilding.GetComponent<ResourceProducerComponent>();
			_serviceProviderComponent = selectedBuilding.GetComponent<ServiceProviderComponent>();
        }

        void Update()
        {
            // One efficiency value, computed from current and max slot counts, scales both the
            // production and the range values below.
            float efficiency = MiscUtilities.ComputeBuildingEfficiency(_selectedBuilding.GetCurrentWorkerSlotCount(), _selectedBuilding.GetMaxWorkerSlotCount());

			// Both gauges are fractions of the max slot count: with 3 workers, 4 open slots and 6
			// max, the worker gauge fills to 0.5 and the slot gauge to about 0.67.
			_currentWorkerGauge.fillAmount = (float)_selectedBuilding.GetWorkerCount() / (float)_selectedBuilding.GetMaxWorkerSlotCount();
			_currentWorkerSlotGauge.fillAmount = (float)_selectedBuilding.GetCurrentWorkerSlotCount() / (float)_selectedBuilding.GetMaxWorkerSlotCount();

            // The text is rebuilt only for buildings with slots, each number tinted with its
            // gauge's color; the example above reads 3/4 followed by a smaller [MAX:6], which is
            // added only while open slots are below the max.
            if (_selectedBuilding.GetMaxWorkerSlotCount() > 0)
            {
				string workerText = $"<color=#{ColorUtility.ToHtmlStringRGBA(_currentWorkerGauge.color)}>{_selectedBuilding.GetWorkerCount()}</color>"
									+ "/"
									+ $"<color=#{ColorUtility.ToHtmlStringRGBA(_currentWorkerSlotGauge.color)}>{_selectedBuilding.GetCurrentWorkerSlotCount()}</color>";
				if (_selectedBuilding.GetCurrentWorkerSlotCount() < _selectedBuilding.GetMaxWorkerSlotCount())
                {
                    workerText += $" <size=70%>[MAX:<color=#{ColorUtility.ToHtmlStringRGBA(_maxWorkerGauge.color)}>{_selectedBuilding.GetMaxWorkerSlotCount()}]</size>";
                }

                _workerText.SetText(workerText);
            }

			bool hasProductionSystem = _resourceProducerComponent != null;
			bool hasRange = _serviceProviderComponent != null;

			_productionCapPanel.gameObject.SetActive(hasProductionSystem);
			_rangeCapPanel.gameObject.SetActive(hasRange);

			// Production per day and max service range are both multiplied by efficiency; the
			// range is also multiplied by Config.RANGE_UNIT_SIZE_MULTIPLIER.
			if (hasProductionSystem)
            {
				_productionValueLocalisationVariable.Value = _resourceProducerComponent.GetProductionEachDay() * efficiency;
            }
            if (hasRange)
            {
                _rangeValueLocalisationVariable.Value = _serviceProviderComponent.GetMaxServiceRange() * efficiency * Config.RANGE_UNIT_SIZE_MULTIPLIER;
            }

            // Increase is enabled while one more slot stays within the max and decrease while at
            // least one slot is open, keeping the count between 0 and max.
            int currentSlotCount = _selectedBuilding.GetCurrentWorkerSlotCount();
            _increaseAvailableWorkerSlotButton.interactable = (currentSlotCount + 1) <= _selectedBuilding.GetMaxWorkerSlotCount();
			_decreaseAvailableWorkerSlotButton.interactable = (currentSlotCount - 1) >= 0;
		}

		/// <summary>
		/// Rechecks the upper bound before changing the building, so the count can't pass the max
		/// even if a click lands before Update refreshes the button.
		/// </summary>
		void OnIncreaseWorkerSlot()
		{
			int currentSlotCount = _selectedBuilding.GetCurrentWorkerSlotCount();
			if ((currentSlotCount + 1) <= _selectedBuilding.GetMaxWorkerSlotCount())
			{
				_selectedBuilding.SetCurrentWorkerSlotCount(currentSlotCount + 1);
			}

			_increaseAvailableWorkerSlotButton.interactable = (currentSlotCount + 1) <= _selectedBuilding.GetMaxWorkerSlotCount();
		}

		/// <summary>
		/// Same pattern with the lower bound of zero.
		/// </summary>
		void OnDecreaseWorkerSlot()
		{
			int currentSlotCount = _selectedBuilding.GetCurrentWorkerSlotCount();
			if ((currentSlotCount - 1) >= 0)
			{
				_selectedBuilding.SetCurrentWorkerSlotCount(currentSlotCount - 1);
			}

			_decreaseAvailableWorkerSlotButton.interactable = (currentSlotCount - 1) >= 0;
		}
	}
}
