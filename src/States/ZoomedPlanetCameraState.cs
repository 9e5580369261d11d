/*
 * Camera state for a close view of the selected planet: on entry it hides orbits, parents the
 * camera to the planet and restores that planet's saved camera setting, and on exit it saves the
 * setting back to the same planet. Each Update maps the zoom level to a surface tilt that grows as
 * the camera nears the planet, lets the scroll wheel step an extra X tilt once fully zoomed in,
 * eases both angles toward their targets, switches to PlanetCameraState when zoomed out past the
 * threshold, and handles mouse rotation and arrow movement.
 */
using Ixmezo.Managers;
using Ixmezo.States;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;

namespace Ixmezo.States
{
    public class ZoomedPlanetCameraState : State<GalaxyCameraController>
    {
        private Vector3 _mousePosition;
        private GameManager _gameManager;
        private Planet _selectedPlanet;
        private InputManager _inputManager;

        /// <summary>
        /// Scroll-driven tilt step; zero means no extra tilt, and it can go negative, which resets
        /// the tilt node.
        /// </summary>
        private int _tiltLevel = 0;

        /// <summary>
        /// Highest tilt step, e.g. a maximum angle three times the step angle caps the level at 3.
        /// </summary>
        private readonly int _maxTiltLevel =
            Mathf.RoundToInt(Config.CAMERA_MAX_TILT_ANGLE / Config.CAMERA_TILT_STEP_ANGLE);


        public ZoomedPlanetCameraState(InputManager inputManager)
        {
            _inputManager = inputManager;
        }

        public override void Enter(GalaxyCameraController owner, EventManager eventManager)
        {
            owner.GetGameManager().GetSolarSystem().HideOrbits();

            Planet planet = owner.GetGameManager().GetSelectedPlanet();
            Assert.IsNotNull(planet);

            owner.ParentCameraToPlanet(planet);

            _gameManager = owner.GetGameManager();
            // Kept so Exit saves the setting to the planet that was entered, even if the selection
            // changes meanwhile.
            _selectedPlanet = _gameManager.GetSelectedPlanet();
            CameraSettings savedCameraSetting = _selectedPlanet.GetSavedCameraSetting();
            owner.SetCameraSetting(savedCameraSetting);
        }

        public override void Update(GalaxyCameraController owner, EventManager eventManager)
        {
            if (_inputManager.AreGameInputLocked())
                return;
            
            // While tilted, scrolling drives the tilt level instead of zoom.
            if (_tiltLevel <= 0)
                owner.HandleZoomLevel();

            Planet selectedPlanet = owner.GetGameManager().GetSelectedPlanet();
            float targetZoom = owner.GetTargetZoomLevel();
           

            float minZoomInTheoriticalClose = Config.CAMERA_MINIMAL_ZOOM_LEVEL * selectedPlanet._radius;
            float zoomThresholdTheoritical = Config.CAMERA_CLOSE_ANGLE_ZOOM_THRESHOLD * selectedPlanet._radius;

            float denominator = zoomThresholdTheoritical - minZoomInTheoriticalClose;
            float zoomBelowThreshold = zoomThresholdTheoritical - targetZoom;
            // Linear map from zoom to surface angle: at the threshold distance it is 0, at the
            // minimal zoom distance it equals CAMERA_CLOSE_ANGLE, and halfway between it is half
            // of that.
            float newCloseAngle = Config.CAMERA_CLOSE_ANGLE * (1 / denominator) * zoomBelowThreshold;

            if (targetZoom <= Config.CAMERA_MINIMAL_ZOOM_LEVEL * selectedPlanet._radius)
            {
                // Check for input to increase/decrease tilt
                var scroll = Mouse.current.scroll.ReadValue().y;
                // Scrolling up raises the level to at most _maxTiltLevel; scrolling down has no
                // lower bound.
                if (scroll > 0f && _tiltLevel < _maxTiltLevel)
                {
                    _tiltLevel++;
                }
                else if (scroll < 0f)
                {
                    _tiltLevel--;
                }
            }
            else
            {
                _tiltLevel = 0;
            }

            // The surface node is set with a negated angle, so the reading is negated back and
            // wrapped into a positive range before comparing.
            float currentZ = -owner.GetCameraSurfaceNodeTiltAngleZ();
            if (currentZ < 0)
                currentZ += 360;
            
            // Smooth SurfaceNode tilt (no duplicates)
            float deltaZ = newCloseAngle - currentZ;
            float absDeltaZ = Mathf.Abs(deltaZ);

            // Each frame closes a fraction of the gap equal to unscaled delta time times
            // CAMERA_SMOOTH_SPEED, an ease-out; within 0.01 degrees the target is used as it is
            // and is not clamped.
            if (absDeltaZ > 0.01f)
            {
                newCloseAngle =
                    currentZ + Mathf.Sign(deltaZ) * Time.unscaledDeltaTime * Config.CAMERA_SMOOTH_SPEED * absDeltaZ;
                newCloseAngle = Mathf.Clamp(newCloseAngle, 0f, Config.CAMERA_CLOSE_ANGLE);
            }

            // Apply SurfaceNode tilt
            owner.SetCameraSurfaceNodeAngle(0f, 0f, -newCloseAngle);

            // Smooth CameraTiltNode X tilt (no duplicates)
            if (_tiltLevel >= 0)
            {
                float targetTiltAngleX = _tiltLevel * Config.CAMERA_TILT_STEP_ANGLE;
                float currentX = -owner.GetCameraTiltAngleX();
                if (currentX < 0)
                    currentX += 360;
                
                float deltaX = targetTiltAngleX - currentX;
                float absDeltaX = Mathf.Abs(deltaX);

                if (absDeltaX > 0.01f)
                {
                    targetTiltAngleX = currentX + Mathf.Sign(deltaX) * Time.unscaledDeltaTime * Config.CAMERA_SMOOTH_SPEED * absDeltaX;
                }

                // Apply the computed X tilt
                owner.SetTiltCameraAngle(-targetTiltAngleX, -90f, 0f);
            }
            else
            {
                owner.ResetCameraNode();
            }

            // The switch does not return, so rotation and arrow movement below still run this
            // frame.
            if (targetZoom > Config.CAMERA_CLOSE_ANGLE_ZOOM_THRESHOLD * selectedPlanet._radius)
            {
                owner.ChangeState<PlanetCameraState>();
            }

            // Rotation around target (mouse)
            if (Mouse.current.rightButton.wasPressedThisFrame || Mouse.current.middleButton.wasPressedThisFrame)
            {
                _mousePosition = Mouse.current.position.ReadValue();
            }
            else if (Mouse.current.rightButton.isPressed)
            {
                _mousePosition = owner.HandleRotationAroundTarget(_mousePosition, 0f);
            }
            else if (Mouse.current.middleButton.isPressed)
            {
                _mousePosition = owner.HandleRotationAroundGroundTarget(_mousePosition);
            }

            if (Mouse.current.rightButton.wasReleasedThisFrame || Mouse.current.middleButton.wasReleasedThisFrame)
            {
                owner.ResetMovementSmoother();
            }

            // Camera movement (arrows)
            owner.HandleCameraMovementWithArrows();
        }

        public override void Exit(GalaxyCameraController owner, EventManager eventManager)
        {
            _selectedPlanet.SaveCameraSetting(owner);
        }
    }
}
