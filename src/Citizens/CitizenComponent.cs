/*
 * Drives one citizen on a planet: it holds the citizen's data, current planet, destination road
 * node and path, and runs a state machine that switches between idle and move-to states and is
 * ticked each frame from Update. InitialiseDependencies must be called first; it registers quality
 * and gameplay-option events, creates the default citizen render and enters the idle state. Start
 * then builds a one-sphere culling group. UpdateRenderDisplayStatus combines that group's distance
 * band with the occlusion component and the quality level to decide whether the animator, the
 * render object and the collider are active. The render can be swapped for one of three prefabs,
 * and the two transporter variants also pick up the TransporterComponent, which lets the citizen
 * bypass the occlusion and quality checks.
 */
using System.Collections.Generic;
using UnityEngine;
using Ixmezo.Data;
using Ixmezo.Managers;
using Ixmezo.Events;
using Ixmezo.States;
using Ixmezo.Utilities;
using Ixmezo.Buildings;
using static Ixmezo.Managers.EventManager;

namespace Ixmezo.Citizens
{
    public class CitizenComponent : MonoBehaviour
    {
        /// <summary>
        /// Shared with the idle and move-to states, which receive this component on every change
        /// and update; DisableStateMachine sets it to null, after which Update skips it through the
        /// null-conditional call.
        /// </summary>
        StateMachine<CitizenComponent> _stateMachine  = new StateMachine<CitizenComponent>();

        [SerializeField] Transform _renderNode;

        /// <summary>
        /// Render prefabs by index: 0 is the plain citizen, 1 the transporter and 2 the local
        /// transporter, as used by the three Select…Render methods.
        /// </summary>
        [SerializeField] List<CitizenRenderComponent> _citizenRenders;
        [SerializeField] CapsuleCollider _capsuleCollider;

        [SerializeField] LineRenderer _citizenPathLineRenderer;

        [SerializeField] Material _citizenPathMaterial;
        [SerializeField] Material _transporterPathMaterial;

        /// <summary>
        /// The instantiated child of _renderNode; it is replaced, not reused, whenever a different
        /// render is selected.
        /// </summary>
        CitizenRenderComponent _currentRender;
        RoadNode               _destinationNode;
        Planet                 _currentPlanet;
        GameManager            _gameManager;
        ResourceManager        _resourceManager;
        SaveManager            _saveManager;
        CitizenData            _citizenData;
        /// <summary>
        /// Non-null only after a transporter render is selected on an object that carries a
        /// TransporterComponent; while set, the citizen skips the occlusion and quality checks and
        /// IsCulled returns false.
        /// </summary>
        TransporterComponent   _transporterComponent;

        EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        CullingGroup     _cullingGroup;
        /// <summary>
        /// Only element 0 is registered with the culling group; Update moves it to this object's
        /// position while the object is unoccluded.
        /// </summary>
        BoundingSphere[] _spheres;

        OcclusionComponent _occlusionComponent;

        List<RoadNode> _roadNodePath;

        bool _isRenderShown                = true;
        bool _isShowCitizenPathEnabled;

        /// <summary>
        /// Animator trigger hashes, computed once and shared by all instances.
        /// </summary>
        static readonly int IDLE     = Animator.StringToHash("to_idle");
        static readonly int WALK     = Animator.StringToHash("to_walk");

        public void InitialiseDependencies(GameManager gameManager, EventManager eventManager,
                                            ResourceManager resourceManager, SaveManager saveManager)
        {
            _gameManager    = gameManager;
            _resourceManager = resourceManager;
            _saveManager    = saveManager;

            // The helper owns the event subscriptions and releases them in OnDestroy.
            _eventLifecycleManagerHelper = new EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<QualityLevelChangedEvent>(OnQualityLevelChanged);
            _eventLifecycleManagerHelper.RegisterManagedEvent<GameplayOptionsChangedEvent>(OnGameplayOptionsChanged);

            // The render is created before the first state change, so _currentRender already
            // exists when the idle state is entered. _cullingGroup is still null here because
            // Start has not run, so the display status only checks occlusion and quality.
            SelectCitizenRender();

            _stateMachine.RegisterState<CitizenIdleState>(new CitizenIdleState());
            _stateMachine.RegisterState<CitizenMoveToState>(new CitizenMoveToState());

            _stateMachine.ChangeState<CitizenIdleState>(this);

            // Reads the stored path preference once at start; the handler ignores its argument, so
            // null is accepted.
            OnGameplayOptionsChanged(null);
        }

        void Start()
        {
            _occlusionComponent = GetComponent<OcclusionComponent>();

            _cullingGroup = new CullingGroup();

            // One sphere of radius 1 centred at the origin is registered, and the count of 1
            // limits the group to element 0.
            _spheres = new BoundingSphere[1000];
            _spheres[0] = new BoundingSphere(Vector3.zero, 1.0f);
            _cullingGroup.SetBoundingSpheres(_spheres);
            _cullingGroup.SetBoundingSphereCount(1);

            _cullingGroup.targetCamera = Camera.main;
            _cullingGroup.onStateChanged += OnStateChanged;

            // The bounding distances split the distance to the camera into bands: band 0 lies
            // inside the first distance, band 1 inside the second, and so on.
            // UpdateRenderDisplayStatus and IsCulled read these bands.
            _cullingGroup.SetBoundingDistances(PerformanceUtilities.GetQualityBiasedCullingGroupBoundingDistances());
            _cullingGroup.SetDistanceReferencePoint(Camera.main.transform);
        }

        /// <summary>
        /// Called by the culling group when sphere 0 changes visibility or distance band.
        /// </summary>
        void OnStateChanged(CullingGroupEvent cullingGroupEvent)
        {
            UpdateRenderDisplayStatus();
        }

        void OnGameplayOptionsChanged(GameEvent gameEvent)
        {
            // Defaults to false when the preference was never saved.
            _isShowCitizenPathEnabled = _saveManager.GetBoolValue(SaveManager.SHOW_CITIZEN_PATH_PREFERENCE_ID, false);
        }

        private void OnDestroy()
        {
            // Either field may be null if InitialiseDependencies or Start never ran.
            _eventLifecycleManagerHelper?.Destroy();

            _cullingGroup?.Dispose();
        }

        /// <summary>
        /// Returns true only for non-transporter citizens that are occluded, outside the camera
        /// view or beyond band 0. Example: band 1 with the sphere in view gives true, while a
        /// transporter gives false in any band.
        /// </summary>
        public bool IsCulled()
        {
            bool isVisible = _occlusionComponent.IsVisible();

            return _transporterComponent == null &&
                   (isVisible == false || _cullingGroup.IsVisible(0) == false || _cullingGroup.GetDistance(0) >= 1);
        }

        void Update()
        {
            bool isVisible = _occlusionComponent.IsVisible();

            // Disabling the group while occluded stops its state-change callbacks until the
            // citizen is visible again.
            _cullingGroup.enabled = isVisible;

            _stateMachine?.Update(this);

            if(isVisible)
            {
                _spheres[0].position = transform.position;
            }
            bool isHovered  = false;

            // The pin and the path line need the preference, the hover flag and a stored path all
            // at once.
            bool shouldShowPin = _isShowCitizenPathEnabled && isHovered && _roadNodePath != null;

            _currentRender.SetPinDisplayStatus(isHovered);
            _citizenPathLineRenderer.gameObject.SetActive(shouldShowPin);

            if(shouldShowPin == true)
            {
                // Path nodes are stored in planet-local space, so the planet transform is needed
                // to place them.
                Transform planetTransform = GetCurrentPlanet().transform;
                _citizenPathLineRenderer.positionCount = _roadNodePath.Count;

                // Height of the line above each node, pushed outward from the planet centre;
                // transporters use 0.21 instead of 0.18.
                float radiusOffset = 0.18f;

                if (TryGetComponent<TransporterComponent>(out TransporterComponent transporterComponent))
                {
                    _citizenPathLineRenderer.material = _transporterPathMaterial;
                    radiusOffset = 0.21f;
                }
                else
                {
                    _citizenPathLineRenderer.material = _citizenPathMaterial;
                }

                for(int i = 0; i < _roadNodePath.Count; ++i)
                {
                    RoadNode roadNode = _roadNodePath[i];

                    // Moves the node along its own direction from the planet centre. Example: a
                    // node at (0, 10, 0) with an offset of 0.18 becomes (0, 10.18, 0).
                    Vector3 localPosition = roadNode._localPosition + roadNode._localPosition.normalized * radiusOffset;

                    // Converts planet-local to world, then world to this object's local space, so
                    // each line point is relative to the citizen.
                    _citizenPathLineRenderer.SetPosition(i, transform.InverseTransformPoint(planetTransform.TransformPoint(localPosition)));
                }
            }
        }

        void OnQualityLevelChanged(GameEvent gameEvent)
        {
            UpdateRenderDisplayStatus();

            // Refreshes the band distances for the new quality level.
            _cullingGroup.SetBoundingDistances(PerformanceUtilities.GetQualityBiasedCullingGroupBoundingDistances());
        }

        void UpdateRenderDisplayStatus()
        {
            // Transporters count as visible regardless of occlusion or quality. Other citizens
            // must be unoccluded, or have no occlusion component, and the quality level must be
            // above the lowest, 0.
            bool isVisible            = _transporterComponent != null || ((_occlusionComponent == null || _occlusionComponent.IsVisible())
                                      && QualitySettings.GetQualityLevel() > 0);
            bool isMiniModelVisible   = isVisible;
            bool isLowDetailModelVisible = isVisible;

            // Before Start creates the group, the visibility result alone decides all three flags.
            if (isVisible && _cullingGroup != null)
            {
                int distance       = _cullingGroup.GetDistance(0);
                // Band 0 enables the animator, and bands 0 and 1 keep the render object active.
                // Example: band 1 gives an active render with a stopped animator, while band 2
                // hides it.
                isMiniModelVisible = distance < 1;
                isLowDetailModelVisible = distance < 2;
            }

            if (_cullingGroup != null)
            {
                _capsuleCollider.enabled = _cullingGroup.IsVisible(0) && _cullingGroup.GetDistance(0) < 1;
            }

            if (_currentRender != null)
            {
                _currentRender._characterAnimator.enabled = isMiniModelVisible;
                _currentRender.gameObject.SetActive(isLowDetailModelVisible);
            }

            // This last assignment sets the collider from the band-0 result, so it decides the
            // collider state even when the culling group is null.
            _capsuleCollider.enabled = isMiniModelVisible;
        }

        public RoadNode GetDestinationNode()
        {
            return _destinationNode;
        }

        public void SetDestination(Transform destination)
        {
            // Converts the destination's world position into planet-local space and picks the
            // nearest navigation node; _currentPlanet must be set first through SetCurrentPlanet.
            _destinationNode = PathUtilities.GetClosestNodeGridBased(_currentPlanet.transform.InverseTransformPoint(destination.position), _currentPlanet.GetNavigationGraph());

            _stateMachine.ChangeState<CitizenMoveToState>(this);
        }

        public bool IsCurrentState<TYPE_STATE>()
        {
            return _stateMachine.IsCurrentState<TYPE_STATE>();
        }

        public Planet GetCurrentPlanet()
        {
            return _currentPlanet;
        }

        public void ChangeState<TYPE_STATE>() where TYPE_STATE : State<CitizenComponent>, new()
        {
            _stateMachine.ChangeState<TYPE_STATE>(this);
        }

        public void SetCurrentPlanet(Planet currentPlanet)
        {
            _currentPlanet = currentPlanet;
        }

        public void PlayIdleAnimation()
        {
            var characterAnimator = _currentRender._characterAnimator;

            // Triggers are set only while the animator is active and enabled, which
            // UpdateRenderDisplayStatus limits to band 0.
            if (characterAnimator.isActiveAndEnabled)
            {
                characterAnimator.SetTrigger(IDLE);
            }
        }

        public void PlayWalkAnimation()
        {
            var characterAnimator = _currentRender._characterAnimator;

            if (characterAnimator.isActiveAndEnabled)
            {
                characterAnimator.SetTrigger(WALK);
            }
        }

        public void SelectCitizenRender()
        {
            if(_currentRender != null)
            {
                // Unity destroys the old render at the end of the frame, so for the rest of this
                // frame it stays in the hierarchy next to the new one.
                Destroy(_currentRender.gameObject);
            }

            _currentRender = Instantiate(_citizenRenders[0], _renderNode);
            // Clearing the transporter reference puts the plain citizen back under the occlusion
            // and quality checks.
            _transporterComponent = null;
            UpdateRenderDisplayStatus();
        }

        public void SelectTransporterRender()
        {
            if(_currentRender != null)
            {
                Destroy(_currentRender.gameObject);
            }

            _currentRender = Instantiate(_citizenRenders[1], _renderNode);
            // The transporter prefab must carry a TransporterRenderComponent; it gets the resource
            // manager for sprites and starts with an empty cart.
            TransporterRenderComponent transporterRenderComponent = _currentRender.GetComponent<TransporterRenderComponent>();
            transporterRenderComponent.InitialiseDependencies(_resourceManager);
            transporterRenderComponent.HideCartContent();
            // Null if this object has no TransporterComponent, in which case the visibility rules
            // of a plain citizen stay in force.
            _transporterComponent = GetComponent<TransporterComponent>();

            UpdateRenderDisplayStatus();
        }

        public void SelectLocalTransporterRender()
        {
            if(_currentRender != null)
            {
                Destroy(_currentRender.gameObject);
            }

            // Same steps as SelectTransporterRender, but with the local transporter prefab at
            // index 2.
            _currentRender = Instantiate(_citizenRenders[2], _renderNode);
            TransporterRenderComponent transporterRenderComponent = _currentRender.GetComponent<TransporterRenderComponent>();
            transporterRenderComponent.InitialiseDependencies(_resourceManager);
            transporterRenderComponent.HideCartContent();
            _transporterComponent = GetComponent<TransporterComponent>();

            UpdateRenderDisplayStatus();
        }

        public CitizenRenderComponent GetCurrentRender()
        {
            return _currentRender;
        }

        public void SetCurrentPath(List<RoadNode> roadNodePath)
        {
            // Stored by reference and read only by Update to draw the path line.
            _roadNodePath = roadNodePath;
        }

        public void ShowRenderer()
        {
            // Toggles the whole render node, separately from the visibility handling that acts on
            // the render object beneath it.
            _renderNode.gameObject.SetActive(true);
            _isRenderShown = true;
        }

        public void HideRenderer()
        {
            _renderNode.gameObject.SetActive(false);
            _isRenderShown = false;
        }

        public bool IsRendererHidden()
        {
            return _isRenderShown == false;
        }

        public void Select()
        {
            _gameManager.SetSelectedCitizen(this);
        }

        public void DisableStateMachine()
        {
            _stateMachine = null;
        }

        public void SetCitizenData(CitizenData citizenData)
        {
            _citizenData = citizenData;
        }

        public CitizenData GetCitizenData()
        {
            return _citizenData;
        }

        public HouseComponent GetHouseBuilding()
        {
            // Reads through _citizenData, so SetCitizenData must have been called first.
            return _citizenData._houseBuilding;
        }

        public BuildingComponent GetJobBuilding()
        {
            return _citizenData._jobBuilding;
        }
    }
}
