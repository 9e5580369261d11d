/*
 * Drives a launch pad's panel from its processed space route, rebuilt every frame.
 * InitialiseDependencies wires the three resource panels and the cancel tooltip. SelectBuilding
 * must run before the first Update, because Update reads the cached building and its
 * MissionLauncherComponent without null checks. Update uses the route's status to toggle the
 * loading panel and cancel button, fill the waiting and ready panels, and compose the status text,
 * and it always shows the combined launcher storage. Cancel marks the processed route CANCELLED
 * through the event manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class MissionLauncherUiLayout : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _missionLauncherStatusText;
        [SerializeField]
        private RectTransform _loadingPanel;
        [SerializeField]
        private ResourceContentUiLayout _waitingResourcesPanel;
        [SerializeField]
        private ResourceContentUiLayout _readyResourcesPanel;
        [SerializeField]
        private ResourceContentUiLayout _storageResourcesPanel;
        [SerializeField]
        private Button _cancelButton;

        private EventManager _eventManager;
        private BuildingComponent _selectedBuilding;
        private MissionLauncherComponent _missionLauncherComponent;

        public void InitialiseDependencies(ResourceManager resourceManager, EventManager eventManager, IngameUiLayout ingameUiLayout)
        {
            _eventManager = eventManager;
            _waitingResourcesPanel.InitialiseDependencies(resourceManager, ingameUiLayout);
            _readyResourcesPanel.InitialiseDependencies(resourceManager, ingameUiLayout);
            _storageResourcesPanel.InitialiseDependencies(resourceManager, ingameUiLayout);
            
            // The cancel button must already carry a Tooltipable. Its text is set once here and
            // never refreshed.
            Tooltipable cancelButtontooltip = _cancelButton.GetComponent<Tooltipable>();
            cancelButtontooltip.InitialiseDependencies(ingameUiLayout);
            cancelButtontooltip.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "MISSION_SUMMARY_CANCEL_BUTTON_TOOLTIP"));
        }

        private void Start()
        {
            _cancelButton.onClick.AddListener(OnCancelButton);
        }

        /// <summary>
        /// Reads the route at click time. Update keeps the button active only while a route exists
        /// and interactable only while it is not cancelled.
        /// </summary>
        private void OnCancelButton()
        {
            _missionLauncherComponent.GetProcessedSpaceRoute().SetStatus(_eventManager, SpaceRouteData.StopoverStatus.CANCELLED);
        }

        public void SelectBuilding(BuildingComponent building)
        {
            _selectedBuilding = building;
            _missionLauncherComponent = _selectedBuilding.GetComponent<MissionLauncherComponent>();
        }

        private void Update()
        {
            // The status text starts empty each frame, so text from a previous status never
            // lingers.
            StringBuilder missionLauncherStatusText = new StringBuilder();

            Planet currentPlanet = _selectedBuilding.GetCurrentPlanet();
            SpaceRouteData spaceRouteData = _missionLauncherComponent.GetProcessedSpaceRoute();

            _loadingPanel.gameObject.SetActive(spaceRouteData != null && spaceRouteData.GetStatus() == SpaceRouteData.StopoverStatus.PLANNING);

            _cancelButton.gameObject.SetActive(spaceRouteData != null);
            // Once cancelled, the button stays visible but disabled, so the cancel cannot be sent
            // twice.
            _cancelButton.interactable = spaceRouteData != null && spaceRouteData.GetStatus() != SpaceRouteData.StopoverStatus.CANCELLED;

            if (spaceRouteData != null)
            {
                switch (spaceRouteData.GetStatus())
                {
                    case SpaceRouteData.StopoverStatus.PLANNING:
                        SpaceRouteData.Stopover currentStopover = spaceRouteData._stopovers[spaceRouteData._currentStopoverIndex];
                        // If the current stopover's planet differs from this building's planet,
                        // that planet is the destination. Otherwise the next stopover wraps by
                        // modulo. For example, with 3 stopovers at index 2, (2+1)%3 = 0 picks the
                        // first.
                        Planet destinationPlanet = currentStopover._planet != currentPlanet ? currentStopover._planet : spaceRouteData._stopovers[(spaceRouteData._currentStopoverIndex + 1) % spaceRouteData._stopovers.Count]._planet;
                        // The waiting and ready panels are only refreshed while planning. In any
                        // other status they keep whatever they last showed.
                        _waitingResourcesPanel.Initialise(_missionLauncherComponent.GetMissingResources(), false, currentPlanet.GetStoredResources());
                        _readyResourcesPanel.Initialise(_missionLauncherComponent.GetInputStorage().GetStoredResources(), false, null);

                        missionLauncherStatusText.AppendLine(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "LAUNCH_PAD_CURRENT_MISSION_INFO")
                        {
                            { "_destinationPlanetName", new StringVariable { Value = destinationPlanet.GetPlanetName() } }
                        }.GetLocalizedString());

                        if (_selectedBuilding.GetIsShutdown())
                        {
                            // Unlike the other status lines, this one is a literal string rather
                            // than a localisation table entry.
                            missionLauncherStatusText.AppendLine("* Resources won’t be transported because building is shutdown");
                        }
                        break;
                    case SpaceRouteData.StopoverStatus.IS_LAUNCHING:
                        VehicleComponent vehicleComponent = _missionLauncherComponent.GetVehicle();
                        // While the building is shut down, the countdown is omitted and a
                        // launching route shows no status line.
                        if (!_selectedBuilding.GetIsShutdown())
                        {
                            missionLauncherStatusText.AppendLine(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "LAUNCH_PAD_TAKE_OFF_COUNTDOWN")
                            {
                                { "_timeToLaunch", new FloatVariable { Value = vehicleComponent._timeToLaunch } }
                            }.GetLocalizedString());
                        }
                        break;
                    case SpaceRouteData.StopoverStatus.CANCELLED:
                        missionLauncherStatusText.AppendLine(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "LAUNCH_PAD_MISSION_CANCELED").GetLocalizedString());
                        break;
                    // READY and ASSIGNED add no status text.
                    case SpaceRouteData.StopoverStatus.READY:
                    case SpaceRouteData.StopoverStatus.ASSIGNED:
                        break;
                    default:
                        // Any status without a case here throws, so new enum values need a
                        // matching case.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Output and input storage are merged into a dictionary built fresh each frame, so the
            // storage panel shows both together.
            Dictionary<Types.ResourceType, int> storedResources = new Dictionary<Types.ResourceType, int>();
            ResourceUtilities.AddResources(storedResources, _missionLauncherComponent.GetOutputStorage().GetStoredResources());
            ResourceUtilities.AddResources(storedResources, _missionLauncherComponent.GetInputStorage().GetStoredResources());
            _storageResourcesPanel.Initialise(storedResources, false, null);

            _missionLauncherStatusText.SetText(missionLauncherStatusText.ToString());
        }
    }

}
