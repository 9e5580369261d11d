// The game scene "PlanetTest" (and the main menu scene) as the Unity scenes hold them: the GameManager
// with its ResourceManager (the shipped tables, one building prefab per table row) and BuildManager, the
// solar system (sun, starting planet, a second planet), the camera rig and the in-game UI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Host;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Types;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Ixmezo.Tests
{
    public static class GameScene
    {
        public const string StartingPlanet = "GREEN_PLANET";
        public const string OtherPlanet = "RED_PLANET";
        public const string InitialResources = "[WOOD:40][PLANK:10]";
        public const float PlanetRadius = 20f;
        /// <summary>The starting planet's one STONE location: about 4 units beside the spot the camera first faces.</summary>
        public static readonly Quaternion StoneLocationRotation = Quaternion.FromToRotation(Vector3.up, new Vector3(1f, 0f, 0.2f));

        /// <summary>The components each building prefab carries besides BuildingComponent and LightDetectorComponent.</summary>
        private static readonly (string reference, Type[] components)[] s_buildings =
        {
            ("CITY_CENTER", new[] { typeof(BuildingRangeComponent), typeof(ServiceProviderComponent) }),
            ("WAREHOUSE", new[] { typeof(BuildingRangeComponent), typeof(TransporterProviderComponent) }),
            ("WOODEN_HOUSE", new[] { typeof(HouseComponent), typeof(UpgradableComponent) }),
            ("HOUSE_LEVEL_2", new Type[0]),
            ("HOUSE_LEVEL_3", new Type[0]),
            ("WOODCUTTER", new[] { typeof(ResourceProducerComponent), typeof(BuildingRangeComponent), typeof(WoodcutterComponent), typeof(RequireTransportComponent) }),
            ("FISHERMAN", new[] { typeof(ResourceProducerComponent), typeof(RequireTransportComponent) }),
            ("SAWMILL", new[] { typeof(ResourceProducerComponent), typeof(RequireTransportComponent), typeof(LocalJobRequestComponent), typeof(LocalTransporterComponent) }),
            ("QUARRY", new[] { typeof(ResourceProducerComponent), typeof(RequireSpecificResourcesComponent), typeof(RequireTransportComponent) }),
            ("CHAPEL", new[] { typeof(BuildingRangeComponent), typeof(ServiceProviderComponent) }),
            ("SCRUBBER", new[] { typeof(PollutionCollectorComponent) }),
            ("SPACESHIP_FACTORY", new[] { typeof(ResourceProducerComponent), typeof(RequireTransportComponent), typeof(LocalJobRequestComponent), typeof(LocalTransporterComponent) }),
            ("LAUNCH_PAD", new[] { typeof(MissionLauncherComponent), typeof(LaunchPadComponent), typeof(LocalTransporterComponent), typeof(LocalJobRequestComponent) }),
            ("LANDING_PAD", new[] { typeof(LandingPadComponent) }),
            ("SPACE_MISSION_PLANNER", new[] { typeof(MissionPlannerComponent) }),
            ("WONDER", new Type[0]),
        };

        /// <summary>Registers the main menu and game scenes, laid out each time they load.</summary>
        public static void Register()
        {
            SceneManager.SetSceneContent("MainMenu", LayOutMainMenu);
            SceneManager.SetSceneContent("PlanetTest", LayOut);
        }

        /// <summary>
        /// Launches the program, waits for the main menu, presses its new-game button and runs frames until
        /// the game runs (IngameState). Returns the scene's GameManager.
        /// </summary>
        public static GameManager StartNewGame()
        {
            Register();
            LoadingManager loadingManager = StartupScene.Load();
            RunUntil(() => Object.FindObjectOfType<MainMenuScreenLayout>() != null, 10f);
            FrameDriver.Step(1f / 30f);
            Object.FindObjectOfType<MainMenuScreenLayout>().NewGameButton().onClick.Invoke();
            RunUntil(() => loadingManager._gameStateManager.IsCurrentState<IngameState>(), 10f);
            return Object.FindObjectOfType<GameManager>();
        }

        /// <summary>A new game (StartNewGame) with a city center placed at the starting planet's centre, at speed 1.</summary>
        public static GameManager StartWithCityCenter()
        {
            GameManager gameManager = StartNewGame();
            FrameDriver.Run(0.5f);
            Place(gameManager, "CITY_CENTER", Vector2.zero);
            return gameManager;
        }

        /// <summary>
        /// Places a building on the selected planet as the build menu and a click do: the blueprint follows the
        /// cursor, aimed at the given offset (pixels) from the planet's centre on screen, then the click places it.
        /// </summary>
        public static BuildingComponent Place(GameManager gameManager, string reference, Vector2 screenOffset)
        {
            AimAtPlanet(gameManager, screenOffset);
            BuildManager buildManager = gameManager.GetComponentInChildren<BuildManager>();
            buildManager.SetCurrentBlueprintPrefab(gameManager.GetComponentInChildren<ResourceManager>().GetBuildingPrefab(reference));
            FrameDriver.Run(0.1f);
            return ConfirmPlacement(gameManager);
        }

        /// <summary>Moves the cursor to the given offset (pixels) from the selected planet's centre on screen.</summary>
        public static void AimAtPlanet(GameManager gameManager, Vector2 screenOffset)
        {
            Vector3 centre = gameManager.GetCameraController().GetCamera().WorldToScreenPoint(gameManager.GetSelectedPlanet().transform.position);
            Mouse.current.SetPosition(new Vector2(centre.x, centre.y) + screenOffset);
        }

        /// <summary>
        /// What a click on valid ground does to the blueprint (BuildManager.PersistBuilding: cost paid, Planet.Build).
        /// The click itself can't get there: its ground check is a physics raycast, and the stand-in's physics finds nothing.
        /// </summary>
        public static BuildingComponent ConfirmPlacement(GameManager gameManager)
        {
            BuildManager buildManager = gameManager.GetComponentInChildren<BuildManager>();
            var blueprint = (BuildingComponent) Field(buildManager, "_currentSelection");
            Planet planet = gameManager.GetSelectedPlanet();
            // A blueprint the cursor never put on the surface sits at the planet's centre (where the click could not place it).
            if (Math.Abs(Vector3.Distance(blueprint.transform.position, planet.transform.position) - planet._radius) > 0.1f) throw new InvalidOperationException("The blueprint is not on the planet's surface");
            typeof(BuildManager).GetMethod("PersistBuilding", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(buildManager, new object[] { planet });
            FrameDriver.Step(1f / 30f);
            return blueprint;
        }

        public static Button NewGameButton(this MainMenuScreenLayout menu) => (Button) Field(menu, "_newGameButton");

        /// <summary>Runs frames until the condition holds (fails after the given seconds).</summary>
        public static void RunUntil(Func<bool> condition, float seconds)
        {
            var log = new List<string>();
            Application.LogCallback record = (message, stackTrace, type) =>
                log.Add(type + ": " + message.Split('\n')[0] + (type == LogType.Log ? "" : "\n" + string.Join("\n", stackTrace.Split('\n').Take(12))));
            Application.logMessageReceived += record;
            try
            {
                for (float elapsed = 0f; !condition(); elapsed += 1f / 30f)
                {
                    if (elapsed > seconds) throw new TimeoutException($"Not met in {seconds} s. Log:\n" + string.Join("\n", log.Distinct().Take(30)));
                    FrameDriver.Step(1f / 30f);
                }
            }
            finally
            {
                Application.logMessageReceived -= record;
            }
        }

        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Reads a (private) field; StartupScene.SetField sets one.</summary>
        public static object Field(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Declared);
                if (field != null) return field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static T Field<T>(object target, string name) => (T) Field(target, name);

        private static void LayOutMainMenu()
        {
            var canvas = new GameObject("MainMenuCanvas", typeof(RectTransform));
            canvas.SetActive(false);
            Placeholders.Child<MainMenuScreenLayout>(canvas.transform);
            canvas.SetActive(true);
        }

        private static void LayOut()
        {
            // Managers
            var game = new GameObject("GameManager");
            game.SetActive(false);
            GameManager gameManager = game.AddComponent<GameManager>();
            ResourceManager resourceManager = LayOutResourceManager(game.transform);
            Placeholders.Child<BuildManager>(game.transform);

            // Solar system: the sun at the centre, the starting planet and a second one
            var system = new GameObject("SolarSystem");
            system.SetActive(false);
            SolarSystem solarSystem = system.AddComponent<SolarSystem>();
            Planet sun = LayOutPlanet(system.transform, "SUN", "Sun", 0f, "");
            Planet startingPlanet = LayOutPlanet(system.transform, StartingPlanet, "Green planet", 200f, "[STONE:1]");
            Planet otherPlanet = LayOutPlanet(system.transform, OtherPlanet, "Red planet", 400f, "");
            LayOutResourceLocation(startingPlanet, ResourceType.STONE, StoneLocationRotation);
            StartupScene.SetField(sun, "_doesCreateOcclusionSphere", false);
            StartupScene.SetField(solarSystem, "_sun", sun);
            StartupScene.SetField(solarSystem, "_planets", new List<Planet> { startingPlanet, otherPlanet });

            StartupScene.SetField(gameManager, "_initialResources", InitialResources);
            StartupScene.SetField(gameManager, "_solarSystem", solarSystem);
            StartupScene.SetField(gameManager, "_startingPlanet", startingPlanet);

            // Camera rig: root orbits the target, the surface node tilts, the distance node holds the camera
            var rig = new GameObject("CameraRig");
            rig.SetActive(false);
            GalaxyCameraController cameraController = rig.AddComponent<GalaxyCameraController>();
            var surfaceNode = new GameObject("SurfaceNode");
            surfaceNode.transform.SetParent(rig.transform, false);
            var distanceNode = new GameObject("DistanceNode");
            distanceNode.transform.SetParent(surfaceNode.transform, false);
            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.SetParent(distanceNode.transform, false);
            Camera camera = cameraObject.AddComponent<Camera>();
            StartupScene.SetField(cameraController, "_camera", camera);
            StartupScene.SetField(cameraController, "_surfaceNode", surfaceNode.transform);
            StartupScene.SetField(cameraController, "_distanceNode", distanceNode.transform);
            StartupScene.SetField(cameraController, "_solarSystem", solarSystem);

            // In-game UI: IngameUiLayout holds the build menu and the game element info panels
            var canvas = new GameObject("IngameCanvas", typeof(RectTransform));
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            IngameUiLayout ingameUi = Placeholders.Child<IngameUiLayout>(canvas.transform);
            var nextMilestone = (LocalizedString) ((LocalizeStringEvent) Field(ingameUi, "_milestoneText")).StringReference["_nextMilestone"];
            nextMilestone.Add("_populationCount", new IntVariable());
            nextMilestone.Add("_populationLevel", new IntVariable());
            // The speed buttons, in speed index order (0 is pause)
            StartupScene.SetField(ingameUi, "_speedButtons", Enumerable.Range(0, 4).Select(i => Placeholders.Child<Button>(ingameUi.transform, "SpeedButton" + i)).ToList());
            // The general tooltip holds its localised label
            GameObject generalTooltip = ((Component) Field(ingameUi, "_tooltip")).gameObject;
            generalTooltip.AddComponent<TMP_Text>();
            generalTooltip.AddComponent<LocalizeStringEvent>();
            foreach (MissionPlannerUiLayout planner in canvas.GetComponentsInChildren<MissionPlannerUiLayout>(true))
            {
                ButtonLabel(planner, "_editMissionQueueButton").StringReference.Add("_missionQueueSize", new IntVariable());
            }
            CompleteUi(canvas);
            // The trade route screens (prefabs of the startup scene's UiResourceManager) are UI canvases too.
            UiResourceManager screens = Object.FindObjectOfType<UiResourceManager>();
            ButtonLabel(Field(screens, "_tradeRoutePlanningPrefab"), "_shipButtonPrototype");
            GameObject stopoverSummary = ((Component) Field(Field(Field(screens, "_tradeRouteOverviewPrefab"), "_overviewMissionSummaryPrototype"), "_stopoverSummaryPrototype")).gameObject;
            if (stopoverSummary.GetComponent<Image>() == null) stopoverSummary.AddComponent<Image>(); // its background shows the current stopover
            foreach (string screen in new[] { "_tradeRoutePlanningPrefab", "_tradeRouteQueuePrefab", "_tradeRouteOverviewPrefab" })
            {
                GameObject screenRoot = ((Component) Field(screens, screen)).gameObject;
                if (screenRoot.GetComponent<Canvas>() == null) screenRoot.AddComponent<Canvas>();
                foreach (Transform element in screenRoot.GetComponentsInChildren<Transform>(true)) element.gameObject.AddComponent<RectTransform>();
                CompleteUi(screenRoot);
            }
            ((Component) Field(ingameUi, "_neighborEfficiencyTooltipPanel")).gameObject.AddComponent<Canvas>();
            foreach (BuildingInfoUiLayout info in canvas.GetComponentsInChildren<BuildingInfoUiLayout>(true))
            {
                CustomTooltip<UpgradeButtonTooltip>(info, "_upgradeBuildingButton");
                // The worker, output and input tooltips are hidden until the pointer is over the element holding them.
                foreach (string tooltip in new[] { "_workerStatusTooltipLayout", "_outputStorageTooltipLayout", "_inputStorageTooltipLayout" })
                {
                    Transform tooltipTransform = ((Component) Field(info, tooltip)).transform;
                    tooltipTransform.parent.gameObject.AddComponent<CustomTooltipable>()._customTooltip = (RectTransform) tooltipTransform;
                }
            }
            foreach (ResourceProducerUiLayout producer in canvas.GetComponentsInChildren<ResourceProducerUiLayout>(true)) CustomTooltip<ProductionTooltipLayout>(producer, "_customTooltipable");
            foreach (CitizenInfoUiLayout citizenInfo in canvas.GetComponentsInChildren<CitizenInfoUiLayout>(true))
            {
                StartupScene.SetField(citizenInfo, "_citizenTypeSprites", Enumerable.Range(1, 3).Select(level => new Sprite { name = "CitizenLevel" + level }).ToList()); // an icon a population level
            }
            foreach (BuildingInfoIconsUiLayout icons in canvas.GetComponentsInChildren<BuildingInfoIconsUiLayout>(true))
            {
                CustomTooltip<BuildingPollutionTooltip>(icons, "_pollutionValueText");
                CustomTooltip<HappinessTooltipLayout>(icons, "_inhabitantPanel");
            }

            canvas.SetActive(true);
            rig.SetActive(true);
            system.SetActive(true);
            game.SetActive(true);
        }

        /// <summary>UI parts and the part beside them they drive.</summary>
        private static readonly (Type part, Type sibling)[] s_uiSiblings =
        {
            (typeof(LocalizeStringEvent), typeof(TMP_Text)), (typeof(IconButton), typeof(Button)), (typeof(SliderProgressBarLayout), typeof(Slider)),
        };

        /// <summary>
        /// As in the game's UI prefabs, the UI's elements, and the prefabs its fields name, are UI elements carrying
        /// a Tooltipable, and some parts sit beside the part they drive (a localised label on a text...).
        /// </summary>
        private static void CompleteUi(GameObject rootObject, HashSet<GameObject> done = null)
        {
            done = done ?? new HashSet<GameObject>();
            if (!done.Add(rootObject)) return;
            Transform root = rootObject.AddComponent<RectTransform>();
            foreach (Transform element in root.GetComponentsInChildren<Transform>(true))
            {
                if (element.GetComponent<Tooltipable>() == null) element.gameObject.AddComponent<Tooltipable>();
                foreach (var (part, sibling) in s_uiSiblings)
                {
                    if (element.GetComponent(part) != null && element.GetComponent(sibling) == null) element.gameObject.AddComponent(sibling);
                }
                foreach (MonoBehaviour behaviour in element.GetComponents<MonoBehaviour>())
                {
                    for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                    {
                        foreach (FieldInfo field in type.GetFields(Declared))
                        {
                            if (field.GetValue(behaviour) is Component prefab && prefab && prefab.transform.root != element.root) CompleteUi(prefab.transform.root.gameObject, done);
                        }
                    }
                }
            }
        }

        /// <summary>The label (a localised text) on the button the field names; made once on a shared prefab.</summary>
        private static LocalizeStringEvent ButtonLabel(object owner, string button)
        {
            Transform buttonTransform = ((Component) Field(owner, button)).transform;
            return buttonTransform.GetComponentInChildren<LocalizeStringEvent>(true) ?? Placeholders.Child<LocalizeStringEvent>(buttonTransform, "Label");
        }

        /// <summary>The UI element named by the field shows a custom tooltip holding a T.</summary>
        private static void CustomTooltip<T>(Component owner, string field) where T : Component
        {
            GameObject element = ((Component) Field(owner, field)).gameObject;
            CustomTooltipable tooltipable = element.GetComponent<CustomTooltipable>() ?? element.AddComponent<CustomTooltipable>();
            var tooltip = new GameObject("CustomTooltip", typeof(RectTransform));
            tooltip.transform.SetParent(element.transform, false);
            tooltipable._customTooltip = (RectTransform) tooltip.transform;
            Placeholders.Fill(tooltip.AddComponent<T>(), 1);
        }

        private static Planet LayOutPlanet(Transform system, string reference, string name, float orbitSize, string groundResources)
        {
            var planetObject = new GameObject(name);
            planetObject.transform.SetParent(system, false);
            Planet planet = planetObject.AddComponent<Planet>();
            StartupScene.SetField(planet, "_planetReference", reference);
            StartupScene.SetField(planet, "_planetName", name);
            StartupScene.SetField(planet, "_orbitSize", orbitSize);
            StartupScene.SetField(planet, "_specificResourcesData", groundResources);
            planet._radius = PlanetRadius;
            Placeholders.Fill(planet, 0);
            ((Transform) Field(planet, "_planetScaleNode")).gameObject.AddComponent<PlanetSelector>(); // a click on the planet selects it
            return planet;
        }

        /// <summary>
        /// A resource location as the planet prefab holds it: pivoting at the planet's centre, turned to its spot
        /// (its local rotation names it in saves), its model (first child, under which the info icon spawns) and
        /// building dock at the surface, a clickable collider on the "ResourceLocation" layer.
        /// </summary>
        private static void LayOutResourceLocation(Planet planet, ResourceType type, Quaternion localRotation)
        {
            var locationObject = new GameObject("ResourceLocation_" + type) { layer = LayerMask.NameToLayer("ResourceLocation") };
            locationObject.transform.SetParent(planet.transform, false);
            locationObject.transform.localRotation = localRotation;
            ResourceLocation location = locationObject.AddComponent<ResourceLocation>();
            Transform model = NewChild(locationObject.transform, "Model");
            model.localPosition = Vector3.up * PlanetRadius;
            Transform dock = NewChild(locationObject.transform, "BuildingDock");
            dock.localPosition = Vector3.up * PlanetRadius;
            StartupScene.SetField(location, "_highlight", NewChild(model, "Highlight"));
            StartupScene.SetField(location, "_buildingDock", dock);
            StartupScene.SetField(location, "_resourceType", type);
            locationObject.AddComponent<BoxCollider>();
            locationObject.AddComponent<ResourceLocationSelector>();
        }

        private static ResourceManager LayOutResourceManager(Transform parent)
        {
            var resourceObject = new GameObject("ResourceManager");
            resourceObject.transform.SetParent(parent, false);
            ResourceManager resourceManager = resourceObject.AddComponent<ResourceManager>();
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            StartupScene.SetField(resourceManager, "_buildingDefinitionFile", new TextAsset(File.ReadAllText(Path.Combine(data, "Buildings.csv"))) { name = "Buildings" });
            StartupScene.SetField(resourceManager, "_populationUnlockDefinitionFile", new TextAsset(File.ReadAllText(Path.Combine(data, "PopulationUnlocks.csv"))) { name = "PopulationUnlocks" });
            StartupScene.SetField(resourceManager, "_populationNeedsDefinitionFile", new TextAsset(File.ReadAllText(Path.Combine(data, "PopulationNeeds.csv"))) { name = "PopulationNeeds" });
            resourceManager._buildingPrefabs = s_buildings.Select(b => BuildingPrefab(b.reference, b.components)).ToList();
            StartupScene.SetField(resourceManager, "_roadSegmentPrefab", RoadSegmentPrefab());
            resourceManager._citizenComponentPrefab = CitizenPrefab();
            resourceManager._vehiclePrefabs = new List<VehicleComponent> { SpaceshipPrefab() };
            // A tree (the planets' and the woodcutters' prefab) has its box and is occluded as a whole.
            TreeComponent tree = Placeholders.Prefab<TreeComponent>();
            if (!tree.TryGetComponent(out OcclusionComponent _))
            {
                tree.gameObject.AddComponent<BoxCollider>();
                Placeholders.Fill(tree.gameObject.AddComponent<OcclusionComponent>(), 1);
            }
            Placeholders.Fill(resourceManager, 0);
            return resourceManager;
        }

        /// <summary>The small spaceship (the spaceship factory's output): a cargo of 10, its sound, trail and take-off particles.</summary>
        private static VehicleComponent SpaceshipPrefab()
        {
            VehicleComponent ship = PrefabAsset.Create("SmallSpaceship").AddComponent<VehicleComponent>();
            StartupScene.SetField(ship, "_vehicleType", ResourceType.SMALL_SPACESHIP);
            StartupScene.SetField(ship, "_cargoSize", 10);
            Placeholders.Fill(ship, 0);
            return ship;
        }

        /// <summary>A citizen: occluded as a whole, its renders are the plain citizen, the transporter and the local transporter.</summary>
        private static CitizenComponent CitizenPrefab()
        {
            GameObject root = PrefabAsset.Create("Citizen");
            CitizenComponent citizen = root.AddComponent<CitizenComponent>();
            root.AddComponent<CitizenSelector>();
            Placeholders.Fill(root.AddComponent<OcclusionComponent>(), 1);
            StartupScene.SetField(citizen, "_citizenRenders", new List<CitizenRenderComponent> { CitizenRender("CitizenRender", false), CitizenRender("TransporterRender", true), CitizenRender("LocalTransporterRender", true) });
            Placeholders.Fill(citizen, 0);
            return citizen;
        }

        /// <summary>A citizen's render: its pin (and a carrier's resource box) face the camera.</summary>
        private static CitizenRenderComponent CitizenRender(string name, bool carries)
        {
            GameObject root = PrefabAsset.Create(name);
            CitizenRenderComponent render = root.AddComponent<CitizenRenderComponent>();
            render._characterPin = NewChild(root.transform, "Pin");
            render._characterPin.gameObject.AddComponent<LookAtConstraint>();
            Placeholders.Fill(render, 1);
            if (carries)
            {
                TransporterRenderComponent carrier = root.AddComponent<TransporterRenderComponent>();
                carrier._transportedResourceBox = NewChild(root.transform, "ResourceBox").gameObject;
                carrier._transportedResourceBox.AddComponent<LookAtConstraint>();
                Placeholders.Fill(carrier, 1);
            }
            return render;
        }

        /// <summary>A road segment: its layout (with a material to pick) and an occlusion component below it.</summary>
        private static Transform RoadSegmentPrefab()
        {
            GameObject root = PrefabAsset.Create("RoadSegment");
            RoadSegmentLayout road = root.AddComponent<RoadSegmentLayout>();
            road._materials = new List<Material> { new Material() };
            Placeholders.Fill(road, 0);
            Placeholders.Child<OcclusionComponent>(root.transform);
            return root.transform;
        }

        /// <summary>
        /// A building prefab: its first child is the rotation node holding the render node, then the overlay
        /// (box collider with a mesh, pollution visual), the info layout above the building and the custom
        /// pollution node; the components its table row reads.
        /// </summary>
        private static BuildingComponent BuildingPrefab(string reference, Type[] components)
        {
            GameObject root = PrefabAsset.Create(reference);
            Transform rotationNode = NewChild(root.transform, "RotationNode");
            BuildingComponent building = root.AddComponent<BuildingComponent>();
            StartupScene.SetField(building, "_buildingReference", reference);
            StartupScene.SetField(building, "_renderNode", Placeholders.Child<BuildingRendererComponent>(rotationNode));

            BuildingOverlayLayout overlay = NewChild(root.transform, "Overlay").gameObject.AddComponent<BuildingOverlayLayout>();
            Transform box = NewChild(overlay.transform, "Box");
            box.localScale = new Vector3(2f, 1f, 2f);
            box.gameObject.AddComponent<MeshRenderer>();
            StartupScene.SetField(overlay, "_buildingCollider", box.gameObject.AddComponent<BoxCollider>());
            box.gameObject.AddComponent<BuildingSelector>(); // a click on the building's box selects it
            Transform pollution = NewChild(overlay.transform, "Pollution");
            NewChild(pollution, "Smoke").gameObject.AddComponent<MeshRenderer>();
            StartupScene.SetField(overlay, "_buildingPollution", pollution);
            Placeholders.Fill(overlay, 1);

            Placeholders.Child<BuildingInfoLayout>(root.transform, "Info");
            Transform customPollution = NewChild(root.transform, "CustomPollution");
            StartupScene.SetField(building, "_customPollutionRenderer", NewChild(customPollution, "Renderer").gameObject.AddComponent<MeshRenderer>());
            Placeholders.Fill(building, 0);

            Placeholders.Fill(root.AddComponent<LightDetectorComponent>(), 0);
            foreach (Type type in components)
            {
                Component component = root.GetComponent(type) ?? root.AddComponent(type);
                Placeholders.Fill(component, 0);
            }
            if (root.TryGetComponent(out ServiceProviderComponent serviceProvider))
            {
                StartupScene.SetField(serviceProvider, "_serviceType", reference == "CHAPEL" ? ServiceType.BASIC_FAITH : ServiceType.CITY_CENTER_ACCESS);
            }
            return building;
        }

        private static Transform NewChild(Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child.transform;
        }
    }
}
