/*
 * Shows one route stopover as a planet-name line, optionally followed by a localized status, plus
 * a panel of the resources loaded there. Initialise must run before SetStatus, which reads the
 * stored stopover.
 */
namespace Ixmezo.Ui
{
  using Ixmezo.Managers;
  using TMPro;
  using UnityEngine;
  using UnityEngine.Localization;
  using UnityEngine.Localization.Components;

  public class StopoverSummaryLayout : MonoBehaviour
  {
    [SerializeField] private LocalizeStringEvent _missionSummaryText;
    [SerializeField] private ResourceContentUiLayout _missionResourcesPanel;

    private SpaceRouteData.Stopover _stopover;

    public void InitialiseDependencies(
      ResourceManager resourceManager, LocalisationManager localisationManager, IngameUiLayout ingameUiLayout)
    {
      _missionResourcesPanel.InitialiseDependencies(resourceManager, ingameUiLayout);
    }

    public void Initialise(SpaceRouteData.Stopover stopover)
    {
      _stopover = stopover;
      // The localized event is turned off so the text written directly below is what the label
      // shows.
      _missionSummaryText.enabled = false;
      _missionSummaryText.GetComponent<TMP_Text>().SetText(stopover._planet.GetPlanetName() ?? "");

      _missionResourcesPanel.Initialise(stopover._loadedResources);
    }

    public void SetStatus(SpaceRouteData.StopoverStatus stopoverStatus)
    {
      // The entry key is the status's enum name after STOPOVER_STATUS_, and the result reads as
      // the planet name followed by the status in square brackets.
      var stopoverStatusText = new LocalizedString
      {
        TableReference = LocalisationManager.DATA_TEXT_LOCALISATION_TABLE_REFERENCE,
        TableEntryReference = $"STOPOVER_STATUS_{stopoverStatus}"
      };

      _missionSummaryText.GetComponent<TMP_Text>().SetText(
        _stopover._planet.GetPlanetName() +
        " [" + stopoverStatusText.GetLocalizedString() + "]");
    }
  }
}
