/*
 * Lists building costs as pooled icon-and-text entries, marking those named in a missing-resources
 * dictionary. Start hides the prototype and uses it as the first pooled entry. SetCosts fills one
 * entry per cost in dictionary order, clones the prototype when the pool runs short and hides the
 * rest.
 */
namespace Ixmezo.Ui
{
  using System.Collections.Generic;
  using Ixmezo.Managers;
  using Ixmezo.Types;
  using UnityEngine;

  public class ResourceCostsLayout : MonoBehaviour
  {
    [SerializeField] private RectTransform _resourceCostPanel;
    [SerializeField] private ResourceCostLayout _resourceCostPrototype;
    private readonly List<ResourceCostLayout> _resourceCostLayouts = new List<ResourceCostLayout>();

    private ResourceManager _resourceManager;

    public void InitialiseDependencies(ResourceManager resourceManager)
    {
      _resourceManager = resourceManager;
    }

    void Start()
    {
      _resourceCostPrototype.gameObject.SetActive(false);
      _resourceCostLayouts.Add(_resourceCostPrototype);
    }

    public void SetCosts(Dictionary<ResourceType, int> buildingCosts, Dictionary<ResourceType, int> missingResources)
    {
      var counter = 0;
      foreach (var cost in buildingCosts)
      {
        if (counter >= _resourceCostLayouts.Count)
        {
          var newTextObject = Instantiate(_resourceCostPrototype, _resourceCostPanel);
          _resourceCostLayouts.Add(newTextObject);
        }

        var costValue = "x" + cost.Value;
        // Only the key matters here, so any cost listed as missing is coloured, e.g. a cost of 4
        // shows as x4 in the negative colour; missingResources must not be null.
        if (missingResources.ContainsKey(cost.Key))
        {
          costValue = $"<color={Config.NEGATIVE_COLOR}>x{cost.Value}</color>";
        }

        _resourceCostLayouts[counter]._icon.sprite = _resourceManager.GetResourceSmallSprite(cost.Key);
        _resourceCostLayouts[counter]._text.SetText(costValue);
        _resourceCostLayouts[counter].gameObject.SetActive(true);

        counter++;
      }

      for (; counter < _resourceCostLayouts.Count; counter++)
      {
        _resourceCostLayouts[counter].gameObject.SetActive(false);
      }
    }
  }
}
