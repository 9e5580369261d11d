using System;
using System.Collections.Generic;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Ixmezo.Tests
{
    public class PopulationTests : GameTest
    {
        /// <summary>
        /// Citizens come one at a time into the houses the city center reaches (2 each), take the jobs; the
        /// fisherman's food, carried to the planet's stock, is eaten, and once it is in stock for a while the
        /// need is met and the houses fill up to their capacity. The first citizens announce population level 1.
        /// </summary>
        [Fact]
        public void CitizensArriveMoveIntoHousesTakeJobsAndEatTheFishermansFood()
        {
            GameManager gameManager = Town.Start();
            Planet planet = gameManager.GetSelectedPlanet();
            HouseComponent[] houses = Town.Houses(gameManager);
            BuildingComponent warehouse = GameScene.Place(gameManager, "WAREHOUSE", new Vector2(0, 120));
            BuildingComponent fisherman = GameScene.Place(gameManager, "FISHERMAN", new Vector2(0, -120));
            PopulationManager population = planet.GetPopulationManager();
            var appeared = new List<int>();
            var events = new EventManager.EventLifecycleManagerHelper(Object.FindObjectOfType<LoadingManager>()._eventManager);
            events.RegisterManagedEvent<NewPopulationLevelAppearsEvent>(e => appeared.Add(((NewPopulationLevelAppearsEvent) e)._populationLevel));

            Town.RunUntil(() => population.GetPopulationCount() == 2, 60f);
            Assert.Equal(new[] { 1 }, appeared); // announced once, when the first citizens arrive
            events.Destroy();
            Assert.Equal(4, population.GetAvailablePopulationLimit()); // city center access alone: 2 a house
            Assert.Equal(new[] { 1, 1 }, houses.Select(h => h.GetInhabitantCount()));
            Assert.All(population.GetPopulation(), c => Assert.NotNull(c._houseBuilding));
            Assert.Equal(2, population.GetPopulations()[1]);
            Assert.Equal(new[] { 1, 1 }, new[] { warehouse.GetWorkerCount(), fisherman.GetWorkerCount() });

            int delivered = 0, eaten = 0, last = 0;
            ConsumptionNeedData food = Town.Need(planet, ResourceType.BASIC_FOOD);
            Town.RunUntil(() =>
            {
                planet.GetStoredResources().TryGetValue(ResourceType.BASIC_FOOD, out int stock);
                if (stock > last) delivered += stock - last; else eaten += last - stock;
                last = stock;
                return population.GetPopulationCount() == 8;
            }, 120f);

            Assert.Equal(NeedStatus.FULFILLED, food._needStatus);
            Assert.Equal(new[] { 4, 4 }, houses.Select(h => h.GetInhabitantCount()));
            Assert.Equal(8, population.GetPopulations()[1]);
            Assert.Equal(new[] { 2, 2 }, new[] { warehouse.GetWorkerCount(), fisherman.GetWorkerCount() });
            Assert.True(eaten >= 1 && delivered > eaten, $"delivered {delivered}, eaten {eaten}");
            Assert.True(population.GetCurrentConsumptionEachDay(ResourceType.BASIC_FOOD) > 0);
            AssertNoError();
        }

        /// <summary>
        /// The inhabitants of a demolished house move into the room left: a new empty house takes the first and
        /// still has room for the second, so nobody leaves the planet.
        /// </summary>
        [Fact]
        public void TheInhabitantsOfADemolishedHouseMoveIntoTheRoomLeft()
        {
            GameManager gameManager = Town.Start();
            HouseComponent[] houses = Town.Houses(gameManager);
            PopulationManager population = gameManager.GetSelectedPlanet().GetPopulationManager();
            Town.RunUntil(() => population.GetPopulationCount() == 4, 120f);
            HouseComponent newHouse = GameScene.Place(gameManager, "WOODEN_HOUSE", new Vector2(0, 120)).GetComponent<HouseComponent>();

            houses[0].GetComponent<BuildingComponent>().DestroyBuilding();

            Assert.Equal(4, population.GetPopulationCount());
            Assert.Equal(new[] { 2, 2 }, new[] { houses[1], newHouse }.Select(h => h.GetInhabitantCount()));
            AssertNoError();
        }

        /// <summary>
        /// At 4 level-1 citizens the next table rows pass: level 2, its needs and buildings, and the help screen
        /// on population levels.
        /// </summary>
        [Fact]
        public void FourCitizensUnlockLevelTwoItsNeedsBuildingsAndHelpScreen()
        {
            GameManager gameManager = Town.Start();
            Planet planet = gameManager.GetSelectedPlanet();
            Town.Houses(gameManager);
            PopulationManager population = planet.GetPopulationManager();
            ResourceManager resources = gameManager.GetComponentInChildren<ResourceManager>();
            bool Available(string reference) => planet.IsBuildingAvailable(resources.GetBuildingPrefab(reference));
            Assert.Equal(1, population.GetAvailablePopulationLevel());
            Assert.True(Available("FISHERMAN") && !Available("SAWMILL"));
            Assert.Equal(NeedStatus.LOCKED, Town.Need(planet, ResourceType.PLANK)._needStatus);

            MessageBoxLayout box = Town.HelpBox();
            GameScene.RunUntil(() => box.isActiveAndEnabled, 60f);
            Frames(0.2f);

            Assert.Equal(4, population.GetPopulations()[1]);
            Assert.Equal(2, population.GetAvailablePopulationLevel());
            Assert.Equal(new[] { true, true, true, true, false }, new[] { "SAWMILL", "CHAPEL", "QUARRY", "SCRUBBER", "SPACESHIP_FACTORY" }.Select(Available));
            Assert.Equal(new[] { NeedStatus.NOT_FULFILLED, NeedStatus.LOCKED },
                new[] { ResourceType.PLANK, ResourceType.STONE }.Select(r => Town.Need(planet, r)._needStatus));
            Assert.All(planet.GetHouses(), h => Assert.Contains(h.GetHouseData()._serviceNeedDatas, n => n._serviceType == ServiceType.BASIC_FAITH && n._needStatus == NeedStatus.NOT_FULFILLED));
            var text = (UnityEngine.Localization.Components.LocalizeStringEvent) GameScene.Field(box, "_localisedText");
            Assert.Equal("HELP_POPULATION_LEVELS_CONTENT", text.StringReference.TableEntryReference.Key);
            AssertNoError();
        }

        /// <summary>
        /// A met food need is no longer met when the player locks it in the house panel (the stock is then left
        /// alone) or when its stock runs out; the planet then logs it.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FoodNeedLockedOrRunOutIsNoLongerMetAndLogged(bool lockIt)
        {
            GameManager gameManager = Town.Start();
            Planet planet = gameManager.GetSelectedPlanet();
            HouseComponent house = GameScene.Place(gameManager, "WOODEN_HOUSE", new Vector2(120, 0)).GetComponent<HouseComponent>();
            planet.GetStoredResources()[ResourceType.BASIC_FOOD] = 3;
            ConsumptionNeedData food = Town.Need(planet, ResourceType.BASIC_FOOD);
            Town.RunUntil(() => food._needStatus == NeedStatus.FULFILLED && house.GetInhabitantCount() == 3, 60f);
            Assert.Equal(4, planet.GetPopulationManager().GetAvailablePopulationLimit());

            if (lockIt)
            {
                gameManager.SetSelectedBuilding(house.GetComponent<BuildingComponent>());
                Frames(0.1f);
                CitizenNeedLayout foodLayout = Object.FindObjectsOfType<CitizenNeedLayout>().Single(l => GameScene.Field(l, "_populationNeedData") == food);
                ((Button) GameScene.Field(foodLayout, "_needLockButton")).onClick.Invoke();
                Assert.True(food._isPlayerLocked);
            }
            else
            {
                planet.GetStoredResources()[ResourceType.BASIC_FOOD] = 0;
            }
            int stock = planet.GetStoredResources()[ResourceType.BASIC_FOOD];
            Town.RunUntil(() => food._needStatus == NeedStatus.NOT_FULFILLED, 30f);
            Frames(0.1f);

            Assert.Equal(stock, planet.GetStoredResources()[ResourceType.BASIC_FOOD]);
            Assert.Equal(lockIt, planet.GetPopulationManager().GetCurrentConsumptionEachDay(ResourceType.BASIC_FOOD) == 0); // a locked need is not eaten
            Assert.True(planet.GetPopulationManager().GetAvailablePopulationLimit() < 4); // capped below food's fill
            Assert.Contains(ResourceType.BASIC_FOOD, planet.GetPopulationManager().GetUnsatisfiedResourceNeeds());
            Assert.Contains(gameManager.GetEventMessages().Concat(gameManager.GetEventMessagesHistory()), m => m._messageContent == "LOG_POPULATION_NEED_NOT_SATISFIED_ANYMORE");
            AssertNoError();
        }
    }

    /// <summary>A new game at speed x9 with a city center; houses in its reach; the help box closed as it shows.</summary>
    internal static class Town
    {
        public static GameManager Start()
        {
            GameManager gameManager = GameScene.StartWithCityCenter();
            Keyboard.current[Key.Digit3].Tap();
            FrameDriver.Run(0.1f);
            return gameManager;
        }

        public static HouseComponent[] Houses(GameManager gameManager) => new[] { new Vector2(120, 0), new Vector2(-120, 0) }
            .Select(p => GameScene.Place(gameManager, "WOODEN_HOUSE", p).GetComponent<HouseComponent>()).ToArray();

        public static MessageBoxLayout HelpBox() => (MessageBoxLayout) GameScene.Field(Object.FindObjectOfType<IngameUiLayout>(), "_messageBox");

        public static ConsumptionNeedData Need(Planet planet, ResourceType resource) =>
            planet.GetPopulationManager().GetPopulationNeeds().OfType<ConsumptionNeedData>().Single(n => n._resourceType == resource);

        /// <summary>Runs until the condition holds, pressing OK on a help box that shows meanwhile.</summary>
        public static void RunUntil(Func<bool> condition, float seconds)
        {
            MessageBoxLayout box = HelpBox();
            GameScene.RunUntil(() =>
            {
                if (box.isActiveAndEnabled) ((Button) GameScene.Field(box, "_okButton")).onClick.Invoke();
                return condition();
            }, seconds);
        }
    }
}
