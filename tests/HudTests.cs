using System.Collections.Generic;
using System.Linq;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Structures;
using Ixmezo.Types;
using Ixmezo.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Ixmezo.Tests
{
    /// <summary>The HUD's extras: the clock, a resource's history graph, the notifications toast and message log.</summary>
    public class HudTests : GameTest
    {
        /// <summary>
        /// Collapsed, the clock's tooltip tells the world time; its button expands it (kept in the preferences)
        /// and its label's year/day/hour then follow the world time as frames run; clicked again it collapses.
        /// </summary>
        [Fact]
        public void ClockFollowsTheWorldTimeAndItsButtonExpandsOrCollapsesIt()
        {
            GameManager gameManager = GameScene.StartNewGame();
            IngameUiLayout hud = Object.FindObjectOfType<IngameUiLayout>();
            var button = (Button) GameScene.Field(hud, "_clockButton");
            var label = (LocalizeStringEvent) GameScene.Field(hud, "_clockButtonText");
            Frames(11f);
            Assert.False(label.gameObject.activeSelf);
            Assert.Equal(2, gameManager.GetWorldTime()._hour); // an hour is 5 s at speed 1
            button.GetComponent<Tooltipable>().OnPointerEnter(new PointerEventData());
            var tooltip = ((RectTransform) GameScene.Field(hud, "_tooltip")).GetComponentInChildren<LocalizeStringEvent>().StringReference;
            Assert.Equal("DATE_FORMAT", tooltip.TableEntryReference.Key);
            Assert.Equal(2, ((IntVariable) tooltip["_hour"]).Value);

            button.onClick.Invoke();
            Frames(5f);
            Assert.True(label.gameObject.activeSelf);
            Assert.True(PlayerPrefs.GetInt(SaveManager.EXPAND_CLOCK_PREFERENCE_ID) > 0);
            WorldTime time = gameManager.GetWorldTime();
            Assert.Equal(3, time._hour);
            Assert.Equal(new[] { time._year, time._day, time._hour }, new[] { "_year", "_day", "_hour" }.Select(v => ((IntVariable) label.StringReference[v]).Value));

            button.onClick.Invoke();
            Frames(0.1f);
            Assert.False(label.gameObject.activeSelf);
            Assert.Equal(0, PlayerPrefs.GetInt(SaveManager.EXPAND_CLOCK_PREFERENCE_ID));
            AssertNoError();
        }

        /// <summary>
        /// Hovering a resource of the planet's bar shows its graph: dots at the stored amounts through time (the
        /// wood spent on a city center), the top value, and the resource's producers.
        /// </summary>
        [Fact]
        public void HoveringAResourceShowsItsHistoryGraph()
        {
            GameManager gameManager = GameScene.StartNewGame();
            Frames(1.5f);
            GameScene.Place(gameManager, "CITY_CENTER", Vector2.zero);
            Frames(2f);
            ResourceElementLayout wood = Object.FindObjectOfType<PlanetInfoUiLayout>().GetComponentsInChildren<ResourceElementLayout>()
                .Single(e => (ResourceType) GameScene.Field(e, "_resourceType") == ResourceType.WOOD);
            wood.OnPointerEnter(new PointerEventData());
            Frames(0.1f);

            GraphUiLayout graph = Object.FindObjectOfType<GraphUiLayout>();
            Assert.NotNull(graph);
            Assert.Equal("RESOURCE_WOOD", ((LocalizeStringEvent) GameScene.Field(graph, "_graphTitle")).StringReference.TableEntryReference.Key);
            Assert.Equal("40", ((TMP_Text) GameScene.Field(graph, "_maxValueText")).text);
            var dots = ((List<RectTransform>) GameScene.Field(graph, "_resourceGraphDots")).Where(d => d.gameObject.activeSelf).Select(d => d.anchoredPosition).ToList();
            float unit = (100f - 2 * 5f) / 40; // panel height less its safe zones, over the top value
            Assert.Equal(40 * unit + 5f, dots[0].y, 3);
            Assert.Equal(35 * unit + 5f, dots[^1].y, 3);
            Assert.True(dots.Zip(dots.Skip(1)).All(pair => pair.First.x < pair.Second.x));
            Assert.Equal(0, ((IntVariable) ((LocalizeStringEvent) GameScene.Field(graph, "_producerCountText")).StringReference["_producerCount"]).Value);

            wood.OnPointerExit(new PointerEventData());
            Assert.False(graph.gameObject.activeSelf);
            AssertNoError();
        }

        /// <summary>
        /// A logged message shows in the toast for its time (game paused or not), then goes to the message log
        /// when it is to be kept; the log button lists it in place of the milestone.
        /// </summary>
        [Fact]
        public void LoggedMessagesShowInTheToastThenInTheMessageLog()
        {
            GameManager gameManager = GameScene.StartNewGame();
            EventManager events = Object.FindObjectOfType<LoadingManager>()._eventManager;
            IngameUiLayout hud = Object.FindObjectOfType<IngameUiLayout>();
            var toastPanel = (RectTransform) GameScene.Field(hud, "_toastTextPanel");
            var toast = (TMP_Text) GameScene.Field(hud, "_toastText");
            gameManager.ChangeSpeed(TimeSpeed.PAUSED);

            events.TriggerEvent(new MessageLogEvent(new LocalizedString(LocalisationManager.LOG_TEXTS_LOCALISATION_TABLE_REFERENCE, "LOG_GAME_SAVED")));
            events.TriggerEvent(new MessageLogEvent(new LocalizedString(LocalisationManager.LOG_TEXTS_LOCALISATION_TABLE_REFERENCE, "LOG_PASSING"), false));
            Frames(0.1f);
            Assert.True(toastPanel.gameObject.activeSelf);
            Assert.Equal(new[] { "LOG_GAME_SAVED", "LOG_PASSING" }, toast.text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
            Frames(Config.TOAST_MESSAGE_LENGTH + 0.2f);
            Assert.False(toastPanel.gameObject.activeSelf);
            Assert.Empty(gameManager.GetEventMessages());
            Assert.Equal(new[] { "LOG_GAME_SAVED" }, gameManager.GetEventMessagesHistory().Select(m => m._messageContent));

            HistoryUiLayout log = hud.GetComponentInChildren<HistoryUiLayout>();
            ((Button) GameScene.Field(log, "_historyButton")).onClick.Invoke();
            Frames(0.1f);
            Assert.True(((RectTransform) GameScene.Field(log, "_historyPanel")).gameObject.activeSelf);
            Assert.False(((RectTransform) GameScene.Field(hud, "_milestonePanel")).gameObject.activeSelf);
            Assert.Equal("LOG_GAME_SAVED", ((TMP_Text) GameScene.Field(log, "_historyText")).text.Trim());
            AssertNoError();
        }
    }
}
