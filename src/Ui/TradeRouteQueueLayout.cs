/*
 * Shows a planet's queued missions as summary rows and refreshes them whenever
 * SpaceRouteDataChangedEvent arrives. The player can cancel a mission or reorder the queue by
 * dragging a row. InitialiseDependencies must run before Initialise, which stores the planet that
 * later refreshes reuse. A drag goes through DragItem, then DragAtAnchoredPosition while moving,
 * then DropItem, which reorders the rows and passes the old and new index to the planet. A flag
 * set by DisplayTradeRoutePlanningScreenEvent and cleared by SpaceRouteEditionCompletedEvent stops
 * Escape from closing this screen while a route is being planned.
 */
using System.Collections.Generic;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class TradeRouteQueueLayout : MonoBehaviour
    {
        [SerializeField] private TitleBarLayout _titleBar;
        [SerializeField] private RectTransform _missionPanel;
        [SerializeField] private MissionSummaryLayout _missionSummaryPrototype;
        [SerializeField] private RectTransform _dragAndDropPlaceholder;

        /// <summary>
        /// Rows in display order; Initialise reuses them by index and hides extra rows instead of
        /// destroying them.
        /// </summary>
        private readonly List<MissionSummaryLayout> _missionSummaryLayouts = new List<MissionSummaryLayout>();

        private GameManager _gameManager;
        private EventManager _eventManager;
        private ResourceManager _resourceManager;
        private LocalisationManager _localisationManager;
        private IngameUiLayout _ingameUiLayout;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        private Planet _currentPlanet;
        /// <summary>
        /// True while a planning screen is open, so Escape is left to that screen.
        /// </summary>
        private bool _isTradeRouteEditionInProgress;

        public void InitialiseDependencies(GameManager gameManager,
            EventManager eventManager,
            ResourceManager resourceManager,
            LocalisationManager localisationManager,
            IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _localisationManager = localisationManager;
            _ingameUiLayout = ingameUiLayout;
            _eventManager = eventManager;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);

            // The data-changed handler is registered here only when the object is active; when it
            // is inactive, OnEnable later clears these registrations and adds all four.
            if (gameObject.activeInHierarchy)
            {
                _eventLifecycleManagerHelper.RegisterManagedEvent<SpaceRouteDataChangedEvent>(OnSpaceRouteDataChangedEvent);
            }

            _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayTradeRoutePlanningScreenEvent>(
                OnDisplayTradeRoutePlanningScreen);
            _eventLifecycleManagerHelper.RegisterManagedEvent<SpaceRouteEditionCompletedEvent>(OnSpaceRouteEditionCompleted);
            _eventLifecycleManagerHelper.RegisterManagedEvent<LaunchSpaceshipEvent>(OnLaunchSpaceshipEvent);
        }

        private void OnSpaceRouteEditionCompleted(GameEvent gameEvent)
        {
            _isTradeRouteEditionInProgress = false;
        }

        private void OnDisplayTradeRoutePlanningScreen(GameEvent gameEvent)
        {
            _isTradeRouteEditionInProgress = true;
        }

        private void OnLaunchSpaceshipEvent(GameEvent gameEvent)
        {
            LaunchSpaceshipEvent launchSpaceshipEvent = gameEvent as LaunchSpaceshipEvent;

            // The screen closes when the event's _takeOffCount is zero, as the planning screen
            // does.
            if (launchSpaceshipEvent._takeOffCount == 0)
            {
                OnCloseButton();
            }
        }

        private void OnEnable()
        {
            // Registrations are cleared before re-subscribing so repeated enables do not add
            // duplicate handlers; the registrations made in InitialiseDependencies are added
            // again here.
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
                _eventLifecycleManagerHelper.RegisterManagedEvent<SpaceRouteDataChangedEvent>(OnSpaceRouteDataChangedEvent);
                _eventLifecycleManagerHelper.RegisterManagedEvent<DisplayTradeRoutePlanningScreenEvent>(
                    OnDisplayTradeRoutePlanningScreen);
                _eventLifecycleManagerHelper.RegisterManagedEvent<SpaceRouteEditionCompletedEvent>(OnSpaceRouteEditionCompleted);
                _eventLifecycleManagerHelper.RegisterManagedEvent<LaunchSpaceshipEvent>(OnLaunchSpaceshipEvent);
            }
        }

        private void OnSpaceRouteDataChangedEvent(GameEvent gameEvent)
        {
            Initialise(_currentPlanet);
        }

        private void OnDisable()
        {
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }

        private void Start()
        {
            _missionSummaryPrototype.gameObject.SetActive(false);
            _dragAndDropPlaceholder.gameObject.SetActive(false);
            _titleBar.Initialise(OnCloseButton);
        }

        private void Update()
        {
            // The planning screen also closes on Escape; skipping here while it is open keeps one
            // key release from closing both screens.
            if (!_isTradeRouteEditionInProgress)
            {
                if (Keyboard.current[Key.Escape].wasReleasedThisFrame)
                {
                    OnCloseButton();
                }
            }
        }

        private void OnCloseButton()
        {
            Destroy(gameObject);
        }

        public void Initialise(Planet currentPlanet)
        {
            int missionCount = 0;
            _currentPlanet = currentPlanet;
            // Rows are filled in queue order. With five existing rows and a queue of three, rows 0
            // to 2 are refreshed and shown and rows 3 and 4 are hidden; a new row is created only
            // when the queue is longer than the row list.
            List<SpaceRouteData> missionQueue = _currentPlanet.GetMissionQueue();

            foreach (SpaceRouteData spaceRouteData in missionQueue)
            {
                if (_missionSummaryLayouts.Count < missionCount + 1)
                {
                    MissionSummaryLayout missionSummaryLayout = Instantiate(_missionSummaryPrototype, _missionPanel);
                    missionSummaryLayout.InitialiseDependencies(_gameManager, _resourceManager, _eventManager,
                        _localisationManager,
                        _ingameUiLayout);
                    _missionSummaryLayouts.Add(missionSummaryLayout);
                }

                _missionSummaryLayouts[missionCount].Initialise(spaceRouteData, this);
                _missionSummaryLayouts[missionCount].gameObject.SetActive(true);
                missionCount++;
            }

            while (missionCount < _missionSummaryLayouts.Count)
            {
                _missionSummaryLayouts[missionCount].gameObject.SetActive(false);
                missionCount++;
            }
        }

        public void CancelSpaceRoute(MissionSummaryLayout missionSummaryLayout, SpaceRouteData spaceRouteData)
        {
            // The planet cancels the route, then the row is removed from the list and destroyed.
            _currentPlanet.CancelSpaceRoute(spaceRouteData);
            _missionSummaryLayouts.Remove(missionSummaryLayout);
            Destroy(missionSummaryLayout.gameObject);
        }

        private void ShowDragAndDropPlaceHolder()
        {
            _dragAndDropPlaceholder.gameObject.SetActive(true);
        }

        private void HideDragAndDropPlaceHolder()
        {
            _dragAndDropPlaceholder.gameObject.SetActive(false);
            // Parking the hidden placeholder last leaves the rows at the sibling indices DropItem
            // just gave them.
            _dragAndDropPlaceholder.SetAsLastSibling();
        }

        public void DragAtAnchoredPosition(Vector3 anchoredPosition)
        {
            int placeHolderIndex = 0;
            // The placeholder is moved last first so its old slot does not shift the rows' sibling
            // indices while they are measured.
            _dragAndDropPlaceholder.SetAsLastSibling();

            for (var missionIndex = 0; missionIndex < _missionSummaryLayouts.Count; missionIndex++)
            {
                MissionSummaryLayout missionSummaryLayout = _missionSummaryLayouts[missionIndex];
                var missionSummaryTransform = missionSummaryLayout.transform as RectTransform;

                // A higher anchored y is higher on screen, so the placeholder goes just after the
                // highest sibling index among the rows above the pointer. Rows at siblings 0, 1
                // and 2 with y -10, -60 and -110 and a pointer at -70 give index 2.
                if (missionSummaryTransform.anchoredPosition.y > anchoredPosition.y &&
                    missionSummaryTransform.GetSiblingIndex() + 1 > placeHolderIndex)
                {
                    placeHolderIndex = missionSummaryTransform.GetSiblingIndex() + 1;
                }
            }

            _dragAndDropPlaceholder.SetSiblingIndex(placeHolderIndex);

            foreach (SpaceRouteData spaceRouteData in _currentPlanet.GetMissionQueue())
            {
                // Every queued mission is marked as edited while the drag lasts; DropItem clears
                // the flag.
                spaceRouteData._isEdited = true;
            }
        }

        public void DragItem(MissionSummaryLayout missionSummaryLayout)
        {
            // ignoreLayout stops the layout group from positioning the dragged row. The
            // placeholder takes the row's old slot, and moving the row last draws it above the
            // others.
            LayoutElement layoutElement = missionSummaryLayout.gameObject.AddComponent<LayoutElement>();
            _dragAndDropPlaceholder.SetSiblingIndex(missionSummaryLayout.transform.GetSiblingIndex());
            missionSummaryLayout.transform.SetAsLastSibling();
            layoutElement.ignoreLayout = true;

            ShowDragAndDropPlaceHolder();
        }

        public void DropItem(MissionSummaryLayout item, Vector3 newAnchoredPosition)
        {
            var items = new List<MissionSummaryLayout>(_missionSummaryLayouts);
            var oldIndex = -1;
            var newIndex = -1;

            // The list is rebuilt from a copy: the dragged row goes before the first other row
            // whose y is at or below the drop point, or at the end if there is none. Rows A, B and
            // C at y 0, -50 and -100, with A dropped at -70, give B, A, C, with oldIndex 0 and
            // newIndex 1.
            _missionSummaryLayouts.Clear();

            for (var currentIndex = 0; currentIndex < items.Count; currentIndex++)
            {
                MissionSummaryLayout missionSummaryLayout = items[currentIndex];

                if (missionSummaryLayout != item)
                {
                    var missionSummaryTransform = missionSummaryLayout.transform as RectTransform;

                    if (newAnchoredPosition.y >= missionSummaryTransform.anchoredPosition.y &&
                        !_missionSummaryLayouts.Contains(item))
                    {
                        newIndex = _missionSummaryLayouts.Count;
                        _missionSummaryLayouts.Add(item);
                    }

                    _missionSummaryLayouts.Add(missionSummaryLayout);
                }
                else
                {
                    oldIndex = currentIndex;
                }
            }

            if (!_missionSummaryLayouts.Contains(item))
            {
                newIndex = _missionSummaryLayouts.Count;
                _missionSummaryLayouts.Add(item);
            }

            // Sibling order is set to match the new list so the layout group shows the new order.
            for (var i = 0; i < _missionSummaryLayouts.Count; i++)
            {
                MissionSummaryLayout missionSummaryLayout = _missionSummaryLayouts[i];
                missionSummaryLayout.transform.SetSiblingIndex(i);
            }

            HideDragAndDropPlaceHolder();
            // The planet receives the same old and new indices as the row list.
            _currentPlanet.UpdateMissionOrder(oldIndex, newIndex);

            foreach (SpaceRouteData spaceRouteData in _currentPlanet.GetMissionQueue())
            {
                spaceRouteData._isEdited = false;
            }
        }
    }
}
