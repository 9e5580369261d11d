/*
 * Drives interactive placement of buildings on the selected planet. A prefab is instantiated as a
 * kinematic ghost one frame after it is chosen, then each frame Update moves it to where the mouse
 * ray meets the planet sphere and asks the ghost whether it can be built there. A valid left press
 * either switches to a rotation step or, for buildings tied to a resource location, docks and
 * builds at once; in the rotation step, releasing the button builds if the spot is still valid.
 * Building deducts costs, hands the object to the planet, remembers its rotation for the next
 * ghost and leaves build mode, while holding Shift restarts with the same prefab.
 * InitialiseDependencies must run first, because Update does nothing while the game manager is
 * null.
 */
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Types;
using Ixmezo.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;

namespace Ixmezo.Managers
{
    public class BuildManager : MonoBehaviour
    {
        /// <summary>
        /// NONE keeps Update idle even while the game is in BUILDING mode, for example during the
        /// frame SetSelection waits before creating the ghost.
        /// </summary>
        private BuildingPlacementMode _buildingPlacementMode = BuildingPlacementMode.NONE;

        /// <summary>
        /// The ghost being placed. PersistBuilding hands it to the planet and does not destroy it;
        /// every other exit path destroys it through ExitBuildMode.
        /// </summary>
        BuildingComponent _currentSelection = null;

        InputManager _inputManager = null;
        GameManager _gameManager = null;
        ResourceManager _resourceManager = null;
        EventManager _eventManager = null;

        /// <summary>
        /// The three masks stay 0 until Start fills them from layer names.
        /// </summary>
        private int _navZoneLayerMask = 0;
        private int _coastZoneLayerMask = 0;
        private int _resourceLocationLayerMask = 0;
        GalaxyCameraController _galaxyCameraController = null;
        /// <summary>
        /// Kept so that chain building can spawn another ghost of the same prefab after each
        /// placement or cancel.
        /// </summary>
        BuildingComponent _currentBlueprintPrefab = null;
        /// <summary>
        /// True for buildings that need a resource location. They skip the ROTATION step and take
        /// their orientation from the location they dock to.
        /// </summary>
        bool _isBuildingOrientationLocked = false;
        /// <summary>
        /// Chosen per ghost in SetSelection and passed to CanBuildOnGround each frame.
        /// </summary>
        int _zoneLayerMask = 0;

        /// <summary>
        /// Only distance and point are written. If the ray misses the planet, the previous frame's
        /// values stay and are still used for the build check.
        /// </summary>
        RaycastHit _lastGroundHit;


        // To set up default rotation of the next selection
        Transform _previousTransform = null;
        /// <summary>
        /// These hold references to the last built building's transforms, not copies, so the next
        /// ghost copies whatever rotation that building has at the moment it spawns.
        /// </summary>
        Transform _previousRotationNodeTransform = null;

        // Event Handling
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper = null;


        /// <summary>
        /// BLUEPRINT makes the ghost follow the cursor over the surface. ROTATION keeps its
        /// position and turns its rotation node toward the cursor.
        /// </summary>
        private enum BuildingPlacementMode
        {
            NONE,    // No BuildingPlacementMode means no 'mode' available.
            BLUEPRINT,
            ROTATION
        }

        /// <summary>
        /// Stores the managers and subscribes to three events through the helper. Each handler
        /// leaves build mode only while the game is in BUILDING mode.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, InputManager inputManager, ResourceManager resourceManager, EventManager eventManager, GalaxyCameraController galaxyCameraController)
        {
            _gameManager = gameManager;
            _inputManager = inputManager;
            _resourceManager = resourceManager;
            _eventManager = eventManager;
            _galaxyCameraController = galaxyCameraController;

            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PlanetSelectionEvent>(OnPlanetDeselectedEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<MessageBoxEvent>(OnMessageBoxEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PauseGameEvent>(OnPauseGameEvent);
        }


        /// <summary>
        /// The helper unregisters the subscriptions. The null check covers an object destroyed
        /// before InitialiseDependencies ever ran.
        /// </summary>
        private void OnDestroy()
        {
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }

        void Start()
        {
            // LayerMask.GetMask returns 0 for a layer name that does not exist, which would make
            // the matching zone check find nothing.
            _navZoneLayerMask = LayerMask.GetMask("NavZone");
            _coastZoneLayerMask = LayerMask.GetMask("CoastZone");
            _resourceLocationLayerMask = LayerMask.GetMask("ResourceLocation");
        }


        private void OnPlanetDeselectedEvent(GameEvent gameEvent)
        {
            // The cast relies on this handler being registered only for PlanetSelectionEvent.
            // Selection events other than DESELECTED are ignored.
            PlanetSelectionEvent planetSelectionEvent = gameEvent as PlanetSelectionEvent;
            if (planetSelectionEvent._selectionStatusType == SelectionStatusType.DESELECTED)
            {
                if (_gameManager.GetIngameMode() == IngameModeType.BUILDING)
                {
                    ExitBuildMode();
                }
            }
        }

        private void OnMessageBoxEvent(GameEvent gameEvent)
        {
            if (_gameManager.GetIngameMode() == IngameModeType.BUILDING)
            {
                ExitBuildMode();
            }
        }

        private void OnPauseGameEvent(GameEvent gameEvent)
        {
            if (_gameManager.GetIngameMode() == IngameModeType.BUILDING)
            {
                ExitBuildMode();
            }
        }


        /// <summary>
        /// Any existing ghost is destroyed and its overlays hidden before the new prefab is stored.
        /// The ghost itself is only created by the coroutine on the next frame.
        /// </summary>
        public void SetCurrentBlueprintPrefab(BuildingComponent buildingPrefab)
        {
            if (_currentSelection != null)
            {
                GameObject.Destroy(_currentSelection.gameObject);
                ExitBuildMode();
            }

            _currentBlueprintPrefab = buildingPrefab;

            StartCoroutine(SetSelection(buildingPrefab));
        }

        /// <summary>
        /// Steps run in this order: placement mode, planet overlays, instantiation, game mode,
        /// ghost data, physics, inherited rotation, components, range overlays, then the zone mask.
        /// </summary>
        private IEnumerator SetSelection(BuildingComponent selectedPrefab)
        {
            // Decouple yourself from the initial trigger to avoid double click event
            yield return null;

            _buildingPlacementMode = BuildingPlacementMode.BLUEPRINT;

            Planet selectedPlanet = _gameManager.GetSelectedPlanet();

            // UI visual configuration
            selectedPlanet.ShowAllBuildingBaseBoxes();

            // Creation
            _currentSelection = GameObject.Instantiate(selectedPrefab, selectedPlanet.transform);

            _gameManager.SetIngameMode(IngameModeType.BUILDING, _currentSelection);

            // Apply as a blueprint ghost
            _resourceManager.InitialiseData(_currentSelection, false);
            _currentSelection.InitialiseDependencies(_resourceManager, _eventManager, _gameManager);

            _currentSelection._buildingOverlayLayout.ShowCollider();

            // Apply blueprint physics
            Rigidbody addedRigidbody = _currentSelection.gameObject.AddComponent<Rigidbody>();
            // Kinematic and gravity-free, so the ghost stays exactly where Update places it.
            // PersistBuilding removes this Rigidbody again.
            addedRigidbody.isKinematic = true;
            addedRigidbody.useGravity = false;

            _currentSelection._buildingOverlayLayout.DisableHighlight();

            // Apply previous building transform, if it applies
            if (_previousTransform != null)
            {
                _currentSelection.transform.localRotation = _previousTransform.localRotation;
            }

            if (_previousRotationNodeTransform != null)
            {
                _currentSelection.GetRotationNode().localRotation = _previousRotationNodeTransform.localRotation;
            }

            if (_currentSelection.TryGetComponent(out UpgradableComponent upgradableComponent))
            {
                upgradableComponent.InitialiseDependencies(_resourceManager);
                // A fresh ghost always starts at level 1.
                upgradableComponent.SetCurrentLevel(1);
            }

            if (_currentSelection.TryGetComponent(out BuildingRangeComponent buildingRangeComponent))
            {
                buildingRangeComponent.ShowRange(true);
            }

            // The first argument is true for every building type except COAST_BUILDABLE.
            selectedPlanet.ShowNavZone(_currentSelection.GetBuildingType() != BuildingType.COAST_BUILDABLE, false);
            selectedPlanet.ShowCityCenterRanges();

            LightDetectorComponent lightDetectorComponent = _currentSelection.GetComponentInChildren<LightDetectorComponent>();
            lightDetectorComponent.TurnOff();

            // Houses show the full ranges of all service providers, service providers show only
            // ranges of their own service type, and any other building shows transport ranges.
            if (selectedPrefab.GetBuildingType() == BuildingType.HOUSE)
            {
                selectedPlanet.ShowServiceProviderFullRanges();
            }
            else if (selectedPrefab.TryGetComponent(out ServiceProviderComponent prefabServiceProviderComponent))
            {
                selectedPlanet.ShowServiceProviderFullRanges(prefabServiceProviderComponent.GetServiceType());
            }
            else
            {
                selectedPlanet.ShowTransportProviderRanges();
            }

            // The later checks take precedence. Nav zone is the default, coast zone replaces it
            // for coast buildings, and a required resource location replaces either and locks
            // orientation. A coast building that requires a resource location therefore ends up
            // with the resource-location mask.
            _zoneLayerMask = _navZoneLayerMask;

            if (_currentSelection.GetBuildingType() == BuildingType.COAST_BUILDABLE)
            {
                _zoneLayerMask = _coastZoneLayerMask;
            }

            _isBuildingOrientationLocked = false;

            if (_currentSelection.TryGetComponent(out RequireSpecificResourcesComponent requireSpecificResourcesComponent))
            {
                if (requireSpecificResourcesComponent.GetDoesRequireResourceLocation())
                {
                    _zoneLayerMask = _resourceLocationLayerMask;
                    _isBuildingOrientationLocked = true;
                }
            }
        }

        /// <summary>
        /// Runs only in BUILDING mode with a ghost in placement. Nothing happens while game input
        /// is locked.
        /// </summary>
        void Update()
        {
            if ((_gameManager != null)
                && (_gameManager.GetIngameMode() == IngameModeType.BUILDING)
                && (_buildingPlacementMode != BuildingPlacementMode.NONE))
            {
                Assert.IsNotNull(_currentSelection);

                Planet currentPlanet = _gameManager.GetSelectedPlanet();
                Assert.IsNotNull(currentPlanet);

                if (_inputManager.AreGameInputLocked() == false)
                {
                    // Right-click release or Escape cancels placement and destroys the ghost.
                    if (_inputManager.IsRightButtonUpAsButton() || Keyboard.current[Key.Escape].wasReleasedThisFrame)
                    {
                        ExitBuildMode();
                    }
                    else
                    {
                        Vector3 mouse = Mouse.current.position.ReadValue();
                        Camera galaxyCamera = _galaxyCameraController.GetCamera();
                        Transform currentSelectionTransform = _currentSelection.transform;
                        Transform currentRotationNodeTransform = _currentSelection.GetRotationNode();
                        Vector3 currentPlanetPosition = currentPlanet.transform.position;

                        Ray ray = galaxyCamera.ScreenPointToRay(mouse);

                        // The x component of the intersection result is used as the distance along
                        // the ray for the surface point.
                        if (MathUtilities.RaySphereIntersection(ray, currentPlanetPosition, currentPlanet._radius, out Vector2 intersectionPoint))
                        {
                            _lastGroundHit.distance = intersectionPoint.x;
                            _lastGroundHit.point = ray.GetPoint(intersectionPoint.x);

                            // This defines the building orientation according to the closest distance from the planet
                            if (_buildingPlacementMode == BuildingPlacementMode.BLUEPRINT)
                            {
                                Vector3 currentSelectionNewPosition = _lastGroundHit.point;
                                currentSelectionTransform.position = currentSelectionNewPosition;

                                // newForward is the radial direction from the planet centre.
                                // LookRotation then makes the ghost's up axis radial and its
                                // forward axis tangent and perpendicular to its current right
                                // axis, so the building stands upright and keeps its heading as it
                                // slides over the sphere.
                                Vector3 newForward = (currentSelectionNewPosition - currentPlanetPosition);
                                Vector3 newUp = -Vector3.Cross(newForward, currentSelectionTransform.right);
                                currentSelectionTransform.rotation = Quaternion.LookRotation(newUp, newForward);
                            }
                            else if (_buildingPlacementMode == BuildingPlacementMode.ROTATION)
                            {
                                // The vector runs from the cursor hit to the building, so the
                                // node's forward ends up pointing away from the cursor. Below a
                                // squared length of 0.1 (about 0.32 units) the direction is too
                                // unstable and is skipped.
                                Vector3 direction = currentSelectionTransform.position - _lastGroundHit.point;
                                if (direction.sqrMagnitude > 0.1f)
                                {
                                    Vector3 localDirection = currentSelectionTransform.InverseTransformVector(direction);
                                    // Flattening onto the local horizontal plane makes the node
                                    // turn only around the building's up axis.
                                    localDirection = Vector3.ProjectOnPlane(localDirection, Vector3.up);
                                    currentRotationNodeTransform.localRotation = Quaternion.LookRotation(localDirection.normalized);
                                }
                            }
                        }

                        // canBuild stays false unless there is a ghost and the mode is still
                        // BUILDING.
                        bool canBuild = false;
                        RaycastHit hit = new RaycastHit();

                        if (_gameManager.GetIngameMode() == IngameModeType.BUILDING)
                        {
                            float distance = _lastGroundHit.distance;

                            if (_currentSelection != null)
                            {
                                // The out hit is what the resource-location branches read the
                                // docking target from.
                                canBuild = _currentSelection.CanBuildOnGround(currentPlanet, galaxyCamera, distance, _zoneLayerMask, out hit);
                            }
                        }

                        if (_buildingPlacementMode == BuildingPlacementMode.BLUEPRINT)
                        {
                            Assert.IsNotNull(_currentSelection);
                            // A valid press either starts the ROTATION step or, for locked
                            // buildings, binds the resource location under the cursor and builds
                            // immediately.
                            if (_inputManager.IsLeftButtonDown() & canBuild)
                            {
                                if (_isBuildingOrientationLocked == false)
                                {
                                    _buildingPlacementMode = BuildingPlacementMode.ROTATION;
                                }
                                else
                                {
                                    RequireSpecificResourcesComponent requireSpecificResourcesComponent = _currentSelection.GetComponent<RequireSpecificResourcesComponent>();
                                    ResourceLocation resourceLocation = hit.transform.GetComponent<ResourceLocation>();
                                    requireSpecificResourcesComponent.SetResourceLocation(resourceLocation);
                                    resourceLocation.DockBuilding(currentRotationNodeTransform);
                                    PersistBuilding(currentPlanet);
                                }
                            }
                            else if (_inputManager.IsLeftButtonUp())
                            {
                                // A release in BLUEPRINT mode means the press did not start
                                // placement, so the forbidden sound plays.
                                _eventManager.TriggerEvent(new SoundGameEvent(SoundGameEvent.SoundType.BUILD_FORBIDDEN));
                            }
                            else
                            {
                                // Keys turn the rotation node around the ghost's up axis in world
                                // space. Because unscaled time is used, rotation works even when
                                // time scale is 0. With speed S, a 0.02 s frame turns 0.02 × S
                                // degrees.
                                if (_inputManager.GetPlayerActions().RotateBuildingCounterClockwise.IsPressed())
                                {
                                    currentRotationNodeTransform.Rotate(currentSelectionTransform.up, -Config.BUILDING_ROTATION_SPEED * Time.unscaledDeltaTime, Space.World);
                                }
                                else if (_inputManager.GetPlayerActions().RotateBuildingClockwise.IsPressed())
                                {
                                    currentRotationNodeTransform.Rotate(currentSelectionTransform.up, Config.BUILDING_ROTATION_SPEED * Time.unscaledDeltaTime, Space.World);
                                }

                                // Locked buildings snap to the resource location under the cursor
                                // every frame, which overrides any key rotation.
                                if (_isBuildingOrientationLocked & canBuild)
                                {
                                    ResourceLocation resourceLocation = hit.transform.GetComponent<ResourceLocation>();
                                    resourceLocation.DockBuilding(currentRotationNodeTransform);
                                }
                            }
                        }
                        else if (_buildingPlacementMode == BuildingPlacementMode.ROTATION)
                        {
                            Assert.IsNotNull(_currentSelection);
                            // On release the building is placed if valid. Otherwise the ghost is
                            // discarded, and holding Shift starts a fresh one.
                            if (_inputManager.IsLeftButtonUp())
                            {
                                if (canBuild)
                                {
                                    PersistBuilding(currentPlanet);
                                }
                                else
                                {
                                    _eventManager.TriggerEvent(new SoundGameEvent(SoundGameEvent.SoundType.BUILD_FORBIDDEN));
                                    ExitBuildMode();
                                    CheckBuildingChainBuild();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Either Shift key keeps chain building going. Because _currentSelection is already null
        /// by then, SetCurrentBlueprintPrefab skips its destroy step.
        /// </summary>
        private void CheckBuildingChainBuild()
        {
            // if chain build is active
            if (Keyboard.current[Key.RightShift].isPressed || Keyboard.current[Key.LeftShift].isPressed)
            {
                SetCurrentBlueprintPrefab(_currentBlueprintPrefab);
            }
        }


        private void PersistBuilding(Planet currentPlanet)
        {
            // The building's costs are taken from the planet's stored resources before the planet
            // receives the building.
            Dictionary<ResourceType, int> resources = currentPlanet.GetStoredResources();
            Dictionary<ResourceType, int> buildingCosts = _currentSelection.GetBuildingCosts();
            ResourceUtilities.RemoveResources(resources, buildingCosts);

            // Removing the Rigidbody and re-enabling the highlight undo the ghost setup done in
            // SetSelection.
            Destroy(_currentSelection.GetComponent<Rigidbody>());
            _currentSelection._buildingOverlayLayout.EnableHighlight();

            _eventManager.TriggerEvent(new SoundGameEvent(SoundGameEvent.SoundType.BUILDING_PLACEMENT));
            currentPlanet.Build(_currentSelection, true);

            // These references must be stored before ExitBuildMode clears _currentSelection.
            _previousTransform = _currentSelection.transform;
            _previousRotationNodeTransform = _currentSelection.GetRotationNode();

            // false keeps the GameObject alive, because the planet now owns it.
            ExitBuildMode(false);

            CheckBuildingChainBuild();
        }

        /// <summary>
        /// Resets both the placement mode and the game mode. Overlays are hidden only if a planet
        /// is still selected.
        /// </summary>
        private void ExitBuildMode(bool shouldDestroySelection = true)
        {
            if (_currentSelection != null)
            {
                if (_currentSelection.TryGetComponent(out BuildingRangeComponent buildingRangeComponent))
                {
                    buildingRangeComponent.HideRange();
                }

                if (shouldDestroySelection)
                {
                    // Destroy takes effect at the end of the frame, but _currentSelection is
                    // cleared right away so Update stops using it.
                    Destroy(_currentSelection.gameObject);
                }
            }

            _currentSelection = null;
            _buildingPlacementMode = BuildingPlacementMode.NONE;

            _gameManager.SetIngameMode(IngameModeType.NONE, null);

            Planet selectedPlanet = _gameManager.GetSelectedPlanet();

            if (selectedPlanet != null)
            {
                selectedPlanet.HideNavZone();
                selectedPlanet.HideCityCenterRanges();
                selectedPlanet.HideServiceProviderRanges();
                selectedPlanet.HideTransportProviderRanges();
                selectedPlanet.HideAllBuildingBaseBoxes();
            }
        }


    }

}
