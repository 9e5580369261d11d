/*
 * Runs a launch pad's two mission buttons. One opens the trade-route planning screen and queues
 * the planned route on the selected building's planet; the other opens the mission queue editor.
 * InitialiseDependencies gives both buttons tooltips, and Start binds clicks and caches the
 * queue-size variable behind the queue button's label. Update refreshes the queue count, the queue
 * button's enabled state and both tooltips every frame, so SelectBuilding must run before the
 * first Update.
 */
using System.Text;
using Ixmezo.Buildings;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class MissionPlannerUiLayout : MonoBehaviour
    {
        [SerializeField]
        private Button _spaceMissionButton;
        [SerializeField]
        private Button _editMissionQueueButton;

        private GameManager _gameManager;
        private EventManager _eventManager;
        private ResourceManager _resourceManager;
        private LocalisationManager _localisationManager;
        private IngameUiLayout _ingameUiLayout;
        private LocalizeStringEvent _editMissionQueueButtonText;
        private Tooltipable _spaceMissionButtonTooltipable;
        private Tooltipable _editMissionQueueButtonTooltipable;
        private IntVariable _missionQueueSizeLocalisationVariable;

        private BuildingComponent _selectedBuilding;

        public void InitialiseDependencies(GameManager gameManager, EventManager eventManager, ResourceManager resourceManager, LocalisationManager localisationManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _eventManager = eventManager;
            _resourceManager = resourceManager;
            _ingameUiLayout = ingameUiLayout;
            _localisationManager = localisationManager;

            // The space mission button gets a new Tooltipable added here. The queue button is
            // expected to carry one already.
            _spaceMissionButtonTooltipable = _spaceMissionButton.gameObject.AddComponent<Tooltipable>();
            _spaceMissionButtonTooltipable.InitialiseDependencies(_ingameUiLayout);

            _editMissionQueueButtonTooltipable = _editMissionQueueButton.GetComponent<Tooltipable>();
            _editMissionQueueButtonTooltipable.InitialiseDependencies(ingameUiLayout);
        }


        private void Start()
        {
            _editMissionQueueButton.onClick.AddListener(OnEditMissionQueueButton);
            _editMissionQueueButtonText = _editMissionQueueButton.GetComponentInChildren<LocalizeStringEvent>();
            // The label's string must define "_missionQueueSize" as an IntVariable. Otherwise the
            // cast yields null and the assignment in Update throws.
            _missionQueueSizeLocalisationVariable = _editMissionQueueButtonText.StringReference["_missionQueueSize"] as IntVariable;
            _spaceMissionButton.onClick.AddListener(OnSpaceMissionButton);
        }

        public void SelectBuilding(BuildingComponent selectedBuilding)
        {
            _selectedBuilding = selectedBuilding;
        }

        private void OnEditMissionQueueButton()
        {
            Assert.IsNotNull(_selectedBuilding);
            _eventManager.TriggerEvent(new DisplayTradeRouteQueueScreenEvent(_selectedBuilding, _gameManager, _resourceManager, _localisationManager, _ingameUiLayout));
        }

        private void OnSpaceMissionButton()
        {
            Assert.IsNotNull(_selectedBuilding);
            // OnMissionPlanned is passed as the callback that queues the finished route.
            _eventManager.TriggerEvent(new DisplayTradeRoutePlanningScreenEvent(_selectedBuilding, _gameManager, _resourceManager, _ingameUiLayout, OnMissionPlanned));
        }

        private void OnMissionPlanned(SpaceRouteData spaceRouteData)
        {
            // Reads _selectedBuilding when the callback runs, so the route goes to the planet
            // selected then, not necessarily at click time.
            _selectedBuilding.GetCurrentPlanet().QueueSpaceRoute(spaceRouteData);
        }

        private void Update()
        {
            Planet currentPlanet = _selectedBuilding.GetCurrentPlanet();
            // Writing the persistent variable refreshes the button label with the current queue
            // size.
            _missionQueueSizeLocalisationVariable.Value = currentPlanet.GetSpaceRouteQueueSize();
            // An empty queue disables the editor button.
            _editMissionQueueButton.interactable = currentPlanet.GetSpaceRouteQueueSize() > 0;

            _editMissionQueueButtonTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "LAUNCH_PAD_SPACE_MISSION_BUTTON_TEXT")
            {
                { "_missionQueueSize", new IntVariable{ Value = currentPlanet.GetSpaceRouteQueueSize() } },
            });
            // Nothing is appended to this builder. When the button is disabled, its tooltip is
            // therefore set to the builder's text, replacing the localised one assigned just
            // above.
            StringBuilder editMissionQueueButtonTooltipText = new StringBuilder();
            if (!_editMissionQueueButton.interactable)
            { 
                _editMissionQueueButtonTooltipable.SetTooltipText(editMissionQueueButtonTooltipText.ToString());
            }
            // Reassigned every frame, although the entry never changes.
            _spaceMissionButtonTooltipable.SetTooltipText(new LocalizedString { TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, TableEntryReference = "SPACE_PLANNER_PLAN_MISSION_BUTTON_NAME" });
        }
    }
}
