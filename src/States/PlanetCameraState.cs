/*
 * Controls the camera while it orbits one selected planet. Enter hides orbits, parents the camera
 * to the planet, resets its nodes and restores the camera setting saved on that planet. Exit
 * stores the current setting back on the planet, so a later visit resumes the same view. While
 * input is unlocked, Update handles zoom, arrow movement and mouse rotation. It switches state
 * when the target zoom leaves the band scaled by the planet radius.
 */
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;

namespace Ixmezo.States
{
    public class PlanetCameraState : State<GalaxyCameraController>
    {
        private Vector3 _mousePosition;
        private GameManager _gameManager;
        private Planet _selectedPlanet;
        private InputManager _inputManager;

        public PlanetCameraState(InputManager inputManager)
        {
            _inputManager = inputManager;
        }

        public override void Enter(GalaxyCameraController owner, EventManager eventManager)
        {
            _gameManager = owner.GetGameManager();

            _gameManager.GetSolarSystem().HideOrbits();
            _selectedPlanet = _gameManager.GetSelectedPlanet();
            // The planet is read once here and reused until Exit. Entering with no selection fails
            // this assertion.
            Assert.IsNotNull(_selectedPlanet);

            owner.ParentCameraToPlanet(_selectedPlanet);

            owner.ResetSurfaceNode(_selectedPlanet);
            owner.ResetRootNode();
            owner.ResetCameraNode();
            owner.SetCameraSetting(_selectedPlanet.GetSavedCameraSetting());
            owner.ResetSurfaceTiltNode();
        }

        public override void Update(GalaxyCameraController owner, EventManager eventManager)
        {
            if (_inputManager.AreGameInputLocked() == false)
            {
                owner.HandleZoomLevel();
                // This is reset every frame so the camera stays at the origin of its planet
                // parent.
                owner.transform.localPosition = Vector3.zero;

                var targetZoomLevel = owner.GetTargetZoomLevel();

                owner.HandleCameraMovementWithArrows();

                // A right or middle press only records the anchor. While the button is held, each
                // handler returns the position to use as the next anchor.
                if (Mouse.current.rightButton.wasPressedThisFrame || Mouse.current.middleButton.wasPressedThisFrame)
                {
                    _mousePosition = Mouse.current.position.ReadValue();
                }
                else if (Mouse.current.rightButton.isPressed)
                {
                    _mousePosition = owner.HandleRotationAroundTarget(_mousePosition);
                }
                else if (Mouse.current.middleButton.isPressed)
                {
                    _mousePosition = owner.HandleRotationAroundGroundTarget(_mousePosition);
                }

                if (Mouse.current.rightButton.wasReleasedThisFrame || Mouse.current.middleButton.wasReleasedThisFrame)
                {
                    owner.ResetMovementSmoother();
                }

                // For example, with radius 2, a target zoom below twice
                // CAMERA_CLOSE_ANGLE_ZOOM_THRESHOLD switches to ZoomedPlanetCameraState. A target
                // zoom at or above twice CAMERA_MAXIMAL_ZOOM_LEVEL switches to GalaxyCameraState.
                if (targetZoomLevel < Config.CAMERA_CLOSE_ANGLE_ZOOM_THRESHOLD * _selectedPlanet._radius)
                {
                    owner.ChangeState<ZoomedPlanetCameraState>();
                }
                else if (targetZoomLevel >= Config.CAMERA_MAXIMAL_ZOOM_LEVEL * _selectedPlanet._radius)
                {
                    owner.ChangeState<GalaxyCameraState>();
                }
            }
        }

        public override void Exit(GalaxyCameraController owner, EventManager eventManager)
        {
            _selectedPlanet.SaveCameraSetting(owner);
        }
    }
}
