/*
 * Describes a travelling spaceship: the planets it is leaving and heading to, filled into a
 * localized sentence through two cached string variables, and the resources its route carries.
 */
namespace Ixmezo.Ui
{
  using Ixmezo.Managers;
  using UnityEngine;
  using UnityEngine.Localization.Components;
  using UnityEngine.Localization.SmartFormat.PersistentVariables;

  public class SpaceshipInfoLayout : MonoBehaviour
  {
    [SerializeField] private LocalizeStringEvent _spaceshipInfoText;
    [SerializeField] private ResourceContentUiLayout _resourceContentUiLayout;

    private StringVariable _originPlanetNameLocalisationVariable;
    private StringVariable _destinationPlanetNameLocalisationVariable;

    public void InitialiseDependencies(
      ResourceManager resourceManager,   IngameUiLayout ingameUiLayout)
    {
      _resourceContentUiLayout.InitialiseDependencies(resourceManager, ingameUiLayout);

      _originPlanetNameLocalisationVariable = _spaceshipInfoText.StringReference["_originPlanetName"] as StringVariable;
      _destinationPlanetNameLocalisationVariable = _spaceshipInfoText.StringReference["_destinationPlanetName"] as StringVariable;
    }

    public void SetSpaceship(VehicleComponent currentSpaceship)
    {
      var spaceRoute = currentSpaceship.GetSpaceRoute();
      var stopoverIndex = spaceRoute._currentStopoverIndex;
      // The next stopover wraps to the start of the route; with three stopovers and current index
      // 2, the destination is (2+1)%3 = 0. The route needs at least one stopover.
      var nextStopoverIndex = (spaceRoute._currentStopoverIndex + 1) % spaceRoute._stopovers.Count;
      var stopover = spaceRoute._stopovers[stopoverIndex];
      var nextStopover = spaceRoute._stopovers[nextStopoverIndex];

      _originPlanetNameLocalisationVariable.Value = stopover._planet.GetPlanetName();
      _destinationPlanetNameLocalisationVariable.Value = nextStopover._planet.GetPlanetName();

      // Folded mode without supply: one icon per resource type with its count, never red.
      _resourceContentUiLayout.Initialise(spaceRoute._transportedResources);
    }
  }
}
