/*
 * Lists a summary for each trade route in play: each spaceship's route, the route each launch pad
 * is processing, and each planet's queued missions, in that order. Summary layouts are pooled,
 * starting with the prototype itself, reused by index on each Initialise and hidden when there are
 * fewer routes than layouts. Pressing Escape or the title bar's close button destroys the whole
 * overview object.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ixmezo.Ui
{
    public class TradeRouteOverviewLayout : MonoBehaviour
    {
        [SerializeField] private TitleBarLayout _titleBar;
        [SerializeField] private RectTransform _routesPanel;
        [SerializeField] private OverviewMissionSummaryLayout _overviewMissionSummaryPrototype;

        /// <summary>
        /// Pool of summary layouts; Start adds the prototype as its first entry, so the prototype
        /// itself shows the first route.
        /// </summary>
        private readonly List<OverviewMissionSummaryLayout> _overviewMissionSummaryLayouts = new List<OverviewMissionSummaryLayout>();
        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;
        private LocalisationManager _localisationManager;
        private IngameUiLayout _ingameUiLayout; 
        
        public void InitialiseDependencies(GameManager gameManager,ResourceManager resourceManager, EventManager eventManager, LocalisationManager localisationManager, IngameUiLayout ingameUiLayout)
        {
            (_gameManager, _resourceManager,_eventManager, _localisationManager, _ingameUiLayout) =
                (gameManager, resourceManager,eventManager, localisationManager, ingameUiLayout);
            _titleBar.Initialise(OnCloseButton);
        }

        private void Start()
        {
           // The prototype stays hidden until a route is assigned to it.
           _overviewMissionSummaryPrototype.gameObject.SetActive(false);
            _overviewMissionSummaryLayouts.Add(_overviewMissionSummaryPrototype);
        }

        /// <summary>
        /// Refreshes the list from current game state; the shared counter gives each route the next
        /// pool slot.
        /// </summary>
        public void Initialise()
        {
            var missionLayoutIndex = 0;
            var spaceships = _gameManager.GetSpaceships();
            foreach (var spaceship in spaceships)
            {
                InitialiseMissionLayout(ref missionLayoutIndex, spaceship.GetSpaceRoute());
            }
            
            foreach (var planet in _gameManager.GetSolarSystem().GetPlanets())
            {
                foreach (var building in planet.GetBuildings())
                {
                    if (building.GetBuildingType() == BuildingType.LAUNCH_PAD)
                    {
                        var processedMission = building.GetComponent<MissionLauncherComponent>().GetProcessedSpaceRoute();
                        // A null processed route adds no summary.
                        if (processedMission != null)
                        {
                            InitialiseMissionLayout(ref missionLayoutIndex, processedMission);
                        }
                    }
                }

                var missionQueueData = planet.GetMissionQueue();
                foreach (var data in missionQueueData)
                {
                    InitialiseMissionLayout(ref missionLayoutIndex, data);
                }
            }

            // Layouts beyond the last used slot are hidden, not destroyed, so the next call can
            // reuse them.
            for(var index = missionLayoutIndex; index <_overviewMissionSummaryLayouts.Count; index++)
            {
                _overviewMissionSummaryLayouts[index].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Grows the pool by one instance when the slot does not exist yet, then fills and shows
        /// it. For example, with three pooled layouts and five routes, slots 3 and 4 are created; a
        /// later call with two routes hides slots 2 to 4.
        /// </summary>
        private void InitialiseMissionLayout(ref int missionLayoutIndex, SpaceRouteData spaceRouteData)
        {
            if (_overviewMissionSummaryLayouts.Count < missionLayoutIndex + 1)
            {
                var instance = Instantiate(_overviewMissionSummaryPrototype, _routesPanel);
                instance.InitialiseDependencies(_gameManager,_resourceManager,_eventManager,_localisationManager, _ingameUiLayout);
                _overviewMissionSummaryLayouts.Add(instance);
            }

            _overviewMissionSummaryLayouts[missionLayoutIndex].Initialise(spaceRouteData);
            _overviewMissionSummaryLayouts[missionLayoutIndex].gameObject.SetActive(true);
            missionLayoutIndex++;
        }
        
        private void Update()
        {
            // Escape closes the overview on key release, the same way as the close button.
            if (Keyboard.current[Key.Escape].wasReleasedThisFrame)
            {
                OnCloseButton();
            }
        }
        
        private void OnCloseButton()
        {
            Destroy(gameObject);
        }
    }
}
