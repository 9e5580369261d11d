/*
 * Drives the zoomed-out solar system view of the camera controller. Enter detaches the camera,
 * resets its nodes, shows orbits and sets the zoom to the planet view's upper bound. On each frame
 * with unlocked input, Update places the camera between the selected vehicle or planet and the sun
 * according to zoom, and offsets the surface node. It also rotates the view on right-drag and
 * hands over to PlanetCameraState or SpaceShipCameraState once zoomed below the target's bound.
 */
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;

namespace Ixmezo.States
{
    public class GalaxyCameraState : State<GalaxyCameraController>
    {
        private Vector2 _mousePosition;
        private InputManager _inputManager;
        private GameManager _gameManager;

        public GalaxyCameraState(InputManager inputManager)
        {
            _inputManager = inputManager;
        }

        public override void Enter(GalaxyCameraController owner, EventManager eventManager)
        {
            _gameManager = owner.GetGameManager();

            owner.ResetSurfaceTiltNode();
            owner.ResetRootNode();
            owner.ResetCameraNode();
            _gameManager.GetSolarSystem().ShowOrbits();
            owner.SetCameraAngle(0, 0, 45);

            var selectedPlanet = _gameManager.GetSelectedPlanet();
            if (selectedPlanet != null)
            {
                // CAMERA_MAXIMAL_ZOOM_LEVEL times the radius is the same bound at which
                // PlanetCameraState switches here. Starting from it resumes the camera at the edge
                // between the two states.
                owner.SetZoomLevel(Config.CAMERA_MAXIMAL_ZOOM_LEVEL * selectedPlanet._radius);
            }
            owner.transform.SetParent(null);
        }

        public override void Update(GalaxyCameraController owner, EventManager eventManager)
        {
            if (_inputManager.AreGameInputLocked() == false)
            {
                owner.HandleZoomLevel();
                var selectedPlanet = _gameManager.GetSelectedPlanet();
                var selectedVehicle = _gameManager.GetSelectedVehicle();

                var currentZoomLevel = owner.GetCurrentZoomLevel();
                float minimalZoomLevel;
                var maximalZoomLevel = Config.CAMERA_GALAXY_MAXIMAL_ZOOM_LEVEL;
                Vector3 minimalZoomLevelPosition;

                // A selected vehicle takes precedence over a selected planet. Its lower bound is a
                // fixed level rather than one scaled by a radius.
                if (selectedVehicle != null)
                {
                    minimalZoomLevel = Config.CAMERA_SPACESHIP_MAXIMAL_ZOOM_LEVEL;
                    minimalZoomLevelPosition = selectedVehicle.transform.position;
                }
                else if (selectedPlanet != null)
                {
                    minimalZoomLevel = Config.CAMERA_MAXIMAL_ZOOM_LEVEL * selectedPlanet._radius;
                    minimalZoomLevelPosition = selectedPlanet.transform.position;
                }
                else
                {
                    // With nothing selected, the planet referenced as GREEN_PLANET is selected and
                    // the rest of the frame is skipped, so positioning resumes on the next frame.
                    _gameManager.SetSelectedPlanet(_gameManager.GetSolarSystem().GetPlanetByReference("GREEN_PLANET"));
                    return;
                }

                var sunPosition = _gameManager.GetSolarSystem().GetSun().transform.position;
                // The ratio is 0 at the target's lower bound and 1 at the galaxy bound. For
                // example, min 10, max 110 and current 60 give 0.5, placing the camera halfway
                // from the target to the sun. Vector3.Lerp clamps the ratio, so below the bound
                // the camera sits on the target.
                var zoomLevelRatio = (currentZoomLevel - minimalZoomLevel) / (maximalZoomLevel - minimalZoomLevel);

                var currentPosition = Vector3.Lerp(minimalZoomLevelPosition, sunPosition, zoomLevelRatio);
                owner.transform.position = currentPosition;

                // Center offset
                var centerOffset = Mathf.Lerp(0, Config.CAMERA_GALAXY_CENTER_OFFSET, zoomLevelRatio);
                // The offset follows the same ratio. It is zero at the target and the full
                // CAMERA_GALAXY_CENTER_OFFSET at galaxy zoom.
                owner.GetSurfaceNode().transform.localPosition = new Vector3(centerOffset, -centerOffset, 0);

                // Rotate around
                if (Mouse.current.rightButton.wasPressedThisFrame)
                {
                    // The press frame only records the anchor. Rotation happens on the following
                    // frames while the button is held.
                    _mousePosition = Mouse.current.position.ReadValue();
                }
                else if (Mouse.current.rightButton.isPressed)
                {
                    var currentMousePosition = Mouse.current.position.ReadValue();
                    var delta = currentMousePosition - _mousePosition;

                    // Only horizontal movement rotates the view. For example, a drag from x 100 to
                    // x 130 rotates by 30.
                    owner.RotateCameraAroundY(delta.x);
                    _mousePosition = Mouse.current.position.ReadValue();
                }

                // Zoom level check
                if (selectedVehicle == null)
                {
                    if (currentZoomLevel < minimalZoomLevel)
                    {
                        owner.ChangeState<PlanetCameraState>();
                    }
                }
                else
                {
                    if (currentZoomLevel < minimalZoomLevel)
                    {
                        owner.ChangeState<SpaceShipCameraState>();
                    }
                }
            }
        }

        public override void Exit(GalaxyCameraController owner, EventManager eventManager)
        {
            var selectedPlanet = _gameManager.GetSelectedPlanet();
            if (selectedPlanet != null)
            {
                owner.transform.SetParent(null);
            }
        }
    }
}
