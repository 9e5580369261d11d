using System.Collections.Generic;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Ui;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using Xunit;

namespace Ixmezo.Tests
{
    public class TradeRouteTests : GameTest
    {
        /// <summary>
        /// The mission planner's plan button opens the planning screen (the game pauses); a destination planet and a
        /// cargo of wood are chosen there and the plan button queues the route on the planner's planet.
        /// </summary>
        [Fact]
        public void PlanningScreenQueuesTheRouteOnThePlannersPlanet()
        {
            BuildingComponent planner = BuildPlanner();
            Planet planet = planner.GetCurrentPlanet();

            SpaceRouteData route = PlanRoute(planner, ResourceType.WOOD, 3);

            Assert.Equal(new[] { route }, planet.GetMissionQueue());
            Assert.Equal(new[] { GameScene.StartingPlanet, GameScene.OtherPlanet }, route._stopovers.Select(s => s._planet.GetPlanetReference()));
            Assert.Equal(new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 3 }, route._stopovers[0]._loadedResources);
            Assert.Equal(new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 3 }, route._stopovers[1]._unloadedResources);
            Assert.Equal(ResourceType.SMALL_SPACESHIP, route._spaceshipType);
            Assert.Null(Object.FindObjectOfType<TradeRoutePlanningLayout>());
            Assert.Equal(1f, Time.timeScale);
            AssertNoError();
        }

        /// <summary>
        /// The planner's queue button opens the queue: a row dragged above another moves its route ahead, a route's
        /// edit button reopens the planning screen on it (a stopover added in one edit is taken out in the next), a
        /// cancel button takes the route out of the queue.
        /// </summary>
        [Fact]
        public void QueueScreenReordersEditsAndCancelsRoutes()
        {
            BuildingComponent planner = BuildPlanner();
            Planet planet = planner.GetCurrentPlanet();
            SpaceRouteData wood = PlanRoute(planner, ResourceType.WOOD, 3);
            SpaceRouteData second = PlanRoute(planner, ResourceType.WOOD, 2);

            planner.Select();
            Frames(0.1f);
            Click(Object.FindObjectOfType<MissionPlannerUiLayout>(), "_editMissionQueueButton");
            Frames(0.1f);
            var queue = Object.FindObjectOfType<TradeRouteQueueLayout>();
            var rows = (List<MissionSummaryLayout>) GameScene.Field(queue, "_missionSummaryLayouts");
            Assert.Equal(2, rows.Count);
            MissionSummaryLayout secondRow = rows[1];
            var drag = new PointerEventData { pressPosition = Vector2.zero, position = new Vector2(0, 100) };
            secondRow.OnBeginDrag(drag);
            secondRow.OnDrag(drag);
            secondRow.OnEndDrag(drag);
            Assert.Equal(new[] { second, wood }, planet.GetMissionQueue());

            // A third stopover is added in one edit; the next edit opens on three stopovers and takes one out again
            Click(rows[1], "_editButton");
            Frames(0.1f);
            var planning = Object.FindObjectOfType<TradeRoutePlanningLayout>();
            ((List<TextIconButtonLayout>) GameScene.Field(planning, "_planetButtons")).Single(b => b._text.text == "Green planet")._button.onClick.Invoke();
            Click(planning, "_planMissionButton");
            Frames(0.1f);
            Assert.Equal(3, wood._stopovers.Count);
            Click(rows[1], "_editButton");
            Frames(0.1f);
            planning = Object.FindObjectOfType<TradeRoutePlanningLayout>();
            var stopovers = (List<StopoverUiLayout>) GameScene.Field(planning, "_stopoverUiLayouts");
            Click(stopovers[2], "_cancelStopoverButton");
            Click(((List<CargoBayLayout>) GameScene.Field(stopovers[0], "_loadedResourcesLayouts")).Single(), "_increaseQuantityButton");
            Click(planning, "_planMissionButton");
            Frames(0.1f);
            Assert.Equal(new[] { GameScene.StartingPlanet, GameScene.OtherPlanet }, wood._stopovers.Select(s => s._planet.GetPlanetReference()));
            Assert.Equal(new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 4 }, wood._stopovers[0]._loadedResources);

            Click(secondRow, "_cancelButton");
            Frames(0.1f);
            Assert.Equal(new[] { wood }, planet.GetMissionQueue());
            Assert.False(wood._isEdited);
            AssertNoError();
        }

        /// <summary>
        /// A route from the starting planet to the other one: the launch pad takes it, its worker brings the
        /// ship and the cargo from the planet's stock, it counts down and launches the ship; the ship flies to the other
        /// planet and unloads the cargo there. With a landing pad there it lands and the (looping) route is queued
        /// again on that planet; without one it stays in orbit.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LaunchPadLaunchesTheRouteAndTheShipDeliversTheCargo(bool landingPadThere)
        {
            GameManager gameManager = GameScene.StartNewGame();
            Planet planet = gameManager.GetSelectedPlanet();
            Planet other = gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet);
            var (planner, launchPad, landingPad) = BuildSpaceports(gameManager, landingPadThere);
            int wood = planet.GetStoredResources()[ResourceType.WOOD], otherWood = other.GetStoredResources()[ResourceType.WOOD];
            var launches = new List<int>();
            var events = new EventManager.EventLifecycleManagerHelper((EventManager) GameScene.Field(gameManager, "_eventManager"));
            events.RegisterManagedEvent<LaunchSpaceshipEvent>(e => launches.Add(((LaunchSpaceshipEvent) e)._takeOffCount));

            if (landingPadThere)
            {
                // The town reaches level 2 first, as a town with spaceports has, and its help screen is closed
                Town.RunUntil(() => planet.GetPopulationManager().GetAvailablePopulationLevel() == 2 && Time.timeScale > 0, 300f);
            }
            SpaceRouteData route = PlanRoute(planner, ResourceType.WOOD, 3, loop: landingPadThere, loopable: landingPadThere);
            var launcher = launchPad.GetComponent<MissionLauncherComponent>();
            GameScene.RunUntil(() => launcher.GetVehicle() != null, 120f);
            VehicleComponent ship = launcher.GetVehicle();
            Assert.Equal(SpaceRouteData.StopoverStatus.IS_LAUNCHING, route.GetStatus());
            Assert.Equal(0, planet.GetStoredResources()[ResourceType.SMALL_SPACESHIP]);
            Assert.Equal(wood - 3, planet.GetStoredResources()[ResourceType.WOOD]);
            Assert.Equal(new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 3 }, route._transportedResources);
            GameScene.RunUntil(() => gameManager.GetSpaceships().Contains(ship), 10f);
            Assert.Equal(SpaceRouteData.StopoverStatus.IS_FLYING, route.GetStatus());
            Assert.Equal(new[] { 0 }, launches);
            Assert.Equal(1, gameManager.GetTakeOffCount());
            Assert.Null(launcher.GetProcessedSpaceRoute());
            GameScene.RunUntil(() => gameManager.GetSpaceships().Count == 0, 120f);
            events.Destroy();

            Assert.Equal(otherWood + 3, other.GetStoredResources()[ResourceType.WOOD]);
            Assert.Equal(1, route._currentStopoverIndex);
            Assert.Equal(SpaceRouteData.StopoverStatus.ASSIGNED, route.GetStatus());
            if (landingPadThere)
            {
                Assert.True(ship == null);
                Assert.Equal(new[] { ResourceType.SMALL_SPACESHIP }, landingPad.GetComponent<LandingPadComponent>().GetSpaceshipsToRecover());
                Assert.Equal(new[] { route }, other.GetMissionQueue());

                // The route loops: the other planet's landing pad recovers the ship, its launch pad sends it back, and it
                // lands on the starting planet
                Keyboard.current[Key.Digit3].Tap();
                GameScene.RunUntil(() => route._currentStopoverIndex == 0, 600f);
                Assert.Equal(new[] { ResourceType.SMALL_SPACESHIP }, planet.GetBuildingsOfType(BuildingType.SPACESHIP_LANDING_PAD).Single().GetComponent<LandingPadComponent>().GetSpaceshipsToRecover());
                Assert.Empty(gameManager.GetSpaceships());
            }
            else
            {
                Assert.NotNull(ship.GetComponent<OrbitComponent>());
                Assert.Empty(other.GetMissionQueue());
            }
            AssertNoError();
        }

        /// <summary>
        /// The launch pad's panel cancels the route counting down: the ship is taken apart, ship and cargo go back to
        /// storage and the pad takes the next route. The overview (galaxy view) lists the flying route and the one the
        /// pad prepares; cancelled from there, the flying route still delivers but is not queued again. The flying ship's
        /// galaxy icon shows its leg and, clicked, the camera follows the ship until zoomed out, and lands with it.
        /// </summary>
        [Fact]
        public void RunningRoutesAreCancelledOnThePadOrFromTheOverviewAndAFlyingShipIsFollowedFromItsGalaxyIcon()
        {
            GameManager gameManager = GameScene.StartNewGame();
            Planet planet = gameManager.GetSelectedPlanet();
            Planet other = gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet);
            var (planner, launchPad, _) = BuildSpaceports(gameManager);
            var launcher = launchPad.GetComponent<MissionLauncherComponent>();
            planet.GetStoredResources()[ResourceType.SMALL_SPACESHIP] = 2;
            gameManager.AddTakeOff(); // ships have flown before: the first take-off's cinematic does not hide the UI
            SpaceRouteData flying = PlanRoute(planner, ResourceType.WOOD, 3, loop: true, loopable: true);
            GameScene.RunUntil(() => gameManager.GetSpaceships().Count == 1, 120f);
            SpaceRouteData launching = PlanRoute(planner, ResourceType.WOOD, 2, loopable: true);
            SpaceRouteData queued = PlanRoute(planner, ResourceType.BASIC_FOOD, 1, loopable: true); // none in stock: it waits on the pad
            GameScene.RunUntil(() => launcher.GetVehicle() != null, 120f);
            VehicleComponent ship = launcher.GetVehicle();
            int wood = Wood(planet.GetStoredResources()) + Wood(launcher.GetInputStorage().GetStoredResources()) + Wood(launching._transportedResources);

            launchPad.Select();
            Frames(0.1f);
            Click(Object.FindObjectOfType<MissionLauncherUiLayout>(), "_cancelButton");
            Frames(1f / 30f);
            Assert.True(ship == null);
            Assert.Equal(queued, launcher.GetProcessedSpaceRoute());
            Assert.Equal(wood, Wood(planet.GetStoredResources()) + Wood(launcher.GetInputStorage().GetStoredResources()) + Wood(launcher.GetOutputStorage().GetStoredResources()));
            GameScene.RunUntil(() => launcher.GetInputStorage().GetStoredResources().GetValueOrDefault(ResourceType.SMALL_SPACESHIP) == 1, 30f); // brought again for the next route
            int otherWood = other.GetStoredResources()[ResourceType.WOOD];

            void ZoomOutToGalaxy()
            {
                for (int frame = 0; frame < 300 && Object.FindObjectOfType<GalaxyUiLayout>() == null; frame++)
                {
                    Mouse.current.AddScroll(new Vector2(0, -1));
                    Frames(1f / 30f);
                }
            }
            ZoomOutToGalaxy();

            // The flying ship's galaxy icon: hovered, it shows the ship's leg; clicked, the camera follows the ship
            GalaxyCameraController camera = gameManager.GetCameraController();
            SpaceshipIconLayout icon = ((List<SpaceshipIconLayout>) GameScene.Field(Object.FindObjectOfType<GalaxyUiLayout>(), "_spaceshipGalaxyIcons")).Single(i => i.gameObject.activeSelf);
            icon.OnPointerEnter(new PointerEventData());
            var info = Object.FindObjectOfType<SpaceshipInfoLayout>();
            var infoText = (LocalizeStringEvent) GameScene.Field(info, "_spaceshipInfoText");
            Assert.Equal(new[] { "Green planet", "Red planet" }, new[] { "_originPlanetName", "_destinationPlanetName" }.Select(v => ((StringVariable) infoText.StringReference[v]).Value));
            VehicleComponent flyingShip = gameManager.GetSpaceships().Single();
            Click(icon, "_spaceshipSelectionButton");
            Frames(0.1f);
            Assert.Same(flyingShip, gameManager.GetSelectedVehicle());
            Assert.Null(gameManager.GetSelectedPlanet());
            Assert.True(camera.IsCurrentState<SpaceShipCameraState>());
            Assert.Same(flyingShip.transform, camera.transform.parent);
            Assert.Null(Object.FindObjectOfType<GalaxyUiLayout>());
            ZoomOutToGalaxy(); // zoomed out past the ship view: the galaxy view again
            Assert.True(camera.IsCurrentState<GalaxyCameraState>());

            Click(Object.FindObjectOfType<GalaxyUiLayout>(), "_globalSpaceRoutesViewButton");
            Frames(0.1f);
            var overview = Object.FindObjectOfType<TradeRouteOverviewLayout>();
            var rows = ((List<OverviewMissionSummaryLayout>) GameScene.Field(overview, "_overviewMissionSummaryLayouts")).Where(r => r.gameObject.activeSelf).ToList();
            Assert.Equal(new[] { flying, queued }, rows.Select(r => (SpaceRouteData) GameScene.Field(r, "_spaceRouteData")));
            Click(rows[0], "_cancelButton");
            GameScene.RunUntil(() => gameManager.GetSpaceships().Count == 0, 120f);

            Assert.Equal(otherWood + 3, other.GetStoredResources()[ResourceType.WOOD]); // the cancelled flight still delivers
            Assert.Same(other, gameManager.GetSelectedPlanet()); // the followed ship arrived: the camera is on its planet
            Assert.True(camera.IsCurrentState<PlanetCameraState>());
            Assert.Equal(SpaceRouteData.StopoverStatus.CANCELLED, flying.GetStatus());
            Assert.Empty(other.GetMissionQueue());
            AssertNoError();
        }

        /// <summary>A city center and a mission planner on the starting planet.</summary>
        private static BuildingComponent BuildPlanner()
        {
            GameManager gameManager = GameScene.StartWithCityCenter();
            gameManager.GetSelectedPlanet().GetStoredResources()[ResourceType.PLANK] = 20;
            BuildingComponent planner = GameScene.Place(gameManager, "SPACE_MISSION_PLANNER", new Vector2(120, 0));
            Frames(0.5f);
            return planner;
        }

        /// <summary>
        /// Both planets get a city center, a mission planner and (unless told otherwise) a landing pad, a launch pad and a
        /// house whose inhabitants work the pads, so routes may loop; the starting planet also a warehouse keeping the
        /// planet's stock and one small spaceship in stock.
        /// </summary>
        private static (BuildingComponent planner, BuildingComponent launchPad, BuildingComponent landingPad) BuildSpaceports(GameManager gameManager, bool landingPadThere = true)
        {
            Planet planet = gameManager.GetSelectedPlanet();
            Planet other = gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet);
            Frames(0.5f);
            planet.GetStoredResources()[ResourceType.PLANK] = 30;
            GameScene.Place(gameManager, "CITY_CENTER", Vector2.zero);
            BuildingComponent launchPad = GameScene.Place(gameManager, "LAUNCH_PAD", new Vector2(0, 120));
            BuildingComponent planner = GameScene.Place(gameManager, "SPACE_MISSION_PLANNER", new Vector2(120, 0));
            GameScene.Place(gameManager, "WOODEN_HOUSE", new Vector2(-120, 0));
            GameScene.Place(gameManager, "WAREHOUSE", new Vector2(-120, 120));
            GameScene.Place(gameManager, "LANDING_PAD", new Vector2(0, -120));
            gameManager.SetSelectedPlanet(other);
            Frames(3f);
            ResourceUtilities.AddResources(other.GetStoredResources(), new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 10, [ResourceType.PLANK] = 14 });
            GameScene.Place(gameManager, "CITY_CENTER", Vector2.zero);
            GameScene.Place(gameManager, "SPACE_MISSION_PLANNER", new Vector2(120, 0));
            BuildingComponent landingPad = null;
            if (landingPadThere)
            {
                landingPad = GameScene.Place(gameManager, "LANDING_PAD", new Vector2(0, -120));
                GameScene.Place(gameManager, "LAUNCH_PAD", new Vector2(0, 120));
                GameScene.Place(gameManager, "WOODEN_HOUSE", new Vector2(-120, 0));
            }
            gameManager.SetSelectedPlanet(planet);
            Frames(3f);
            planet.GetStoredResources()[ResourceType.SMALL_SPACESHIP] = 1;
            return (planner, launchPad, landingPad);
        }

        /// <summary>
        /// Selects the planner, presses its plan button, picks the other planet as destination, loads the cargo at the
        /// first stopover (quantity lowered from the full bay), sets the repeat toggle and presses the plan button.
        /// The toggle can be set (loopable) when both planets have a landing pad. Returns the planned route.
        /// </summary>
        private static SpaceRouteData PlanRoute(BuildingComponent planner, ResourceType cargo, int quantity, bool loop = false, bool loopable = false)
        {
            planner.Select();
            Frames(0.1f);
            Click(Object.FindObjectOfType<MissionPlannerUiLayout>(), "_spaceMissionButton");
            Frames(0.1f);
            var planning = Object.FindObjectOfType<TradeRoutePlanningLayout>();
            var planetButtons = (List<TextIconButtonLayout>) GameScene.Field(planning, "_planetButtons");
            planetButtons.Single(b => b._text.text == "Red planet")._button.onClick.Invoke();
            var stopovers = (List<StopoverUiLayout>) GameScene.Field(planning, "_stopoverUiLayouts");
            var bay = ((List<CargoBayLayout>) GameScene.Field(stopovers[0], "_loadedResourcesLayouts")).Single();
            Frames(0.1f);
            Click(GameScene.Field(bay, "_selectedResourceButton"), "_button");
            var resourceButtons = (List<ResourceButtonLayout>) GameScene.Field(planning, "_selectableResourceButtons");
            resourceButtons.Single(b => b._resourceType == cargo)._button.onClick.Invoke();
            Assert.Equal(cargo, bay.GetSelectedResourceType());
            for (int count = bay.GetQuantity(); count > quantity; count--) Click(bay, "_decreaseQuantityButton");
            var repeat = (Toggle) GameScene.Field(planning, "_repeatToggle");
            Assert.Equal(loopable, repeat.interactable); // a route may loop when every stopover has a landing pad
            repeat.isOn = loop;
            var route = (SpaceRouteData) GameScene.Field(planning, "_spaceRouteData");
            Click(planning, "_planMissionButton");
            Frames(0.1f);
            return route;
        }

        private static int Wood(Dictionary<ResourceType, int> resources) => resources.GetValueOrDefault(ResourceType.WOOD);
    }
}
