using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Ixmezo.Tests
{
    public class CameraTests : GameTest
    {
        /// <summary>
        /// On the starting planet, the A key turns the camera around it; the wheel zooms in to the close
        /// view and out to the galaxy, where a click on the other planet takes the camera there.
        /// </summary>
        [Fact]
        public void KeysAndWheelMoveTheCameraAndAClickPicksAnotherPlanet()
        {
            GameManager gameManager = GameScene.StartNewGame();
            GalaxyCameraController camera = gameManager.GetCameraController();
            Planet planet = gameManager.GetSelectedPlanet();
            Frames(0.5f);
            Assert.True(camera.IsCurrentState<PlanetCameraState>());
            Assert.Same(planet.transform, camera.transform.parent);
            Assert.Equal(GameScene.PlanetRadius * Config.CAMERA_INITIAL_ZOOM_LEVEL, camera.GetTargetZoomLevel(), 3);

            Vector3 view = planet.transform.InverseTransformPoint(camera.GetCamera().transform.position); // as seen from the (orbiting) planet
            Keyboard.current[Key.A].SetPressed(true); // MoveCameraLeft
            Frames(1f);
            Keyboard.current[Key.A].SetPressed(false);
            Frames(0.1f);
            Assert.Equal(25f, Vector3.Angle(view, planet.transform.InverseTransformPoint(camera.GetCamera().transform.position)), 0); // 25°/s

            Scroll(1, 3); // 24 → 12.3, below the close view threshold (0.7 × radius)
            Frames(1f);
            Assert.True(camera.IsCurrentState<ZoomedPlanetCameraState>());
            Assert.True(camera.GetCurrentZoomLevel() < Config.CAMERA_CLOSE_ANGLE_ZOOM_THRESHOLD * GameScene.PlanetRadius);

            Scroll(-1, 12); // past 4 × radius: the galaxy view
            Frames(1f);
            Assert.True(camera.IsCurrentState<GalaxyCameraState>());
            Assert.Null(camera.transform.parent);
            Assert.Same(planet, gameManager.GetSelectedPlanet());
            Assert.True(GalaxyUi().activeSelf); // the galaxy panel instead of the planet's build menu
            Assert.False(BuildUi().activeSelf);

            Planet other = gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet);
            other.GetComponentInChildren<PlanetSelector>().OnPointerClick(new PointerEventData());
            Frames(0.5f);
            Assert.Same(other, gameManager.GetSelectedPlanet());
            Assert.True(camera.IsCurrentState<PlanetCameraState>());
            Assert.Same(other.transform, camera.transform.parent);
            Assert.Equal(GameScene.PlanetRadius * Config.CAMERA_INITIAL_ZOOM_LEVEL, camera.GetTargetZoomLevel(), 3);
            Assert.False(GalaxyUi().activeSelf);
            Assert.True(BuildUi().activeSelf);
            AssertNoError();
        }

        private static GameObject GalaxyUi() => Object.FindObjectOfType<IngameUiLayout>().GetComponentInChildren<GalaxyUiLayout>(true).gameObject;

        private static GameObject BuildUi() => Object.FindObjectOfType<IngameUiLayout>().GetComponentInChildren<BuildUiLayout>(true).gameObject;

        /// <summary>Turns the mouse wheel one notch a frame.</summary>
        private static void Scroll(float direction, int notches)
        {
            for (int i = 0; i < notches; i++)
            {
                Mouse.current.AddScroll(new Vector2(0, direction * 120f));
                FrameDriver.Step(1f / 30f);
            }
        }
    }
}
