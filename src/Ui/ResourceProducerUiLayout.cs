/*
 * Shows the production state of the selected building each frame: a progress bar, the sprite of
 * what it produces and a per-day production figure. SelectBuilding caches the building's producer
 * and landing pad components, either possibly null, and must run before the first Update, which
 * asserts a building is set. With neither component, the bar shows 0, the sprite is looked up for
 * NONE and the figure is 0.
 */
namespace Ixmezo.Ui
{
  using Ixmezo.Buildings;
  using Ixmezo.Managers;
  using Ixmezo.Types;
  using UnityEngine;
  using UnityEngine.Assertions;
  using UnityEngine.Localization;
  using UnityEngine.Localization.Components;
  using UnityEngine.Localization.SmartFormat.PersistentVariables;
  using UnityEngine.UI;

  public class ResourceProducerUiLayout : MonoBehaviour
  {
    [SerializeField] private ProgressBarLayout _productionProgressBar;
    [SerializeField] private CustomTooltipable _customTooltipable;
    [SerializeField] private Image _producedResourceImage;
    [SerializeField] private LocalizeStringEvent _productionValueText;

    private ResourceManager _resourceManager;
    private FloatVariable _productionValueLocalisationVariable;
    private BuildingComponent _selectedBuilding;
    private ResourceProducerComponent _resourceProducerComponent;
    private LandingPadComponent _landingPadComponent;
    private ProductionTooltipLayout _productionTooltipLayout;

    public void InitialiseDependencies(
      ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
    {
      _resourceManager = resourceManager;

      // The custom tooltip object is expected to carry a ProductionTooltipLayout, which
      // SelectBuilding hands the building to.
      _productionTooltipLayout = _customTooltipable._customTooltip.GetComponent<ProductionTooltipLayout>();
    }

    void Start()
    {
      // Cached once; Update sets the per-day figure in the localized text by assigning this
      // variable's Value.
      _productionValueLocalisationVariable = _productionValueText.StringReference["_productionValue"] as
        FloatVariable;
    }

    public void SelectBuilding(BuildingComponent building)
    {
      _selectedBuilding = building;
      _resourceProducerComponent = _selectedBuilding.GetComponent<ResourceProducerComponent>();
      _landingPadComponent = _selectedBuilding.GetComponent<LandingPadComponent>();

      _productionTooltipLayout.SetSelectedBuilding(_selectedBuilding);
    }

    void Update()
    {
      var productionProgression = 0f;
      var currentProductionEachDay = 0f;
      var producedResource = ResourceType.NONE;

      Assert.IsNotNull(_selectedBuilding);

      if (_resourceProducerComponent != null)
      {
        productionProgression = _resourceProducerComponent.GetProductionProgression();

        // The asserts allow at most one output entry, with a positive amount; its key becomes the
        // produced resource, and with no outputs it stays NONE.
        foreach (var outputData in _resourceProducerComponent.GetProductionData()._outputs)
        {
          Assert.AreEqual(ResourceType.NONE, producedResource);
          Assert.IsTrue(outputData.Value > 0);

          producedResource = outputData.Key;
        }

        currentProductionEachDay = _resourceProducerComponent.GetCurrentProductionEachDay();
      }

      // Checked after the producer, so a building with both components shows the landing pad's
      // values.
      if (_landingPadComponent != null)
      {
        productionProgression = _landingPadComponent.GetProductionProgression();
        producedResource = ResourceType.SMALL_SPACESHIP;

        // Defaults to a small spaceship sprite, replaced by the first spaceship in the recovery
        // list when there is one.
        if (_landingPadComponent.GetSpaceshipsToRecover().Count > 0)
        {
          producedResource = _landingPadComponent.GetSpaceshipsToRecover()[0];
        }

        currentProductionEachDay = _landingPadComponent.GetCurrentProductionEachDay();
      }

      _productionProgressBar.SetProgress(productionProgression);
      _producedResourceImage.sprite = _resourceManager.GetResourceSprite(producedResource);
      _productionValueLocalisationVariable.Value = currentProductionEachDay;
    }
  }
}
