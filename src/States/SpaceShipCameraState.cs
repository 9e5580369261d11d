/*
 * Controls the camera attached to the selected vehicle. Enter hides orbits, parents the camera to
 * the vehicle, resets its nodes and sets the zoom to CAMERA_SPACESHIP_MAXIMAL_ZOOM_LEVEL. While
 * input is unlocked, Update handles zoom and right-drag rotation. It returns to GalaxyCameraState
 * when zoomed out past that level and selects a planet if the vehicle selection is gone.
 */
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ixmezo.States
{
    public class SpaceShipCameraState : State<GalaxyCameraController>
    {
        private Vector3 _mousePosition;
        private GameManager _gameManager;
        private InputManager _inputManager;

        public SpaceShipCameraState(InputManager inputManager)
        {
            _inputManager = inputManager;
        }

        public override void Enter(GalaxyCameraController owner, EventManager eventManager)
        {
            _gameManager = owner.GetGameManager();

            owner.GetGameManager().GetSolarSystem().HideOrbits();
            var spaceShip = _gameManager.GetSelectedVehicle();

            owner.ParentCameraToVehicle(spaceShip);

            owner.ResetSurfaceNode(spaceShip);
            owner.ResetSurfaceTiltNode();
            owner.ResetRootNode();
            owner.ResetCameraNode();
            // GalaxyCameraState hands over when its zoom drops below this same level. The check
            // below uses a strict greater-than, so starting exactly here does not switch straight
            // back.
            owner.SetZoomLevel(Config.CAMERA_SPACESHIP_MAXIMAL_ZOOM_LEVEL);
        }

        public override void Update(GalaxyCameraController owner, EventManager eventManager)
        {
            if (_inputManager.AreGameInputLocked() == false)
            {
                owner.HandleZoomLevel();

                if (Mouse.current.rightButton.wasPressedThisFrame)
                {
                    _mousePosition = Mouse.current.position.ReadValue();
                }
                else if (Mouse.current.rightButton.isPressed)
                {
                    // The returned position becomes the anchor for the next frame's drag.
                    _mousePosition = owner.HandleRotationAroundTarget(_mousePosition);
                }

                if (Mouse.current.rightButton.wasReleasedThisFrame)
                {
                    owner.ResetMovementSmoother();
                }

                var targetZoomLevel = owner.GetTargetZoomLevel();
                if (targetZoomLevel > Config.CAMERA_SPACESHIP_MAXIMAL_ZOOM_LEVEL)
                {
                    owner.ChangeState<GalaxyCameraState>();
                }

                if (_gameManager.GetSelectedVehicle() == null)
                {
                    // Falls back to the planet referenced as GREEN_PLANET, the same fallback
                    // GalaxyCameraState uses.
                    _gameManager.SetSelectedPlanet(_gameManager.GetSolarSystem().GetPlanetByReference("GREEN_PLANET"));
                }
            }
        }

        public override void Exit(GalaxyCameraController owner, EventManager eventManager)
        {
        }
    }
}
