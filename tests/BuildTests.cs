using System.Collections.Generic;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Ixmezo.Tests
{
    public class BuildTests : GameTest
    {
        /// <summary>
        /// The city center through its shortcut, then a house through the build menu: each blueprint follows
        /// the cursor on the planet's surface; placed, it is built on the planet, its cost paid and roads laid.
        /// </summary>
        [Fact]
        public void ShortcutAndBuildMenuPlaceBuildingsPayingTheirCostAndLayingRoads()
        {
            GameManager gameManager = GameScene.StartNewGame();
            Planet planet = gameManager.GetSelectedPlanet();
            Frames(0.5f);
            // Reads the build menu's private map from building prefab to button; GameScene.Field
            // also searches base classes for the field.
            var buildMenu = (Dictionary<BuildingComponent, Button>) GameScene.Field(Object.FindObjectOfType<BuildUiLayout>(), "_buildingButtons");
            BuildingComponent housePrefab = buildMenu.Keys.Single(b => b.GetBuildingReference() == "WOODEN_HOUSE");
            Assert.False(buildMenu[housePrefab].interactable); // no city center yet

            // Aim before the shortcut so the blueprint has a surface point under the cursor from
            // its first frame.
            GameScene.AimAtPlanet(gameManager, Vector2.zero);
            Keyboard.current[Key.C].Tap();
            Frames(0.2f);
            Assert.Equal(IngameModeType.BUILDING, gameManager.GetIngameMode());
            var blueprint = planet.GetComponentInChildren<BuildingComponent>();
            Vector3 start = blueprint.transform.position;
            GameScene.AimAtPlanet(gameManager, new Vector2(0, 60));
            Frames(0.1f);
            Assert.NotEqual(start, blueprint.transform.position); // the blueprint follows the cursor on the surface
            // Placed on the surface means exactly one planet radius (20) from the centre, to two
            // decimal places.
            Assert.Equal(GameScene.PlanetRadius, Vector3.Distance(blueprint.transform.position, planet.transform.position), 2);
            BuildingComponent cityCenter = GameScene.ConfirmPlacement(gameManager);
            // Road node count after the city center, so the house's roads can be shown to add
            // nodes.
            int roadNodes = planet.GetNavigationGraph().GetSize();

            // 120 pixels away from the city center's spot, aimed before the menu click so the new
            // blueprint lands on the surface; otherwise ConfirmPlacement throws.
            GameScene.AimAtPlanet(gameManager, new Vector2(120, 0));
            Frames(0.5f);
            Assert.True(buildMenu[housePrefab].interactable);
            buildMenu[housePrefab].onClick.Invoke();
            Frames(0.2f);
            BuildingComponent house = GameScene.ConfirmPlacement(gameManager);
            Frames(1f);

            Assert.Equal(new[] { cityCenter, house }, planet.GetBuildings());
            Assert.True(cityCenter.GetIsBuilt() && house.GetIsBuilt());
            Assert.Equal(new[] { cityCenter }, planet.GetCityCenters());
            // 40 is the WOOD of GameScene.InitialResources; the 5 and 2 are the wood this test
            // expects the two buildings to cost.
            Assert.Equal(40 - 5 - 2, planet.GetStoredResources()[ResourceType.WOOD]);
            Assert.Equal(IngameModeType.NONE, gameManager.GetIngameMode());
            Assert.True(roadNodes > 0 && planet.GetNavigationGraph().GetSize() > roadNodes);
            Assert.NotEmpty(planet.GetNavigationGraph().GetUniqueRoads());
            Assert.True(planet.transform.Find("Roads").childCount > 0);
            AssertNoError();
        }
    }
}
