/*
 * Fills a building information tooltip with the building's name, worker slots, build costs,
 * storage and transport details, pollution, service, description and production output.
 * SetBuildingComponent sets the content that does not change once per selection. Update then
 * refreshes the costs every frame through UpdateCosts, but only when costs are requested and a
 * planet is known. UpdateCosts also shows icons either for missing specific resources or for a
 * required resource location, reusing pooled clones of a hidden prototype icon.
 * InitialiseDependencies must run first, because it sets the resource manager and binds the
 * localisation variables that SetBuildingComponent writes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using ResourceMap = System.Collections.Generic.Dictionary<Ixmezo.Types.ResourceType, int>;

namespace Ixmezo.Ui
{
    public class BuildingTooltipLayout : MonoBehaviour
    {
        [SerializeField] private LocalizeStringEvent _buildingName;

        [SerializeField] private ResourceCostsLayout _resourceCostsPanel;

        [SerializeField] private RectTransform _separator;
        [SerializeField] private RectTransform _iconsPanel;
        [SerializeField] private RectTransform _workerSlotPanel;
        [SerializeField] private ResourceCostLayout _workerSlot;
        [SerializeField] private RectTransform _storageAndRangePanel;

        [SerializeField] private RectTransform _transportPanel;
        [SerializeField] private TMP_Text _transportRangeText;
        [SerializeField] private LocalizeStringEvent _transportLocalisedText;

        [SerializeField] private RectTransform _servicePanel;
        [SerializeField] private TMP_Text _serviceRangeText;
        [SerializeField] private Image _serviceIcon;
        [SerializeField] private LocalizeStringEvent _serviceLocalisedText;

        [SerializeField] private RectTransform _storagePanel;
        [SerializeField] private TMP_Text _storageSizeText;
        [SerializeField] private LocalizeStringEvent _storageLocalisedText;

        [SerializeField] private RectTransform _pollutionPanel;
        [SerializeField] private LocalizeStringEvent _pollutionLocalisedText;
        [SerializeField] private TMP_Text _pollutionAmountText;

        [SerializeField] private TMP_Text _tooltipText;
        [SerializeField] private ProductionUiLayout _productionUiLayout;

        [SerializeField] private RectTransform _missingSpecificResourcesPanel;
        [SerializeField] private RectTransform _neededSpecificResourceLocationPanel;

        [SerializeField] private ResourceIconUiLayout _resourceIconUiPrototype;
        /// <summary>
        /// A pool of cloned icons for missing resources. It grows as needed and never shrinks;
        /// entries that are not needed are hidden instead of destroyed.
        /// </summary>
        private readonly List<ResourceIconUiLayout> _resourceIconUiLayouts = new List<ResourceIconUiLayout>();
        /// <summary>
        /// The single icon for the required-location panel. It is created on first use and reused
        /// afterwards.
        /// </summary>
        private ResourceIconUiLayout _resourceLocationIconUiLayout;

        private ResourceManager _resourceManager;
        private BuildingComponent _buildingComponent;
        /// <summary>
        /// Stays false until SetBuildingComponent asks for costs, so Update does no cost work
        /// before then.
        /// </summary>
        private bool _doesShowBuildingCost = false;
        private Planet _currentPlanet;

        private LocalizedString _serviceTypeLocalisationVariable;
        private FloatVariable _serviceBuildingRangeLocalisationVariable;
        private IntVariable _storageSizeLocalisationVariable;
        private FloatVariable _transportBuildingRangeLocalisationVariable;
        private IntVariable _transporterCountLocalisationVariable;

        public void InitialiseDependencies(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;

            _resourceCostsPanel.InitialiseDependencies(resourceManager);

            _serviceTypeLocalisationVariable = _serviceLocalisedText.StringReference["_serviceType"] as LocalizedString;
            _serviceBuildingRangeLocalisationVariable = _serviceLocalisedText.StringReference["_range"] as FloatVariable;
            _transporterCountLocalisationVariable = _transportLocalisedText.StringReference["_transporterCount"] as IntVariable;
            _transportBuildingRangeLocalisationVariable = _transportLocalisedText.StringReference["_range"] as FloatVariable;
            _storageSizeLocalisationVariable = _storageLocalisedText.StringReference["_storageSize"] as IntVariable;
        }

        private void Start()
        {
            // The prototype only serves as a template for Instantiate. Clones are activated
            // explicitly when they are used.
            _resourceIconUiPrototype.gameObject.SetActive(false);
            // Removing the Tooltipable from the prototype means clones made after the destroy
            // takes effect are created without one.
            Destroy(_resourceIconUiPrototype.GetComponent<Tooltipable>());
        }

        private void Update()
        {
            // Both the building and the planet must be set before costs can be computed.
            if (_buildingComponent != null &&
                _currentPlanet != null)
            {
                if (_doesShowBuildingCost)
                {
                    UpdateCosts(_currentPlanet);
                }
            }
        }

        private void UpdateCosts(Planet selectedPlanet)
        {
            ResourceMap buildingCosts = _buildingComponent.GetBuildingCosts();
            ResourceMap colonyStoredResources = selectedPlanet.GetStoredResources();
            ResourceMap missingResources = ResourceUtilities.GetMissingResources(colonyStoredResources, buildingCosts);
            _resourceCostsPanel.SetCosts(buildingCosts, missingResources);

            ResourceMap missingSpecificResources = _buildingComponent.GetMissingSpecificResources(selectedPlanet);
            // Specific resources count as missing when the map returned by the building is not
            // empty according to ResourceUtilities.IsStorageEmpty.
            bool isMissingSpecificResources = !ResourceUtilities.IsStorageEmpty(missingSpecificResources);
            _missingSpecificResourcesPanel.gameObject.SetActive(isMissingSpecificResources);

            bool doesRequireSpecificLocation = _buildingComponent.TryGetComponent(out RequireSpecificResourcesComponent requireSpecificResourcesComponent);
            // The location panel is shown only when nothing is missing and the building both has
            // RequireSpecificResourcesComponent and reports that it needs a resource location.
            bool isNeededSpecificResourcesLocation = !isMissingSpecificResources && doesRequireSpecificLocation && requireSpecificResourcesComponent.GetDoesRequireResourceLocation();
            _neededSpecificResourceLocationPanel.gameObject.SetActive(isNeededSpecificResourcesLocation);

            if (isMissingSpecificResources)
            {
                // i walks the pool in step with the missing entries. For example, with 3 pooled
                // icons and 1 missing resource, one icon is filled and two are hidden. With 5
                // missing, two new clones are created.
                int i = 0;
                foreach (KeyValuePair<ResourceType, int> missingResource in missingSpecificResources)
                {
                    if (i >= _resourceIconUiLayouts.Count)
                    {
                        ResourceIconUiLayout uiLayout = Instantiate(_resourceIconUiPrototype, _missingSpecificResourcesPanel);
                        _resourceIconUiLayouts.Add(uiLayout);
                    }

                    _resourceIconUiLayouts[i]._resourceIcon.sprite = _resourceManager.GetResourceSmallSprite(missingResource.Key);
                    _resourceIconUiLayouts[i].gameObject.SetActive(true);
                    i++;
                }

                // The loop continues from where the previous one stopped, hiding leftover icons
                // from an earlier, longer list.
                for (; i < _resourceIconUiLayouts.Count; i++)
                {
                    _resourceIconUiLayouts[i].gameObject.SetActive(false);
                }
            }
            else if (doesRequireSpecificLocation)
            {
                ResourceMap neededSpecificResourceLocation = requireSpecificResourcesComponent.GetSpecificResources();
                if (neededSpecificResourceLocation.Count > 0)
                {
                    // Only one specific resource is expected here. Only the first entry is
                    // displayed.
                    Assert.AreEqual(1, neededSpecificResourceLocation.Count);

                    KeyValuePair<ResourceType, int> neededSpecificResourceKVP = neededSpecificResourceLocation.First();

                    if (_resourceLocationIconUiLayout == null)
                    {
                        _resourceLocationIconUiLayout = Instantiate(_resourceIconUiPrototype, _neededSpecificResourceLocationPanel);
                    }

                    _resourceLocationIconUiLayout._resourceIcon.sprite = _resourceManager.GetResourceSmallSprite(neededSpecificResourceKVP.Key);
                    _resourceLocationIconUiLayout.gameObject.SetActive(true);
                }
            }
        }

        public void SetBuildingComponent(BuildingComponent buildingComponent, Planet currentPlanet, bool doesShowBuildingCost)
        {
            _buildingComponent = buildingComponent;
            _currentPlanet = currentPlanet;
            _doesShowBuildingCost = doesShowBuildingCost;

            // The worker-slot count is read once and used for both the label and the visibility
            // rule below.
            int maxWorkerSlots = _buildingComponent.GetMaxWorkerSlotCount();
            StringBuilder tooltipBuilder = new StringBuilder();

            _buildingName.StringReference.TableEntryReference = LocalisationManager.GetBuildingLocalisationKey(_buildingComponent.GetBuildingReference());
            // Houses never show worker requirements, even when they report worker slots.
            bool doesDisplayWorkerRequirements = maxWorkerSlots > 0 && _buildingComponent.GetBuildingType() != BuildingType.HOUSE;
            _workerSlot._text.SetText($"x{maxWorkerSlots}");
            _workerSlotPanel.gameObject.SetActive(doesDisplayWorkerRequirements);

            // The separator is shown only when both the worker panel and the cost panel are
            // visible.
            _separator.gameObject.SetActive(doesDisplayWorkerRequirements && doesShowBuildingCost);
            _iconsPanel.gameObject.SetActive(doesDisplayWorkerRequirements || doesShowBuildingCost);
            _resourceCostsPanel.gameObject.SetActive(_doesShowBuildingCost);
            // These two panels start with the cost flag. When costs are shown, UpdateCosts
            // immediately sets them again from the actual resource state.
            _missingSpecificResourcesPanel.gameObject.SetActive(_doesShowBuildingCost);
            _neededSpecificResourceLocationPanel.gameObject.SetActive(_doesShowBuildingCost);

            // The first TryGetComponent is always evaluated, so buildingRangeComponent is assigned
            // whatever the woodcutter check gives. The storage and service sections below reuse
            // it.
            bool doesDisplayRange = buildingComponent.TryGetComponent(out BuildingRangeComponent buildingRangeComponent) && !buildingComponent.TryGetComponent(out WoodcutterComponent _);
            // Storage and transport details are both tied to TransporterProviderComponent, so the
            // two panels share one flag.
            bool doesDisplayStorage = buildingComponent.TryGetComponent(out TransporterProviderComponent _);

            _storagePanel.gameObject.SetActive(doesDisplayStorage);
            _transportPanel.gameObject.SetActive(doesDisplayStorage);

            if (doesDisplayStorage)
            {
                // Every storage building uses the warehouse size except the one whose reference is
                // "CITY_CENTER".
                int storageSize = GameplayConfig.WAREHOUSE_STORAGE_SIZE;
                if (buildingComponent.GetBuildingReference() == "CITY_CENTER")
                {
                    storageSize = GameplayConfig.CITY_CENTER_STORAGE_SIZE;
                }

                _storageSizeText.SetText($"{storageSize}");
                _storageSizeLocalisationVariable.Value = storageSize;
                // The range shown is the maximum service range multiplied by
                // Config.RANGE_UNIT_SIZE_MULTIPLIER, and it is written with an "m" suffix.
                float serviceRange = buildingRangeComponent.GetMaxServiceRange() * Config.RANGE_UNIT_SIZE_MULTIPLIER;
                _transportBuildingRangeLocalisationVariable.Value = serviceRange;
                // The transporter count shown is the building's maximum worker-slot count.
                _transporterCountLocalisationVariable.Value = buildingComponent.GetMaxWorkerSlotCount();
                _transportRangeText.SetText($"{serviceRange}m");
            }

            // Pollution is shown only for a positive maximum rate. Buildings with a zero or
            // negative rate hide the panel.
            bool doesDisplayPollution = buildingComponent.GetMaxPollutionRate() > 0;
            _pollutionPanel.gameObject.SetActive(doesDisplayPollution);
            // F0 rounds the rate to a whole number, so 2.6 is shown as "3".
            _pollutionAmountText.SetText($"{buildingComponent.GetMaxPollutionRate():F0}");

            // Text displayed on houses should not display the pollution rate that is computed with the pop count that is computed from pollution rate (bugged)
            if (buildingComponent.GetComponent<HouseComponent>())
            {
                _pollutionAmountText.SetText($"{buildingComponent.GetMaxPollutionRate():F0}");
                _pollutionLocalisedText.StringReference.TableEntryReference = "BUILDING_TOOLTIP_POLLUTION_INFO_HOUSE_SPECIFIC";
            }
            else
            {
                _pollutionLocalisedText.StringReference.TableEntryReference = "BUILDING_TOOLTIP_POLLUTION_INFO";
            }

            bool doesDisplayServices = buildingComponent.TryGetComponent(out ServiceProviderComponent serviceProviderComponent);
            _servicePanel.gameObject.SetActive(doesDisplayServices);
            if (doesDisplayServices)
            {
                float serviceRange = buildingRangeComponent.GetMaxServiceRange() * Config.RANGE_UNIT_SIZE_MULTIPLIER;

                _serviceRangeText.SetText($"{serviceRange}m");
                // The service name key is built from the services prefix, an underscore and the
                // service type's string form.
                _serviceTypeLocalisationVariable.TableEntryReference = $"{LocalisationManager.SERVICES_LOCALISATION_PREFIX}_{serviceProviderComponent.GetServiceType()}";
                _serviceBuildingRangeLocalisationVariable.Value = serviceRange;
                _serviceIcon.sprite = _resourceManager.GetServiceSmallSprite(serviceProviderComponent.GetServiceType());
            }

            // The container is shown when any of its range, storage or pollution content is
            // visible.
            _storageAndRangePanel.gameObject.SetActive(doesDisplayRange || doesDisplayStorage || doesDisplayPollution);

            // Building description
            string buildingDescription = _buildingComponent.GetBuildingDescription();
            // The description is added only if it is not empty. Otherwise the builder stays empty
            // and the tooltip text is cleared.
            if (!string.IsNullOrEmpty(buildingDescription))
            {
                tooltipBuilder.Append(buildingDescription);
            }

            ResourceProducerComponent producer = _buildingComponent.GetComponent<ResourceProducerComponent>();
            _productionUiLayout.gameObject.SetActive(producer != null);
            _productionUiLayout.DisplayProducerMaxOutput(producer, _resourceManager);

            _tooltipText.SetText(tooltipBuilder);

            // Costs are filled in right away so the panel does not show stale data until the next
            // Update.
            if (_doesShowBuildingCost &&
                _currentPlanet != null)
            {
                UpdateCosts(currentPlanet);
            }
        }
    }
}
