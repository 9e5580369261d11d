/*
 * Shows a set of resources as pooled icon widgets, either one icon per resource type with its
 * count or one icon per unit. InitialiseDependencies supplies the sprite source and the tooltip
 * host. Start hides the prototype and makes it the first pooled entry. Initialise then reuses,
 * clones and hides icons to match the given dictionary.
 */
namespace Ixmezo.Ui
{
  using System.Collections.Generic;
  using Ixmezo.Managers;
  using Ixmezo.Types;
  using UnityEngine;

  public class ResourceContentUiLayout : MonoBehaviour
  {
    [SerializeField] private RectTransform _transportedResourcePanel;
    [SerializeField] private ResourceIconUiLayout _resourceIconUiLayoutPrototype;

    /// <summary>
    /// Icon pool; entries beyond those used by the last Initialise call are kept but deactivated.
    /// </summary>
    private readonly List<ResourceIconUiLayout> _resourceIconUiLayouts = new List<ResourceIconUiLayout>();

    private ResourceManager _resourceManager;

    private IngameUiLayout _ingameUiLayout;

    public void InitialiseDependencies(
      ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
    {
      _resourceManager = resourceManager;
      this._ingameUiLayout = ingameUiLayout;
      _resourceIconUiLayoutPrototype._tooltipable.InitialiseDependencies(ingameUiLayout);
    }

    void Start()
    {
      _resourceIconUiLayoutPrototype.gameObject.SetActive(false);
      _resourceIconUiLayouts.Add(_resourceIconUiLayoutPrototype);
    }

    public void Initialise(Dictionary<ResourceType, int> transportedResources,
      bool unfoldResource = false, Dictionary<ResourceType, int> supplyResources = null)
    {
      var counter = 0;
      foreach (var resource in transportedResources)
      {
        // With unfoldResource this loop places one icon per unit, so {A:3, B:1} gives four icons;
        // otherwise the break below stops after one icon carrying the count, giving two. A value
        // of zero or less adds no icon at all.
        for (var i = 0; i < resource.Value; i++)
        {
          if (counter >= _resourceIconUiLayouts.Count)
          {
            var resourceIconUiLayout = Instantiate(_resourceIconUiLayoutPrototype, _transportedResourcePanel);
            // Clones need the tooltip host too; the prototype already got it in
            // InitialiseDependencies.
            resourceIconUiLayout._tooltipable.InitialiseDependencies(_ingameUiLayout);
            _resourceIconUiLayouts.Add(resourceIconUiLayout);
          }

          var currentResourceIconUiLayout = _resourceIconUiLayouts[counter];
          currentResourceIconUiLayout.gameObject.SetActive(true);

          currentResourceIconUiLayout._resourceIcon.sprite = _resourceManager.GetResourceSmallSprite(resource.Key);
          currentResourceIconUiLayout._tooltipable.
            SetTooltipText(LocalisationManager.GetResourceLocalisationString(resource.Key));

          counter++;

          if (unfoldResource)
          {
            continue;
          }

          currentResourceIconUiLayout._resourceCount.SetText(resource.Value.ToString());

          if (supplyResources != null)
          {
            // A resource missing from supplyResources counts as zero supply, so its count turns
            // red; likewise 5 transported against 3 supplied shows a red 5.
            if (!supplyResources.TryGetValue(resource.Key, out var supplyCount))
            {
              supplyCount = 0;
            }

            if (supplyCount < resource.Value)
            {
              currentResourceIconUiLayout._resourceCount.SetText(string.Format("<color=red>{0}</color>", resource.Value));
            }
          }

          break;
        }
      }

      while (counter < _resourceIconUiLayouts.Count)
      {
        _resourceIconUiLayouts[counter].gameObject.SetActive(false);

        counter++;
      }
    }
  }
}
