/*
 * Builds an in-game feedback screen that pauses the game while open, collects the player's answers
 * to a list of questions and posts them as one Discord webhook message. InitialiseDependencies
 * must run first: it stores the event manager, pauses game speed and locks game input, and the
 * back button later reverses both and destroys the screen. Until a send starts, Update enables the
 * send button each frame only when some answer is long enough. Sending builds the JSON payload,
 * disables every field, and hands the request to a coroutine that animates the button label and
 * then shows a localized success or failure text.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.Structures;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using Ixmezo.Ui;
using Object = UnityEngine.Object;
using UnityEngine.Assertions;
using UnityEngine.Localization.Components;

namespace Ixmezo.Ui.Screens
{
    public class FeedbackScreenLayout : MonoBehaviour 
    {
        [SerializeField] private Button _sendButton = null;
        [SerializeField] private Button _backButton = null;
        [SerializeField] private TMP_InputField _playerPseudoInputField = null;
        /// <summary>
        /// Paired by index with _questionTexts: answer i is sent under the title of question i.
        /// </summary>
        [SerializeField] private List<TMP_InputField> _playerInputFields = null;
        [SerializeField] private List<TMP_Text> _questionTexts = null;
        
        
        private string _errorData = null;
        private EventManager _eventManager = null;
        
        /// <summary>
        /// Set when a send starts and not cleared in this class, so once non-null Update stops
        /// re-evaluating the send button and the request coroutine decides its state.
        /// </summary>
        private Coroutine _sendCoroutine = null;

        /// <summary>
        /// Must be called before the back button is used, since OnBackButton raises its restore and
        /// unlock events through this manager; the pause and input lock raised here are what
        /// OnBackButton undoes.
        /// </summary>
        public void InitialiseDependencies(EventManager eventManager)
        {
            _eventManager = eventManager;
            _eventManager.TriggerEvent<ChangeGameSpeedEvent>(new ChangeGameSpeedEvent(TimeSpeed.PAUSED));
            _eventManager.TriggerEvent<LockGameInputEvent>(new LockGameInputEvent());
        }

        void Start()
        {
            _sendButton.onClick.AddListener(OnSendButton);
            _backButton.onClick.AddListener(OnBackButton);
            // The send loop indexes _questionTexts with each input field's index, so both lists
            // need the same length.
            Assert.AreEqual(_playerInputFields.Count, _questionTexts.Count);
        }

        void OnSendButton()
        {
            // The header line carries the app version, whether it runs in the editor and the
            // platform, ahead of the embeds.
            var discordMessage = new DiscordMessage()
            {
                avatar_url = "",
                content = $"v{Application.version} - isEditor: {Application.isEditor} - {Application.platform}\nIngame Feedback",
            };
            
            // Username stays null when the pseudo is blank, and the serializer settings below then
            // leave it out of the JSON.
            if (!string.IsNullOrWhiteSpace(_playerPseudoInputField.text))
            {
                discordMessage.username = _playerPseudoInputField.text;
            }

            List<DiscordMessage.Embed> embeds = new List<DiscordMessage.Embed>();
            // Blank answers produce no embed; with three questions and the second left empty, two
            // embeds are sent, titled with questions one and three.
            for (int i = 0; i < _playerInputFields.Count; i++)
            {
                var inputField = _playerInputFields[i];
                if (!string.IsNullOrWhiteSpace(inputField.text))
                {
                    embeds.Add(new DiscordMessage.Embed()
                    {
                        title = _questionTexts[i].text,
                        description = inputField.text,
                    });
                }
            }

            discordMessage.embeds = embeds.ToArray();
            
            var payloadjson = JsonConvert.SerializeObject(discordMessage,
                    Formatting.Indented,
                    new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});
            
            // Discord webhooks accept the message JSON as the payload_json field of a multipart
            // form.
            var formData = new List<IMultipartFormSection> {
                new MultipartFormDataSection("payload_json", payloadjson),
            };

            var www = UnityWebRequest.Post("https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN", formData);
            _sendCoroutine = StartCoroutine(PostRequestCoroutine(www));

            // Everything is locked while the request is in flight; only the failure branch of
            // PostRequestCoroutine unlocks it again.
            foreach (var inputField in _playerInputFields)
            {
                inputField.interactable = false;
            }
            _playerPseudoInputField.interactable = false;
            _sendButton.interactable = false;
        }

        private void Update()
        {
            if (_sendCoroutine == null)
            {
                bool atLeastOneAnswer = false;
                foreach (var inputField in _playerInputFields)
                {
                    if (!atLeastOneAnswer)
                        atLeastOneAnswer = inputField.text.Length >= 5;
                }
                _sendButton.interactable = atLeastOneAnswer;
            }
        }
        
        /// <summary>
        /// Cycles the button label every half second through ".", "..", "...", "...."; at the fifth
        /// append the count wraps to 0 and the text resets to ".". It loops until
        /// PostRequestCoroutine stops it.
        /// </summary>
        private IEnumerator DisplayLoadingTextCoroutine()
        {
            int currentDotCount = 1;
            string loadingText = ".";
            var buttonText = _sendButton.GetComponentInChildren<TMP_Text>();
            while (true)
            {
                buttonText.SetText(loadingText);
                yield return new WaitForSeconds(0.5f);
                loadingText += ".";
                currentDotCount = (currentDotCount + 1) % 5;
                if (currentDotCount == 0)
                    loadingText = ".";
            }
        }

        private IEnumerator PostRequestCoroutine(UnityWebRequest unityWebRequest)
        {
            var loadingCoroutine = StartCoroutine(DisplayLoadingTextCoroutine());
            yield return unityWebRequest.SendWebRequest();
            // Stopped once the request finishes so the dot animation cannot overwrite the result
            // label set below.
            StopCoroutine(loadingCoroutine);
            
            var text = _sendButton.GetComponentInChildren<LocalizeStringEvent>();
            if (unityWebRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(unityWebRequest.error);
                Debug.Log(unityWebRequest.downloadHandler.text);

                // Switching the table entry swaps in the localized failure label in place of the
                // dots; the fields and button are re-enabled so the player can retry.
                text.StringReference.TableEntryReference = "FEEDBACK_SCREEN_SEND_FAILED_BUTTON_TEXT";

                foreach (var inputField in _playerInputFields)
                {
                    inputField.interactable = true;
                }
                _playerPseudoInputField.interactable = true;
                _sendButton.interactable = true;
            }
            else
            {
                // On success the inputs and send button stay disabled, so the same feedback cannot
                // be posted again from this screen.
                text.StringReference.TableEntryReference = "FEEDBACK_SCREEN_SEND_SUCCESS_BUTTON_TEXT";
                Debug.Log("Form upload complete!\n" + unityWebRequest.downloadHandler.text);
            }
        }
        
        void OnBackButton()
        {
            // Unity destroys the object at the end of the frame, so the restore and unlock events
            // below still fire.
            Destroy(gameObject);
            _eventManager.TriggerEvent<RestoreGameSpeedEvent>(new RestoreGameSpeedEvent());
            _eventManager.TriggerEvent<UnlockGameInputEvent>(new UnlockGameInputEvent());
        }
    }
}
