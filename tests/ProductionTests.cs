using System.IO;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using Xunit;

namespace Ixmezo.Tests
{
    public class ProductionTests : GameTest
    {
        /// <summary>
        /// Once level 2 is unlocked: the sawmill's own carrier brings it wood from the planet's stock, its
        /// planks are carried by the warehouse's transporters into the stock while it has room; production stops
        /// when the output storage is full. A staffed scrubber lowers the planet's pollution growth.
        /// </summary>
        [Fact]
        public void SawmillTurnsWoodIntoPlanksCarriedToTheStockUntilShutDownOrFull()
        {
            GameManager gameManager = Town.Start();
            Planet planet = gameManager.GetSelectedPlanet();
            Town.Houses(gameManager);
            GameScene.Place(gameManager, "WAREHOUSE", new Vector2(0, 120));
            GameScene.RunUntil(() => Town.HelpBox().isActiveAndEnabled, 60f); // level 2 reached
            Town.RunUntil(() => !Town.HelpBox().isActiveAndEnabled, 1f);
            BuildingComponent sawmill = GameScene.Place(gameManager, "SAWMILL", new Vector2(0, -120));
            BuildingComponent scrubber = GameScene.Place(gameManager, "SCRUBBER", new Vector2(90, 90));
            GameScene.Place(gameManager, "CHAPEL", new Vector2(-90, -90));
            var producer = sawmill.GetComponent<ResourceProducerComponent>();
            var stock = planet.GetStoredResources();
            Assert.Equal((6, 7), (stock[ResourceType.PLANK], planet.GetStorageSize())); // room for one plank
            int wood = stock[ResourceType.WOOD];

            // Staffed, it is fed wood, makes planks, and one reaches the stock
            Town.RunUntil(() => stock[ResourceType.PLANK] == 7, 120f);
            Assert.Equal(2, sawmill.GetWorkerCount());
            Assert.True(stock[ResourceType.WOOD] < wood); // its carrier took wood from the stock

            // With the stock full, planks pile up to the output storage's 4; then it stops
            Town.RunUntil(() => sawmill.GetBuildingStatuses().TryGetValue(BuildingMessageType.OUTPUT_FULL, out bool full) && full, 120f);
            float progress = producer.GetProductionProgression();
            Frames(5f);
            Assert.Equal(2, sawmill.GetWorkerCount());
            Assert.Equal((7, 4, progress), (stock[ResourceType.PLANK], producer.GetOutputStorage().GetStoredResources()[ResourceType.PLANK], producer.GetProductionProgression()));

            // The staffed scrubber cleans 2 a day: the pollution grows by (emitted - cleaned) / cleaned
            PollutionManager pollution = planet.GetPollutionManager();
            float emitted = pollution.GetBuildingsPollutionRate() + pollution.GetHousesPollutionRate();
            Assert.Equal((1, 2f), (scrubber.GetWorkerCount(), pollution.GetScrubbersPollutionDissipationValue()));
            Assert.Equal((emitted - 2f) / 2f * (1 - pollution.GetPollutionValue() / GameplayConfig.MAX_POLLUTION_VALUE), pollution.GetPollutionVariation(), 3);
            Assert.True(pollution.GetPollutionVariation() < emitted);
            AssertNoError();
        }

        /// <summary>In game, the starting planet's stock is appended to the resource log every RESOURCES_LOGGING_RATE.</summary>
        [Fact]
        public void ResourceLogGetsARowOfTheStockEveryLoggingPeriod()
        {
            GameScene.StartWithCityCenter();
            Frames(Config.RESOURCES_LOGGING_RATE * 2);

            string log = Directory.GetFiles(Path.Combine(DataPath, $"v{Config.CURRENT_SAVE_VERSION}", "resources-log"), "*_resource-export.csv").Single();
            string[] lines = File.ReadAllLines(log).Where(l => l.Length > 0).ToArray();
            string[] header = lines.Single(l => l.StartsWith("TIME;")).Split(';');
            string[][] rows = lines.SkipWhile(l => !l.StartsWith("TIME;")).Skip(1).Select(l => l.Split(';')).ToArray();
            int Cell(string[] row, ResourceType resource) => int.Parse(row[System.Array.IndexOf(header, resource.ToString())]);

            Assert.Equal(3, rows.Length);
            Assert.All(rows, r => Assert.Equal(header.Length, r.Length));
            Assert.Equal(new[] { 0f, 5f, 10f }, rows.Select(r => (float) System.Math.Round(float.Parse(r[0], System.Globalization.CultureInfo.InvariantCulture))));
            Assert.Equal((40, 10), (Cell(rows[0], ResourceType.WOOD), Cell(rows[0], ResourceType.PLANK)));
            Assert.Equal(35, Cell(rows[2], ResourceType.WOOD)); // the city center's cost paid
            AssertNoError();
        }
    }
}
