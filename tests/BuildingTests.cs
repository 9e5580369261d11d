/*
 * Drives placed buildings through their info panels in a game started with a city centre.
 * StartCity places the named buildings around the centre and sets the speed; each test then clicks
 * a building or a citizen, presses panel buttons or keys, and checks the planet, the building and
 * the UI. Panel parts are found among the in-game UI's children, hidden ones included. Their
 * private fields are read by reflection through GameScene.Field, so the assertions compare
 * localisation keys, variables and button states rather than rendered text. Waits run frames until
 * a condition holds, within a time limit, and each test ends with AssertNoError.
 */
using System.Collections.Generic;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using Xunit;

namespace Ixmezo.Tests
{
    /// <summary>What the player does with a placed building through its info panel.</summary>
    public class BuildingTests : GameTest
    {
        /// <summary>
        /// Set by StartCity, so every test calls StartCity before reading these.
        /// </summary>
        private GameManager _gameManager;
        private Planet _planet;

        /// <summary>A new game with a city center and the given buildings around it; the game runs at speed 3.</summary>
        private BuildingComponent[] StartCity(params string[] buildings)
        {
            _gameManager = GameScene.StartWithCityCenter();
            _planet = _gameManager.GetSelectedPlanet();
            // Four screen offsets in pixels, one for each building, so a fifth building would
            // index past the array.
            var offsets = new[] { new Vector2(120, 0), new Vector2(-120, 0), new Vector2(0, 120), new Vector2(0, -120) };
            // The index from Select picks the offset, so the returned array keeps the argument
            // order that the tests index into.
            BuildingComponent[] placed = buildings.Select((building, i) => GameScene.Place(_gameManager, building, offsets[i])).ToArray();
            // Speed 3; after a cancelled destroy dialog, the destroy test expects this to come
            // back as a time scale of 9.
            Keyboard.current[Key.Digit3].Tap();
            return placed;
        }

        /// <summary>
        /// Calls the first click handler found on the object or its children: the selector on the
        /// building's box, or the citizen's selector.
        /// </summary>
        private static void Click(Component element) => element.GetComponentInChildren<IPointerClickHandler>().OnPointerClick(new PointerEventData());

        /// <summary>
        /// Passing true includes inactive children, so a hidden panel can still be found and
        /// asserted to be inactive.
        /// </summary>
        private static T Ui<T>() where T : Component => Object.FindObjectOfType<IngameUiLayout>().GetComponentInChildren<T>(true);

        private static Button InfoButton(string field) => (Button) GameScene.Field(Ui<BuildingInfoUiLayout>(), field);

        /// <summary>
        /// Returns the title's table entry key, not the translated text.
        /// </summary>
        private static string Title() => ((LocalizeStringEvent) GameScene.Field(Ui<GameElementInfoUiLayout>(), "_titleText")).StringReference.TableEntryReference;

        /// <summary>
        /// A click on a building shows its panel with its production and workers; a click on a citizen
        /// then shows the citizen's panel with its job instead.
        /// </summary>
        [Fact]
        public void ClickingABuildingOrACitizenShowsItsInfoPanel()
        {
            BuildingComponent[] buildings = StartCity("WOODEN_HOUSE", "FISHERMAN", "WAREHOUSE");
            BuildingComponent fisherman = buildings[1];
            // RunUntil steps 1/30 s frames and throws TimeoutException once 30 s have passed
            // without the fisherman getting a worker.
            GameScene.RunUntil(() => fisherman.GetWorkerCount() > 0, 30f);

            Click(fisherman);
            Frames(0.1f);
            Assert.Same(fisherman, _gameManager.GetSelectedBuilding());
            Assert.True(Ui<BuildingInfoUiLayout>().isActiveAndEnabled);
            Assert.Equal("BUILDING_NAME_FISHERMAN", Title());
            Assert.True(InfoButton("_collectImmediatelyButton").gameObject.activeSelf);
            Assert.False(Ui<HouseUiLayout>().gameObject.activeSelf);
            var production = (LocalizeStringEvent) GameScene.Field(Ui<ResourceProducerUiLayout>(), "_productionValueText");
            Assert.True(((FloatVariable) production.StringReference["_productionValue"]).Value > 0);
            // The panel's production variable must equal the producer's own daily figure, not just
            // be positive.
            Assert.Equal(fisherman.GetComponent<ResourceProducerComponent>().GetCurrentProductionEachDay(), ((FloatVariable) production.StringReference["_productionValue"]).Value);
            // Rich text: the worker count sits just before the closing color tag and the slash
            // that comes before the slot count.
            Assert.Contains($">{fisherman.GetWorkerCount()}</color>/", ((TMPro.TMP_Text) GameScene.Field(Ui<WorkerInfoUiLayout>(), "_workerText")).text);

            // A transporter appears only once a citizen takes a transport job; its
            // CitizenComponent is the one clicked.
            GameScene.RunUntil(() => Object.FindObjectOfType<TransporterComponent>() != null, 30f);
            CitizenComponent worker = Object.FindObjectOfType<TransporterComponent>().GetComponent<CitizenComponent>();
            Click(worker);
            Frames(0.1f);
            Assert.Same(worker, _gameManager.GetSelectedCitizen());
            // Selecting a citizen clears the building selection and hides the building panel.
            Assert.Null(_gameManager.GetSelectedBuilding());
            Assert.False(Ui<BuildingInfoUiLayout>().gameObject.activeSelf);
            Assert.True(Ui<CitizenInfoUiLayout>().isActiveAndEnabled);
            Assert.Equal("CITIZEN_TITLE_BAR_TEXT", Title());
            // GameScene gives the panel one sprite a population level, named CitizenLevel1 to 3; a
            // new citizen shows the first.
            Assert.Equal("CitizenLevel1", ((Image) GameScene.Field(Ui<CitizenInfoUiLayout>(), "_citizenIcon")).sprite.name);
            var job = (LocalizeStringEvent) GameScene.Field(Ui<CitizenInfoUiLayout>(), "_citizenJobInfoText");
            Assert.Equal("CITIZEN_JOB_INFO", (string) job.StringReference.TableEntryReference);
            // buildings[2] is the warehouse, which provides this citizen's job.
            Assert.Same(buildings[2], worker.GetJobBuilding());
            Assert.Equal("BUILDING_NAME_WAREHOUSE", (string) ((UnityEngine.Localization.LocalizedString) job.StringReference["_buildingName"]).TableEntryReference);
            AssertNoError();
        }

        /// <summary>
        /// Two reflection hops: the message box held by the in-game UI, then the button field
        /// inside it.
        /// </summary>
        private static Button BoxButton(string field) => (Button) GameScene.Field(GameScene.Field(Object.FindObjectOfType<IngameUiLayout>(), "_messageBox"), field);

        /// <summary>
        /// Once the house is full, its needs met and the next population level reached, its upgrade
        /// button takes the cost and raises the house to level 2 with room for 8.
        /// </summary>
        [Fact]
        public void UpgradeButtonRaisesAFullHouseToTheNextLevelForItsCost()
        {
            // Uses all four offsets; only the first house is clicked and upgraded.
            BuildingComponent house = StartCity("WOODEN_HOUSE", "FISHERMAN", "WAREHOUSE", "WOODEN_HOUSE")[0];
            Click(house);
            // The help box must be dismissed with OK before the upgrade button is used.
            GameScene.RunUntil(() => BoxButton("_okButton").isActiveAndEnabled, 60f); // the population levels help
            BoxButton("_okButton").onClick.Invoke();
            Button upgrade = InfoButton("_upgradeBuildingButton");
            GameScene.RunUntil(() => upgrade.interactable, 60f);
            // A copy, so the amounts from before the click stay fixed for the comparison.
            var stored = new Dictionary<ResourceType, int>(_planet.GetStoredResources());

            upgrade.onClick.Invoke();
            // Checked before any frame runs, so the cost (2 WOOD, 2 PLANK) comes off as soon as
            // the button is pressed.
            Assert.Equal(stored[ResourceType.WOOD] - 2, _planet.GetStoredResources()[ResourceType.WOOD]);
            Assert.Equal(stored[ResourceType.PLANK] - 2, _planet.GetStoredResources()[ResourceType.PLANK]); // before level 2 consumes planks
            Frames(0.1f);

            // The level shows up on both the upgradable part and the house data, with room for 8
            // inhabitants.
            Assert.Equal(2, house.GetComponent<UpgradableComponent>().GetCurrentLevel());
            Assert.Equal(2, house.GetComponent<HouseComponent>().GetHouseData()._houseLevel);
            Assert.Equal(8, house.GetComponent<HouseComponent>().GetHouseData()._maxInhabitantCount);
            Assert.False(upgrade.interactable); // no longer full
            AssertNoError();
        }

        /// <summary>The shutdown button stops a producer (workers freed, production held); pressed again it resumes.</summary>
        [Fact]
        public void ShutdownButtonStopsAndResumesAProducer()
        {
            BuildingComponent fisherman = StartCity("WOODEN_HOUSE", "FISHERMAN")[1];
            var producer = fisherman.GetComponent<ResourceProducerComponent>();
            GameScene.RunUntil(() => producer.GetProductionProgression() > 0, 60f);
            Click(fisherman);
            Frames(0.1f);
            // Job count taken before shutdown, so the change can be measured.
            int jobs = _planet.GetJobCount();

            InfoButton("_shutdownBuildingButton").onClick.Invoke();
            // The progression is recorded after one second, then five more seconds must leave it
            // unchanged.
            Frames(1f);
            float progression = producer.GetProductionProgression();
            Frames(5f);
            Assert.True(fisherman.GetIsShutdown());
            Assert.Equal(progression, producer.GetProductionProgression());
            Assert.Equal(0, producer.GetCurrentProductionEachDay());
            Assert.Equal(0, fisherman.GetWorkerCount());
            // Two fewer jobs: the fisherman's two worker slots are withdrawn from the planet.
            Assert.Equal(jobs - 2, _planet.GetJobCount());
            Assert.True(((RectTransform) GameScene.Field(Ui<BuildingInfoUiLayout>(), "_isPausedOverlay")).gameObject.activeSelf);

            // The same button toggles; a second press resumes production, and the wait below needs
            // progress past the recorded value.
            InfoButton("_shutdownBuildingButton").onClick.Invoke();
            GameScene.RunUntil(() => producer.GetProductionProgression() > progression, 60f);
            Assert.False(fisherman.GetIsShutdown());
            Assert.Equal(jobs, _planet.GetJobCount());
            Assert.True(fisherman.GetWorkerCount() > 0);
            Assert.False(((RectTransform) GameScene.Field(Ui<BuildingInfoUiLayout>(), "_isPausedOverlay")).gameObject.activeSelf);
            AssertNoError();
        }

        /// <summary>
        /// The destroy button asks first: cancelled, the building stays and the Delete key asks again;
        /// confirmed, the building is gone and half its cost, rounded up, is refunded.
        /// </summary>
        [Fact]
        public void DestroyButtonAsksThenDemolishesTheBuildingRefundingHalfItsCost()
        {
            BuildingComponent[] buildings = StartCity("WOODEN_HOUSE", "WOODCUTTER");
            BuildingComponent woodcutter = buildings[1];
            Frames(1f);
            Click(woodcutter);
            Frames(0.1f);

            // Destroying asks for confirmation and pauses the game: the time scale is 0 while the
            // box is open.
            InfoButton("_destroyBuildingButton").onClick.Invoke();
            Frames(0.1f);
            Assert.True(BoxButton("_cancelButton").isActiveAndEnabled);
            Assert.Equal(0f, Time.timeScale);
            BoxButton("_cancelButton").onClick.Invoke();
            Frames(0.1f);
            Assert.Contains(woodcutter, _planet.GetBuildings());
            // Cancelling keeps the building and restores speed 3, a time scale of 9.
            Assert.Equal(9f, Time.timeScale);

            int wood = _planet.GetStoredResources()[ResourceType.WOOD];
            // Delete acts on the selected woodcutter and opens the same confirmation.
            Keyboard.current[Key.Delete].Tap();
            Frames(0.1f);
            Assert.True(BoxButton("_okButton").isActiveAndEnabled);
            BoxButton("_okButton").onClick.Invoke();
            Frames(0.1f);

            Assert.DoesNotContain(woodcutter, _planet.GetBuildings());
            // Unity's overloaded == makes a destroyed object equal null even though the reference
            // is still held.
            Assert.True(woodcutter == null); // destroyed
            // Half of the 2 WOOD cost, rounded up, gives 1.
            Assert.Equal(wood + 1, _planet.GetStoredResources()[ResourceType.WOOD]); // cost [WOOD:2]
            Assert.False(Ui<GameElementInfoUiLayout>().gameObject.activeSelf);

            // Demolishing the only city centre takes its service away from the house, and says so
            var cityCenterAccess = buildings[0].GetComponent<HouseComponent>().GetHouseData()._serviceNeedDatas.OfType<ServiceNeedData>().Single(need => need._serviceType == ServiceType.CITY_CENTER_ACCESS);
            Assert.Equal(NeedStatus.FULFILLED, cityCenterAccess._needStatus);
            var serviceEvents = new List<string>();
            // Listeners go on the loading manager's event manager and are removed by
            // events.Destroy below.
            var events = new EventManager.EventLifecycleManagerHelper(Object.FindObjectOfType<LoadingManager>()._eventManager);
            events.RegisterManagedEvent<NewSatisfiedServiceNeedEvent>(e => serviceEvents.Add("satisfied"));
            events.RegisterManagedEvent<NewUnsatisfiedServiceNeedEvent>(e => serviceEvents.Add("unsatisfied"));
            Click(_planet.GetBuildings().Single(building => building.GetBuildingType() == BuildingType.CITY_CENTER));
            Frames(0.1f);
            Keyboard.current[Key.Delete].Tap();
            Frames(0.1f);
            BoxButton("_okButton").onClick.Invoke();
            Frames(0.1f);
            Assert.Equal(NeedStatus.NOT_FULFILLED, cityCenterAccess._needStatus);
            // Exactly one event: the need becomes unsatisfied and no satisfied event follows.
            Assert.Equal(new[] { "unsatisfied" }, serviceEvents);
            events.Destroy();
            Frames(2f);
            AssertNoError();
        }

        /// <summary>The worker panel's -/+ buttons close and open the building's worker slots, within 0..max.</summary>
        [Fact]
        public void WorkerButtonsSetTheBuildingsWorkerSlots()
        {
            BuildingComponent fisherman = StartCity("WOODEN_HOUSE", "FISHERMAN")[1];
            // Waits until both of the fisherman's slots are filled.
            GameScene.RunUntil(() => fisherman.GetWorkerCount() == 2, 60f);
            Click(fisherman);
            Frames(0.1f);
            var decrease = (Button) GameScene.Field(Ui<WorkerInfoUiLayout>(), "_decreaseAvailableWorkerSlotButton");
            var increase = (Button) GameScene.Field(Ui<WorkerInfoUiLayout>(), "_increaseAvailableWorkerSlotButton");
            int jobs = _planet.GetJobCount();
            // All slots are open, so increase is disabled at the maximum.
            Assert.False(increase.interactable);

            // Two presses close both slots; the planet loses both jobs and the workers leave.
            decrease.onClick.Invoke();
            decrease.onClick.Invoke();
            Frames(0.1f);
            Assert.Equal(0, fisherman.GetCurrentWorkerSlotCount());
            Assert.Equal(jobs - 2, _planet.GetJobCount());
            Assert.Equal(0, fisherman.GetWorkerCount());
            // At zero slots decrease is disabled, keeping the count within 0..max.
            Assert.False(decrease.interactable);

            // One slot reopens and a worker fills it within a tenth of a second; between 0 and max
            // both buttons are enabled.
            increase.onClick.Invoke();
            Frames(0.1f);
            Assert.Equal(1, fisherman.GetCurrentWorkerSlotCount());
            Assert.Equal(1, fisherman.GetWorkerCount());
            Assert.True(increase.interactable && decrease.interactable);
            AssertNoError();
        }

        /// <summary>
        /// With no warehouse, the producers' transport requests wait in the planet's queue; the collect
        /// button of the later one puts its request at the front.
        /// </summary>
        [Fact]
        public void CollectButtonMovesTheProducersTransportRequestToTheFrontOfTheQueue()
        {
            // No warehouse means no transporters, so transport requests stay in the queue.
            BuildingComponent[] buildings = StartCity("WOODEN_HOUSE", "FISHERMAN", "FISHERMAN");
            List<TransportJob> queue = _planet.GetTransportRequestQueue();
            GameScene.RunUntil(() => queue.Count == 2, 120f);
            // queue[1] is the later request; its origin building's panel is the one used.
            BuildingComponent later = queue[1]._originStorageBuilding.GetComponent<BuildingComponent>();
            Assert.NotSame(later, queue[0]._originStorageBuilding.GetComponent<BuildingComponent>());
            // The request object is kept so its identity can be checked after the move.
            TransportJob request = queue[1];
            Click(later);
            Frames(0.1f);
            Assert.True(InfoButton("_collectImmediatelyButton").interactable);

            InfoButton("_collectImmediatelyButton").onClick.Invoke();

            // No frames run after the click, so the reorder happens in the button handler itself
            // and the queue keeps both requests.
            Assert.Equal(2, queue.Count);
            Assert.Same(request, queue[0]);
            AssertNoError();
        }
    }
}
