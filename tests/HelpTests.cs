using System.Collections.Generic;
using System.Linq;
using Ixmezo.Host;
using Ixmezo.Managers;
using Ixmezo.Structures;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Ixmezo.Tests
{
    public class HelpTests : GameTest
    {
        /// <summary>
        /// An unlocked help screen shows its message box until OK; F1 opens the tutorial hub listing the tutorials;
        /// its UI tour shows its panels one by one and gives the hub back, at once when it has none; the hub's back
        /// button resumes the game.
        /// </summary>
        [Fact]
        public void HelpMessageTutorialHubAndUiTourOpenAndCloseAsThePlayerClicks()
        {
            GameManager gameManager = GameScene.StartNewGame();
            LoadingManager loadingManager = Object.FindObjectOfType<LoadingManager>();
            InputManager input = loadingManager._inputManager;
            IngameUiLayout ingameUi = Object.FindObjectOfType<IngameUiLayout>();
            gameManager.ChangeSpeed(1);
            // As the prefabs hold them: the message box hidden until a message comes; the hub's entry prototype a
            // button with its label and lock icon, and a button starting the UI tour; the tour's two panels.
            var box = (MessageBoxLayout) GameScene.Field(ingameUi, "_messageBox");
            box.gameObject.SetActive(false);
            var hubPrefab = (TutorialHubScreenLayout) GameScene.Field(loadingManager._uiResourceManager, "_tutorialHubScreenPrefab");
            var entryPrototype = Placeholders.Child<IconButton>(((Component) GameScene.Field(hubPrefab, "_tutorialEntriesPanel")).transform, "EntryPrototype");
            entryPrototype.gameObject.AddComponent<Button>();
            Child(entryPrototype.transform, "Label").AddComponent<TMP_Text>().gameObject.AddComponent<LocalizeStringEvent>();
            StartupScene.SetField(hubPrefab, "_tutorialEntryButtonPrototype", entryPrototype);
            Placeholders.Child<TriggerUiTutorialComponent>(hubPrefab.transform, "UiTourButton");
            var tourPrefab = (UiTutorialScreenLayout) GameScene.Field(loadingManager._uiResourceManager, "_uiTutorialScreenPrefab");
            var panels = (List<RectTransform>) GameScene.Field(tourPrefab, "_tutorialPanels");
            panels.Add(Child(tourPrefab.transform, "Panel1").AddComponent<RectTransform>());
            panels.Add(Child(tourPrefab.transform, "Panel2").AddComponent<RectTransform>());

            // The progression unlocks a help screen (what its DISPLAY_HELP_SCREEN condition calls)
            gameManager.UnlockTutorial("HELP_POPULATION_LEVELS");
            Frames(0.1f);
            Assert.True(box.isActiveAndEnabled);
            var text = (LocalizeStringEvent) GameScene.Field(box, "_localisedText");
            Assert.Equal(LocalisationManager.HELP_TEXTS_LOCALISATION_TABLE_REFERENCE, text.StringReference.TableReference.TableCollectionName);
            Assert.Equal("HELP_POPULATION_LEVELS_CONTENT", text.StringReference.TableEntryReference.Key);
            Assert.False(((Button) GameScene.Field(box, "_cancelButton")).gameObject.activeSelf);
            Assert.Equal(TimeSpeed.PAUSED, gameManager.GetSpeedIndex());
            Assert.True(input.AreGameInputLocked());
            ((Button) GameScene.Field(box, "_okButton")).onClick.Invoke();
            Frames(0.1f);
            Assert.False(box.gameObject.activeSelf);
            Assert.Equal(1, gameManager.GetSpeedIndex());
            Assert.False(input.AreGameInputLocked());

            // F1: the hub lists the tutorials, the unlocked one open, the locked one greyed with its lock icon
            Keyboard.current[Key.F1].Tap();
            Frames(0.1f);
            var hub = Object.FindObjectOfType<TutorialHubScreenLayout>();
            IconButton[] entries = ((Component) GameScene.Field(hub, "_tutorialEntriesPanel")).GetComponentsInChildren<IconButton>();
            Assert.Equal(new[] { "HELP_POPULATION_LEVELS_NAME", "HELP_PLANNING_TRADE_ROUTE_NAME" },
                entries.Select(e => e.GetComponentInChildren<LocalizeStringEvent>().StringReference.TableEntryReference.Key));
            Assert.Equal(new[] { true, false }, entries.Select(e => e.GetComponent<Button>().interactable));
            Assert.Equal(new[] { false, true }, entries.Select(e => e._icon.gameObject.activeSelf));
            var content = (LocalizeStringEvent) GameScene.Field(hub, "_selectedTutorialContent");
            Assert.Equal("HELP_POPULATION_LEVELS_CONTENT", content.StringReference.TableEntryReference.Key);
            Assert.False(ingameUi.gameObject.activeSelf);
            Assert.Equal(TimeSpeed.PAUSED, gameManager.GetSpeedIndex());
            Assert.True(input.AreGameInputLocked());

            // The UI tour hides the hub, shows its panels one more at each "next", then gives the hub back
            ((Button) GameScene.Field(hub.GetComponentInChildren<TriggerUiTutorialComponent>(), "_triggerButton")).onClick.Invoke();
            Frames(0.1f);
            var tour = Object.FindObjectOfType<UiTutorialScreenLayout>();
            var tourPanels = (List<RectTransform>) GameScene.Field(tour, "_tutorialPanels");
            var next = (Button) GameScene.Field(tour, "_nextButton");
            Assert.Equal(new[] { true, false }, tourPanels.Select(p => p.gameObject.activeSelf));
            Assert.False(hub.gameObject.activeSelf);
            Assert.True(ingameUi.gameObject.activeSelf);
            next.onClick.Invoke();
            Assert.Equal(new[] { true, true }, tourPanels.Select(p => p.gameObject.activeSelf));
            next.onClick.Invoke();
            Frames(0.1f);
            Assert.Null(Object.FindObjectOfType<UiTutorialScreenLayout>());
            Assert.True(hub.gameObject.activeSelf);
            Assert.False(ingameUi.gameObject.activeSelf);

            // A tour with no panels closes at once and gives the hub back too
            panels.Clear();
            ((Button) GameScene.Field(hub.GetComponentInChildren<TriggerUiTutorialComponent>(), "_triggerButton")).onClick.Invoke();
            Frames(0.1f);
            Assert.Null(Object.FindObjectOfType<UiTutorialScreenLayout>());
            Assert.True(hub.gameObject.activeSelf);
            Assert.False(ingameUi.gameObject.activeSelf);

            ((Button) GameScene.Field(hub, "_backButton")).onClick.Invoke();
            Frames(0.1f);
            Assert.Null(Object.FindObjectOfType<TutorialHubScreenLayout>());
            Assert.True(ingameUi.gameObject.activeSelf);
            Assert.Equal(1, gameManager.GetSpeedIndex());
            Assert.False(input.AreGameInputLocked());
            AssertNoError();
        }

        private static GameObject Child(Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }
    }
}
