/*
 * Shows one queued space route as a draggable card owned by a TradeRouteQueueLayout. Initialise
 * fills the summary's smart-string variables with the next stopover's planet, the localised route
 * status and the spaceship type. It enables edit and cancel only for PLANNING or ASSIGNED routes
 * and lists the current stopover's loaded resources. Edit reopens the planning screen on this
 * route, and cancel is delegated to the owning queue layout. The drag handlers move the card by
 * the pointer's travel, report each position to the queue, and hand over the final position on
 * drop.
 */
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Ixmezo.Ui
{
    public class MissionSummaryLayout : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private LocalizeStringEvent _missionSummaryText;
        [SerializeField]
        private Button _editButton;
        [SerializeField]
        private Button _cancelButton;
        [SerializeField]
        private ResourceContentUiLayout _missionResourcesPanel;

        /// <summary>
        /// Set by Initialise, which must run before any button click or drag.
        /// </summary>
        private SpaceRouteData _spaceRouteData;

        private TradeRouteQueueLayout _tradeRouteQueueLayout;
        private TradeRouteOverviewLayout _tradeRouteOverviewLayout;
        private EventManager _eventManager;
        private LocalisationManager _localisationManager;
        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private IngameUiLayout _ingameUiLayout;

        /// <summary>
        /// The card's anchored position at drag start. Each drag offset is applied to it rather
        /// than accumulated.
        /// </summary>
        private Vector3 _initialDragPosition;
        private RectTransform _selfRectTransform;
        private Canvas _parentCanvas;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, EventManager eventManager, LocalisationManager localisationManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _localisationManager = localisationManager;
            _eventManager = eventManager;
            _ingameUiLayout = ingameUiLayout;
            
            Tooltipable cancelButtontooltipable = _cancelButton.GetComponent<Tooltipable>();
            cancelButtontooltipable.InitialiseDependencies(ingameUiLayout);
            cancelButtontooltipable.SetTooltipText(new LocalizedString { TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, TableEntryReference = "MISSION_SUMMARY_CANCEL_BUTTON_TOOLTIP" });

            Tooltipable editButtontooltipable = _editButton.GetComponent<Tooltipable>();
            editButtontooltipable.InitialiseDependencies(ingameUiLayout);
            editButtontooltipable.SetTooltipText(new LocalizedString { TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, TableEntryReference = "MISSION_SUMMARY_EDIT_BUTTON_TOOLTIP" });

            _missionResourcesPanel.InitialiseDependencies(resourceManager, _ingameUiLayout);
        }

        private void Start()
        {
            // Cached in Start and used by every drag handler to move the card and convert pointer
            // distances.
            _selfRectTransform = transform as RectTransform;
            _parentCanvas = GetComponentInParent<Canvas>();

            _cancelButton.onClick.AddListener(OnCancelButton);
            _editButton.onClick.AddListener(OnEditButton);
        }

        private void OnEditButton()
        {
            // No building is passed, and the existing route is passed as the last argument so the
            // planning screen edits it.
            _eventManager.TriggerEvent(new DisplayTradeRoutePlanningScreenEvent(null, _gameManager, _resourceManager, _ingameUiLayout, OnSpaceRouteEditionCompleted, _spaceRouteData));
        }

        /// <summary>
        /// The edited route argument is ignored. Listeners are told only that route data changed.
        /// </summary>
        private void OnSpaceRouteEditionCompleted(SpaceRouteData spaceRouteData)
        {
            _eventManager.TriggerEvent(new SpaceRouteDataChangedEvent());
        }

        private void OnCancelButton()
        {
            // The card passes itself so the queue layout can handle both the route and its card.
            _tradeRouteQueueLayout.CancelSpaceRoute(this, _spaceRouteData);
        }

        private void OnPauseButton()
        {
        }

        public void Initialise(SpaceRouteData spaceRouteData, TradeRouteQueueLayout tradeRouteQueueLayout)
        {
            _spaceRouteData = spaceRouteData;
            _tradeRouteQueueLayout = tradeRouteQueueLayout;
            SpaceRouteData.Stopover currentStopover = _spaceRouteData._stopovers[_spaceRouteData._currentStopoverIndex];
            // The next stopover wraps to the first one. For example, with 2 stopovers at index 1,
            // (1+1)%2 = 0. The list must be non-empty and the current index in range.
            SpaceRouteData.Stopover nextStopover = _spaceRouteData._stopovers[(_spaceRouteData._currentStopoverIndex + 1) % _spaceRouteData._stopovers.Count];
            SpaceRouteData.StopoverStatus status = _spaceRouteData.GetStatus();

            // The string must define these three variables with exactly these types. Otherwise the
            // casts yield null and the assignments below throw.
            StringVariable destinationVariable = _missionSummaryText.StringReference["_destinationPlanetName"] as StringVariable;
            LocalizedString statusVariable = _missionSummaryText.StringReference["_routeStatus"] as LocalizedString;
            LocalizedString spaceshipTypeVariable = _missionSummaryText.StringReference["_spaceshipType"] as LocalizedString;

            destinationVariable.Value = nextStopover._planet.GetPlanetName();
            statusVariable.TableReference = LocalisationManager.DATA_TEXT_LOCALISATION_TABLE_REFERENCE;
            // The key comes from the enum name, for example STOPOVER_STATUS_PLANNING.
            statusVariable.TableEntryReference = $"STOPOVER_STATUS_{status}";

            spaceshipTypeVariable.TableReference = LocalisationManager.RESOURCES_TEXT_LOCALISATION_TABLE_REFERENCE;
            spaceshipTypeVariable.TableEntryReference = LocalisationManager.GetResourceLocalisationKey(_spaceRouteData._spaceshipType);
            
            // Both buttons share the same rule: only PLANNING and ASSIGNED routes can be edited or
            // cancelled.
            _cancelButton.interactable = status == SpaceRouteData.StopoverStatus.PLANNING || status == SpaceRouteData.StopoverStatus.ASSIGNED;
            _editButton.interactable = status == SpaceRouteData.StopoverStatus.PLANNING || status == SpaceRouteData.StopoverStatus.ASSIGNED;

            _missionResourcesPanel.Initialise(currentStopover._loadedResources, false, null);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Notifies the queue before any movement, so it knows which card is being dragged.
            _initialDragPosition = _selfRectTransform.anchoredPosition;
            _tradeRouteQueueLayout.DragItem(this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Pointer positions are in screen pixels, and dividing by the canvas scale converts
            // them to canvas units. For example, a 100-pixel move at scale 2 shifts the card 50
            // units.
            float scale = _parentCanvas.scaleFactor;

            // Uses the total travel since the press rather than per-frame deltas, so the card
            // cannot drift from the pointer.
            Vector2 dragDelta = (eventData.position - eventData.pressPosition) / scale;

            Vector3 newPosition = _initialDragPosition + new Vector3(dragDelta.x, dragDelta.y);

            _selfRectTransform.anchoredPosition = newPosition;
            _tradeRouteQueueLayout.DragAtAnchoredPosition(newPosition);

            // Makes the card the last child, so it is drawn above the other cards while dragged.
            _selfRectTransform.SetAsLastSibling();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            float scale = _parentCanvas.scaleFactor;
            
            Vector2 dragDelta = (eventData.position - eventData.pressPosition) / scale;
            
            Vector3 newPosition = _initialDragPosition + new Vector3(dragDelta.x, dragDelta.y);
            // The drop position is recomputed the same way as in OnDrag, so the queue receives the
            // pointer's final position.
            _tradeRouteQueueLayout.DropItem(this, newPosition);
            Destroy(gameObject.GetComponent<LayoutElement>());
        }
    }
}
