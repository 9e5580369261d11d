/*
 * Positions a layered camera rig: the root transform rotates around the focus point, _distanceNode
 * holds the camera distance as a local X offset, _surfaceNode offsets the focus to a surface, and
 * _camera carries the tilt. InitialiseDependencies registers four camera states and enters
 * PlanetCameraState, and LateUpdate then runs the current state each frame once a GameManager is
 * set. Zoom keeps a target distance and eases the distance node toward it, while mouse rotations
 * collect pending degrees and apply a time-scaled share per call. GetCameraSettings and
 * SetCameraSetting snapshot and restore the rig, and LockCamera freezes state changes.
 */
using Ixmezo.Managers;
using Ixmezo.States;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ixmezo
{
    using StateMachine = StateMachine<GalaxyCameraController>;

    public class GalaxyCameraController : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private Transform _surfaceNode;
        [SerializeField] private Transform _distanceNode;
        [SerializeField] private SolarSystem _solarSystem;
        
        private readonly StateMachine _cameraState = new StateMachine();
        /// <summary>
        /// Counts zoom steps, one down per zoom-in call and one up per zoom-out call, even when
        /// clamping stops _zoomLevel from moving.
        /// </summary>
        private int _zoomValue = 0;
        /// <summary>
        /// Target distance that HandleZoomLevel eases toward; zero marks it as not yet initialised.
        /// </summary>
        private float _zoomLevel = 0;                        // distance between camera and the focus point
        /// <summary>
        /// Actual distance, copied from the distance node at each HandleZoomLevel call.
        /// </summary>
        private float _currentZoomLevel = 0;                 // distance between camera and the focus point
        /// <summary>
        /// Sum of the degrees applied about local X by HandleRotationAroundGroundTarget; saved and
        /// restored with the camera settings.
        /// </summary>
        private float _xRotationComponent;
        private GameManager _gameManager;
        private InputManager _inputManager;
        /// <summary>
        /// Pending degrees not yet applied; each rotation call applies a share and subtracts it, so
        /// motion glides to a stop.
        /// </summary>
        private float _rotationAroundGroundTargetDeltaTarget;
        private float _rotationAroundTargetDeltaXTarget;
        private float _rotationAroundTargetDeltaYTarget;
        /// <summary>
        /// Checked only by ChangeState; input handling and the initial state change ignore it.
        /// </summary>
        private bool _isCameraLocked = false;

        public void InitialiseDependencies(GameManager gameManager, InputManager inputManager)
        {
            _gameManager = gameManager;
            _inputManager = inputManager;
            _cameraState.RegisterState(new PlanetCameraState(inputManager));
            _cameraState.RegisterState(new GalaxyCameraState(inputManager));
            _cameraState.RegisterState(new ZoomedPlanetCameraState(inputManager));
            _cameraState.RegisterState(new SpaceShipCameraState(inputManager));
            // Called on the machine directly, so the first state is entered without the lock
            // check.
            _cameraState.ChangeState<PlanetCameraState>(this);
        }

        private void Start()
        {
            transform.position = _solarSystem.transform.position;
        }

        public void HandleZoomLevel()
        {
            // Returning here also skips SetDistance, so easing toward the target pauses while
            // input is locked.
            if (_inputManager.AreGameInputLocked()) return;

            // zoom level control
            float scroll = Mouse.current.scroll.y.ReadValue();

            Planet selectedPlanet = _gameManager.GetSelectedPlanet();

            // necessary for initialisation
            if (_zoomLevel == 0)
            {
                // Reads the selected planet's radius, so the first call with a zero target expects
                // a planet to be selected.
                _zoomLevel = selectedPlanet._radius * Config.CAMERA_INITIAL_ZOOM_LEVEL;
            }

            // defines the speed of linear growth
            float linearGrowRatio = 100f;

            // define transition between planets and galaxy
            if (selectedPlanet == null && !_cameraState.IsCurrentState<GalaxyCameraState>())
            {
                // Normally a step is CAMERA_ZOOM_SPEED * _zoomLevel / 100, proportional to
                // distance (speed 5 at distance 200 moves 10); here the divisor grows with
                // distance too, so with no planet outside the galaxy state each step is a fixed
                // CAMERA_ZOOM_SPEED / 10.
                linearGrowRatio = _zoomLevel * 10;
            }

            // Only the sign of the scroll is used, giving one step per call whatever the wheel
            // amount.
            if (scroll > 0)		//zoom in
            {
                // linear growth
                _zoomLevel -= Config.CAMERA_ZOOM_SPEED * _zoomLevel / linearGrowRatio;
                _zoomValue--;
            }
            else if (scroll < 0)	// zoom out
            {
                // linear growth
                _zoomLevel += Config.CAMERA_ZOOM_SPEED * _zoomLevel / linearGrowRatio;
                _zoomValue++;
            }

            // Bounds default to the spaceship minimum and galaxy maximum; a selected planet
            // replaces the minimum with one scaled by its radius.
            float minimalZoomLevel = Config.CAMERA_SPACESHIP_MINIMAL_ZOOM_LEVEL;
            float maximalZoomLevel = Config.CAMERA_GALAXY_MAXIMAL_ZOOM_LEVEL;
            if (selectedPlanet != null)
            {
                minimalZoomLevel = Config.CAMERA_MINIMAL_ZOOM_LEVEL * selectedPlanet._radius;
            }

            _zoomLevel = Mathf.Clamp(_zoomLevel, minimalZoomLevel, maximalZoomLevel);

            _currentZoomLevel = _distanceNode.transform.localPosition.x;
            float resultZoomLevel = _zoomLevel;
            
            if (_currentZoomLevel > _zoomLevel)
            {
                // Closes a share of the gap equal to frame time times CAMERA_SMOOTH_ZOOM_SPEED,
                // and Max stops overshoot when that share exceeds one; from 100 toward 60 at 0.02
                // s and speed 5 the distance becomes 96.
                resultZoomLevel = Mathf.Max(_zoomLevel, _currentZoomLevel + (_zoomLevel - _currentZoomLevel) * Time.unscaledDeltaTime * Config.CAMERA_SMOOTH_ZOOM_SPEED);
            }
            else if (_currentZoomLevel < _zoomLevel)
            {
                // Same easing upward, with Min preventing overshoot.
                resultZoomLevel = Mathf.Min(_zoomLevel, _currentZoomLevel + (_zoomLevel - _currentZoomLevel) * Time.unscaledDeltaTime * Config.CAMERA_SMOOTH_ZOOM_SPEED);
            }

            SetDistance(resultZoomLevel);
        }

        private void LateUpdate()
        {
            // States only run once InitialiseDependencies has supplied the GameManager.
            if (_gameManager != null)
            {
                _cameraState.Update(this);
            }
        }

        public float GetXRotationComponent()
        {
            return _xRotationComponent;
        }

        public void ResetMovementSmoother()
        {
            // Dropping pending degrees stops any leftover glide from carrying into the next
            // movement.
            _rotationAroundGroundTargetDeltaTarget = 0f;
            _rotationAroundTargetDeltaXTarget = 0f;
            _rotationAroundTargetDeltaYTarget = 0f;
        }

        // around surface
        public Vector3 HandleRotationAroundGroundTarget(Vector2 previousMousePosition)
        {
            // The caller keeps the returned mouse position and passes it back next call, so deltas
            // are measured between calls.
            Vector3 result = previousMousePosition;

            // Returning the old position means movement made while locked counts as one delta on
            // the next unlocked call.
            if (_inputManager.AreGameInputLocked()) return previousMousePosition;

            Vector3 deltaMousePosition = Mouse.current.position.ReadValue() - previousMousePosition;

            // Horizontal mouse motion, negated, becomes pending rotation about local X.
            _rotationAroundGroundTargetDeltaTarget += -deltaMousePosition.x;
            var deltaTargetAbs = Mathf.Abs(_rotationAroundGroundTargetDeltaTarget);
            if (deltaTargetAbs > 0)
            {
                // Applies frame time times CAMERA_SMOOTH_SPEED of the pending amount, never more
                // than all of it; 40 pending at 0.02 s and speed 10 applies 8 and leaves 32.
                float deltaToApply = Mathf.Min(deltaTargetAbs, Time.unscaledDeltaTime * Config.CAMERA_SMOOTH_SPEED * deltaTargetAbs);
                float axisDirection = Mathf.Sign(_rotationAroundGroundTargetDeltaTarget);
                float actualDelta = axisDirection * deltaToApply;
                _rotationAroundGroundTargetDeltaTarget -= actualDelta;
                transform.Rotate(Vector3.right, actualDelta);
                _xRotationComponent += actualDelta;
            }
            result = Mouse.current.position.ReadValue();

            return result;
        }

        // around surface/planet/space ship
        public Vector3 HandleRotationAroundTarget(Vector2 previousMousePosition, float cameraPanZoomLevelRatio = 0)
        {
            Vector3 result = previousMousePosition;

            if (_inputManager.AreGameInputLocked()) return result;

            Vector3 deltaMousePosition = Mouse.current.position.ReadValue() - previousMousePosition;

            if (cameraPanZoomLevelRatio == 0)
            {
                // A ratio of zero means derive it from the target distance times the squared pan
                // constant, so the same mouse move turns the rig further when zoomed out.
                cameraPanZoomLevelRatio = _zoomLevel * Config.CAMERA_PAN_ZOOM_LEVEL_RATIO * Config.CAMERA_PAN_ZOOM_LEVEL_RATIO;
            }

            // Horizontal motion yaws about local up and vertical motion, negated, rolls about
            // local forward, each smoothed like the ground rotation.
            _rotationAroundTargetDeltaXTarget += deltaMousePosition.x * cameraPanZoomLevelRatio;
            var deltaXTargetAbs = Mathf.Abs(_rotationAroundTargetDeltaXTarget);
            if (deltaXTargetAbs > 0)
            {
                float deltaToApply = Mathf.Min(deltaXTargetAbs, Time.unscaledDeltaTime * Config.CAMERA_SMOOTH_SPEED * deltaXTargetAbs);
                float direction = Mathf.Sign(_rotationAroundTargetDeltaXTarget);
                float actualDelta = direction * deltaToApply;
                _rotationAroundTargetDeltaXTarget -= actualDelta;
                transform.Rotate(Vector3.up, actualDelta);
            }

            _rotationAroundTargetDeltaYTarget += -deltaMousePosition.y * cameraPanZoomLevelRatio;
            var deltaYTargetAbs = Mathf.Abs(_rotationAroundTargetDeltaYTarget);
            if (deltaYTargetAbs > 0)
            {
                float deltaToApply = Mathf.Min(deltaYTargetAbs, Time.unscaledDeltaTime * Config.CAMERA_SMOOTH_SPEED * deltaYTargetAbs);
                float direction = Mathf.Sign(_rotationAroundTargetDeltaYTarget);
                float actualDelta = direction * deltaToApply;
                _rotationAroundTargetDeltaYTarget -= actualDelta;
                
                transform.Rotate(Vector3.forward, actualDelta);
            }

            result = Mouse.current.position.ReadValue();

            return result;
        }

        public void ParentCameraToPlanet(Planet selectedPlanet)
        {
            if (selectedPlanet != null)
            {
                // Zeroing the local position centres the rig on the planet.
                transform.SetParent(selectedPlanet.transform);
                transform.localPosition = Vector3.zero;
            }
            else
            {
                // SetParent keeps the world position by default, so the rig stays where it was
                // when detached.
                transform.SetParent(null);
            }
        }

        public void ParentCameraToVehicle(VehicleComponent selectedVehicle)
        {
            // A null vehicle leaves the current parent unchanged.
            if (selectedVehicle != null)
            {
                transform.SetParent(selectedVehicle.transform);
                transform.localPosition = Vector3.zero;
            }
        }

        // distance between camera and the focus point
        private void SetDistance(float zoomLevel)
        {
            // Distance is the distance node's local X offset; GetCurrentZoomLevel reads it back.
            _distanceNode.transform.localPosition = Vector3.right * zoomLevel;
        }

        public void ResetSurfaceNode(Planet selectedPlanet)
        {
            // Puts the surface node at the planet's radius along local X.
            _surfaceNode.transform.localPosition = Vector3.right * selectedPlanet._radius;
        }

        public void ResetSurfaceNode(VehicleComponent selectedVehicle)
        {
            // Ignores the vehicle and uses a fixed offset of 10.
            _surfaceNode.transform.localPosition = Vector3.right * 10.0f;
        }

        public void ChangeState<TYPE_STATE>() where TYPE_STATE : State<GalaxyCameraController>
        {
            // A locked camera silently ignores state changes.
            if (!_isCameraLocked)
            {
                _cameraState.ChangeState<TYPE_STATE>(this);
            }
        }

        public GameManager GetGameManager()
        {
            return _gameManager;
        }

        public void ResetSurfaceTiltNode()
        {
            _surfaceNode.transform.localRotation = Quaternion.Euler(0, 0, 0);
        }

        public void ResetRootNode()
        {
            transform.localRotation = Quaternion.Euler(0, 0, 0);
        }

        public void ResetCameraNode()
        {
            // Turns the camera -90 degrees about Y, so its forward points along its parent's -X
            // axis.
            _camera.transform.localRotation = Quaternion.Euler(0, -90, 0);
        }

        public float GetCurrentZoomLevel()
        {
            // Actual, eased distance; GetTargetZoomLevel returns where it is heading.
            return _distanceNode.localPosition.x;
        }

        public int GetZoomValue()
        {
            return _zoomValue;
        }

        public float GetTargetZoomLevel()
        {
            return _zoomLevel;
        }

        // Jump to a Zoom level
        public void SetZoomLevel(float zoomLevel)
        {
            // Writing both the target and the node jumps there with no easing.
            _zoomLevel = zoomLevel;
            SetDistance(_zoomLevel);
        }

        public void SetCameraAngle(int x, int y, float z)
        {
            transform.localRotation = Quaternion.Euler(x, y, z);
        }

        public void RotateCameraAroundY(float deltaX)
        {
            // Works through Euler angles and forces the Z angle to 45 every call, discarding any
            // other roll.
            var rotation = transform.localRotation.eulerAngles;
            rotation.y += deltaX;
            rotation.z = 45;
            transform.localRotation = Quaternion.Euler(rotation);
        }

        public float GetCameraSurfaceNodeTiltAngleZ()
        {
            return _surfaceNode.transform.localRotation.eulerAngles.z;
        }

        public float GetCameraTiltAngleX()
        {
            return _camera.transform.localRotation.eulerAngles.x;
        }

        public void SetCameraSurfaceNodeAngle(float x, float y, float z)
        {
            _surfaceNode.transform.localRotation = Quaternion.Euler(x, y, z);
        }

        public void SetTiltCameraAngle(float x, float y, float z)
        {
            _camera.transform.localRotation = Quaternion.Euler(x, y, z);
        }

        public bool IsCurrentState<TYPE_STATE>()
        {
            return _cameraState.IsCurrentState<TYPE_STATE>();
        }

        public float GetDistanceToGround()
        {
            return Vector3.Distance(_surfaceNode.position, _camera.transform.position);
        }

        public Camera GetCamera()
        {
            return _camera;
        }

        public Transform GetSurfaceNode()
        {
            return _surfaceNode;
        }

        public CameraSettings GetCameraSettings()
        {
            // Captures root, distance-node and surface-node transforms plus the X rotation sum;
            // pending smoothing deltas are not included.
            CameraSettings cameraSetting = new CameraSettings()
            {
                _localPosition = transform.localPosition, 
                _localRotation = transform.localRotation, 
                _distanceNodeLocalPosition = _distanceNode.localPosition,
                _surfaceNodeLocalPosition = _surfaceNode.localPosition,
                _surfaceNodeLocalRotation = _surfaceNode.localRotation,
                _xRotationComponent = _xRotationComponent
            };

            return cameraSetting;
        }

        public void SetCameraSetting(CameraSettings savedCameraSetting)
        {
            // A null snapshot is ignored.
            if (savedCameraSetting != null)
            {
                transform.localPosition = savedCameraSetting._localPosition;
                transform.localRotation = savedCameraSetting._localRotation;
                
                // Zero vectors and the all-zero quaternion are treated as unset and keep the
                // current node values, while root position and rotation are always restored.
                if (savedCameraSetting._distanceNodeLocalPosition != Vector3.zero)
                {
	                _distanceNode.localPosition = savedCameraSetting._distanceNodeLocalPosition;
                }

                if (savedCameraSetting._surfaceNodeLocalPosition != Vector3.zero)
                {
	                _surfaceNode.localPosition = savedCameraSetting._surfaceNodeLocalPosition;
                }

                if (savedCameraSetting._surfaceNodeLocalRotation != new Quaternion(0, 0, 0, 0))
                {
                    _surfaceNode.localRotation = savedCameraSetting._surfaceNodeLocalRotation;
                }

                _xRotationComponent = savedCameraSetting._xRotationComponent;
            }
        }

        public void HandleCameraMovementWithArrows()
        {
            if (_inputManager.AreGameInputLocked()) return;

            // Left wins over right and forward over backward when both are held; the rig rotates
            // in world space at CAMERA_SPEED_WITH_ARROWS per unscaled second, about world Y for
            // left and right and world Z for forward and back.
            if (_inputManager.GetPlayerActions().MoveCameraLeft.IsPressed())
            {
                transform.Rotate(0,  Time.unscaledDeltaTime * Config.CAMERA_SPEED_WITH_ARROWS, 0, Space.World);
            }
            else if (_inputManager.GetPlayerActions().MoveCameraRight.IsPressed())
            {
                transform.Rotate(0, Time.unscaledDeltaTime * - Config.CAMERA_SPEED_WITH_ARROWS, 0, Space.World);
            }

            if (_inputManager.GetPlayerActions().MoveCameraForward.IsPressed())
            {
                transform.Rotate(0, 0, Time.unscaledDeltaTime * Config.CAMERA_SPEED_WITH_ARROWS, Space.World);
            }
            else if (_inputManager.GetPlayerActions().MoveCameraBackward.IsPressed())
            {
                transform.Rotate(0, 0, Time.unscaledDeltaTime * - Config.CAMERA_SPEED_WITH_ARROWS, Space.World);
            }
        }

        public void LockCamera()
        {
            _isCameraLocked = true;
        }

        public void UnlockCamera()
        {
            _isCameraLocked = false;
        }
    }
}
