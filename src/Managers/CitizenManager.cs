/*
 * Spawns short-lived walking citizens for a planet's population and runs their walks, hands out
 * transporter objects, and computes and caches road paths. Update picks at most one resident per
 * frame while walkers are fewer than both the population and the allowed move token count, then
 * starts MoveCitizen. MoveCitizen creates a pooled CitizenComponent, waits in a first-come queue
 * for a move token, fetches a path through RequestPathCoroutine and destroys the walker on arrival
 * or when it is culled. Paths are cached per origin and destination node, and the cache is emptied
 * whenever a building is built or destroyed. Road creation for unconnected paths goes through one
 * shared coroutine slot, one request at a time. InitialiseDependencies must run before Update or
 * any path request.
 */
using System.Collections;
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Managers
{
    public class CitizenManager
    {
        /// <summary>
        /// Maps each resident's data to its live walker. An entry exists only between CreateCitizen
        /// and ReturnCitizen, and the entry count is what Update compares against the desired
        /// walker count. Transporters are never stored here.
        /// </summary>
        private readonly Dictionary<CitizenData, CitizenComponent> _citizenPool = new();

        /// <summary>
        /// Walkers currently holding a move token. The set's size is compared with
        /// GetAllowedMoveTokenCount to decide whether another token can be granted.
        /// </summary>
        private readonly HashSet<CitizenComponent> _movingCitizen = new();
        /// <summary>
        /// This set and the list below hold the same waiting walkers. The set gives quick
        /// membership checks so that a walker is queued only once, and the list keeps arrival order
        /// so that tokens go first come, first served.
        /// </summary>
        private readonly HashSet<CitizenComponent> _moveTokenRequests = new();
        /// <summary>
        /// Index 0 is the only walker that RequestMoveToken can grant a token to.
        /// </summary>
        private readonly List<CitizenComponent> _orderedMoveTokenRequests = new();
        
        /// <summary>
        /// Path cache keyed by origin node, then destination node. A path stored as A to B also
        /// serves a request from B to A by reversing a copy, but only when B has no row of its own.
        /// </summary>
        private readonly Dictionary<RoadNode, Dictionary<RoadNode, Planet.PathInfo>> _pathCache = new ();

        /// <summary>
        /// Owners with a RequestPath call still in progress. Because this is a set, an owner counts
        /// once however many requests it has pending.
        /// </summary>
        private readonly HashSet<CitizenComponent> _requestedPaths = new();
        /// <summary>
        /// Long-range transporters, the only ones counted by GetTransportedResourceCount.
        /// </summary>
        private readonly List<TransporterComponent> _transporters = new();
        /// <summary>
        /// Local transporters, kept apart from the long-range list so that each kind is released
        /// from its own list.
        /// </summary>
        private readonly List<TransporterComponent> _localTransporters = new();

        private GameManager _gameManager;
        private EventManager _eventManager;
        private ResourceManager _resourceManager;
        private SaveManager _saveManager;
        private PlanetVisibilityManager _planetVisibilityManager;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private Transform _citizensRoot;
        private Planet _planet;
        /// <summary>
        /// Single slot for the road-creation coroutine in progress. While it is non-null,
        /// RequestPathCoroutine skips all connection building. Each completion callback resets it
        /// to null so the next step can claim it.
        /// </summary>
        private IEnumerator _createConnexionCoroutine;

        /// <summary>
        /// Stores the managers and planet and creates a Citizens transform under the planet to
        /// parent every walker and transporter. It also subscribes to the building events that
        /// clear the path cache. It must be called before Update, and Destroy undoes the
        /// subscriptions.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, EventManager eventManager, ResourceManager resourceManager, SaveManager saveManager, PlanetVisibilityManager planetVisibilityManager, PopulationManager populationManager, Planet planet)
        {
            _gameManager = gameManager;
            _eventManager = eventManager;
            _resourceManager = resourceManager;
            _saveManager = saveManager;
            _planetVisibilityManager = planetVisibilityManager;
            _planet = planet;
            _citizensRoot = new GameObject("Citizens").transform;
            _citizensRoot.SetParent(planet.transform, false);

            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<BuildingBuiltEvent>(OnBuildingBuiltEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<BuildingDestroyedEvent>(OnBuildingDestroyedEvent);
        }

        /// <summary>
        /// Releases the event subscriptions. The null check lets this run even when
        /// InitialiseDependencies never ran. Walkers and transporters that were already spawned are
        /// left in place.
        /// </summary>
        public void Destroy()
        {
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }

        /// <summary>
        /// Instantiates a walker for one resident, wires it to this planet and keeps its state
        /// machine disabled, since MoveCitizen moves it directly. Dictionary.Add throws if the
        /// resident already has a walker, and Update avoids that by checking ContainsKey first. The
        /// occlusion component is registered with the visibility manager as a moving object.
        /// </summary>
        private CitizenComponent CreateCitizen(CitizenData citizenData)
        {
            var citizenComponent = Object.Instantiate(_resourceManager._citizenComponentPrefab, _citizensRoot);
            citizenComponent.InitialiseDependencies(_gameManager, _eventManager, _resourceManager, _saveManager);
            citizenComponent.SetCurrentPlanet(_planet);
            citizenComponent.SetCitizenData(citizenData);
            citizenComponent.DisableStateMachine();
            _citizenPool.Add(citizenData, citizenComponent);
            _planetVisibilityManager.AddMovingObject(citizenComponent.GetComponent<OcclusionComponent>());
            return citizenComponent;
        }

        /// <summary>
        /// Reverses CreateCitizen. It unregisters occlusion, frees the pool slot so the resident
        /// can be picked again, deselects the walker if it was the selected citizen, then destroys
        /// the object. Unity defers destruction to the end of the frame. Afterwards the component
        /// compares equal to null, which is how MoveCitizen detects that its walker was removed.
        /// </summary>
        private void ReturnCitizen(CitizenComponent citizenComponent)
        {
            _planetVisibilityManager.RemoveMovingObject(citizenComponent.GetComponent<OcclusionComponent>());
            _citizenPool.Remove(citizenComponent.GetCitizenData());
            if (_gameManager.GetSelectedCitizen() == citizenComponent)
            {
                _eventManager.TriggerEvent(new CitizenSelectionEvent(citizenComponent, SelectionStatusType.DESELECTED));
            }

            Object.Destroy(citizenComponent.gameObject);
        }

        /// <summary>
        /// Grants a token only to the walker at the head of the queue, and only while fewer walkers
        /// are moving than GetAllowedMoveTokenCount. Any other caller is queued once and gets
        /// false, and a head walker refused for lack of tokens stays at the head. For example, with
        /// 2 tokens, 2 walkers moving, and A then B queued, both A and B get false until a walker
        /// returns its token. A's next call then succeeds and B becomes the head. The caller must
        /// not already hold a token.
        /// </summary>
        public bool RequestMoveToken(CitizenComponent citizenComponent)
        {
            bool hasMoveToken = false;
            Assert.IsFalse(_movingCitizen.Contains(citizenComponent));
            if (_orderedMoveTokenRequests.Count > 0 && _orderedMoveTokenRequests[0] == citizenComponent)
            {
                if (_movingCitizen.Count < _gameManager.GetAllowedMoveTokenCount())
                {
                    _orderedMoveTokenRequests.RemoveAt(0);
                    _moveTokenRequests.Remove(citizenComponent);
                    hasMoveToken = true;
                    _movingCitizen.Add(citizenComponent);
                }
            }
            else
            {
                if (!_moveTokenRequests.Contains(citizenComponent))
                {
                    _orderedMoveTokenRequests.Add(citizenComponent);
                    _moveTokenRequests.Add(citizenComponent);
                }
            }

            return hasMoveToken;
        }

        /// <summary>
        /// Releases the token if it is held and drops the walker from the waiting queue if it is
        /// still there. It can therefore be called for a walker in any state, including one that
        /// never requested a token.
        /// </summary>
        public void ReturnMoveToken(CitizenComponent citizenComponent)
        {
            if (_movingCitizen.Contains(citizenComponent))
            {
                _movingCitizen.Remove(citizenComponent);
            }

            if (_moveTokenRequests.Contains(citizenComponent))
            {
                _orderedMoveTokenRequests.Remove(citizenComponent);
                _moveTokenRequests.Remove(citizenComponent);
            }
        }

        /// <summary>
        /// Clearing the cache on both build and destroy means that every later request recomputes
        /// its path against the current road graph.
        /// </summary>
        private void OnBuildingDestroyedEvent(GameEvent gameEvent)
        {
            _pathCache.Clear();
        }

        private void OnBuildingBuiltEvent(GameEvent gameEvent)
        {
            _pathCache.Clear();
        }

        /// <summary>
        /// Spawns at most one walker per frame while the game is not paused. The target is the
        /// smaller of the population and the allowed move tokens: for example, 40 residents and 10
        /// tokens gives 10 walkers. One random resident is tried per frame. Transporters, residents
        /// already walking and residents without a house are skipped for this frame rather than
        /// retried.
        /// </summary>
        public void Update()
        {
            if (Time.timeScale > 0)
            {
                int desiredCitizenCount = Mathf.Min(_planet.GetPopulationManager().GetPopulationCount(), _gameManager.GetAllowedMoveTokenCount());
                if (_citizenPool.Count < desiredCitizenCount)
                {
                    var citizens = _planet.GetPopulationManager().GetPopulation();
                    if (citizens.Count > 0)
                    {
                        CitizenData newCitizenData = citizens[Random.Range(0, citizens.Count)];
                        if (!newCitizenData._isTransporter && !_citizenPool.ContainsKey(newCitizenData))
                        {
                            if (newCitizenData._houseBuilding != null)
                            {
                                // A resident with no known position is placed at its job if it has
                                // one, otherwise at a random location of its house.
                                if (newCitizenData._currentLocation == null)
                                {
                                    if (newCitizenData._jobBuilding != null)
                                    {
                                        newCitizenData._currentLocation = new CitizenLocation { _locationType = CitizenLocationType.JOB, _localPosition = _planet.transform.InverseTransformPoint(newCitizenData._jobBuilding.transform.position) };
                                    }
                                    else
                                    {
                                        var locations = newCitizenData._houseBuilding.GetCitizenLocations();
                                        newCitizenData._currentLocation = locations[Random.Range(0, locations.Count)];    
                                    }
                                }

                                // A walker is spawned only when its starting point is visible.
                                if (_planetVisibilityManager.IsVisible(newCitizenData._currentLocation._localPosition))
                                {
                                    // The destination is drawn from the house's locations plus the
                                    // job, so with 3 house locations and a job, each has a
                                    // one-in-four chance. A pick within
                                    // DESTINATION_REACHED_THRESHOLD of the current location
                                    // cancels the walk for this frame.
                                    var destinationLocations = newCitizenData._houseBuilding.GetCitizenLocations();
                                    if (newCitizenData._jobBuilding != null)
                                    {
                                        destinationLocations.Add(new CitizenLocation { _locationType = CitizenLocationType.JOB, _localPosition = _planet.transform.InverseTransformPoint(newCitizenData._jobBuilding.transform.position) });
                                    }
                                    CitizenLocation destinationLocation = destinationLocations[Random.Range(0, destinationLocations.Count)];
                                    if (Vector3.Distance(destinationLocation._localPosition, newCitizenData._currentLocation._localPosition) > Config.DESTINATION_REACHED_THRESHOLD )
                                    {
                                        // The coroutine is hosted on the planet. StartCoroutine
                                        // runs MoveCitizen up to its first yield before returning,
                                        // so CreateCitizen has already added the walker to the
                                        // pool by the next Update check.
                                        _planet.StartCoroutine(MoveCitizen(newCitizenData, newCitizenData._currentLocation, destinationLocation));
                                    }                                        
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one walk for a resident. It creates the walker at the resident's current location,
        /// waits one frame at a time for a move token, snaps the walker to the nearest road node,
        /// fetches a path and steps along it until it reaches the destination node or gets culled.
        /// _currentLocation is updated only on arrival, so a walk cut short by culling starts again
        /// from the old origin next time. If the walker still exists at the end, its token is
        /// returned and it is destroyed.
        /// </summary>
        private IEnumerator MoveCitizen(CitizenData citizenData, CitizenLocation originLocation, CitizenLocation destinationLocation)
        {
            var citizenComponent = CreateCitizen(citizenData);
            citizenComponent.transform.localPosition = citizenData._currentLocation._localPosition;
            while (!RequestMoveToken(citizenComponent))
            {
                yield return null;
                // The walker may have been removed while waiting, for example when its resident
                // became a transporter.
                if (citizenComponent == null)
                {
                    yield break;
                }
            }

            // _destination is set only once a token is granted, before any path work.
            citizenData._destination = destinationLocation;

            RoadGraph roadNodeGraph = _planet.GetNavigationGraph();
            Transform planetTransform = _planet.transform;
            // Both ends are snapped to road nodes. When they fall on the same node, no path is
            // requested, currentRequestedPath stays null and the walker is removed without moving.
            RoadNode destinationNode = PathUtilities.GetClosestNodeGridBased(destinationLocation._localPosition, roadNodeGraph);
            RoadNode originNode = PathUtilities.GetClosestNodeGridBased(originLocation._localPosition, roadNodeGraph);
            Planet.PathInfo currentRequestedPath = null;
            if (citizenComponent != null)
            {
                citizenComponent.transform.position = planetTransform.TransformPoint(originNode._localPosition);
            }

            if (originNode != destinationNode)
            {
                // The coroutine is called directly rather than through RequestPath, so walker
                // paths are not counted in _requestedPaths.
                yield return RequestPathCoroutine(_planet, originNode, destinationNode, false, (requestedPath =>
                {
                    currentRequestedPath = requestedPath;
                }));
            }

            if (currentRequestedPath != null && currentRequestedPath.path.Count > 0)
            {
                float citizenSpeed = GameplayConfig.CITIZEN_SPEED;
                int roadNodePathIndex = 0;
                if (citizenComponent != null)
                {
                    citizenComponent.ShowRenderer();
                    citizenComponent.PlayWalkAnimation();
                }

                // Each iteration moves at most one step and then yields one frame. Leaving the
                // visible area ends the walk early.
                while (citizenComponent != null && !citizenComponent.IsCulled())
                {
                    Vector3 citizenLocalPosition = planetTransform.InverseTransformPoint(citizenComponent.transform.position);
                    if (Vector3.Distance(destinationNode._localPosition, citizenLocalPosition) > Config.DESTINATION_REACHED_THRESHOLD)
                    {
                        if (currentRequestedPath != null && currentRequestedPath.path.Count > 0)
                        {
                            RoadNode nextWaypoint = currentRequestedPath.path[roadNodePathIndex];
                            // Reaching a waypoint only advances the index, and movement toward the
                            // next waypoint starts on the following frame. The assert requires the
                            // destination threshold to be met before the index passes the last
                            // node.
                            if (Vector3.Distance(nextWaypoint._localPosition, citizenLocalPosition) <= Config.WAYPOINT_REACHED_THRESHOLD)
                            {
                                roadNodePathIndex++;
                                Assert.IsTrue(roadNodePathIndex < currentRequestedPath.path.Count);
                            }
                            else
                            {
                                CitizenMoveToState.MoveTo(citizenComponent, nextWaypoint._localPosition, _planet, citizenSpeed);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Citizen is moving without path");
                            CitizenMoveToState.MoveTo(citizenComponent, destinationNode._localPosition, _planet, citizenSpeed);
                        }

                        yield return null;
                    }
                    else
                    {
                        citizenData._currentLocation = destinationLocation;
                        break;
                    }
                }
            }

            // PlayIdleAnimation can still run after ReturnCitizen because Object.Destroy takes
            // effect only at the end of the frame.
            if (citizenComponent != null)
            {
                ReturnMoveToken(citizenComponent);
                ReturnCitizen(citizenComponent);
                citizenComponent.PlayIdleAnimation();
            }
        }

        /// <summary>
        /// Turns a resident into a long-range transporter. Any walker the resident has is removed
        /// first, which makes its MoveCitizen coroutine stop at its next null check. The new object
        /// is a fresh instance with a TransporterComponent added. It is never placed in
        /// _citizenPool, so Update's count ignores it, and it stays registered until
        /// ReturnTransporter.
        /// </summary>
        public TransporterComponent CreateTransporter(CitizenData worker)
        {
            if (_citizenPool.TryGetValue(worker, out var citizenComponent))
            {
                ReturnMoveToken(citizenComponent);
                ReturnCitizen(citizenComponent);
            }

            var citizenObject = Object.Instantiate(_resourceManager._citizenComponentPrefab, _citizensRoot);
            var transporterComponent = citizenObject.gameObject.AddComponent<TransporterComponent>();
            citizenObject.InitialiseDependencies(_gameManager, _eventManager, _resourceManager, _saveManager);
            citizenObject.SetCurrentPlanet(_planet);
            citizenObject.SetCitizenData(worker);
            citizenObject.SelectTransporterRender();
            _transporters.Add(transporterComponent);
            _planetVisibilityManager.AddMovingObject(citizenObject.GetComponent<OcclusionComponent>());
            return transporterComponent;
        }

        /// <summary>
        /// Works like CreateTransporter, except for the render and that the object goes to
        /// _localTransporters. It must therefore be released with ReturnLocalTransporter or
        /// ReturnUndefinedTransporter.
        /// </summary>
        public TransporterComponent CreateLocalTransporter(CitizenData worker)
        {
            if (_citizenPool.TryGetValue(worker, out var citizenComponent))
            {
                ReturnMoveToken(citizenComponent);
                ReturnCitizen(citizenComponent);
            }

            var citizenObject = Object.Instantiate(_resourceManager._citizenComponentPrefab, _citizensRoot);
            var transporterComponent = citizenObject.gameObject.AddComponent<TransporterComponent>();
            citizenObject.InitialiseDependencies(_gameManager, _eventManager, _resourceManager, _saveManager);
            citizenObject.SetCurrentPlanet(_planet);
            citizenObject.SetCitizenData(worker);
            citizenObject.SelectLocalTransporterRender();
            _localTransporters.Add(transporterComponent);
            _planetVisibilityManager.AddMovingObject(citizenObject.GetComponent<OcclusionComponent>());
            return transporterComponent;
        }

        public void ReturnLocalTransporter(TransporterComponent transporterComponent)
        {
            _planetVisibilityManager.RemoveMovingObject(transporterComponent.GetComponent<OcclusionComponent>());
            _localTransporters.Remove(transporterComponent);
            Object.Destroy(transporterComponent.gameObject);
        }

        public void ReturnTransporter(TransporterComponent transporterComponent)
        {
            _planetVisibilityManager.RemoveMovingObject(transporterComponent.GetComponent<OcclusionComponent>());
            _transporters.Remove(transporterComponent);
            Object.Destroy(transporterComponent.gameObject);
        }

        /// <summary>
        /// Anything not in _transporters is handled as local, including a component that is in
        /// neither list.
        /// </summary>
        public void ReturnUndefinedTransporter(TransporterComponent transporterComponent)
        {
            if (_transporters.Contains(transporterComponent))
            {
                ReturnTransporter(transporterComponent);
            }
            else
            {
                ReturnLocalTransporter(transporterComponent);
            }
        }

        /// <summary>
        /// Marks the owner busy until the callback has run, then forwards the path and clears the
        /// mark. Origin and destination must differ, as RequestPathCoroutine asserts.
        /// </summary>
        public void RequestPath(CitizenComponent owner, RoadNode originNode, RoadNode destinationNode, bool isTransporter, System.Action<Planet.PathInfo> onPathComputed)
        {
            _requestedPaths.Add(owner);
            _planet.StartCoroutine(RequestPathCoroutine(_planet, originNode, destinationNode, isTransporter, pathInfo =>
            {
                onPathComputed.Invoke(pathInfo);
                _requestedPaths.Remove(owner);
            }));
        }

        /// <summary>
        /// The pending count comes only from RequestPath owners. Rounding applies between the
        /// examples, so 3 pending gives 333.
        /// </summary>
        public int GetAvailableComputationTokenCount()
        {
            int count = _requestedPaths.Count;
            // Returns 1000 divided by the pending count, or the count itself once it is larger.
            // For example, 10 pending gives 100 and 50 pending gives 50. With 0 pending, it
            // returns 1000.
            return Mathf.Max(count, Mathf.RoundToInt(1000f / Mathf.Max(count, 1)));
        }

        /// <summary>
        /// Resolves a path from the origin node to the destination node, then may build roads. A
        /// forward cache hit returns the cached object itself with its requestCount bumped. A
        /// reverse hit returns a reversed copy carrying the bumped count. A miss waits a frame,
        /// computes the path and stores it with requestCount 1, replacing any earlier entry. An
        /// empty path, or a short transporter trip, triggers road connections through
        /// _createConnexionCoroutine. The callback runs once, at the end.
        /// </summary>
        private IEnumerator RequestPathCoroutine(Planet planet, RoadNode originNode, RoadNode destinationNode, bool isTransporter, System.Action<Planet.PathInfo> onPathComputed)
        {
            Assert.AreNotEqual(originNode, destinationNode);
            Planet.PathInfo pathInfo = null;
            if (_pathCache.ContainsKey(originNode))
            {
                if (_pathCache[originNode].TryGetValue(destinationNode, out pathInfo))
                {
                    pathInfo.requestCount++;
                }
            }
            else if (_pathCache.ContainsKey(destinationNode))
            {
                if (_pathCache[destinationNode].TryGetValue(originNode, out pathInfo))
                {
                    pathInfo.requestCount++;
                    pathInfo = new Planet.PathInfo { requestCount = pathInfo.requestCount, path = new List<RoadNode>(pathInfo.path) };
                    pathInfo.path.Reverse();
                }
            }

            if(pathInfo == null)
            {
                yield return null;
                yield return PathUtilities.GetRoadNodePathCoroutine(planet, originNode, destinationNode, (result) => { pathInfo = result; });
                pathInfo.requestCount = 1;
                if (!_pathCache.ContainsKey(originNode))
                {
                    _pathCache.Add(originNode, new Dictionary<RoadNode, Planet.PathInfo>());
                }

                if (_pathCache[originNode].ContainsKey(destinationNode))
                {
                    _pathCache[originNode].Remove(destinationNode);
                }
                _pathCache[originNode].Add(destinationNode, pathInfo);
            }

            // Only one connection build runs at a time across all requests. A request that finds
            // the slot taken returns its path untouched, even if it is empty.
            if (_createConnexionCoroutine == null)
            {
                // An empty path is replaced by a route through city centers. The legs are origin
                // to its nearest center, then center to center, then the destination-side leg
                // reversed, each appended in order. A leg whose two ends coincide is skipped.
                if (pathInfo.path.Count == 0)
                {
                    // We need to create a path
                    BuildingComponent originCityCenter = MiscUtilities.GetNearestBuilding(originNode._localPosition, planet.GetCityCenters());
                    if (originCityCenter != null)
                    {
                        RoadNode originCityCenterNode = PathUtilities.GetClosestNodeGridBased(originCityCenter.transform.localPosition, planet.GetNavigationGraph());
                        if (originNode != originCityCenterNode)
                        {
                            Planet.PathInfo pathToOriginCityCenter = null;
                            Assert.IsNull(_createConnexionCoroutine);
                            // Each leg claims the slot and waits on the coroutine, and the
                            // completion callback frees the slot so that the next Assert.IsNull
                            // holds.
                            _createConnexionCoroutine = PathUtilities.GetPathOrCreateConnexionCoroutine(planet, planet.GetNavigationGraph(), originNode,
                                originCityCenterNode, planet._radius, Config.NEW_ROAD_DISTANCE_MULTIPLIER_MALUS, (computedPath) =>
                                {
                                    pathToOriginCityCenter = computedPath;
                                    _createConnexionCoroutine = null;
                                }
                            );
                            yield return _createConnexionCoroutine;
                            pathInfo.path.AddRange(pathToOriginCityCenter.path);
                        }

                        BuildingComponent destinationCityCenter = MiscUtilities.GetNearestBuilding(destinationNode._localPosition, planet.GetCityCenters());
                        RoadNode destinationCityCenterNode = PathUtilities.GetClosestNodeGridBased(destinationCityCenter.transform.localPosition, planet.GetNavigationGraph());
                        if (originCityCenter != destinationCityCenter)
                        {
                            Assert.IsNull(_createConnexionCoroutine);
                            Planet.PathInfo pathBetweenCityCenters = null;
                            _createConnexionCoroutine = PathUtilities.GetPathOrCreateConnexionCoroutine(planet, planet.GetNavigationGraph(), originCityCenterNode,
                                destinationCityCenterNode, planet._radius, Config.NEW_ROAD_DISTANCE_MULTIPLIER_MALUS, (computedPath) =>
                                {
                                    pathBetweenCityCenters = computedPath;
                                    _createConnexionCoroutine = null;
                                }
                            );
                            yield return _createConnexionCoroutine;
                            pathInfo.path.AddRange(pathBetweenCityCenters.path);
                        }

                        if (destinationNode != destinationCityCenterNode)
                        {
                            Assert.IsNull(_createConnexionCoroutine);
                            Planet.PathInfo pathFromDestinationCityCenters = null;
                            _createConnexionCoroutine = PathUtilities.GetPathOrCreateConnexionCoroutine(planet, planet.GetNavigationGraph(), destinationNode,
                                destinationCityCenterNode, planet._radius, Config.NEW_ROAD_DISTANCE_MULTIPLIER_MALUS, (computedPath) =>
                                {
                                    pathFromDestinationCityCenters = computedPath;
                                    _createConnexionCoroutine = null;
                                }
                            );
                            yield return _createConnexionCoroutine;
                            // This leg is computed from the destination toward its center, so it
                            // is reversed to run from the center to the destination.
                            pathFromDestinationCityCenters.path.Reverse();
                            pathInfo.path.AddRange(pathFromDestinationCityCenters.path);
                        }
                    }

                    // A route assembled this way gets a count of 0, whatever count the cache
                    // lookup set.
                    pathInfo.requestCount = 0;
                }

                // A short transporter trip, under MAX_PATH_SIZE_THAT_TRIGGERS_NEW_ROAD_CREATION
                // and with neither end on its city center's node, discards the found path. It uses
                // a direct path or new connection between the two nodes instead. On a forward
                // cache hit or a miss, pathInfo is the cached object, so later lookups get the new
                // list.
                if (isTransporter && Vector3.Distance(originNode._localPosition, destinationNode._localPosition) < Config.MAX_PATH_SIZE_THAT_TRIGGERS_NEW_ROAD_CREATION)
                {
                    BuildingComponent destinationCityCenter = MiscUtilities.GetNearestBuilding(destinationNode._localPosition, planet.GetCityCenters());
                    if (destinationCityCenter != null)
                    {
                        RoadNode destinationCityCenterNode = PathUtilities.GetClosestNodeGridBased(destinationCityCenter.transform.localPosition, planet.GetNavigationGraph());
                        if (destinationNode != destinationCityCenterNode)
                        {
                            BuildingComponent originCityCenter = MiscUtilities.GetNearestBuilding(originNode._localPosition, planet.GetCityCenters());
                            RoadNode originCityCenterNode = PathUtilities.GetClosestNodeGridBased(originCityCenter.transform.localPosition, planet.GetNavigationGraph());
                            if (originNode != originCityCenterNode)
                            {
                                pathInfo.path = new List<RoadNode>();

                                Assert.IsNull(_createConnexionCoroutine);
                                Planet.PathInfo directPathForTransporter = null;

                                _createConnexionCoroutine = PathUtilities.GetPathOrCreateConnexionCoroutine(planet, planet.GetNavigationGraph(), originNode,
                                    destinationNode, planet._radius, Config.NEW_ROAD_DISTANCE_MULTIPLIER_MALUS, (computedPath) =>
                                    {
                                        directPathForTransporter = computedPath;
                                        _createConnexionCoroutine = null;
                                    }
                                );
                                yield return _createConnexionCoroutine;
                                pathInfo.path.AddRange(directPathForTransporter.path);
                            }
                        }
                    }
                }
            }
            onPathComputed.Invoke(pathInfo);
        }

        /// <summary>
        /// Sums one resource across long-range transporters only. Transporters without storage, and
        /// storages lacking the type, add nothing, so the result is 0 when there are no
        /// transporters.
        /// </summary>
        public int GetTransportedResourceCount(ResourceType resourceType)
        {
            int result = 0;
            foreach (TransporterComponent transporterComponent in _transporters)
            {
                StorageProxyComponent storageProxyComponent = transporterComponent.GetStorage();
                if (storageProxyComponent != null)
                {
                    Dictionary<ResourceType, int> transportedResource = storageProxyComponent.GetStoredResources();
                    if (transportedResource.ContainsKey(resourceType))
                    {
                        result += transportedResource[resourceType];
                    }
                }
            }

            return result;
        }
    }
}
