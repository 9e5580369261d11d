/*
 * Drives the game's two report forms, feedback and crash report, through their UI and checks what
 * reaches a local HTTP listener. Each test creates a Webhook before the game can post, because its
 * constructor points IXMEZO_WEBHOOK_URL at the listener and its disposal at the end of the test's
 * using scope restores the earlier value. The listener accepts a single request and parses it as
 * multipart form data. Receive then runs frames until that request has arrived and the button
 * label shows the success key the game sets. AddLabel gives the prefab buttons the label child
 * that those checks read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ixmezo.Managers;
using Ixmezo.Structures;
using Ixmezo.Ui;
using Ixmezo.Ui.Screens;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Ixmezo.Tests.GameScene;

namespace Ixmezo.Tests
{
    /// <summary>Reports sent by the game: the feedback form and the crash report.</summary>
    public class ReportTests : GameTest
    {
        /// <summary>A faulty object of the scene: its Update throws once.</summary>
        private class FaultyComponent : MonoBehaviour
        {
            private void Update()
            {
                // This must come before the throw. Once the component is disabled, Unity no longer
                // calls its Update, so the scene raises one exception only, which the crash test's
                // final Errors() check counts on.
                enabled = false;
                throw new InvalidOperationException("broken part");
            }
        }

        [Fact]
        public void FeedbackFromTheGameIsPostedAsAForm()
        {
            GameManager gameManager = GameScene.StartNewGame();
            LoadingManager loadingManager = Object.FindObjectOfType<LoadingManager>();
            // Speed index 2 is set before the form opens, so the test can check that closing the
            // form brings this speed back instead of leaving the game paused.
            gameManager.ChangeSpeed(2);
            // The form as its prefab holds it: two questions, each with its answer field, and the send button's label.
            FeedbackScreenLayout prefab = Field<FeedbackScreenLayout>(loadingManager._uiResourceManager, "_feedbackScreenPrefab");
            // Each pass builds one object that carries both the question text and its input field,
            // so question i pairs with answer i by list index. Only answer 1 is filled later, and
            // the payload must then carry a single embed titled QUESTION_1.
            for (int i = 0; i < 2; i++)
            {
                var question = new GameObject($"Question{i}");
                question.transform.SetParent(prefab.transform, false);
                question.AddComponent<TMP_Text>().text = $"QUESTION_{i}";
                Field<List<TMP_Text>>(prefab, "_questionTexts").Add(question.GetComponent<TMP_Text>());
                Field<List<TMP_InputField>>(prefab, "_playerInputFields").Add(question.AddComponent<TMP_InputField>());
            }
            // Without this label child the send button has no LocalizeStringEvent, and the success
            // check passed to Receive could not read which key the game set.
            AddLabel(Field<Button>(prefab, "_sendButton"));
            // It is created before the form opens, so the game's post goes to the local listener.
            // It is disposed when the method ends.
            using var webhook = new Webhook();

            Field<Button>(Object.FindObjectOfType<IngameUiLayout>(), "_feedbackButton").onClick.Invoke();
            Frames(0.1f);
            FeedbackScreenLayout screen = Object.FindObjectOfType<FeedbackScreenLayout>();
            Button send = Field<Button>(screen, "_sendButton");
            // Opening the form pauses the game and locks game input, and send is disabled while
            // every field is still empty.
            Assert.Equal(TimeSpeed.PAUSED, gameManager.GetSpeedIndex());
            Assert.True(loadingManager._inputManager.AreGameInputLocked());
            Assert.False(send.interactable);

            List<TMP_InputField> answers = Field<List<TMP_InputField>>(screen, "_playerInputFields");
            answers[1].text = "Lovely planets";
            Field<TMP_InputField>(screen, "_playerPseudoInputField").text = "Tester";
            // Frames run so the screen takes in the typed text before send is checked again.
            Frames(0.1f);
            Assert.True(send.interactable);
            send.onClick.Invoke();
            // Right after the click, before any answer comes back, the answer fields are locked.
            Assert.False(answers[1].interactable);
            LocalizeStringEvent label = send.GetComponentInChildren<LocalizeStringEvent>();
            // This returns once the listener holds the request and the label has switched to the
            // success key, and it fails after ten seconds.
            Webhook.Request request = webhook.Receive(() => label.StringReference.TableEntryReference.Key == "FEEDBACK_SCREEN_SEND_SUCCESS_BUTTON_TEXT");

            // The JSON travels as the form part named payload_json. Username comes from the pseudo
            // field, and the unanswered question 0 adds no embed.
            JObject payload = JObject.Parse(request.Text("payload_json"));
            Assert.Equal("Tester", (string) payload["username"]);
            Assert.Contains("Ingame Feedback", (string) payload["content"]);
            JToken embed = Assert.Single(payload["embeds"]);
            Assert.Equal("QUESTION_1", (string) embed["title"]);
            Assert.Equal("Lovely planets", (string) embed["description"]);

            // Leaving the form destroys the screen, brings back speed index 2 and unlocks game
            // input.
            Field<Button>(screen, "_backButton").onClick.Invoke();
            Frames(0.1f);
            Assert.Null(Object.FindObjectOfType<FeedbackScreenLayout>());
            Assert.Equal(2, gameManager.GetSpeedIndex());
            Assert.False(loadingManager._inputManager.AreGameInputLocked());
            AssertNoError();
        }

        [Fact]
        public void AnErrorInGameSavesTheGameAndOpensTheErrorScreenWhichPostsTheReport()
        {
            GameScene.StartNewGame();
            LoadingManager loadingManager = Object.FindObjectOfType<LoadingManager>();
            // The label is put on the error screen prefab, so the instance the game creates on
            // error carries it.
            AddLabel(Field<Button>(loadingManager._uiResourceManager.GetErrorScreenPrefab(), "_sendBugReportButton"));
            using var webhook = new Webhook();

            // Its first Update throws, and 1.5 s of frames give the game time to catch the error,
            // save and show the error screen.
            new GameObject("Faulty").AddComponent<FaultyComponent>();
            Frames(1.5f);

            ErrorScreenLayout screen = Object.FindObjectOfType<ErrorScreenLayout>();
            Assert.Contains("InvalidOperationException: broken part", Field<TMP_Text>(screen, "_text").text);
            LocalizeStringEvent saveText = Field<LocalizeStringEvent>(screen, "_emergencySavegameText");
            Assert.True(saveText.gameObject.activeSelf);
            Assert.StartsWith("EMERGENCY_SAVE_", ((StringVariable) saveText.StringReference["_savegameName"]).Value);
            // Exactly one .sav file must exist, the emergency save. Its file name is kept so it
            // can be matched against the zip entries below.
            string saveFile = Path.GetFileName(Assert.Single(Directory.GetFiles(loadingManager._saveManager.GetSaveDirectoryPath(), "*.sav")));
            Assert.StartsWith("EMERGENCY_SAVE_", Assert.Single(loadingManager._saveManager.GetSaveMetaDatas())._saveName);

            Field<TMP_InputField>(screen, "_playerPseudoInputField").text = "Tester";
            Field<TMP_InputField>(screen, "_playerInputField").text = "The game broke down.";
            Button send = Field<Button>(screen, "_sendBugReportButton");
            send.onClick.Invoke();
            Assert.False(send.interactable);
            LocalizeStringEvent label = send.GetComponentInChildren<LocalizeStringEvent>();
            Webhook.Request request = webhook.Receive(() => label.StringReference.TableEntryReference.Key == "ERROR_REPORT_SEND_SUCCESS_BUTTON_TEXT");

            Assert.Equal("ErrorReport.zip", request.Text("file1"));
            JObject payload = JObject.Parse(request.Text("payload_json"));
            Assert.Equal("Tester", (string) payload["username"]);
            Assert.Contains("InvalidOperationException: broken part", (string) payload["content"]);
            Assert.Contains("FaultyComponent", (string) payload["content"]);
            Assert.Equal("The game broke down.", (string) payload["embeds"][0]["description"]);
            // The zip is found by the part's filename, not by its form name.
            using var zip = new ZipArchive(new MemoryStream(request.File("ErrorReport.zip")));
            // Both name lists are sorted, so the check ignores the order in which entries were
            // written. The archive must hold exactly these three entries.
            Assert.Equal(new[] { "ErrorReportingScreenshot.png", "Player.log", saveFile }.OrderBy(n => n), zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            using var playerLog = new StreamReader(zip.GetEntry("Player.log").Open());
            Assert.Contains("broken part", playerLog.ReadToEnd());
            Assert.Single(Errors()); // saving and reporting raised no error of their own
        }

        /// <summary>Gives a button its label, text and localised string, as the prefab's buttons hold.</summary>
        private static void AddLabel(Button button)
        {
            // The tests read back the LocalizeStringEvent added here: its StringReference key
            // tells which text the game put on the button.
            var label = new GameObject("Label");
            label.transform.SetParent(button.transform, false);
            label.AddComponent<TMP_Text>();
            label.AddComponent<LocalizeStringEvent>();
        }

        /// <summary>A server on this machine taking the game's webhook POST (IXMEZO_WEBHOOK_URL points at it meanwhile).</summary>
        private sealed class Webhook : IDisposable
        {
            public sealed class Request
            {
                /// <summary>
                /// Parts are keyed by the form part's name. fileName is null for plain fields that
                /// have no filename header, and a repeated name keeps the last part.
                /// </summary>
                public readonly Dictionary<string, (string fileName, byte[] data)> Parts = new Dictionary<string, (string, byte[])>();
                public string Text(string name) => Encoding.UTF8.GetString(Parts[name].data);
                /// <summary>
                /// Single throws unless exactly one part has that filename.
                /// </summary>
                public byte[] File(string name) => Parts.Values.Single(p => p.fileName == name).data;
            }

            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// This is read when the object is created, before the constructor sets the variable,
            /// so Dispose can put the earlier value back. If the earlier value was null, restoring
            /// it removes the variable.
            /// </summary>
            private readonly string _previousUrl = Environment.GetEnvironmentVariable("IXMEZO_WEBHOOK_URL");
            /// <summary>
            /// This completes with the first request only, because the listener never takes a
            /// second one.
            /// </summary>
            private readonly Task<Request> _received;

            public Webhook()
            {
                // Binding port 0 lets the OS pick a free loopback port, which is read and released
                // so HttpListener can bind it. HttpListener prefixes must end with a slash.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint) probe.LocalEndpoint).Port;
                probe.Stop();
                string url = $"http://127.0.0.1:{port}/webhook/";
                _listener.Prefixes.Add(url);
                _listener.Start();
                // The variable is set only after the listener has started, so any post the game
                // makes finds it listening.
                Environment.SetEnvironmentVariable("IXMEZO_WEBHOOK_URL", url);
                _received = Task.Run(async () =>
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body);
                    Request request = Parse(context.Request.ContentType, body.ToArray());
                    // Answering and closing the response lets the game's request complete, so the
                    // game can show its success text.
                    byte[] answer = Encoding.UTF8.GetBytes("ok");
                    context.Response.OutputStream.Write(answer);
                    context.Response.Close();
                    return request;
                });
            }

            /// <summary>Runs frames until the game has seen the answer (bounded), and returns the form received.</summary>
            public Request Receive(Func<bool> answered)
            {
                var clock = Stopwatch.StartNew();
                // The loop runs until both the request has arrived and the predicate holds, capped
                // at ten seconds of wall time. Each pass runs 0.1 s of frames so the game sends
                // and handles the answer, then sleeps 5 ms so the listener thread can run.
                while (!(_received.IsCompleted && answered()) && clock.Elapsed < TimeSpan.FromSeconds(10))
                {
                    Frames(0.1f);
                    System.Threading.Thread.Sleep(5);
                }
                // The two conditions are checked separately so the failure tells whether the
                // request never arrived or the UI never changed. After the first check passes,
                // Result cannot block.
                Assert.True(_received.IsCompleted, "no request reached the webhook");
                Assert.True(answered(), "the game did not show the answer");
                return _received.Result;
            }

            private static Request Parse(string contentType, byte[] body)
            {
                // The boundary is the text after boundary= in the content type, with quotes
                // removed. In the body, each delimiter is that boundary with two dashes in front.
                string boundary = "--" + contentType.Split("boundary=")[1].Trim('"');
                var request = new Request();
                // Latin1 maps every byte to one char and back, so binary parts such as the zip
                // survive the string round trip. Skip(1) drops the preamble before the first
                // delimiter, and the closing piece has no blank line, so it is skipped.
                foreach (string part in Encoding.Latin1.GetString(body).Split(boundary).Skip(1))
                {
                    int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (headerEnd < 0) continue;
                    string headers = part.Substring(0, headerEnd);
                    string name = Header(headers, "name"), fileName = Header(headers, "filename");
                    // Data starts after the blank line and stops before the CRLF that precedes the
                    // next delimiter. For a part of length 11 with headerEnd 3, it takes 11 - 3 -
                    // 6 = 2 chars from index 7.
                    request.Parts[name] = (fileName, Encoding.Latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6)));
                }
                return request;
            }

            private static string Header(string headers, string key)
            {
                // The leading space or semicolon keeps the key name from matching inside
                // filename=.
                int start = headers.IndexOf($" {key}=", StringComparison.Ordinal);
                if (start < 0) start = headers.IndexOf($";{key}=", StringComparison.Ordinal);
                if (start < 0) return null;
                // This skips the prefix char, the key and the equals sign, which is the key length
                // plus 2. The value ends at the next semicolon or line break, and its quotes are
                // trimmed.
                string value = headers.Substring(start + key.Length + 2).Split(';', '\r')[0];
                return value.Trim('"');
            }

            public void Dispose()
            {
                _listener.Close();
                Environment.SetEnvironmentVariable("IXMEZO_WEBHOOK_URL", _previousUrl);
            }
        }
    }
}
