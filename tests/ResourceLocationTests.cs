using System.Collections.Generic;
using System.Linq;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Xunit;

namespace Ixmezo.Tests
{
    /// <summary>The quarry: built only over STONE ground, docked on a free STONE location it holds until demolished, and saved with it.</summary>
    public class ResourceLocationTests : GameTest
    {
        private static ResourceLocation StoneLocation(Planet planet) => planet.GetResourceLocations().Single(l => l.GetResourceType() == ResourceType.STONE);

        /// <summary>
        /// What the planet panel's STONE icon calls turns the camera to the location, the build menu's quarry button takes the
        /// blueprint, the cursor over the location.
        /// </summary>
        private static BuildingComponent TakeQuarryBlueprint(GameManager gameManager, ResourceLocation location)
        {
            gameManager.GetSelectedPlanet().SelectNextResourceLocation(ResourceType.STONE);
            Frames(0.1f);
            Vector3 spot = gameManager.GetCameraController().GetCamera().WorldToScreenPoint(location.transform.GetChild(0).position);
            Mouse.current.SetPosition(new Vector2(spot.x, spot.y));
            BuildManager buildManager = gameManager.GetComponentInChildren<BuildManager>();
            buildManager.SetCurrentBlueprintPrefab(gameManager.GetComponentInChildren<ResourceManager>().GetBuildingPrefab("QUARRY"));
            Frames(0.1f);
            Assert.True((bool) GameScene.Field(buildManager, "_isBuildingOrientationLocked"));
            var blueprint = (BuildingComponent) GameScene.Field(buildManager, "_currentSelection");
            Assert.True(Vector3.Distance(blueprint.transform.position, location.transform.GetChild(0).position) < 0.5f); // the camera faces it, the blueprint is on it
            return blueprint;
        }

        /// <summary>
        /// What the click on the free location does for an orientation-locked blueprint (BuildManager.Update after its
        /// ground check): the location is taken, the building docked on it and persisted. The click's ground check is a
        /// physics raycast on the location's collider, which the stand-in's physics can't hit.
        /// </summary>
        private static BuildingComponent PlaceOn(GameManager gameManager, ResourceLocation location)
        {
            var blueprint = (BuildingComponent) GameScene.Field(gameManager.GetComponentInChildren<BuildManager>(), "_currentSelection");
            blueprint.GetComponent<RequireSpecificResourcesComponent>().SetResourceLocation(location);
            location.DockBuilding(blueprint.GetRotationNode());
            return GameScene.ConfirmPlacement(gameManager);
        }

        /// <summary>A free location shows its spinning icon and can be clicked; an occupied one neither.</summary>
        private static void AssertFree(ResourceLocation location, bool free)
        {
            Assert.Equal(!free, location.IsOccupied());
            Assert.Equal(free, location.GetComponentInChildren<ResourceLocationInfoLayout>(true).gameObject.activeSelf);
            Assert.Equal(free, location.GetComponent<Collider>().enabled);
        }

        private static void AssertDocked(BuildingComponent quarry, ResourceLocation location)
        {
            Transform dock = (Transform) GameScene.Field(location, "_buildingDock");
            AssertFree(location, false);
            Assert.Same(location, quarry.GetComponent<RequireSpecificResourcesComponent>().GetResourceLocation());
            Assert.True(Vector3.Distance(dock.position, quarry.transform.position) < 0.01f);
            Assert.True(Mathf.Abs(Quaternion.Dot(dock.rotation, quarry.GetRotationNode().rotation)) > 0.9999f);
        }

        private static Button Ui(string layout, string field) => (Button) GameScene.Field(layout == "box"
            ? GameScene.Field(Object.FindObjectOfType<IngameUiLayout>(), "_messageBox")
            : Object.FindObjectOfType<IngameUiLayout>().GetComponentInChildren<BuildingInfoUiLayout>(true), field);

        [Fact]
        public void AQuarryNeedsStoneGroundDocksOnTheLocationProducesAndFreesItWhenDemolished()
        {
            GameManager gameManager = GameScene.StartWithCityCenter();
            Planet planet = gameManager.GetSelectedPlanet();
            Planet other = gameManager.GetSolarSystem().GetPlanetByReference(GameScene.OtherPlanet);
            ResourceLocation location = StoneLocation(planet);
            GameScene.Place(gameManager, "WOODEN_HOUSE", new Vector2(0, -120));
            GameScene.Place(gameManager, "WAREHOUSE", new Vector2(0, 120));
            gameManager.SetSelectedPlanet(other);
            Frames(3f);
            ResourceUtilities.AddResources(other.GetStoredResources(), new Dictionary<ResourceType, int> { [ResourceType.WOOD] = 10, [ResourceType.PLANK] = 10 });
            GameScene.Place(gameManager, "CITY_CENTER", Vector2.zero);
            gameManager.SetSelectedPlanet(planet);
            Frames(3f);
            AssertFree(location, true);

            // A click on the free location shows its panel: title, resource name and icon, and its highlight
            location.GetComponent<ResourceLocationSelector>().OnPointerClick(new PointerEventData());
            Frames(0.1f);
            var panel = Object.FindObjectOfType<IngameUiLayout>().GetComponentInChildren<ResourceLocationInfoUiLayout>(true);
            Assert.Same(location, gameManager.GetSelectedResourceLocation());
            Assert.True(panel.isActiveAndEnabled);
            Assert.Equal("RESOURCE_LOCATION_TITLE_BAR_TEXT", (string) ((LocalizeStringEvent) GameScene.Field(panel.GetComponentInParent<GameElementInfoUiLayout>(), "_titleText")).StringReference.TableEntryReference);
            Assert.Equal((string) LocalisationManager.GetResourceLocalisationKey(ResourceType.STONE), (string) ((LocalizeStringEvent) GameScene.Field(panel, "_resourceNameText")).StringReference.TableEntryReference);
            Assert.Equal("RESOURCE_STONE_128", ((Image) GameScene.Field(panel, "_resourceIcon")).sprite.name);
            Assert.True(((Transform) GameScene.Field(location, "_highlight")).gameObject.activeSelf);

            // The ground rule: the starting planet's ground holds STONE, the other's none (both have a city center and the cost).
            BuildingComponent blueprint = TakeQuarryBlueprint(gameManager, location);
            Assert.True(blueprint.CanBuild(planet));
            Assert.False(blueprint.CanBuild(other));

            int wood = planet.GetStoredResources()[ResourceType.WOOD];
            BuildingComponent quarry = PlaceOn(gameManager, location);
            Assert.Contains(quarry, planet.GetBuildings());
            Assert.Equal(wood - 2, planet.GetStoredResources()[ResourceType.WOOD]);
            AssertFree(location, false); // built, it occupies the location

            // Staffed, it quarries stone, which the warehouse brings to the planet's stock
            Keyboard.current[Key.Digit3].Tap();
            GameScene.RunUntil(() => planet.GetStoredResources().GetValueOrDefault(ResourceType.STONE) > 0, 240f);

            // Demolished from its panel, it leaves the location free
            quarry.GetComponentInChildren<IPointerClickHandler>().OnPointerClick(new PointerEventData());
            Frames(0.1f);
            Ui("info", "_destroyBuildingButton").onClick.Invoke();
            Frames(0.1f);
            Ui("box", "_okButton").onClick.Invoke();
            Frames(0.1f);
            Assert.True(quarry == null);
            AssertFree(location, true);
            Frames(2f);
            AssertNoError();
        }

        [Fact]
        public void ASavedQuarryLoadsBackOnItsLocation()
        {
            GameManager gameManager = GameScene.StartWithCityCenter();
            Planet planet = gameManager.GetSelectedPlanet();
            TakeQuarryBlueprint(gameManager, StoneLocation(planet));
            BuildingComponent quarry = PlaceOn(gameManager, StoneLocation(planet));
            Vector3 position = quarry.transform.localPosition;

            SaveLoadTests.SaveThroughPauseMenu("Quarry");
            ((Button) GameScene.Field(Object.FindObjectOfType<PauseMenuScreenLayout>(), "_loadGameButton")).onClick.Invoke();
            Planet loaded = SaveLoadTests.LoadTheSave(planet);
            Frames(0.1f); // the location's icon follows its occupancy on its next update

            BuildingComponent loadedQuarry = loaded.GetBuildings().Single(b => b.GetBuildingReference() == "QUARRY");
            Assert.True(Vector3.Distance(position, loadedQuarry.transform.localPosition) < 0.01f);
            AssertDocked(loadedQuarry, StoneLocation(loaded));
            AssertNoError();
        }
    }
}
