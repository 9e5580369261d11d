/*
 * Keeps a panel of resource elements in sync with the selected planet every frame while the camera
 * is not in its galaxy state. SetManagedResources fixes which resource types are considered and in
 * what order, and must run before Update sees a selected planet. InitialiseDependencies starts
 * with the panel and its tooltip hidden. Each frame, elements are reused by position from a pool
 * that only grows, their hover and click actions are rebound to the current resource, and surplus
 * elements are hidden.
 */
namespace Ixmezo.Ui
{
  using System.Collections.Generic;
  using Ixmezo.Managers;
  using Ixmezo.Types;
  using UnityEngine;
  using UnityEngine.Localization;

  public class ResourceInfoUiLayout : MonoBehaviour
  {
    [SerializeField] private LocalizedString _tooltipLocalizedString;
    [SerializeField] private Tooltipable _resourcesTooltip;
    [SerializeField] private RectTransform _resourcesPanel;
    [SerializeField] private ResourceElementLayout _resourceElementPrototype;

    /// <summary>
    /// Unlike the other pooled layouts here, the prototype is not part of this pool; it stays
    /// hidden and only serves as the template.
    /// </summary>
    private readonly List<ResourceElementLayout> _resourceElements = new List<ResourceElementLayout>();

    private GameManager _gameManager;
    private ResourceManager _resourceManager;
    private List<ResourceType> _managedResourceTypes;
    private PlanetInfoUiLayout _planetInfoUiLayout;

    public void InitialiseDependencies(
      GameManager gameManager,
      ResourceManager resourceManager,
      PlanetInfoUiLayout planetInfoUiLayout,
      IngameUiLayout ingameUiLayout)
    {
      _gameManager = gameManager;
      _resourceManager = resourceManager;
      this._planetInfoUiLayout = planetInfoUiLayout;

      _resourcesTooltip.InitialiseDependencies(ingameUiLayout);
      _resourcesTooltip.SetTooltipText(_tooltipLocalizedString);
      _resourcesTooltip.gameObject.SetActive(false);

      _resourcesPanel.gameObject.SetActive(false);
    }

    void Start()
    {
      _resourceElementPrototype.gameObject.SetActive(false);
    }

    void Update()
    {
      var currentPlanet = _gameManager.GetSelectedPlanet();
      var isPanelDisplayed = currentPlanet != null &&
                             !_gameManager.GetCameraController().IsCurrentState<Ixmezo.States.GalaxyCameraState>();

      if (isPanelDisplayed)
      {
        var storedResources = currentPlanet.GetStoredResources();
        var displayedResources = currentPlanet.GetDisplayedResources();

        var resourceCounter = 0;
        foreach (ResourceType resourceType in _managedResourceTypes)
        {
          // A type absent from stored resources is shown as 0 if the planet lists it as displayed,
          // else marked -1 and skipped, so it takes no element.
          if (!storedResources.TryGetValue(resourceType, out int resourceCount))
          {
            if (displayedResources.Contains(resourceType))
            {
              resourceCount = 0;
            }
            else
            {
              resourceCount = -1;
            }
          }

          if (resourceCount == -1)
          {
            continue;
          }

          // Create element if needed
          if (resourceCounter >= _resourceElements.Count)
          {
            var newResourceElement = Instantiate(_resourceElementPrototype, _resourcesPanel);
            newResourceElement.InitialiseDependencies(_resourceManager);
            _resourceElements.Add(newResourceElement);
          }

          var currentResourceElement = _resourceElements[resourceCounter];
          // Actions are rebound every frame because the element at a given position can stand for
          // a different resource once the set of shown types changes; the lambdas capture this
          // iteration's element, resource type and planet.
          currentResourceElement.SetHoverAction(
            (bool doesShow) => _planetInfoUiLayout.DisplayResourceGraph(doesShow, currentResourceElement, resourceType));
          currentResourceElement.SetClickAction(
            () => currentPlanet.SelectNextBuilding(resourceType));
          currentResourceElement.gameObject.SetActive(true);
          currentResourceElement.SetResourceType(resourceType);
          // Storage size sets the colour thresholds the element uses.
          currentResourceElement.SetResourceCount(resourceType, resourceCount, currentPlanet.GetStorageSize());

          var resourceTrend = currentPlanet.GetResourceTrend(resourceType);
          // With threshold T, a trend of exactly T shows the increasing icon, exactly -T the
          // decreasing one, and anything strictly between shows neither.
          currentResourceElement._increasingTrendIcon.gameObject.SetActive(resourceTrend >= Config.TRENDS_MEANINGFUL_CHANGE_VALUE);
          currentResourceElement._decreasingTrendIcon.gameObject.SetActive(resourceTrend <= -Config.TRENDS_MEANINGFUL_CHANGE_VALUE);

          resourceCounter++;
        }

        while (resourceCounter < _resourceElements.Count)
        {
          _resourceElements[resourceCounter].gameObject.SetActive(false);

          resourceCounter++;
        }

        // Visibility is set only while the tooltip is inactive, and it depends on the pool size
        // rather than this frame's count. Once elements exist, the panel stays shown while a
        // planet is displayed.
        var isTooltipActive = _resourcesTooltip.gameObject.activeSelf;
        if (!isTooltipActive)
        {
          _resourcesTooltip.gameObject.SetActive(_resourceElements.Count > 0);
          _resourcesPanel.gameObject.SetActive(_resourceElements.Count > 0);
        }
      }
      else
      {
        // Deselecting the planet or switching to the galaxy camera hides both, which also lets the
        // tooltip check above set visibility again next time.
        _resourcesTooltip.gameObject.SetActive(false);
        _resourcesPanel.gameObject.SetActive(false);
      }
    }

    public void SetManagedResources(List<ResourceType> managedResourceTypes)
    {
      this._managedResourceTypes = managedResourceTypes;
    }
  }
}
