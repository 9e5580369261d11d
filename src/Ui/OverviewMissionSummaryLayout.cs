/*
 * Shows one trade route as a row of stopover summaries separated by flight icons, highlights where
 * the ship is now, and offers cancel and edit actions. Initialise rebuilds the row from a
 * SpaceRouteData. Stopover views are pooled and reused, while flight icons are destroyed and
 * created again on every call. InitialiseDependencies registers for SpaceRouteDataChangedEvent,
 * and each such event runs Initialise again with the stored route, so Initialise must have stored
 * a route before such an event arrives. Editing goes through the trade route planning screen,
 * whose completion callback raises that same event.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using Ixmezo.Buildings;
using UnityEngine.Events;
using UnityEngine.Localization.Tables;
using UnityEngine.Assertions;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;

namespace Ixmezo.Ui
{
    /** 
     * Layout for displaying the summary information at the upper canvas for trade routes.
     * Serialised fields are set in the Unity Editor.
     * We don't use this for trade route planification.
     */
    public class OverviewMissionSummaryLayout : MonoBehaviour
    {
        [SerializeField]
        private StopoverSummaryLayout _stopoverSummaryPrototype;

        [SerializeField]
        private RectTransform _stopoverSummaryPanel;

        [SerializeField]
        private Image _flightIconPrototype;

        /// <summary>
        /// Colour for a stopover or flight leg that is not the route's current position.
        /// </summary>
        [SerializeField]
        Color _inactiveColor = Color.white;

        /// <summary>
        /// Colour for the current stopover, or for the flight leg leaving it while the ship is
        /// flying.
        /// </summary>
        [SerializeField]
        Color _activeColor = Color.green;



        [SerializeField]
        Button _editButton;

        [SerializeField]
        Button _cancelButton;

        /// <summary>
        /// Pool of stopover views. It grows to fit the longest route shown, and unused entries are
        /// hidden.
        /// </summary>
        readonly List<StopoverSummaryLayout> _stopoverSummaryLayouts = new List<StopoverSummaryLayout>();

        /// <summary>
        /// Flight icons created by the last Initialise call; they are destroyed at the start of the
        /// next call.
        /// </summary>
        readonly List<Image> _flightIcons = new List<Image>();

        private SpaceRouteData _spaceRouteData;
        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;
        private LocalisationManager _localisationManager;
        private IngameUiLayout _ingameUiLayout;
        /// <summary>
        /// Holds the event registration so that OnDestroy can release it.
        /// </summary>
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, EventManager eventManager, LocalisationManager localisationManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _localisationManager = localisationManager;
            _resourceManager = resourceManager;
            _eventManager = eventManager;
            _ingameUiLayout = ingameUiLayout;

            Tooltipable cancelButtonTooltipable = _cancelButton.GetComponent<Tooltipable>();
            cancelButtonTooltipable.InitialiseDependencies(ingameUiLayout);
            cancelButtonTooltipable.SetTooltipText(new UnityEngine.Localization.LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "MISSION_SUMMARY_CANCEL_BUTTON_TOOLTIP"));

            Tooltipable editButtonTooltipable = _editButton.GetComponent<Tooltipable>();
            editButtonTooltipable.InitialiseDependencies(ingameUiLayout);
            editButtonTooltipable.SetTooltipText(new UnityEngine.Localization.LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "MISSION_SUMMARY_EDIT_BUTTON_TOOLTIP"));

            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(_eventManager);

            _eventLifecycleManagerHelper.RegisterManagedEvent<SpaceRouteDataChangedEvent>(OnSpaceRouteDataChangedEvent);
        }

        private void Start()
        {
            _cancelButton.onClick.AddListener(OnCancelButton);
            _editButton.onClick.AddListener(OnEditButton);

            _stopoverSummaryPrototype.gameObject.SetActive(false);
            _flightIconPrototype.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // The null check covers an object destroyed before InitialiseDependencies ran.
            if (_eventLifecycleManagerHelper != null) _eventLifecycleManagerHelper.Destroy();
        }

        private void OnEditButton()
        {
            // Passes the current route to the planning screen for editing. On completion, the
            // callback raises SpaceRouteDataChangedEvent, which makes this layout rebuild.
            _eventManager.TriggerEvent(new DisplayTradeRoutePlanningScreenEvent(null, _gameManager, _resourceManager, _ingameUiLayout, OnSpaceRouteEditionCompleted, _spaceRouteData));
        }

        private void OnSpaceRouteEditionCompleted(SpaceRouteData spaceRouteData)
        {
            _eventManager.TriggerEvent(new SpaceRouteDataChangedEvent());
        }

        private void OnCancelButton()
        {
            // Only the route's status changes here; this method does not rebuild the display
            // directly.
            _spaceRouteData.SetStatus(_eventManager, SpaceRouteData.StopoverStatus.CANCELLED);
        }

        private void OnPauseButton()
        {
        }

        private void OnSpaceRouteDataChangedEvent(GameEvent gameEvent)
        {
            // Rebuilds from the stored route so that its changed contents are shown.
            Initialise(_spaceRouteData);
        }

        public void Initialise(SpaceRouteData spaceRouteData)
        {
            _spaceRouteData = spaceRouteData;
            // Flight icons are not pooled: all icons from the previous call are destroyed before
            // new ones are created.
            foreach (Image oldFlightIcon in _flightIcons)
            {
                Destroy(oldFlightIcon.gameObject);
            }
            _flightIcons.Clear();
            int i = 0;
            for (var index = 0; index < spaceRouteData._stopovers.Count; index++)
            {
                // The pool grows only when this route has more stopovers than any route shown
                // before.
                if (_stopoverSummaryLayouts.Count < index + 1)
                {
                    StopoverSummaryLayout stopoverSummaryLayout = Instantiate(_stopoverSummaryPrototype, _stopoverSummaryPanel);
                    stopoverSummaryLayout.InitialiseDependencies(_resourceManager, _localisationManager, _ingameUiLayout);
                    _stopoverSummaryLayouts.Add(stopoverSummaryLayout);
                }

                var stopover = _spaceRouteData._stopovers[index];

                _stopoverSummaryLayouts[index].Initialise(stopover);
                _stopoverSummaryLayouts[index].gameObject.SetActive(true);
                // Moving each stopover to the end of the panel, then appending its flight icon
                // after it, keeps stopovers and icons interleaved in route order.
                _stopoverSummaryLayouts[index].transform.SetAsLastSibling();
                Image stopoverImage = _stopoverSummaryLayouts[index].GetComponent<Image>();

                // The current stopover is highlighted only while the ship is not flying. During a
                // flight, the highlight moves to the outgoing flight icon instead.
                if (index == _spaceRouteData._currentStopoverIndex && !(_spaceRouteData.GetStatus() == SpaceRouteData.StopoverStatus.IS_FLYING))
                {
                    _stopoverSummaryLayouts[index].SetStatus(_spaceRouteData.GetStatus());
                    stopoverImage.color = _activeColor;
                }
                else
                {
                    stopoverImage.color = _inactiveColor;
                }

                // A flight icon follows every stopover except the last one, and the last one also
                // gets an icon when the route loops. For example, 3 stopovers give 2 icons, or 3
                // icons when the route loops.
                if (index + 1 < spaceRouteData._stopovers.Count || spaceRouteData._doesLoop)
                {
                    // Flight icons are instantiated on every call; the previous ones are removed above.
                    Image flightIcon = Instantiate(_flightIconPrototype, _stopoverSummaryPanel);
                    _flightIcons.Add(flightIcon);
                    // Lights the leg that leaves the current stopover while flying. With current
                    // index 1 and IS_FLYING, this is the icon between stopovers 1 and 2.
                    if (index == _spaceRouteData._currentStopoverIndex && _spaceRouteData.GetStatus() == SpaceRouteData.StopoverStatus.IS_FLYING)
                    {
                        flightIcon.color = _activeColor;
                    }
                    else
                    {
                        flightIcon.color = _inactiveColor;
                    }
                }

                // After the loop, i equals the stopover count and marks where the pool entries to
                // hide begin.
                i++;
            }

            // Cancel is enabled only while the route is planning, assigned or flying; any other
            // status disables it.
            switch (_spaceRouteData.GetStatus())
            {
                case SpaceRouteData.StopoverStatus.PLANNING:
                case SpaceRouteData.StopoverStatus.ASSIGNED:
                case SpaceRouteData.StopoverStatus.IS_FLYING:
                    _cancelButton.interactable = true;
                    break;
                default:
                    _cancelButton.interactable = false;
                    break;
            }

            // Edit follows the same status rule as cancel.
            switch (_spaceRouteData.GetStatus())
            {
                case SpaceRouteData.StopoverStatus.PLANNING:
                case SpaceRouteData.StopoverStatus.ASSIGNED:
                case SpaceRouteData.StopoverStatus.IS_FLYING:
                    _editButton.interactable = true;
                    break;
                default:
                    _editButton.interactable = false;
                    break;
            }
            // Cancel is always shown and edit is always hidden, regardless of the interactable
            // flags set above.
            _cancelButton.gameObject.SetActive(true);
            _editButton.gameObject.SetActive(false);
            // Hides pooled views left over from a longer route shown earlier.
            for (; i < _stopoverSummaryLayouts.Count; i++)
            {
                _stopoverSummaryLayouts[i].gameObject.SetActive(false);
            }
        }
    }
}
