/*
 * Runs one planet of the simulation as a Unity component: it keeps the planet's buildings, the
 * per-role lists derived from them, the stored and pending resources, the road graph, orphan trees
 * and the queue of pending space routes. Build and DestroyBuilding are the central paths: every
 * building passes through them, and they keep the role lists, range caches, job counts, storage
 * size and road graph in step with one another. InitialiseDependencies must run before Start and
 * before any Build, since it sets the managers every other method uses. Save writes all of this
 * into a PlanetSaveData. Load is a coroutine that rebuilds it while _isLoadingSavegame holds back
 * the per-building population updates and part of Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using static Ixmezo.SaveData;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using Random = UnityEngine.Random;



namespace Ixmezo
{
    public class Planet : MonoBehaviour

    {
        /// <summary>
        /// Radius of the circle drawn by the orbit line, and the factor that sets how many points
        /// the circle gets.
        /// </summary>
        [SerializeField] private float _orbitSize = 100f;
        /// <summary>
        /// When false, no PlanetVisibilityManager is created, and the field that holds it stays
        /// null.
        /// </summary>
        [SerializeField] private bool _doesCreateOcclusionSphere = true;
        /// <summary>
        /// Spin rate used in LateUpdate, in degrees per second.
        /// </summary>
        [SerializeField] private float _planetSpinSpeed = 1f;
        /// <summary>
        /// Text parsed in Start by ResourceUtilities.GetResources into _specificResources.
        /// </summary>
        [SerializeField] private string _specificResourcesData;
        [SerializeField] private string _planetName;
        /// <summary>
        /// Key matched against UnlockBuildingEvent._planetReference and written into save data;
        /// GetPlanetName is a separate display value that NeedNotSatisfiedAnymoreEvent is matched
        /// against.
        /// </summary>
        [SerializeField] private string _planetReference;
        [SerializeField] private LineRenderer _orbitLineRenderer;
        [SerializeField] private Transform _planetScaleNode;
        /// <summary>
        /// Optional; GetTreePrefab falls back to the resource manager's tree prefab when this is
        /// left empty.
        /// </summary>
        [SerializeField] private TreeComponent _treePrefab;
        [SerializeField] private MeshRenderer _navZoneRenderer;
        [SerializeField] private MeshRenderer _coastZoneRenderer;
        
        /// <summary>
        /// Sphere radius of the surface. Road nodes, loaded building positions and the scale node
        /// are all projected onto or sized from it.
        /// </summary>
        public float _radius = 100f;
        
        /// <summary>
        /// Filled in Start from _specificResourcesData, so it stays null until Start has run.
        /// </summary>
        private Dictionary<ResourceType, int> _specificResources;

        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;

        /// <summary>
        /// Resources currently held by the planet, keyed by type. Together with _pendingResources
        /// and _planetStorageSize it sets GetAvailableStorage.
        /// </summary>
        private readonly Dictionary<ResourceType, int> _storedResources = new Dictionary<ResourceType, int>();
        /// <summary>
        /// Amounts already promised to the planet but not yet stored. They count as occupied
        /// storage so that transports are not scheduled past capacity.
        /// </summary>
        private readonly Dictionary<ResourceType, int> _pendingResources = new Dictionary<ResourceType, int>();

        /// <summary>
        /// Every building placed through Build, in build order. Save numbers them by this order to
        /// give save ids.
        /// </summary>
        private readonly List<BuildingComponent> _buildings = new List<BuildingComponent>();
        /// <summary>
        /// Receives the same additions and removals as _buildings and drives their per-frame
        /// updates through BalancedUpdate.
        /// </summary>
        private readonly UpdateLoadBalancer<BuildingComponent> _buildingsLoadBalancer = new UpdateLoadBalancer<BuildingComponent>();
        private readonly List<BuildingComponent> _tradeRoutePlanners = new List<BuildingComponent>();
        private readonly List<ResourceProducerComponent> _resourceProducers = new List<ResourceProducerComponent>();
        private readonly UpdateLoadBalancer<ResourceProducerComponent> _resourceProducersLoadBalancer = new UpdateLoadBalancer<ResourceProducerComponent>();
        private readonly List<OutputStorageComponent> _outputStorages = new List<OutputStorageComponent>();
        private readonly List<HouseComponent> _houseComponents = new List<HouseComponent>();
        /// <summary>
        /// City centers in build order. An empty list means the next city center built triggers
        /// FirstCityCenterBuildEvent.
        /// </summary>
        private readonly List<BuildingComponent> _cityCenters = new List<BuildingComponent>();
        private readonly List<TransporterProviderComponent> _transporterProviders = new List<TransporterProviderComponent>();
        /// <summary>
        /// Cache mapping each building that needs transport to the transporter providers whose
        /// maximum service range reaches it. Build updates it from both sides, and DestroyBuilding
        /// prunes it.
        /// </summary>
        private readonly Dictionary<RequireTransportComponent, List<TransporterProviderComponent>> _buildingsInTransportProvidersMaxRange = new Dictionary<RequireTransportComponent, List<TransporterProviderComponent>>();
        private readonly Dictionary<ServiceType, List<ServiceProviderComponent>> _serviceProviders = new Dictionary<ServiceType, List<ServiceProviderComponent>>();
        /// <summary>
        /// Per service type, each provider paired with the set of houses inside its range.
        /// PopulationUtilities maintains it as houses and providers come and go, and
        /// OnServiceProviderWorkersChangeEvent reads it.
        /// </summary>
        private readonly Dictionary<ServiceType, List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>>> _housesInServiceProvidersMaxRangeByServiceType = new Dictionary<ServiceType, List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>>>();
        private readonly List<WoodcutterComponent> _woodcutters = new List<WoodcutterComponent>();
        /// <summary>
        /// Sum of the storage granted by built warehouses and city centers. It starts at zero, so a
        /// planet without either has no storage.
        /// </summary>
        private int _planetStorageSize;

        private Transform _buildingsRoot;
        private Transform _roadsRoot;
        private Transform _treesRoot;
        private readonly List<Transform> _roads = new List<Transform>();
        private CameraSettings _lastGameCameraSetting;
        /// <summary>
        /// Per resource, a list of (whole second, stored amount) samples. Update appends one only
        /// when the amount has changed, and the trend queries read it.
        /// </summary>
        private readonly Dictionary<ResourceType, List<Tuple<int, int>>> _resourceChangesHistory = new Dictionary<ResourceType, List<Tuple<int, int>>>();
        /// <summary>
        /// Resource types the planet shows. Producers' inputs and outputs add to it in Build,
        /// stored resources add to it in UpdateDisplayedResources, and Load can replace it.
        /// </summary>
        private readonly HashSet<ResourceType> _displayedResources = new HashSet<ResourceType>();

        private readonly List<VehicleComponent> _orbitingSpaceships = new List<VehicleComponent>();
        /// <summary>
        /// Road graph in planet-local coordinates. PathUtilities updates it through a ref
        /// parameter, so the field can be reassigned.
        /// </summary>
        private RoadGraph _navigationGraph = new RoadGraph();

        private ResourceLocation[] _resourceLocations;

        /// <summary>
        /// Building prefabs unlocked for this planet. They are compared by reference against
        /// prefabs from the resource manager.
        /// </summary>
        private readonly List<BuildingComponent> _availableBuildings = new List<BuildingComponent>();
        /// <summary>
        /// Transport jobs waiting or in progress, in priority order. Prioritize moves a job to the
        /// front.
        /// </summary>
        private readonly List<TransportJob> _requestedTransportQueue = new List<TransportJob>();
        /// <summary>
        /// Ordered space routes waiting for a ship. PullNextSpaceRoute takes from it, and
        /// UpdateMissionOrder reorders it.
        /// </summary>
        private readonly List<SpaceRouteData> _pendingSpaceRoutes = new List<SpaceRouteData>();
        private readonly CitizenManager _citizenManager = new CitizenManager();
        private readonly PopulationManager _populationManager = new PopulationManager();
        private readonly PollutionManager _pollutionManager = new PollutionManager();
        /// <summary>
        /// Trees that belong to no woodcutter. Their count drives the pollution dissipation value.
        /// </summary>
        private readonly List<TreeComponent> _orphanTrees = new List<TreeComponent>();

        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        /// <summary>
        /// True for the whole run of Load. While set, Build skips population recalculations and
        /// Update skips pollution and visibility work.
        /// </summary>
        private bool _isLoadingSavegame;
        private int _navZoneLayerMask;
        /// <summary>
        /// Shared cycle position for SelectNextResourceLocation and SelectNextBuilding. Both read
        /// and write it, so switching between them continues from the other's index.
        /// </summary>
        private int _selectedBuildingIndex;
        private PlanetVisibilityManager _planetVisibilityManager;
        /// <summary>
        /// Filled jobs, changed only through ChangeJobCount.
        /// </summary>
        private int _jobCount;
        /// <summary>
        /// Total worker slots of all non-house buildings, kept by Build and DestroyBuilding through
        /// ChangeMaxJobCount.
        /// </summary>
        private int _maxJobCount;

        /// <summary>
        /// Wires the planet to the shared managers and must run before Start and before any Build.
        /// It sets up the resource locations, event subscriptions, optional visibility manager and
        /// the population and citizen managers, then counts the orphan trees already present in the
        /// scene.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, EventManager eventManager, SaveManager saveManager)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _eventManager = eventManager;
            _resourceLocations = GetComponentsInChildren<ResourceLocation>();
            foreach (var resourceLocation in _resourceLocations)
            {
                resourceLocation.InitialiseDependencies(gameManager, resourceManager);
            }

            // The helper owns the event subscriptions so that OnDestroy can release them all in
            // one call.
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<UnlockBuildingEvent>(OnUnlockBuildingEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<NeedNotSatisfiedAnymoreEvent>(OnNeedNotSatisfiedAnymoreEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<ServiceProviderWorkersChangeEvent>(OnServiceProviderWorkersChangeEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<TransporterProviderWorkersChangeEvent>(OnTransporterProviderWorkersChangeEvent);

            if (_doesCreateOcclusionSphere)
            {
                // Created only when the occlusion sphere is enabled. The citizen manager below
                // receives the field even when it is null.
                _planetVisibilityManager = new PlanetVisibilityManager(transform, _radius, Camera.main);
            }
            _populationManager.InitialiseDependencies(gameManager, resourceManager, eventManager, this);
            _citizenManager.InitialiseDependencies(gameManager, eventManager, resourceManager, saveManager, _planetVisibilityManager, _populationManager, this);

            // Trees are found through their BoxColliders. A tree already tied to a woodcutter is
            // left out of the orphan list.
            var boxColliders = transform.GetComponentsInChildren<BoxCollider>();
            foreach (var boxCollider in boxColliders)
            {
                if (boxCollider.transform.TryGetComponent<TreeComponent>(out var treeComponent))
                {
                    if (!treeComponent.HasWoodcutter())
                    {
                        _orphanTrees.Add(treeComponent);
                    }
                }
            }
            // Sets dissipation from the orphan count, e.g. 40 scene trees with 5 owned by
            // woodcutters gives 35.
            GetPollutionManager().SetPlanetPollutionDissipationValue(_orphanTrees.Count);
        }

        private void OnDestroy()
        {
            // The helper exists only once InitialiseDependencies has run, hence the null check
            // before releasing the event subscriptions.
            if(_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
            _populationManager.Destroy();
            _citizenManager.Destroy();
        }

        /// <summary>
        /// Builds the per-planet scene roots, parses the planet-specific resources, draws the orbit
        /// circle and hides the orbit and zone visuals.
        /// </summary>
        private void Start()
        {
            // Cached for the bridge BoxCast in UpdateRoadObjects.
            _navZoneLayerMask = LayerMask.GetMask("NavZone");

            // Scales the planet model by the diameter, e.g. a radius of 100 gives a scale of 200
            // on every axis.
            _planetScaleNode.localScale = Vector3.one * _radius * 2f;

            // The three roots are parented with worldPositionStays false, which leaves each at the
            // planet origin with identity rotation and scale. Because of this, building and road
            // local positions are also planet-local coordinates.
            _buildingsRoot = new GameObject("Buildings").transform;
            _buildingsRoot.SetParent(transform, false);
            _roadsRoot = new GameObject("Roads").transform;
            _roadsRoot.SetParent(transform, false);
            _treesRoot = new GameObject("Trees").transform;
            _treesRoot.SetParent(transform, false);

            _specificResources = ResourceUtilities.GetResources(_specificResourcesData);
            if(_orbitLineRenderer != null)
            {
                _orbitLineRenderer.name = GetPlanetName() + " orbit";
                // The point count grows with orbit size, e.g. an orbit of 100 with a ratio of 0.5
                // gives 50 points. The step then splits 2π evenly, so the loop closes the circle
                // in the XZ plane.
                _orbitLineRenderer.positionCount = (int)(_orbitSize * Config.PLANET_ORBIT_SEGMENT_RATIO);
                var step = (2f * Mathf.PI) / _orbitLineRenderer.positionCount;

                for (var i = 0; i < _orbitLineRenderer.positionCount; i++)
                {
                    // With 4 points the step is π/2, which places points at (0,0,r), (r,0,0),
                    // (0,0,-r) and (-r,0,0), scaled by _orbitSize.
                    _orbitLineRenderer.SetPosition(i, new Vector3(Mathf.Sin(step*i), 0, Mathf.Cos(step*i)) * (_orbitSize));
                }

                // Moved out from under the planet so that the spin applied in LateUpdate does not
                // turn the drawn orbit. ShowOrbit later centres it on the sun.
                _orbitLineRenderer.transform.SetParent(transform.parent);
                HideOrbit();
            }

            // Nav zones are initialized as hidden, but their state is changed later when we discover them on the galaxy map
            if (_navZoneRenderer != null)
            {
                _navZoneRenderer.enabled = false;
            }

            // Only the game object is deactivated here. ShowNavZone later toggles both the
            // renderer and the object.
            if (_coastZoneRenderer != null)
            {
                _coastZoneRenderer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// When the workers of a service provider on this planet change, each house in that
        /// provider's cached range recomputes the service. Events for other planets are ignored.
        /// </summary>
        private void OnServiceProviderWorkersChangeEvent(GameEvent gameEvent)
        {
            var serviceProviderWorkersChangeEvent = gameEvent as ServiceProviderWorkersChangeEvent;
            if (serviceProviderWorkersChangeEvent._planet == this)
            {
                ServiceType serviceType = serviceProviderWorkersChangeEvent._serviceProvider.GetServiceType();
                // The indexer requires an entry for this service type in the house-range cache. If
                // there is none, the lookup throws KeyNotFoundException.
                List<Tuple<ServiceProviderComponent, HashSet<HouseComponent>>> houseComponentsByServiceProvider = _housesInServiceProvidersMaxRangeByServiceType[serviceType];
                foreach (Tuple<ServiceProviderComponent, HashSet<HouseComponent>> houseComponents in houseComponentsByServiceProvider)
                {
                    // Providers are matched by reference, so only the entry of the provider named
                    // in the event is refreshed.
                    if (houseComponents.Item1 == serviceProviderWorkersChangeEvent._serviceProvider)
                    {
                        HashSet<HouseComponent> houseInRangeOfServiceProvider = houseComponents.Item2;
                        foreach (HouseComponent houseComponent in houseInRangeOfServiceProvider)
                        {
                            houseComponent.UpdateService(serviceType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A worker change on any transporter provider of this planet makes every building that
        /// needs transport refresh its status, not only the buildings in that provider's range.
        /// DestroyBuilding raises this event after removing a provider.
        /// </summary>
        private void OnTransporterProviderWorkersChangeEvent(GameEvent gameEvent)
        {
            var transporterProviderWorkersChangeEvent = gameEvent as TransporterProviderWorkersChangeEvent;
            if (transporterProviderWorkersChangeEvent._planet == this)
            {
                foreach (var buildingsInTransportProvidersMaxRange in _buildingsInTransportProvidersMaxRange)
                {
                    buildingsInTransportProvidersMaxRange.Key.UpdateStatus();
                }
            }
        }

        /// <summary>
        /// Adds a building prefab to this planet's unlocked set when the event targets this planet
        /// or carries the reference "GENERIC".
        /// </summary>
        private void OnUnlockBuildingEvent(GameEvent gameEvent)
        {
            var unlockBuildingEvent = gameEvent as UnlockBuildingEvent;
            if (unlockBuildingEvent._planetReference == "GENERIC" || unlockBuildingEvent._planetReference == GetPlanetReference())
            {
                var buildingPrefab = _resourceManager.GetBuildingPrefab(unlockBuildingEvent._buildingReference);
                // The Contains check makes repeated unlocks of the same prefab a no-op, including
                // the resource-unlock events below.
                if (!_availableBuildings.Contains(buildingPrefab))
                {
                    _availableBuildings.Add(buildingPrefab);

                    // Unlocking a producer also unlocks any of its output resources that the game
                    // manager does not yet report as unlocked, with one event per resource.
                    if (buildingPrefab.TryGetComponent<ResourceProducerComponent>(out var resourceProducerComponent))
                    {
                        foreach (var resource in resourceProducerComponent.GetProductionData()._outputs)
                        {
                            if (!_gameManager.IsResourceUnlocked(resource.Key))
                            {
                                // Trigger event to unlock resource from building
                                _eventManager.TriggerEvent(new ResourceUnlockedEvent(resource.Key));
                            }
                        }
                    }

                    Debug.Log("Unlock building " + unlockBuildingEvent._buildingReference + " on planet " + GetPlanetReference());
                }
            }
        }

        /// <summary>
        /// Turns a lost population need on this planet, matched by display name, into a localised
        /// entry in the message log.
        /// </summary>
        private void OnNeedNotSatisfiedAnymoreEvent(GameEvent gameEvent)
        {
            var needNotSatisfiedAnymoreEvent = gameEvent as NeedNotSatisfiedAnymoreEvent;
            if (needNotSatisfiedAnymoreEvent._planetName == GetPlanetName())
            {
                // The table entry is filled with three named arguments: need name, population
                // level and planet name.
                var localisedLogMessage = new LocalizedString(LocalisationManager.LOG_TEXTS_LOCALISATION_TABLE_REFERENCE, "LOG_POPULATION_NEED_NOT_SATISFIED_ANYMORE")
                {
                    {"_needName", LocalisationManager.GetResourceLocalisationString(needNotSatisfiedAnymoreEvent._resourceType)},
                    {"_populationLevel", new UnityEngine.Localization.SmartFormat.PersistentVariables.IntVariable{Value =  needNotSatisfiedAnymoreEvent._populationLevel}},
                    {"_planetName", new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable{Value =  needNotSatisfiedAnymoreEvent._planetName}}
                };

                _eventManager.TriggerEvent(new MessageLogEvent(localisedLogMessage, true));
            }
        }

        public CitizenManager GetCitizenManager()
        {
            return _citizenManager;
        }
        public PopulationManager GetPopulationManager()
        {
            return _populationManager;
        }
        public PollutionManager GetPollutionManager()
        {
            return _pollutionManager;
        }

        /// <summary>
        /// Lazily falls back to the resource manager's tree prefab the first time it is needed
        /// while no prefab is set on the component.
        /// </summary>
        public TreeComponent GetTreePrefab()
        {
            if(_treePrefab == null)
            {
                _treePrefab = _resourceManager.GetTreePrefab();
            }
            return _treePrefab;
        }
        public bool GetIsLoadingSavegame()
        {
            return _isLoadingSavegame;
        }

        public int GetStorageSize()
        {
            return _planetStorageSize;
        }

        /// <summary>
        /// Compares by reference against the stored unlocked prefabs, so the argument must be the
        /// prefab object and not a placed instance.
        /// </summary>
        public bool IsBuildingAvailable(BuildingComponent buildingComponent)
        {
            return _availableBuildings.Contains(buildingComponent);
        }

        /// <summary>
        /// Centres the orbit line on the sun before showing it, since the line was detached from
        /// the planet in Start.
        /// </summary>
        public void ShowOrbit()
        {
            _orbitLineRenderer.transform.position = _gameManager.GetSolarSystem().GetSun().transform.position;
            _orbitLineRenderer.gameObject.SetActive(true);
        }

        public void HideOrbit()
        {
            _orbitLineRenderer.gameObject.SetActive(false);
        }
    
        /// <summary>
        /// Registers a placed building with the planet. It links the building to the planet, adds
        /// it to each role list its components call for, updates the job, storage and
        /// transport-range bookkeeping, clears orphan trees under its footprint, refreshes
        /// woodcutters, then extends the road graph and registers visibility. Load passes false for
        /// doesUpdateNavigationGraph when the save already holds a road graph.
        /// </summary>
        public void Build(BuildingComponent buildingComponent, bool doesUpdateNavigationGraph = true)
        {
            // Initialize dependencies
            buildingComponent.SetCurrentPlanet(this);
            
            // Set correct states
            buildingComponent._buildingOverlayLayout.HideCollider();
            // The overlay collider is kept active but set as a trigger, so it can be found by
            // overlap queries such as the tree check below without physically blocking anything.
            buildingComponent._buildingOverlayLayout.GetCollider().gameObject.SetActive(true);
            buildingComponent._buildingOverlayLayout.GetCollider().isTrigger = true;
            _buildings.Add(buildingComponent);
            _buildingsLoadBalancer.Add(buildingComponent);

            // Set Parent
            buildingComponent.transform.SetParent(_buildingsRoot);

            // Reinitialize component
            _resourceManager.InitialiseData(buildingComponent, true);
            // InitialiseData runs before InitialiseDependencies, and both run before
            // buildingComponent.Build, so the building's data and managers are in place when its
            // own build logic runs.
            buildingComponent.InitialiseDependencies(_resourceManager, _eventManager, _gameManager);

            // Other Components processing
            // Check for specific building types
            if(buildingComponent.GetBuildingType() == BuildingType.TRADE_ROUTE_PLANNER)
            {
                _tradeRoutePlanners.Add(buildingComponent);
            }

            buildingComponent.Build();

            if (buildingComponent.GetBuildingType() == BuildingType.CITY_CENTER)
            {
                // The count is checked before the add, so only the planet's first city center
                // triggers FirstCityCenterBuildEvent.
                if (_cityCenters.Count == 0)
                {
                    _eventManager.TriggerEvent(new FirstCityCenterBuildEvent(GetPlanetReference()));
                }
                _cityCenters.Add(buildingComponent);
            }
            else
            {
                // A non-city-center building with a light detector is handed to the nearest city
                // center's detector. City centers are expected to carry a LightDetectorComponent,
                // because its result is used without a null check.
                var lightDetector = buildingComponent.GetComponent<LightDetectorComponent>();
                if (lightDetector != null)
                {
                    var nearestCityCenter = MiscUtilities.GetNearestBuilding(buildingComponent.transform, _cityCenters);
                    nearestCityCenter.GetComponent<LightDetectorComponent>().RegisterLight(lightDetector);
                }
            }

            // Check for House
            if (buildingComponent.TryGetComponent<HouseComponent>(out var houseComponent))
            {
                houseComponent.InitialiseDependencies(_eventManager);
                // New houses always start at level 1, whatever their prefab holds.
                houseComponent.SetHouseLevel(1);

                _houseComponents.Add(houseComponent);
                PopulationUtilities.UpdateNewHouseInServiceProvidersMaxRange(_housesInServiceProvidersMaxRangeByServiceType, houseComponent);

                // Housing is recomputed per house only during play. Load calls
                // UpdatePopulationHousing once after all buildings are placed.
                if (!_isLoadingSavegame)
                {
                    _populationManager.UpdatePopulationHousing();
                }
                _populationManager.UpdateAvailablePopulationLimit();
            }
            else
            {
                // Only non-house buildings add worker slots, so a building with 4 slots raises the
                // maximum job count by 4.
                ChangeMaxJobCount(buildingComponent.GetMaxWorkerSlotCount()); // Job count shouldn't include vagabond (i.e. home)
                // The NEEDS_WORKERS flag is set only when the building has worker slots and no
                // workers, e.g. 3 slots and 0 workers sets it, while 0 slots clears it.
                buildingComponent.SetBuildingStatus(BuildingMessageType.NEEDS_WORKERS, buildingComponent.GetMaxWorkerSlotCount() > 0 && buildingComponent.GetWorkerCount() == 0);
            }

            // Check for TransporterProvider
            if (buildingComponent.TryGetComponent<TransporterProviderComponent>(out var transporterProvider))
            {
                _transporterProviders.Add(transporterProvider);

                // Find the buildings in the transporter provider's range
                var buildingLocalPosition = transporterProvider.transform.localPosition;
                // Each building already waiting for transport gains this provider if the building
                // lies within the provider's maximum range, and then refreshes its status.
                // Planet-local positions are compared here.
                foreach (var buildingsInTransportProvidersMaxRange in _buildingsInTransportProvidersMaxRange)
                {
                    var distance = Vector3.Distance(buildingLocalPosition, buildingsInTransportProvidersMaxRange.Key.transform.localPosition);
                    if (distance <= transporterProvider.GetMaxServiceRange())
                    {
                        buildingsInTransportProvidersMaxRange.Value.Add(transporterProvider);
                        buildingsInTransportProvidersMaxRange.Key.UpdateStatus();
                    }
                }

                transporterProvider.InitialiseDependencies(this);
            }

            //Check for Producer
            if (buildingComponent.TryGetComponent<ResourceProducerComponent>(out var producer))
            {
                producer.Build();

                _resourceProducers.Add(producer);
                _resourceProducersLoadBalancer.Add(producer);

                // Every input and output with a quantity above zero becomes a displayed resource.
                // The HashSet also ignores duplicates on its own.
                foreach (var resource in producer.GetProductionData()._inputs)
                {
                    if (resource.Value > 0)
                    {
                        if (!_displayedResources.Contains(resource.Key))
                        {
                            _displayedResources.Add(resource.Key);
                        }
                    }
                }
                foreach (var resource in producer.GetProductionData()._outputs)
                {
                    if (resource.Value > 0)
                    {
                        if (!_displayedResources.Contains(resource.Key))
                        {
                            _displayedResources.Add(resource.Key);
                        }
                    }
                }
            }
            if (buildingComponent.TryGetComponent<UpgradableComponent>(out var upgradableComponent))
            {
                upgradableComponent.InitialiseDependencies(_resourceManager);
            }

            // Storage comes from building references: each WAREHOUSE or CITY_CENTER adds its
            // configured size. DestroyBuilding subtracts the same amounts.
            if (buildingComponent.GetBuildingReference() == "WAREHOUSE")
            {
                _planetStorageSize += GameplayConfig.WAREHOUSE_STORAGE_SIZE;
            }
            else if (buildingComponent.GetBuildingReference() == "CITY_CENTER")
            {
                _planetStorageSize += GameplayConfig.CITY_CENTER_STORAGE_SIZE;
            }
            // Unity Assert calls run only in builds that define UNITY_ASSERTIONS, such as the
            // editor and development builds.
            Assert.IsTrue(_planetStorageSize >= 0);


            // Check for RequireTransport: Find nearby transporter providers
            if (buildingComponent.TryGetComponent<RequireTransportComponent>(out var requireTransport))
            {
                var transporterProvidersInMaxRange = new List<TransporterProviderComponent>();
                // Dictionary.Add throws if the same component is registered twice, so each
                // building that needs transport must be built once.
                _buildingsInTransportProvidersMaxRange.Add(requireTransport, transporterProvidersInMaxRange);

                // Find the transporter providers next to the building requiring transport
                var buildingLocalPosition = requireTransport.transform.localPosition;
                // The reverse direction of the search above: the new building takes every existing
                // provider whose maximum range reaches it.
                foreach (var nearbyTransporterProvider in _transporterProviders)
                {
                    var distance = Vector3.Distance(buildingLocalPosition, nearbyTransporterProvider.transform.localPosition);
                    if (distance <= nearbyTransporterProvider.GetMaxServiceRange())
                    {
                        transporterProvidersInMaxRange.Add(nearbyTransporterProvider);
                    }
                }
            }

            // Check for OutputStorage
            if (buildingComponent.TryGetComponent<OutputStorageComponent>(out var outputStorage))
            {
                _outputStorages.Add(outputStorage);
            }

            // Check for MissionLauncher
            if (buildingComponent.TryGetComponent<MissionLauncherComponent>(out var missionLauncher))
            {
                missionLauncher.InitialiseDependencies(_gameManager, _resourceManager, _eventManager);
            }

            // Check for ServiceProvider
            if (buildingComponent.TryGetComponent<ServiceProviderComponent>(out var serviceProvider))
            {
                var serviceType = serviceProvider.GetServiceType();

                // The list for a service type is created on first use, so _serviceProviders holds
                // a key for every service type ever built on the planet.
                if (!_serviceProviders.ContainsKey(serviceType))
                {
                    _serviceProviders.Add(serviceType, new List<ServiceProviderComponent>());
                }

                _serviceProviders[serviceType].Add(serviceProvider);
                PopulationUtilities.UpdateHousesInNewServiceProvidersMaxRange(_housesInServiceProvidersMaxRangeByServiceType, serviceProvider, _houseComponents);
            }

            // RoadGraph NavMesh Update
            Physics.Simulate(1f);
            var buildingBoxTransform = buildingComponent._buildingOverlayLayout.transform;
            // The query box uses the overlay's world scale halved as half extents, e.g. a lossy
            // scale of (4,1,6) gives half extents of (2,0.5,3) around the building position.
            var overlappingColliders = Physics.OverlapBox(buildingComponent.transform.position, buildingBoxTransform.lossyScale / 2f, buildingBoxTransform.rotation);

            foreach (var overlappingCollider in overlappingColliders)
            {
                if (overlappingCollider.transform.TryGetComponent<TreeComponent>(out var treeOverlapping))
                {
                    // Only orphan trees are removed from the footprint. Trees owned by a
                    // woodcutter are left in place.
                    if (!treeOverlapping.HasWoodcutter())
                    {
                        DeleteTree(treeOverlapping);
                    }
                }
            }

            if (buildingComponent.TryGetComponent<WoodcutterComponent>(out var woodcutter))
            {
                woodcutter.InitialiseDependencies(this, _eventManager, _planetVisibilityManager);
                _woodcutters.Add(woodcutter);
                // The woodcutter is registered before the loop below, so it is also refreshed
                // there if its range reaches the new building.
                woodcutter.UpdateTreeCells();
            }

            // Check overlap between woodcutter lands and trees
            foreach (var woodcutterComponent in _woodcutters)
            {
                var maxRange = woodcutterComponent.GetMaxServiceRange();
                var localPosition = woodcutterComponent.transform.localPosition;

                var parent = buildingComponent._buildingOverlayLayout.GetCollider().transform.parent;
                // Half the length of the collider parent's scale vector, which pads the range test
                // by the building's half diagonal, e.g. a scale of (4,1,4) gives about 2.87.
                var colliderSize = parent.localScale.magnitude/2f;

                // A woodcutter refreshes its tree cells when its maximum range plus that padding
                // reaches the new building's position.
                var inRange = Vector3.Distance(buildingComponent.transform.localPosition, localPosition) <= (maxRange + colliderSize);

                if (inRange)
                {
                    woodcutterComponent.UpdateTreeCells();
                }
            }

            _eventManager.TriggerEvent(new BuildingBuiltEvent(buildingComponent));

            if (doesUpdateNavigationGraph)
            {
                UpdateNavigationNodeGraphAfterAddingBuilding(buildingComponent);
            }

            // Employment is recomputed per building only during play. Load calls
            // UpdatePopulationEmployment once at the end.
            if (!_isLoadingSavegame)
            {
                _populationManager.UpdatePopulationEmployment();
            }

            foreach (var animatorCullingGroup in buildingComponent.GetComponentsInChildren<AnimatorCullingGroup>())
            {
                animatorCullingGroup.InitialiseDependencies(_eventManager);
            }

            if (buildingComponent.TryGetComponent<OcclusionComponent>(out var occlusionComponent))
            {
                // The visibility manager is used here without a null check, so occlusion
                // components are expected only on planets that create the occlusion sphere.
                _planetVisibilityManager.AddObject(occlusionComponent);
            }
        }

        /// <summary>
        /// Reverses Build for one building. It removes the building from the role lists and range
        /// caches, moves its lights and inhabitants elsewhere, gives back its storage and worker
        /// slots, notifies listeners, and finally destroys its game object.
        /// </summary>
        public void DestroyBuilding(BuildingComponent buildingComponent)
        {
            _buildings.Remove(buildingComponent);
            _buildingsLoadBalancer.Remove(buildingComponent);

            var lightDetector = buildingComponent.GetComponent<LightDetectorComponent>();

            // Check specific building types
            if (buildingComponent.GetBuildingType() == BuildingType.CITY_CENTER)
            {
                // ReSharper disable once Unity.PerformanceCriticalCodeInvocation
                _cityCenters.Remove(buildingComponent);

                // The city center leaves the list first, so every light it controlled goes to
                // another city center and never back to itself. The backward walk keeps indices
                // valid if deregistration shrinks the list; if no city center is left, the light
                // is only unregistered.
                var controlledLights = lightDetector.GetControlledLights();
                for (var i = controlledLights.Count - 1; i >= 0; i--)
                {
                    var controlledLight = controlledLights[i];
                    controlledLight.UnregisterController();
                    var nearestCityCenter = MiscUtilities.GetNearestBuilding(controlledLight.GetComponent<BuildingComponent>().transform, _cityCenters);
                    if (nearestCityCenter != null)
                    {
                        nearestCityCenter.GetComponent<LightDetectorComponent>().RegisterLight(controlledLight);
                    }
                }
            }
            else
            {
                if (lightDetector != null)
                {
                    lightDetector.UnregisterController();
                }
            }

            if (buildingComponent.GetBuildingType() == BuildingType.TRADE_ROUTE_PLANNER)
            {
                _tradeRoutePlanners.Remove(buildingComponent);
            }

            // Check for House
            if (buildingComponent.TryGetComponent<HouseComponent>(out var houseComponent))
            {
                _houseComponents.Remove(houseComponent);
                PopulationUtilities.UpdateHousesInServiceProvidersMaxRangeOnHouseDestroyed(_housesInServiceProvidersMaxRangeByServiceType, houseComponent);

                // Send inhabitants back to vagabond shelters
                var currentInhabitants = houseComponent.GetInhabitants();
                // Each inhabitant moves from the house's level to population level 0, the vagabond
                // bucket. For example, a level-2 house with 3 inhabitants takes 3 from
                // populations[2] and adds 3 to populations[0].
                for (var i = currentInhabitants.Count - 1; i >= 0; i--)
                {
                    var inhabitant = currentInhabitants[i];
                    houseComponent.RemoveInhabitant(inhabitant);
                    _populationManager.GetPopulations()[houseComponent.GetHouseData()._houseLevel] -= 1;
                    _populationManager.GetPopulations()[0] += 1;
                }

                _populationManager.UpdateAvailablePopulationLimit();
                _populationManager.UpdatePopulationHousing();
            }
            else
            {
                ChangeMaxJobCount(-buildingComponent.GetMaxWorkerSlotCount());
            }

            // Check for OutputStorage
            if (buildingComponent.TryGetComponent<OutputStorageComponent>(out var outputStorage))
            {
                _outputStorages.Remove(outputStorage);
            }

            // Check for ServiceProvider
            if (buildingComponent.TryGetComponent<ServiceProviderComponent>(out var serviceProvider))
            {
                // The indexer is safe here because Build created the list for this service type
                // when the provider was registered.
                _serviceProviders[serviceProvider.GetServiceType()].Remove(serviceProvider);
                PopulationUtilities.UpdateHousesInServiceProvidersMaxRangeOnServiceProviderDestroyed(_housesInServiceProvidersMaxRangeByServiceType, serviceProvider);
            }

            // Check for Producer
            if (buildingComponent.TryGetComponent<ResourceProducerComponent>(out var producer))
            {
                _resourceProducers.Remove(producer);
                _resourceProducersLoadBalancer.Remove(producer);
            }

            // Check for RequireTransport
            if (buildingComponent.TryGetComponent<RequireTransportComponent>(out var requireTransport))
            {
                _buildingsInTransportProvidersMaxRange.Remove(requireTransport);
            }

            // Check for Woodcutter
            if (buildingComponent.TryGetComponent<WoodcutterComponent>(out var woodcutter))
            {
                // The woodcutter hands its trees back to the planet before it is removed.
                woodcutter.SaveTrees(this);
                _woodcutters.Remove(woodcutter);
            }

            if (buildingComponent.GetBuildingReference() == "WAREHOUSE")
            {
                // ReSharper disable once Unity.InefficientPropertyAccess
                _planetStorageSize -= GameplayConfig.WAREHOUSE_STORAGE_SIZE;
            }
            else if (buildingComponent.GetBuildingReference() == "CITY_CENTER")
            {
                _planetStorageSize -= GameplayConfig.CITY_CENTER_STORAGE_SIZE;
            }

            // The assertion catches a storage total that would go below zero after a removal that
            // had no matching Build.
            Assert.IsTrue(_planetStorageSize >= 0);

            // Check for TransporterProvider
            if (buildingComponent.TryGetComponent<TransporterProviderComponent>(out var transporterProvider))
            {
                _transporterProviders.Remove(transporterProvider);

                // Every cached list drops the removed provider. The lists are walked backwards so
                // that RemoveAt does not skip the next entry.
                foreach (var transportersInMaxRange in _buildingsInTransportProvidersMaxRange)
                {
                    // ReSharper disable once Unity.InefficientPropertyAccess
                    for (var i = transportersInMaxRange.Value.Count - 1; i >= 0; i--)
                    {
                        if (transportersInMaxRange.Value[i] == transporterProvider)
                        {
                            transportersInMaxRange.Value.RemoveAt(i);
                        }
                    }
                }
                // Raising this event makes OnTransporterProviderWorkersChangeEvent refresh the
                // status of every building that needs transport on this planet, now without the
                // removed provider.
                _eventManager.TriggerEvent(new TransporterProviderWorkersChangeEvent(buildingComponent.GetCurrentPlanet(), transporterProvider));
            }

            if (buildingComponent.TryGetComponent<OcclusionComponent>(out var occlusionComponent))
            {
                _planetVisibilityManager.RemoveObject(occlusionComponent);
            }

            // RoadGraph
            _eventManager.TriggerEvent(new BuildingSelectionEvent(buildingComponent, SelectionStatusType.DESELECTED));
            _eventManager.TriggerEvent(new BuildingDestroyedEvent(buildingComponent));
            UpdateRoadsAfterRemovingBuilding(buildingComponent);
            UpdateNavigationAfterRemovingBuilding(buildingComponent);

            Destroy(buildingComponent.gameObject);
        }

        public ResourceLocation[] GetResourceLocations()
        {
            return _resourceLocations;
        }

        public int GetJobCount()
        {
            return _jobCount;
        }

        public int GetMaxJobCount()
        {
            return _maxJobCount;
        }

        private void UpdateRoadsAfterRemovingBuilding(BuildingComponent buildingComponent)
        {
        }

        private void UpdateNavigationAfterRemovingBuilding(BuildingComponent buildingComponent)
        {
        }

        /// <summary>
        /// Links a new building into the road graph. It sends one road from a footprint corner to
        /// the building centre and four roads round its padded footprint, then resolves node
        /// collisions in both directions and spawns road segment objects.
        /// </summary>
        private void UpdateNavigationNodeGraphAfterAddingBuilding(BuildingComponent buildingComponent)
        {
            var newRoads = new List<Tuple<Vector3, Vector3>>();
            var buildingWorldPosition = buildingComponent.transform.position;

            var buildingBoxTransform = buildingComponent._buildingOverlayLayout.GetCollider().transform;
            // Half the collider scale plus 0.1 on each axis, e.g. a scale of (4,1,6) gives
            // (2.1,0.6,3.1). The y value is not used, since the corners lie at y = 0.
            var buildingBoxExtents = buildingBoxTransform.localScale * 0.5f;
            buildingBoxExtents += Vector3.one * 0.1f; // Add some space, so the roads don't stick too near the quadrilateral

            // Coordinates are going to be relative to the parent, which is the height markers node of the building box gameobject
            var buildingBoxParent = buildingBoxTransform.parent;
            // This is the (+x, +z) corner; the four corners are walked in order
            // to close a loop of roads.
            var buildingColliderFirstCornerPosition = buildingWorldPosition + buildingBoxParent.TransformVector(new Vector3(buildingBoxExtents.x, 0, buildingBoxExtents.z));
            var buildingColliderCornerPosition = buildingWorldPosition + buildingBoxParent.TransformVector(new Vector3(buildingBoxExtents.x, 0, -buildingBoxExtents.z));
            var buildingColliderCornerOppositePosition = buildingWorldPosition + buildingBoxParent.TransformVector(new Vector3(-buildingBoxExtents.x, 0, -buildingBoxExtents.z));
            var buildingColliderCornerOppositePosition2 = buildingWorldPosition + buildingBoxParent.TransformVector(new Vector3(-buildingBoxExtents.x, 0, buildingBoxExtents.z));

            // Each corner is converted to planet-local space and pushed onto the sphere surface,
            // so a corner at planet-local (3,99,4) becomes the same direction at length _radius.
            buildingColliderFirstCornerPosition = transform.InverseTransformPoint(buildingColliderFirstCornerPosition).normalized * _radius;
            buildingColliderCornerPosition = transform.InverseTransformPoint(buildingColliderCornerPosition).normalized * _radius;
            buildingColliderCornerOppositePosition = transform.InverseTransformPoint(buildingColliderCornerOppositePosition).normalized * _radius;
            buildingColliderCornerOppositePosition2 = transform.InverseTransformPoint(buildingColliderCornerOppositePosition2).normalized * _radius;

            // Creating new road nodes and connections between the building and the surface
            var newRoad = new Tuple<Vector3, Vector3>(buildingColliderFirstCornerPosition, buildingComponent.transform.localPosition);
            PathUtilities.UpdateRoadGraph(ref _navigationGraph, newRoad, _radius, transform);
            newRoads.Add(newRoad);

            // Adding a new quad around the building's collider area to get around with always having a road
            newRoad = new Tuple<Vector3, Vector3>(buildingColliderFirstCornerPosition, buildingColliderCornerPosition);
            PathUtilities.UpdateRoadGraph(ref _navigationGraph, newRoad, _radius, transform);
            newRoads.Add(newRoad);

            newRoad = new Tuple<Vector3, Vector3>(buildingColliderCornerPosition, buildingColliderCornerOppositePosition);
            PathUtilities.UpdateRoadGraph(ref _navigationGraph, newRoad, _radius, transform);
            newRoads.Add(newRoad);

            newRoad = new Tuple<Vector3, Vector3>(buildingColliderCornerOppositePosition, buildingColliderCornerOppositePosition2);
            PathUtilities.UpdateRoadGraph(ref _navigationGraph, newRoad, _radius, transform);
            newRoads.Add(newRoad);

            newRoad = new Tuple<Vector3, Vector3>(buildingColliderCornerOppositePosition2, buildingColliderFirstCornerPosition);
            PathUtilities.UpdateRoadGraph(ref _navigationGraph, newRoad, _radius, transform);
            newRoads.Add(newRoad);

            // Modify road nodes that collide with the newly building's onside hitbox.
            PathUtilities.UpdateExistingNodeCollisionsForNewBuilding(_navigationGraph, buildingComponent, transform);
            PathUtilities.UpdateNewNodeCollisionsForExistingBuildings(newRoads, _navigationGraph, _buildings, transform);

            // Updating roads on the navmesh, taking new changes into account
            UpdateRoadsObjects(newRoads);
        }

        /// <summary>
        /// Splits one road into surface nodes no farther apart than the maximum segment size and
        /// spawns a road segment prefab between each pair of consecutive nodes.
        /// </summary>
        public void UpdateRoadObjects(Tuple<Vector3, Vector3> newRoad)
        {
            List<Vector3> roadNodesInBetween = PathUtilities.GetRoadNodes(newRoad, _radius, Config.MAX_ROAD_SEGMENT_SIZE);

            for (int i = 1; i < roadNodesInBetween.Count; i++)
            {
                Vector3 roadNode = roadNodesInBetween[i - 1];
                Vector3 nextRoadNode = roadNodesInBetween[i];

                var roadLength = Vector3.Distance(roadNode, nextRoadNode);
                // Node pairs 0.1 or less apart are skipped, so zero-length pieces get no segment.
                if (roadLength > 0.1f)
                {
                    var positionBetweenRoadNodes = (roadNode + nextRoadNode) / 2;
                    var newLinePartTransform = Instantiate(_resourceManager.GetRoadSegmentPrefab(), _roadsRoot);
                    _roads.Add(newLinePartTransform);
                    newLinePartTransform.gameObject.SetActive(true);
                    newLinePartTransform.transform.localPosition = positionBetweenRoadNodes;

                    Vector3 surfaceNodeWS = transform.TransformPoint(roadNode);
                    Vector3 surfaceNormalWS = transform.TransformVector(positionBetweenRoadNodes.normalized);
                    // The segment faces its first node, with the surface normal at its midpoint as
                    // up, so it lies flat on the sphere.
                    newLinePartTransform.transform.LookAt(surfaceNodeWS, surfaceNormalWS);
                    // Length is scaled to 1.4 times the node distance, so each segment reaches 0.2
                    // of that distance past both nodes and overlaps its neighbours.
                    newLinePartTransform.transform.localScale = new Vector3(Config.ROAD_WIDTH, 1f, roadLength * 1.4f);

                    // Check for bridge base
                    var isColliding = Physics.BoxCast(newLinePartTransform.position + newLinePartTransform.up, 
                        newLinePartTransform.transform.localScale/2f, -newLinePartTransform.up, newLinePartTransform.transform.rotation, 0.5f, _navZoneLayerMask);

                    if (isColliding)
                    {
                        var roadSegment = newLinePartTransform.GetComponent<RoadSegmentLayout>();
                        roadSegment._roadBridge.gameObject.SetActive(false);
                    }

                    _planetVisibilityManager.AddObject(newLinePartTransform.GetComponentInChildren<OcclusionComponent>());
                }
            }
        }

        private void UpdateRoadsObjects(List<Tuple<Vector3, Vector3>> newRoads)
        {
            foreach (var newRoad in newRoads)
            {
                UpdateRoadObjects(newRoad);
            }
        }


        private void DrawRoadGraph(RoadGraph roadGraph, Transform planetTransform)
        {
            foreach (RoadNode roadNode in roadGraph)
            {
                foreach (RoadNode neighborNode in roadNode._neighborNodes)
                {
                    DrawRoad(new Tuple<RoadNode, RoadNode>(roadNode, neighborNode), planetTransform);
                }
            }
        }
    
        private void DrawRoad(Tuple<RoadNode, RoadNode> road, Transform planetTransform)
        {
            Vector3 posNodeA = planetTransform.TransformPoint(road.Item1._localPosition);
            Vector3 posNodeB = planetTransform.TransformPoint(road.Item2._localPosition);

            Debug.DrawLine(posNodeA, posNodeB, Color.red);

            var planetPosition = planetTransform.position;
            DrawRoadPointNormal(planetPosition, posNodeA, road.Item1);
            DrawRoadPointNormal(planetPosition, posNodeB, road.Item2);
        }

        private void DrawRoadPointNormal(Vector3 planetPosition, Vector3 roadPoint, RoadNode roadNode)
        {
            var normalToShow = (roadPoint - planetPosition).normalized;

            var color = Color.magenta;

            if (roadNode._isCollidingWithBuilding)
            {
                color = Color.black;
            }
            else if (roadNode._isBuildingLocation)
            {
                color = Color.green;
            }

            Debug.DrawLine(roadPoint, roadPoint + normalToShow, color);
        }

        private void Draw(Vector3 position)
        {
            int x = Mathf.RoundToInt(position.x);
            int y = Mathf.RoundToInt(position.y);
            int z = Mathf.RoundToInt(position.z);

            Color color = Color.red;
            Vector3 basePos = transform.position;
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y + 1, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y + 1, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y + 1, z - 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y, z - 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y - 1, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y - 1, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x + 1, y - 1, z - 1), 0.45f, color);

            DebugUtilities.DrawCube(basePos + new Vector3(x, y + 1, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y + 1, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y + 1, z - 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y, z - 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y - 1, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y - 1, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x, y - 1, z - 1), 0.45f, color);

            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y + 1, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y + 1, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y + 1, z - 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y, z - 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y - 1, z + 1), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y - 1, z), 0.45f, color);
            DebugUtilities.DrawCube(basePos + new Vector3(x - 1, y - 1, z - 1), 0.45f, color);
        }

        /// <summary>
        /// Spins the planet after the frame's other updates, by _planetSpinSpeed degrees per second
        /// scaled by frame time.
        /// </summary>
        private void LateUpdate()
        {
            transform.Rotate(transform.up, _planetSpinSpeed * Time.deltaTime, Space.Self);
        }

        /// <summary>
        /// Runs per-frame simulation. Pollution and visibility pause while a save is loading;
        /// population, citizens and the two load balancers run on every frame. Afterwards it
        /// samples stored amounts for the trend view.
        /// </summary>
        private void Update()
        {
            if (!_isLoadingSavegame)
            {
                // Pollution management
                _pollutionManager.Update();

                // Map object visibility management
                if(_planetVisibilityManager != null)
                    _planetVisibilityManager.UpdateObjectVisibility();
            }
            _populationManager.Update();
            _citizenManager.Update();

            _resourceProducersLoadBalancer.BalancedUpdate(Time.deltaTime);
            _buildingsLoadBalancer.BalancedUpdate(Time.deltaTime);

            // Update resource historic data for trend view
            var time = (int) Mathf.Floor(Time.time);
            foreach (var resourceAmount in _storedResources)
            {
                if (!_resourceChangesHistory.ContainsKey(resourceAmount.Key))
                {
                    _resourceChangesHistory.Add(resourceAmount.Key, new List<Tuple<int, int>>());
                }

                var historyStored = _resourceChangesHistory[resourceAmount.Key];
                var lastTimeWindow = -1;
                var lastStoredAmount = -1;
                if (historyStored.Count > 0)
                {
                    var lastHistory = historyStored[historyStored.Count - 1];
                    lastTimeWindow = lastHistory.Item1;
                    lastStoredAmount = lastHistory.Item2;
                }

                // A sample is added only in a new second and only when the amount differs from the
                // last sample. For example, history ending (11,40) with 40 stored at second 12
                // adds nothing, while 45 stored adds (12,45). A change later in the same second is
                // recorded at the next second if the value still differs.
                if (lastTimeWindow != time)
                {
                    if (lastStoredAmount != resourceAmount.Value)
                    {
                        historyStored.Add(new Tuple<int, int>(time, resourceAmount.Value));
                    }
                }
            }
        }
        
        private void ManageObjectVisibility()
        {
        }

        // This is used to display outline on all the building rince galaxy when hovering a button of the galaxyUI
        public void HideAllBuildingBaseBoxes()
        {
            foreach (var building in _buildings)
            {
                building._buildingOverlayLayout.HideCollider();

                if (building.TryGetComponent<WoodcutterComponent>(out var woodcutterComponent))
                {
                    woodcutterComponent.DeactivateTooltipTrigger();
                }
            }
        }

        /// <summary>
        /// Mirror of HideAllBuildingBaseBoxes, which also turns woodcutter tooltip triggers back
        /// on.
        /// </summary>
        public void ShowAllBuildingBaseBoxes()
        {
            foreach (var building in _buildings)
            {
                building._buildingOverlayLayout.ShowCollider();

                if (building.TryGetComponent<WoodcutterComponent>(out var woodcutterComponent))
                {
                    woodcutterComponent.ActivateTooltipTrigger();
                }
            }
        }

        public Dictionary<ResourceType, int> GetStoredResources()
        {
            return _storedResources;
        }

        public bool HasCityCenter()
        {
            return _cityCenters.Count > 0;
        }

        public List<BuildingComponent> GetCityCenters()
        {
            return _cityCenters;
        }
        
        /// <summary>
        /// Adds to whatever is already stored rather than replacing it.
        /// </summary>
        public void SetInitialResources(Dictionary<ResourceType, int> initialResources)
        {
            ResourceUtilities.AddResources(_storedResources, initialResources);
        }

        public float GetOrbitSize()
        {
            return _orbitSize;
        }
        public void SelectPlanet()
        {
            // Selection is ignored while the game manager reports input as locked.
            if (!_gameManager.GetAreInputLocked())
            {
                _gameManager.SetSelectedPlanet(this);
            }
        }

        public class MilestoneInfo
        {
            public int _populationCount;
            public int _populationLevel;
        }

        public string GetPlanetName()
        {
            return _planetName;
        }

        public string GetPlanetReference()
        {
            return _planetReference;
        }

        public class TransportInfo
        {
            public int _inProgressTransportCount;
            public int _pendingTransportCount;
        }


        public List<ServiceProviderComponent> GetServiceProviders(ServiceType serviceType)
        {
            // Returns null for a service type that has never had a provider on this planet, and
            // the live internal list otherwise.
            _serviceProviders.TryGetValue(serviceType, out var serviceProviders);
            return serviceProviders;
        }

        public Dictionary<ResourceType, int> GetSpecificResources()
        {
            return _specificResources;
        }

        /// <summary>
        /// True when the position lies within the non-max service range of any city center,
        /// compared in world space. Once one center matches, the rest are not measured, and an
        /// empty city-center list returns false. Each city center needs a BuildingRangeComponent.
        /// </summary>
        public bool IsInCityCenterRange(Vector3 position)
        {
            bool inCityCenter = false;

            foreach (var cityCenter in _cityCenters)
            {
                if(!inCityCenter)
                    inCityCenter = Vector3.Distance(position, cityCenter.transform.position) <= cityCenter.GetComponent<BuildingRangeComponent>().GetServiceRange(false);
            }

            return inCityCenter;
        }

        /// <summary>
        /// Both renderers must be assigned. This method, unlike Start, does not check them for
        /// null.
        /// </summary>
        public void ShowNavZone(bool doesShowNavZone, bool doesShowCoastZone)
        {
            _navZoneRenderer.enabled = doesShowNavZone;

            _coastZoneRenderer.enabled = doesShowCoastZone;
            _coastZoneRenderer.gameObject.SetActive(doesShowCoastZone);
        }

        public void HideNavZone()
        {
            _navZoneRenderer.enabled = false;

            _coastZoneRenderer.enabled = false;
            _coastZoneRenderer.gameObject.SetActive(false);
        }

        public void ShowCityCenterRanges()
        {
            foreach (var cityCenter in _cityCenters)
            {
                cityCenter.GetComponent<BuildingRangeComponent>().ShowRange(true);
            }
        }

        public void HideCityCenterRanges()
        {
            foreach (var cityCenter in _cityCenters)
            {
                cityCenter.GetComponent<BuildingRangeComponent>().HideRange();
            }
        }

        public void ShowTransportProviderRanges()
        {
            foreach (var transporterProvider in _transporterProviders)
            {
                transporterProvider.GetComponent<BuildingRangeComponent>().ShowRange(true);
            }
        }

        public void HideTransportProviderRanges()
        {
            foreach (var transporterProvider in _transporterProviders)
            {
                transporterProvider.GetComponent<BuildingRangeComponent>().HideRange();
            }
        }

        public void ShowServiceProviderFullRanges()
        {
            foreach (var serviceProviders in _serviceProviders)
            {
                foreach (var serviceProvider in serviceProviders.Value)
                {
                    serviceProvider.GetComponent<BuildingRangeComponent>().ShowRange(true);
                }
            }
        }

        /// <summary>
        /// Limits the display to one service type and does nothing if no provider of that type has
        /// been built.
        /// </summary>
        public void ShowServiceProviderFullRanges(ServiceType serviceType)
        {
            if (_serviceProviders.TryGetValue(serviceType, out var serviceProviders))
            {
                foreach (var serviceProvider in serviceProviders)
                {
                    serviceProvider.GetComponent<BuildingRangeComponent>().ShowRange(true);
                }
            }
        }

        public void HideServiceProviderRanges()
        {
            foreach (var serviceProviders in _serviceProviders)
            {
                foreach (var serviceProvider in serviceProviders.Value)
                {
                    serviceProvider.GetComponent<BuildingRangeComponent>().HideRange();
                }
            }
        }
        

        public HashSet<ResourceType> GetDisplayedResources()
        {
            return _displayedResources;
        }

        /// <summary>
        /// Returns the last building of the type in build order, or null when there is none.
        /// </summary>
        public BuildingComponent GetBuilding(BuildingType buildingType)
        {
            BuildingComponent buildingComponent = null;
           
            foreach(var building in _buildings)
            {
                if(building.GetBuildingType() == buildingType)
                {
                    buildingComponent = building;
                }
            }

            return buildingComponent;
        }

        /// <summary>
        /// Returns a new list, so callers may change it without affecting _buildings.
        /// </summary>
        public List<BuildingComponent> GetBuildingsOfType(BuildingType buildingType)
        {
            var buildingComponents = new List<BuildingComponent>();
           
            foreach(var building in _buildings)
            {
                if(building.GetBuildingType() == buildingType)
                {
                    buildingComponents.Add(building);
                }
            }

            return buildingComponents;
        }

        public List<BuildingComponent> GetBuildings()
        {
            return _buildings;
        }

        public List<HouseComponent> GetHouses()
        {
            return _houseComponents;
        }

        public List<OutputStorageComponent> GetStorageBuildings()
        {
            return _outputStorages;
        }

        /// <summary>
        /// Keeps output storages whose world-space distance from the building is at most
        /// serviceRange, inclusive.
        /// </summary>
        public List<OutputStorageComponent> GetStorageBuildingsInRange(BuildingComponent buildingComponent, float serviceRange)
        {
            List<OutputStorageComponent> storageInRange = new List<OutputStorageComponent>();

            foreach (var storageBuildingComponent in _outputStorages)
            {
                var inRange = Vector3.Distance(buildingComponent.transform.position, storageBuildingComponent.transform.position) <= serviceRange;

                if(inRange)
                {
                    storageInRange.Add(storageBuildingComponent);
                }
            }

            return storageInRange;
        }
        
        public void SaveCameraSetting(GalaxyCameraController owner)
        {
            _lastGameCameraSetting = owner.GetCameraSettings();
        }

        public CameraSettings GetSavedCameraSetting()
        {
            return _lastGameCameraSetting;
        }

        /// <summary>
        /// Finds the population count and level needed to unlock the next population level. The
        /// planet's own locked conditions are searched when any remain, otherwise the empire's.
        /// Among conditions for the current available level, the last match wins. With no match,
        /// both fields stay 0.
        /// </summary>
        public MilestoneInfo GetNextPopulationLevelUnlockText()
        {
            var milestoneInfo = new MilestoneInfo();
           
            var populationInfo = _populationManager.GetPopulationInfo();
            if (populationInfo._progressionState._lockedConditions.Count > 0)
            {
                foreach (var unlockCondition in populationInfo._progressionState._lockedConditions)
                {
                    if (unlockCondition._unlockedFeature == UnlockType.UNLOCK_NEXT_POPULATION_LEVEL &&
                        unlockCondition._populationLevel == populationInfo._availablePopulationLevel)
                    {
                        milestoneInfo._populationCount = unlockCondition._populationCount;
                        milestoneInfo._populationLevel = unlockCondition._populationLevel;
                    }
                }
            }
            else
            {
                var lockedConditions = _gameManager.GetEmpireProgressionState()._lockedConditions;
                foreach (var unlockCondition in lockedConditions)
                {
                    if (unlockCondition._unlockedFeature == UnlockType.UNLOCK_NEXT_POPULATION_LEVEL &&
                        unlockCondition._populationLevel == populationInfo._availablePopulationLevel)
                    {
                        milestoneInfo._populationCount = unlockCondition._populationCount;
                        milestoneInfo._populationLevel = unlockCondition._populationLevel;
                    }
                }
            }

            return milestoneInfo;
        }

        /// <summary>
        /// Reports the first locked milestone that Peek returns, from the planet's conditions when
        /// any remain, otherwise from the empire's. With nothing left anywhere, both fields are 0.
        /// </summary>
        public MilestoneInfo GetNextMilestoneInfo()
        {
            var milestoneInfo = new MilestoneInfo();
            var populationInfo = _populationManager.GetPopulationInfo();
            if (populationInfo._progressionState._lockedConditions.Count > 0)
            {
                var unlockCondition = populationInfo._progressionState._lockedConditions.Peek();
                milestoneInfo._populationCount = unlockCondition._populationCount;
                milestoneInfo._populationLevel = unlockCondition._populationLevel;
            }
            else
            {
                var lockedConditions = _gameManager.GetEmpireProgressionState()._lockedConditions;
                if (lockedConditions.Count > 0)
                {
                    var unlockCondition = lockedConditions.Peek();
                    milestoneInfo._populationCount = unlockCondition._populationCount;
                    milestoneInfo._populationLevel = unlockCondition._populationLevel;
                }
            }

            return milestoneInfo;
        }

        /// <summary>
        /// The cached list holds providers within their maximum range. This rechecks each one
        /// against GetServiceRange instead, returning true if any passes and false when the
        /// building is not registered.
        /// </summary>
        public bool IsBuildingInRangeForTransport(RequireTransportComponent requireTransportComponent)
        {
            var hasRange = false;
            var buildingLocalPosition = requireTransportComponent.transform.localPosition;
            if (_buildingsInTransportProvidersMaxRange.TryGetValue(requireTransportComponent, out var transporterProviderComponents))
            {
                foreach (var transporterProviderComponent in transporterProviderComponents)
                {
                    if (Vector3.Distance(transporterProviderComponent.transform.localPosition, buildingLocalPosition) <= transporterProviderComponent.GetServiceRange())
                    {
                        hasRange = true;
                    }
                }
            }
            return hasRange;
        }
        
        /// <summary>
        /// Snapshots the planet into a new PlanetSaveData: resources, rotations, orphan trees not
        /// on the map, road graph, pending routes, unlocked buildings, population, every building
        /// with its optional component data, and orbiting ships.
        /// </summary>
        public SaveData.PlanetSaveData Save()
        {
            var planetSaveData = new PlanetSaveData
            {
                _planetReference = _planetReference,
                _storedResources = _storedResources,
                _displayedResources = _displayedResources,
                _buildingSaveDatas = new List<BuildingSaveData>(),
                _planetRotation = transform.localRotation,
                _planetOrbitRotation = transform.parent.localRotation,
                _orbitingSpaceships = new List<VehicleSaveData>(),
                _lastCameraSetting = _lastGameCameraSetting,
                _pendingSpaceRoutes = new List<SpaceRouteSaveData>(),
                _pollutionValue = _pollutionManager.GetPollutionValue(),
                _orphanTrees = new List<TreeSaveData>()
            };

            foreach (var orphanTree in _orphanTrees)
            {
                if(!orphanTree._isOnMap)
                {
                    planetSaveData._orphanTrees.Add(orphanTree.Save());
                }
            }

            planetSaveData._navigationGraph = _navigationGraph.Save();

            foreach (var spaceRoute in _pendingSpaceRoutes)
            {
                planetSaveData._pendingSpaceRoutes.Add(spaceRoute.Save());
            }

            planetSaveData._availableBuildings = new List<string>();
            foreach (var availableBuilding in _availableBuildings)
            {
                planetSaveData._availableBuildings.Add(availableBuilding.GetBuildingReference());
            }

            // Save ids are the current indices in _buildings and are assigned before population
            // and building data are written, so both see the same ids. Load maps them back through
            // buildingsBySaveId.
            for (var i = 0; i < _buildings.Count; i++)
            {
                var building = _buildings[i];
                building.SetSaveId(i);
            }

            // Saving while a load is in progress would capture a half-built planet.
            Assert.IsFalse(_isLoadingSavegame);

            // Population save
            planetSaveData._populationSaveData = _populationManager.Save();

            foreach (var building in _buildings)
            {
                var buildingSaveData = building.Save();

                if (building.TryGetComponent<ResourceProducerComponent>(out var producer))
                {
                    buildingSaveData._resourceProducerSaveData = producer.Save();
                }

                if (building.TryGetComponent<LocalJobRequestComponent>(out var localJobRequestComponent))
                {
                    buildingSaveData._localJobRequestSaveData = localJobRequestComponent.Save();
                }

                if (building.TryGetComponent<UpgradableComponent>(out var upgradableComponent))
                {
                    buildingSaveData._upgradableSaveData = upgradableComponent.Save();
                }

                if (building.TryGetComponent<MissionLauncherComponent>(out var missionLauncherComponent))
                {
                    buildingSaveData._missionLauncherSaveData = missionLauncherComponent.Save();
                }

                if (building.TryGetComponent<LandingPadComponent>(out var landingPadComponent))
                {
                    buildingSaveData._landingPadSaveData = landingPadComponent.Save();
                }

                if (building.TryGetComponent<RequireSpecificResourcesComponent>(out var requireSpecificResourcesComponent))
                {
                    buildingSaveData._resourceLocationSaveData = requireSpecificResourcesComponent.Save();
                }

                if (building.TryGetComponent<WoodcutterComponent>(out var woodcutterComponent))
                {
                    buildingSaveData._woodcutterSaveData = woodcutterComponent.Save();
                }

                planetSaveData._buildingSaveDatas.Add(buildingSaveData);
            }

            foreach (var vehicleComponent in _orbitingSpaceships)
            {
                var vehicleSaveData = vehicleComponent.Save();
                planetSaveData._orbitingSpaceships.Add(vehicleSaveData);
                // The orbit rotation is read from the ship's parent, the transform that Load
                // restores after AddOrbitingSpaceships.
                vehicleSaveData._orbitSaveData = new OrbitSaveData
                {
                    _rotation = vehicleComponent.transform.parent.localRotation
                };
            }

            return planetSaveData;
        }

        /// <summary>
        /// Coroutine that rebuilds the planet from save data, yielding one frame per building. It
        /// must run on a planet whose InitialiseDependencies has already run. _isLoadingSavegame
        /// stays true until the final step, so per-building population updates and part of Update
        /// are held back until then.
        /// </summary>
        public IEnumerator Load(PlanetSaveData planetSaveData)
        {
            _isLoadingSavegame = true;

            // We need to set the planet rotation before, as we need the transform.rotation to create inhabitants
            transform.localRotation = planetSaveData._planetRotation;
            transform.parent.localRotation = planetSaveData._planetOrbitRotation;
            _lastGameCameraSetting = planetSaveData._lastCameraSetting;
            _pollutionManager.SetPollutionValue(planetSaveData._pollutionValue);

            _availableBuildings.Clear();


            // A saved road graph is restored first and turned into segment objects, which is why
            // buildings are later built without changing the graph. The physics step beforehand
            // makes colliders current for the bridge BoxCasts.
            if (planetSaveData._navigationGraph != null)
            {
                _navigationGraph.Load(planetSaveData._navigationGraph);

                var uniqueRoadList = new List<Tuple<Vector3, Vector3>>();
                var uniqueRoads = _navigationGraph.GetUniqueRoads();
                foreach (var uniqueRoad in uniqueRoads)
                {
                    uniqueRoadList.Add(new Tuple<Vector3, Vector3>(uniqueRoad.Item1._localPosition, uniqueRoad.Item2._localPosition));
                }
                Physics.Simulate(1f);
                UpdateRoadsObjects(uniqueRoadList);
            }

            foreach (var treeSaveData in planetSaveData._orphanTrees)
            {
                // Saved orphan trees are spawned from GetTreePrefab, which can fall back to the
                // resource manager.
                var newTreeComponent = Instantiate(GetTreePrefab(), _treesRoot);
                newTreeComponent.Load(treeSaveData);
                var occlusionComponent = newTreeComponent.GetComponent<OcclusionComponent>();
                // Each loaded orphan tree is registered for visibility and raises dissipation by
                // one step, alongside the count set in InitialiseDependencies.
                _planetVisibilityManager.AddObject(occlusionComponent);

                _orphanTrees.Add(newTreeComponent);
                GetPollutionManager().IncreaseDissipationLevel();

                // If an orphan tree has been post loaded, we check if there are other trees in the vicinity of this newly loaded tree.
                // If any, destroy them.
                for (var orphanTreeIndex = _orphanTrees.Count - 1; orphanTreeIndex >= 0; orphanTreeIndex--)
                {
                    var orphanTree = _orphanTrees[orphanTreeIndex];
                    if (orphanTree._isOnMap)
                    {
                        if (Vector3.Distance(orphanTree.transform.position, newTreeComponent.transform.position) < 2f*newTreeComponent._treeSize)
                        {
                            DeleteTree(orphanTree);
                        }
                    }
                }
            }

            foreach (var availableBuilding in planetSaveData._availableBuildings)
            {
                var availableBuildingPrefab = _resourceManager.GetBuildingPrefab(availableBuilding);
                _availableBuildings.Add(availableBuildingPrefab);
            }

            // Resources
            _storedResources.Clear();
            ResourceUtilities.AddResources(_storedResources, planetSaveData._storedResources);

            if (planetSaveData._displayedResources != null)
            {
                _displayedResources.Clear();
                _displayedResources.UnionWith(planetSaveData._displayedResources);
            }

            // Population load
            if (planetSaveData._populationSaveData != null)
            {
                _populationManager.Load(planetSaveData._populationSaveData);
            }

            // Buildings
            var buildingsBySaveId = new Dictionary<long, BuildingComponent>();
            foreach (var buildingSaveData in planetSaveData._buildingSaveDatas)
            {
                // Yield to let the game render the planet to show the user at least something
                yield return null;

                var buildingPrefab = _resourceManager.GetBuildingPrefab(buildingSaveData._buildingReference);
                var buildingComponent = Instantiate(buildingPrefab, _buildingsRoot);
                buildingComponent.InitialiseDependencies(_resourceManager, _eventManager, _gameManager);

                // The saved position is projected back onto the sphere surface before the building
                // loads it, e.g. (0,101,0) on a radius of 100 becomes (0,100,0).
                buildingSaveData._buildingPosition = buildingSaveData._buildingPosition.normalized * _radius;

                buildingComponent.Load(buildingSaveData);
                // Dictionary.Add throws on a repeated save id, so the ids written by Save must be
                // unique.
                buildingsBySaveId.Add(buildingComponent.GetSaveId(), buildingComponent);
                Build(buildingComponent, planetSaveData._navigationGraph == null);

                // Component state is loaded after Build, which has already run the component
                // initialisation through the resource manager.
                if (buildingSaveData._upgradableSaveData != null)
                {
                    buildingComponent.GetComponent<UpgradableComponent>().Load(buildingSaveData._upgradableSaveData);
                }

                if (buildingSaveData._resourceProducerSaveData != null)
                {
                    buildingComponent.GetComponent<ResourceProducerComponent>().Load(buildingSaveData._resourceProducerSaveData);
                }

                if (buildingSaveData._localJobRequestSaveData != null)
                {
                    if(buildingComponent.TryGetComponent<LocalJobRequestComponent>(out var localJobRequestComponent))
                        localJobRequestComponent.Load(buildingSaveData._localJobRequestSaveData);
                }

                if (buildingSaveData._missionLauncherSaveData != null)
                {
                    buildingComponent.GetComponent<MissionLauncherComponent>().Load(buildingSaveData._missionLauncherSaveData);
                }

                if (buildingSaveData._resourceLocationSaveData != null)
                {
                    buildingComponent.GetComponent<RequireSpecificResourcesComponent>().Load(buildingSaveData._resourceLocationSaveData, this);
                }

                if (buildingSaveData._landingPadSaveData != null)
                {
                    buildingComponent.GetComponent<LandingPadComponent>().Load(buildingSaveData._landingPadSaveData);
                }

                if (buildingSaveData._woodcutterSaveData != null)
                {
                    buildingComponent.GetComponent<WoodcutterComponent>().Load(buildingSaveData._woodcutterSaveData);
                }

                if (buildingSaveData._isShutdown)
                {
                    buildingComponent.Shutdown();
                }

                // Disable to avoid a performance hit at loading (OnEnable and OnDisable are relatively expensive)
                buildingComponent.gameObject.SetActive(false);
            }

            // Buildings are switched on only for the visibility reset and the woodcutter tree-cell
            // refresh, then off again while population and ships are restored.
            foreach (var buildingComponent in _buildings)
            {
                buildingComponent.gameObject.SetActive(true);
            }

            if(_planetVisibilityManager != null)
                _planetVisibilityManager.ShowAllObjects();

            UpdateWoodcutterTreeCellsAfterLoad();

            // Disable all buildings back, so the ones that will not be render are not executing their OnEnable and OnDisable behaviour
            foreach (var buildingComponent in _buildings)
            {
                buildingComponent.gameObject.SetActive(false);
            }

            // Population links are rebuilt from save ids, then employment, population limit and
            // housing are recomputed once for the whole planet.
            _populationManager.ReassignBuildingsAfterLoad(buildingsBySaveId);
            _populationManager.UpdatePopulationEmployment();
            _populationManager.UpdateAvailablePopulationLimit();
            _populationManager.UpdatePopulationHousing();

            // Orbiting spaceships
            foreach (var vehicleSaveData in planetSaveData._orbitingSpaceships)
            {
                var spaceshipPrefab = _resourceManager.GetVehiclePrefab(vehicleSaveData._vehicleType);
                var spaceshipInstance = Instantiate(spaceshipPrefab, transform);
                spaceshipInstance.InitialiseDependencies(_gameManager);
                spaceshipInstance.Load(vehicleSaveData);

                AddOrbitingSpaceships(spaceshipInstance);
                // The rotation is applied to the ship's parent after AddOrbitingSpaceships,
                // matching the transform Save reads it from.
                spaceshipInstance.transform.parent.localRotation = vehicleSaveData._orbitSaveData._rotation;
            }

            // Re-enable buildings as they need to initialize themselves in OnEnable to work correctly
            foreach (var buildingComponent in _buildings)
            {
                buildingComponent.gameObject.SetActive(true);
            }

            _pendingSpaceRoutes.Clear();
            if (planetSaveData._pendingSpaceRoutes != null)
            {
                foreach (var pendingSpaceRouteSaveData in planetSaveData._pendingSpaceRoutes)
                {
                    var spaceRouteData = new SpaceRouteData();
                    spaceRouteData.Load(pendingSpaceRouteSaveData, _gameManager.GetSolarSystem());
                    _pendingSpaceRoutes.Add(spaceRouteData);
                }
            }

            // Cleared only when the coroutine reaches its end; a load stopped midway leaves the
            // flag set.
            _isLoadingSavegame = false;
        }
        private void UpdateWoodcutterTreeCellsAfterLoad()
        {
            foreach (var woodcutterComponent in _woodcutters)
            {
                woodcutterComponent.UpdateTreeCells();
            }
        }

        /// <summary>
        /// Stops the ship's engine and attaches a new OrbitComponent tied to this planet on every
        /// call.
        /// </summary>
        public void AddOrbitingSpaceships(VehicleComponent spaceship)
        {
            spaceship.StopEngine();
            _orbitingSpaceships.Add(spaceship);

            var orbitComponent = spaceship.gameObject.AddComponent<OrbitComponent>();
            orbitComponent.SetCurrentPlanet(this);
        }

        /// <summary>
        /// Returns the live history list when one exists, so changes made by the caller reach the
        /// planet's own samples. Otherwise it returns a new empty list.
        /// </summary>
        public List<Tuple<int, int>> GetResourceSampledHistory(ResourceType resourceType)
        {
            var results = new List<Tuple<int, int>>();
            if (_resourceChangesHistory.TryGetValue(resourceType, out var value))
            {
                results = value;
            }

            return results;
        }

        /// <summary>
        /// Sums consecutive differences of the samples within the trend range, which reduces to
        /// last minus first. For example, samples 40, 45 and 43 give 5 + (-2) = 3. With fewer than
        /// two samples the trend is 0.
        /// </summary>
        public float GetResourceTrend(ResourceType resourceType)
        {
            float trend = 0;
            if (_resourceChangesHistory.ContainsKey(resourceType))
            {
                var history = ResourceUtilities.GetResourcesHistoryInRange(_resourceChangesHistory[resourceType], Config.PLANET_TREND_RANGE, Time.time);
                for (var resourceChangeIndex = 1; resourceChangeIndex < history.Count; resourceChangeIndex++)
                {
                    trend += history[resourceChangeIndex].Item2 - history[resourceChangeIndex - 1].Item2;
                }
            }
            return trend;
        }

        public RoadGraph GetNavigationGraph()
        {
            return _navigationGraph;
        }

        /// <summary>
        /// Counts unfinished jobs. Assigned jobs are in progress. Unassigned jobs count as pending
        /// only while the planet has at least one unit of storage free for their resource.
        /// </summary>
        public TransportInfo GetTransportsInfo()
        {
            var transportInfo = new TransportInfo();

            var transportRequests = GetTransportRequestQueue();
            foreach (var transportRequest in transportRequests)
            {
                if (!transportRequest._isDone)
                {
                    if (transportRequest._transporterComponent == null)
                    {
                        var resourceType = transportRequest._resourceType;
                        var availableStorage = GetAvailableStorage(resourceType);
                        if (availableStorage >= 1)
                        {
                            transportInfo._pendingTransportCount++;
                        }
                    }
                    else
                    {
                        transportInfo._inProgressTransportCount++;
                    }
                }
            }
            return transportInfo;
        }

        public class PathInfo
        {
            public List<RoadNode> path;
            public int requestCount = 0;
        }

        public void RequestTransport(TransportJob transportJob)
        {
            // Queuing the same job twice is caught only where Unity assertions are compiled in.
            Assert.IsFalse(_requestedTransportQueue.Contains(transportJob));
            _requestedTransportQueue.Add(transportJob);
        }

        /// <summary>
        /// Moves an unassigned job to the front of the queue, but only while storage for its
        /// resource is free. It also hands the job at once to the transporter closest to its origin
        /// storage, cancelling that transporter's current transport.
        /// </summary>
        public void Prioritize(TransportJob transportJob)
        {
            if(transportJob._transporterComponent != null)
            {
                // Can't prioritize something already transporting
                return;
            }

            var availableStorage = GetAvailableStorage(transportJob._resourceType);
            if (availableStorage > 0)
            {
                _requestedTransportQueue.Remove(transportJob);
                _requestedTransportQueue.Insert(0, transportJob);

                // Find the closest transporter to the origin node of job, to try to transporter it immediately
                var availableTransporters = new List<Tuple<TransporterComponent, TransporterProviderComponent>>();
                Tuple<TransporterComponent, TransporterProviderComponent> closestTransporter = null;
                var currentTransporterDistance = Mathf.Infinity;

                // Find available or empty transporters in range and register them
                foreach (var transporterProvider in _transporterProviders)
                {
                    foreach (var transporterComponent in transporterProvider.GetAvailableOrEmptyTransportersInRange(transportJob))
                    {
                        availableTransporters.Add(new Tuple<TransporterComponent, TransporterProviderComponent>(transporterComponent, transporterProvider));
                    }
                }

                // Evaluate closest transporter
                foreach (var transporter in availableTransporters)
                {
                    // Distance is measured from each transporter's local position to the job's
                    // origin storage position. Only a strictly shorter distance replaces the
                    // current choice, so ties keep the first candidate found.
                    var distance = Vector3.Distance(transporter.Item1.transform.localPosition, transportJob._originStorageBuildingLocalPosition);
                    if (distance < currentTransporterDistance)
                    {
                        closestTransporter = transporter;
                        currentTransporterDistance = distance;
                    }
                }

                // Give the job to the available transporter if found
                if (closestTransporter != null)
                {
                    closestTransporter.Item1.CancelTransport();

                    // The job's destination becomes the chosen transporter's provider's
                    // StorageProxyComponent, replacing any destination the job had before.
                    transportJob._destinationStorageBuilding = closestTransporter.Item2.GetComponent<StorageProxyComponent>();
                    closestTransporter.Item1.AssignJob(transportJob);
                }
            }
        }

        public List<TransportJob> GetTransportRequestQueue()
        {
            return _requestedTransportQueue;
        }

        /// <summary>
        /// Creates the entry at zero on first use, then adds the quantity.
        /// </summary>
        public void AddPendingResources(ResourceType resourceType, int quantity)
        {
            if (!_pendingResources.TryGetValue(resourceType, out _))
            {
                _pendingResources.Add(resourceType, 0);
            }
            _pendingResources[resourceType] += quantity;
        }

        /// <summary>
        /// Clamps the result at zero with a warning, e.g. pending 3 minus 5 leaves 0. A type that
        /// was never added only logs a warning.
        /// </summary>
        public void RemovePendingResources(ResourceType resourcesToRemove, int quantity)
        {
            if (_pendingResources.ContainsKey(resourcesToRemove))
            {
                _pendingResources[resourcesToRemove] -= quantity;
                if (_pendingResources[resourcesToRemove] < 0)
                {
                    _pendingResources[resourcesToRemove] = 0;
                    Debug.LogWarning($"{nameof(_pendingResources)} error: {resourcesToRemove} < 0");
                }
            }
            else
            {
                Debug.LogWarning($"{nameof(_pendingResources)} error: {resourcesToRemove} not found!");
            }
        }

        /// <summary>
        /// Free storage is capacity minus stored minus pending, e.g. 200 − 150 − 30 = 20. The
        /// result is negative when the total exceeds capacity, such as after a warehouse is
        /// removed.
        /// </summary>
        public int GetAvailableStorage(ResourceType resourceType)
        {
            int occupiedStorages = 0;
            if (_storedResources.TryGetValue(resourceType, out var storageValue))
            {
                occupiedStorages += storageValue;
            }
            if (_pendingResources.TryGetValue(resourceType, out var pendingValue))
            {
                occupiedStorages += pendingValue;
            }
            return _planetStorageSize - occupiedStorages;
        }

        public void CleanTransportRequest(TransportJob currentTransportRequest)
        {
            _requestedTransportQueue.Remove(currentTransportRequest);
        }

        /// <summary>
        /// Counts producers that output the resource and are running. GetShutdownProducerCount
        /// counts the rest, so the two sum to all producers of that resource.
        /// </summary>
        public int GetProducerCount(ResourceType resourceType)
        {
            var count = 0;

            foreach (var producer in _resourceProducers)
            {
                if (producer.GetProductionData()._outputs.ContainsKey(resourceType) && !producer.GetComponent<BuildingComponent>().GetIsShutdown())
                {
                    count++;
                }
            }
            
            return count;
        }

        public int GetShutdownProducerCount(ResourceType resourceType)
        {
            var count = 0;
            
            foreach (var producer in _resourceProducers)
            {
                if (producer.GetProductionData()._outputs.ContainsKey(resourceType) && producer.GetComponent<BuildingComponent>().GetIsShutdown())
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Adds GetCurrentProductionEachDay of every producer with the resource among its outputs,
        /// shut down or not.
        /// </summary>
        public float GetProductionEachDay(ResourceType resourceType)
        {
            float productionEachDay = 0;

            foreach (var resourceProducer in _resourceProducers)
            {
                var productionData = resourceProducer.GetProductionData();
                if (productionData._outputs.ContainsKey(resourceType))
                {
                    productionEachDay += resourceProducer.GetCurrentProductionEachDay();
                }
            }

            return productionEachDay;
        }

        /// <summary>
        /// Moves the camera to the next resource location of the given type and selects it,
        /// wrapping around. For example, with 3 matching locations and the shared index at 2, it
        /// selects index 0.
        /// </summary>
        public void SelectNextResourceLocation(ResourceType resourceType)
        {
            var availableResourceLocationsComponent = new List<ResourceLocation>();
            foreach (var resourceLocation in _resourceLocations)
            {
                if(resourceLocation.GetResourceType() == resourceType)
                    availableResourceLocationsComponent.Add(resourceLocation);
            }

            if (availableResourceLocationsComponent.Count > 0)
            {
                var newBuildingIndex = (_selectedBuildingIndex + 1) % availableResourceLocationsComponent.Count;

                if (newBuildingIndex < availableResourceLocationsComponent.Count)
                {
                    var cam = _gameManager.GetCameraController();
                    var camTransform = cam.transform;
                    var buildingTransform = availableResourceLocationsComponent[newBuildingIndex].transform.GetChild(0);
                    var buildingPosition = buildingTransform.position;
                    var relativePositionToBuilding = transform.InverseTransformPoint(buildingPosition);

                    // Rotates the camera so its surface node's direction turns toward the target's
                    // planet-local direction, then tilts it about its right axis by the
                    // controller's x rotation.
                    var rotation = Quaternion.FromToRotation(cam.GetSurfaceNode().localPosition, relativePositionToBuilding);
                    camTransform.localRotation = rotation;
                    camTransform.Rotate(camTransform.right, cam.GetXRotationComponent(), Space.World);

                    _selectedBuildingIndex = newBuildingIndex;
                    _gameManager.SetSelectedBuilding(availableResourceLocationsComponent[newBuildingIndex].GetComponent<BuildingComponent>());
                }
            }
        }

        /// <summary>
        /// Same cycling as SelectNextResourceLocation, but over producers that output the resource.
        /// It aims at the producer's local position, which is planet-local because producers sit
        /// under the buildings root.
        /// </summary>
        public void SelectNextBuilding(ResourceType resourceType)
        {
            var availableResourceProducersComponent = new List<ResourceProducerComponent>();
            foreach (var producer in _resourceProducers)
            {
                if(producer.GetProductionData()._outputs.ContainsKey(resourceType))
                    availableResourceProducersComponent.Add(producer);
            }

            if (availableResourceProducersComponent.Count > 0)
            {
                var newBuildingIndex = (_selectedBuildingIndex + 1) % availableResourceProducersComponent.Count;
            
                if(newBuildingIndex < availableResourceProducersComponent.Count)
                {
                    var cam = _gameManager.GetCameraController();
                    var camTransform = cam.transform;
                    var buildingTransform = availableResourceProducersComponent[newBuildingIndex].transform;
                    var buildingPosition = buildingTransform.localPosition;
                    var rotation = Quaternion.FromToRotation(cam.GetSurfaceNode().localPosition, buildingPosition);
                    camTransform.localRotation = rotation;
                    camTransform.Rotate(camTransform.right, cam.GetXRotationComponent(), Space.World);

                    _selectedBuildingIndex = newBuildingIndex;
                    _gameManager.SetSelectedBuilding(availableResourceProducersComponent[newBuildingIndex].GetComponent<BuildingComponent>());
                }
            }
        }

        /// <summary>
        /// Sums what every producer holds in its output storage for the resource, still waiting for
        /// pickup.
        /// </summary>
        public int GetProductionWaitingForTransport(ResourceType resourceType)
        {
            int productionWaitingForTransport = 0;

            foreach (var resourceProducer in _resourceProducers)
            {
                var outputStorage = resourceProducer.GetOutputStorage().GetStoredResources();
                if (outputStorage.ContainsKey(resourceType))
                {
                    productionWaitingForTransport += outputStorage[resourceType];
                }
            }

            return productionWaitingForTransport;
        }

        public void QueueSpaceRoute(SpaceRouteData spaceRouteData)
        {
            _pendingSpaceRoutes.Add(spaceRouteData);
        }

        public int GetSpaceRouteQueueSize()
        {
            return _pendingSpaceRoutes.Count;
        }

        public List<SpaceRouteData> GetMissionQueue()
        {
            return _pendingSpaceRoutes;
        }

        /// <summary>
        /// Moves a route from one position to another. For example, moving index 0 to 2 in [A,B,C]
        /// gives [B,C,A]. Indices must be within the list, or RemoveAt and Insert throw.
        /// </summary>
        public void UpdateMissionOrder(int previousMissionIndex, int newMissionIndex)
        {
            Assert.IsTrue(previousMissionIndex >= 0);
            Assert.IsTrue(newMissionIndex >= 0);

            if (previousMissionIndex != newMissionIndex)
            {
                var spaceRoute = _pendingSpaceRoutes[previousMissionIndex];
                _pendingSpaceRoutes.RemoveAt(previousMissionIndex);
                _pendingSpaceRoutes.Insert(newMissionIndex, spaceRoute);
            }
        }

        /// <summary>
        /// Removes and returns the first route a ship can take now, or returns null. Routes being
        /// edited are skipped. A route whose current stopover is another planet is taken at once.
        /// </summary>
        public SpaceRouteData PullNextSpaceRoute()
        {
            SpaceRouteData spaceRouteData = null;
            var index = 0;
            for (; index < _pendingSpaceRoutes.Count; index++)
            {
                var pendingSpaceRouteData = _pendingSpaceRoutes[index];
                if (pendingSpaceRouteData._isEdited)
                {
                    continue;
                }

                var previousStopover = pendingSpaceRouteData._stopovers[pendingSpaceRouteData._currentStopoverIndex];
                if (previousStopover._planet == this)
                {
                    // The next stopover wraps around, e.g. with 3 stopovers and current index 2
                    // the next index is 0.
                    var nextStopoverIndex = (pendingSpaceRouteData._currentStopoverIndex + 1) % pendingSpaceRouteData._stopovers.Count;
                    var nextStopover = pendingSpaceRouteData._stopovers[nextStopoverIndex];
                    var nextPlanet = nextStopover._planet;
                    var hasFoundMission = true;
                    foreach (var loadedResource in previousStopover._loadedResources)
                    {
                        // Any resource loaded here with a positive amount must find free storage
                        // on the next planet, or the route waits.
                        if (loadedResource.Value > 0 && nextPlanet.GetAvailableStorage(loadedResource.Key) <= 0)
                        {
                            hasFoundMission = false;
                        }
                    }

                    // A route also goes ahead when the next planet's storage is at most one city
                    // center's worth, even if the storage check failed.
                    if (hasFoundMission || nextPlanet._planetStorageSize <= GameplayConfig.CITY_CENTER_STORAGE_SIZE)
                    {
                        spaceRouteData = pendingSpaceRouteData;
                        break;
                    }
                }
                else
                {
                    spaceRouteData = pendingSpaceRouteData;
                    break;
                }
            }

            if (spaceRouteData != null)
            {
                spaceRouteData = _pendingSpaceRoutes[index];
                _pendingSpaceRoutes.RemoveAt(index);
            }
            
            return spaceRouteData;
        }

        public void CancelSpaceRoute(SpaceRouteData spaceRouteData)
        {
            for (var index = 0; index < _pendingSpaceRoutes.Count; index++)
            {
                if (_pendingSpaceRoutes[index] == spaceRouteData)
                {
                    _pendingSpaceRoutes.RemoveAt(index);
                    return;
                }
            }
        }

        public List<BuildingData> GetBuildingDatas()
        {
            var buildingDatas = new List<BuildingData>();
            foreach (var building in _buildings)
            {
                buildingDatas.Add(building.GetBuildingData());
            }

            return buildingDatas;
        }

        public float GetCitizenConsumptionMalus()
        {
            // Interpolates between the two configured penalties by unhappiness: happiness 1 gives
            // the minimum, 0 gives the maximum, and 0.5 gives the midpoint.
            return GameplayConfig.MIN_HAPPINESS_RELATED_CONSUMPTION_MALUS + (1f - GetPollutionManager().GetCitizenHappinessValue()) * (GameplayConfig.MAX_HAPPINESS_RELATED_CONSUMPTION_MALUS - GameplayConfig.MIN_HAPPINESS_RELATED_CONSUMPTION_MALUS);
        }

        public Transform GetTreesRootObject()
        {
            return _treesRoot;
        }

        /// <summary>
        /// Removes every matching entry from the orphan list, lowering dissipation once per match.
        /// It then unregisters the tree from visibility and destroys it. Trees not in the list,
        /// such as woodcutter-owned ones, are destroyed without changing dissipation.
        /// </summary>
        public void DeleteTree(TreeComponent treeToDelete)
        {
            for (int treeIndex = _orphanTrees.Count - 1; treeIndex >= 0; treeIndex--)
            {
                var orphanTree = _orphanTrees[treeIndex];
                if (orphanTree == treeToDelete)
                {
                    _orphanTrees.RemoveAt(treeIndex);
                    GetPollutionManager().DecreaseDissipationLevel();                    
                }
            }

            _planetVisibilityManager.RemoveObject(treeToDelete.GetComponent<OcclusionComponent>());
            Destroy(treeToDelete.gameObject);
        }

        /// <summary>
        /// Only the list is updated; pollution dissipation is left as it is.
        /// </summary>
        public void RegisterOrphanTree(TreeComponent treeComponent)
        {
            _orphanTrees.Add(treeComponent);
        }

        /// <summary>
        /// Adds every resource type present in storage, even with an amount of zero, to the
        /// displayed set.
        /// </summary>
        public void UpdateDisplayedResources()
        {
            foreach (var resource in _storedResources)
            {
                if (!_displayedResources.Contains(resource.Key))
                {
                    _displayedResources.Add(resource.Key);
                }
            }
        }

        public List<BuildingComponent> GetTradeRoutePlanners()
        {
            return _tradeRoutePlanners;
        }

        public void ChangeMaxJobCount(int maxJobDelta)
        {
            _maxJobCount += maxJobDelta;
        }

        /// <summary>
        /// Applies a signed change to the filled job count, e.g. −2 when two workers leave.
        /// </summary>
        public void ChangeJobCount(int jobDelta)
        {
            _jobCount += jobDelta;
        }
    }
}
