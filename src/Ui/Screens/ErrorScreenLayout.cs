/*
 * Shows an error (message, stack trace, log type) and lets the player copy it, open the Discord
 * link, exit, or send a bug report to a Discord webhook. The owner calls InitialiseDependencies,
 * which also fires LockGameInputEvent, and must do so before Start, which needs the save manager;
 * SetError must run before any button is used, since the buttons read the stored log. Start grabs
 * a screenshot, and sending zips that screenshot, the player log and any emergency save into one
 * archive, then posts it with a JSON payload built from DiscordMessage. A coroutine animates the
 * send button while the request runs and then sets its result text.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ixmezo.Events;
using Ixmezo.Managers;
using TMPro;
using Unity.SharpZipLib.Utils;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DG.Tweening;

namespace Ixmezo.Ui.Screens
{
	public class ErrorScreenLayout : MonoBehaviour
	{
        /// <summary>
        /// File and folder names, all placed under the save manager's data path, except the player
        /// log, which is read from that path's parent folder.
        /// </summary>
        private readonly string ERROR_REPORTING_SCREENSHOT_FILENAME = "ErrorReportingScreenshot.png";
        private readonly string ERROR_REPORTING_PLAYER_LOG_FILENAME = "Player.log";
        private readonly string ERROR_REPORTING_REPORT_ZIP_FILENAME = "ErrorReport.zip";
        private readonly string ERROR_REPORTING_REPORT_DIRECTORY = "ErrorReport";

        /// <summary>
        /// Snapshot of the error given to SetError, reused by the report text and the clipboard
        /// copy.
        /// </summary>
        public class Log
        {
            public string _condition;
            public string _stacktrace;
            public LogType _logType;
        }

        [SerializeField] private Button _sendBugReportButton;
        [SerializeField] private Button _copyErrorToClipBoardButton;
        [SerializeField] private Button _discordButton;
        [SerializeField] private Button _exitGameButton;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private TMP_InputField _playerPseudoInputField;
        [SerializeField] private TMP_InputField _playerInputField;
        [SerializeField] private LocalizeStringEvent _emergencySavegameText;

        string _errorData;
        SaveData _emergencySaveData;
        Log _log;
        EventManager _eventManager;
        SaveManager _saveManager;

        public void InitialiseDependencies(EventManager eventManager, SaveManager saveManager)
        {
            _eventManager = eventManager;
            _saveManager = saveManager;

            _eventManager.TriggerEvent(new LockGameInputEvent());
        }

        void Start()
        {
            // Hiding the screen first keeps it out of the screenshot, which Unity writes at the
            // end of the frame; the DOTween sequence does not depend on this object being active,
            // so it still shows the screen again one second later.
            gameObject.SetActive(false);
            // Using callbacks to use a callstack to take a screenshot as soon as possible when entering the error screen
            ScreenCapture.CaptureScreenshot(_saveManager.GetDataPath() + "/" + ERROR_REPORTING_SCREENSHOT_FILENAME);
            DOTween.Sequence()
                .AppendInterval(1)
                .AppendCallback(() => gameObject.SetActive(true));

            _copyErrorToClipBoardButton.onClick.AddListener(OnCopyErrorToClipboardButton);
            _sendBugReportButton.onClick.AddListener(OnSendBugReportButton);
            _discordButton.onClick.AddListener(OnDiscordButton);
            _exitGameButton.onClick.AddListener(OnExitGameButton);
        }

        /// <summary>
        /// Builds a fresh ErrorReport folder and removes the old zip on each press; File.Copy
        /// without overwrite throws if the target exists, so a retry after a failed send would fail
        /// without this cleanup.
        /// </summary>
        void OnSendBugReportButton()
        {
            // Prepare files to send
            string archiveFilepath = _saveManager.GetDataPath() + "/" + ERROR_REPORTING_REPORT_ZIP_FILENAME;
            string errorReportPath = _saveManager.GetDataPath() + "/" + ERROR_REPORTING_REPORT_DIRECTORY;
            
            if (Directory.Exists(errorReportPath))
            {
                Directory.Delete(errorReportPath, true);
            }

            if (!Directory.Exists(errorReportPath))
            {
                Directory.CreateDirectory(errorReportPath);
            }

            if (File.Exists(archiveFilepath))
            {
                File.Delete(archiveFilepath);
            }

            File.Copy(_saveManager.GetDataPath() + "/" + ERROR_REPORTING_SCREENSHOT_FILENAME, errorReportPath + "/" + ERROR_REPORTING_SCREENSHOT_FILENAME);
            // Player.log is read from the parent of the data path, one level above the screenshot.
            File.Copy(_saveManager.GetDataPath() + "/../" + ERROR_REPORTING_PLAYER_LOG_FILENAME, errorReportPath + "/" + ERROR_REPORTING_PLAYER_LOG_FILENAME);
            // The emergency save is attached only when SetError received one, and it is copied
            // from the save directory under its own file name.
            if (_emergencySaveData != null)
            {
                File.Copy(_saveManager.GetSaveDirectoryPath() + "/" + _emergencySaveData._fileName, errorReportPath + "/" + _emergencySaveData._fileName);
            }

            // The whole folder becomes ErrorReport.zip beside it; its bytes are read back just
            // below and sent as the file part.
            ZipUtility.CompressFolderToZip(archiveFilepath, null, errorReportPath);

            // Craft request
            var forms = new List<IMultipartFormSection>();
            // The file1 field carries only the archive's name as text; the next section carries
            // the archive bytes under that file name.
            forms.Add(new MultipartFormDataSection("file1", ERROR_REPORTING_REPORT_ZIP_FILENAME));
            forms.Add(new MultipartFormFileSection(ERROR_REPORTING_REPORT_ZIP_FILENAME, File.ReadAllBytes(archiveFilepath)));
            
            // Content puts version, editor flag and platform on the first line, the condition on
            // the second, and the stack trace inside a triple-backtick block so Discord shows it
            // as code.
            DiscordMessage discordMessage = new DiscordMessage()
            {
                avatar_url="",
                content = $"v{Application.version} - isEditor: {Application.isEditor} - {Application.platform}\n{_log._condition}\n```{_log._stacktrace}```"
            };

            // A blank nickname or message leaves username or embeds null, and the settings below
            // drop null members, so those keys are absent from the JSON.
            if (!string.IsNullOrWhiteSpace(_playerPseudoInputField.text))
            {
                discordMessage.username = _playerPseudoInputField.text;
            }

            if (!string.IsNullOrWhiteSpace(_playerInputField.text))
            {
                discordMessage.embeds = new[] { new DiscordMessage.Embed() { description = _playerInputField.text } };
            }
            
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            string json = JsonConvert.SerializeObject(discordMessage, Formatting.Indented, settings);
            forms.Add(new MultipartFormDataSection("payload_json", json));

            // Send request
            UnityWebRequest www = UnityWebRequest.Post("https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN", forms);
            // The coroutine does the sending; the inputs are locked right after so a second press
            // can't start another upload while it runs.
            StartCoroutine(PostRequestCoroutine(www));

            // Prevent multiple send
            _playerInputField.interactable = false;
            _playerPseudoInputField.interactable = false;
            _sendBugReportButton.interactable = false;
        }

        /// <summary>
        /// Cycles the send button's label every half second: '.', '..', '...', '....', then the
        /// count wraps to 0 and the text resets to '.'. It loops forever and ends only when
        /// PostRequestCoroutine stops it.
        /// </summary>
        IEnumerator DisplayLoadingTextCoroutine()
        {
            int currentDotCount = 1;
            string loadingText = ".";
            TMP_Text text = _sendBugReportButton.GetComponentInChildren<TMP_Text>();

            while (true)
            {
                text.SetText(loadingText);
                yield return new WaitForSeconds(0.5f);
                loadingText += ".";

                currentDotCount = (currentDotCount + 1) % 5;

                if (currentDotCount == 0)
                {
                    loadingText = ".";
                }
            }
        }

        /// <summary>
        /// Runs the animation alongside the request and stops it before switching the label's
        /// localized entry, so the dots don't overwrite the result text.
        /// </summary>
        IEnumerator PostRequestCoroutine(UnityWebRequest unityWebRequest)
        {
            Coroutine loadingTextAnimCoroutine = StartCoroutine(DisplayLoadingTextCoroutine());
            yield return unityWebRequest.SendWebRequest();

            StopCoroutine(loadingTextAnimCoroutine);

            LocalizeStringEvent buttonText = _sendBugReportButton.GetComponentInChildren<LocalizeStringEvent>();

            // On failure the error and server reply are logged and the inputs unlocked so the
            // player can retry; on success they stay locked, so no further report can be sent from
            // this screen.
            if (unityWebRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(unityWebRequest.error);
                Debug.Log(unityWebRequest.downloadHandler.text);
                buttonText.StringReference.TableEntryReference = "ERROR_REPORT_SEND_FAILED_BUTTON_TEXT";

                // Re-enable edit
                _playerInputField.interactable = true;
                _playerPseudoInputField.interactable = true;
                _sendBugReportButton.interactable = true;
            }
            else
            {
                buttonText.StringReference.TableEntryReference = "ERROR_REPORT_SEND_SUCCESS_BUTTON_TEXT";
                Debug.Log("Form upload complete!\n" + unityWebRequest.downloadHandler.text);
            }
        }

        void OnDiscordButton()
        {
            Application.OpenURL(Config.DISCORD_URL);
        }

        /// <summary>
        /// Copies the same type, condition and stack trace text that SetError shows on screen.
        /// </summary>
        void OnCopyErrorToClipboardButton()
        {
            GUIUtility.systemCopyBuffer = $"{_log._logType}: {_log._condition}\n{_log._stacktrace}";
        }

        void OnExitGameButton()
        {
            _eventManager.TriggerEvent(new ExitGameEvent());
        }

        /// <summary>
        /// Stores the error for the buttons and shows it; a null saveData hides the emergency save
        /// line and leaves nothing to attach, otherwise the save's name fills the line's
        /// _savegameName variable.
        /// </summary>
        public void SetError(string condition, string stacktrace, LogType type, SaveData saveData)
        {
            _log = new Log() { _condition = condition, _stacktrace = stacktrace, _logType = type};

            _text.SetText($"{type}: {condition}\n{stacktrace}");
            _emergencySaveData = saveData;
            _emergencySavegameText.gameObject.SetActive(saveData != null);
            if (saveData != null)
            {
                (_emergencySavegameText.StringReference["_savegameName"] as StringVariable).Value = saveData._saveName;
            }
		}
    }
}
