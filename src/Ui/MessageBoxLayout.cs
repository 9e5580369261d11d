/*
 * Shows one reusable message box, holding either a localised text or an instanced tutorial prefab,
 * and routes OK and Cancel clicks to callbacks carried by a MessageBoxEvent. DisplayMessage stores
 * the callbacks and replaces any earlier tutorial instance. When an event manager was supplied, it
 * also pauses the game and locks input before activating the box. Each button handler runs its
 * stored callback, hides the box, and sends the matching restore-speed and unlock-input events.
 * The callbacks and the tutorial instance are the state kept between messages.
 */
using System;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Structures;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class MessageBoxLayout : MonoBehaviour
    {
        [SerializeField]
        private LocalizeStringEvent _localisedText;
        [SerializeField]
        private RectTransform _textPanel;
        [SerializeField]
        private RectTransform _messageBoxContentPanel;
        [SerializeField]
        private RectTransform _modalBackground;
        [SerializeField]
        private Button _cancelButton;
        [SerializeField]
        private Button _okButton;

        private Action _onOkButtonAction;
        private Action _onCancelButtonAction;
        private UiResourceManager _uiResourceManager;
        private EventManager _eventManager;
        private TutorialLayout _instancedTutorialLayout;

        /// <summary>
        /// The event manager is optional. Without it, showing a message neither pauses nor locks
        /// input, and closing it sends no restore events.
        /// </summary>
        public void InitialiseDependencies(UiResourceManager uiResourceManager, EventManager eventManager = null)
        {
            _uiResourceManager = uiResourceManager;
            _eventManager = eventManager;
        }

        private void Awake()
        {
            // Listeners are bound once here, so showing the same box again does not stack
            // handlers.
            _cancelButton.onClick.AddListener(OnCancelButton);
            _okButton.onClick.AddListener(OnOkButton);
        }

        public void DisplayMessage(MessageBoxEvent messageBoxEvent)
        {
            _onOkButtonAction = messageBoxEvent._onOkAction;
            _onCancelButtonAction = messageBoxEvent._onCancelAction;
            // Any tutorial left from the previous message is destroyed, so the content panel holds
            // at most one.
            if (_instancedTutorialLayout != null)
            {
                Destroy(_instancedTutorialLayout.gameObject);
            }
            if (_eventManager != null)
            {
                _eventManager.TriggerEvent(new ChangeGameSpeedEvent(TimeSpeed.PAUSED));
                _eventManager.TriggerEvent(new LockGameInputEvent());
            }

            // A tutorial key takes priority over the event's localised string. If the key has no
            // prefab, the key itself is used against the help table. For example, key "X" looks up
            // entry "X_CONTENT".
            if (!string.IsNullOrWhiteSpace(messageBoxEvent._tutorialKey))
            {
                TutorialLayout tutorialPrefab = _uiResourceManager.GetTutorialPrefab(messageBoxEvent._tutorialKey);
                if (tutorialPrefab != null)
                {
                    _textPanel.gameObject.SetActive(false);
                    _instancedTutorialLayout = Instantiate(tutorialPrefab, _messageBoxContentPanel);
                    _instancedTutorialLayout.GetComponent<SoundTriggerComponent>().enabled = true;
                    // Moves the tutorial to the first child of the content panel, placing it
                    // before the panel's other children.
                    _instancedTutorialLayout.transform.SetSiblingIndex(0);
                }
                else
                {
                    _localisedText.StringReference.TableReference = LocalisationManager.HELP_TEXTS_LOCALISATION_TABLE_REFERENCE;
                    _localisedText.StringReference.TableEntryReference = messageBoxEvent._tutorialKey + "_CONTENT";
                    _textPanel.gameObject.SetActive(true);
                }
            }
            else
            {
                _textPanel.gameObject.SetActive(true);
                _localisedText.StringReference = messageBoxEvent._eventLocalizedString;
            }

            // The Cancel button depends on whether an OK callback exists, not a cancel callback. A
            // message with no OK action therefore shows only the OK button.
            _cancelButton.gameObject.SetActive(_onOkButtonAction != null);
            _okButton.gameObject.SetActive(true);
            _modalBackground.gameObject.SetActive(messageBoxEvent._isModal);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The callback runs before speed and input are restored, so it executes while the game is
        /// still paused.
        /// </summary>
        private void OnOkButton()
        {
            if (_onOkButtonAction != null)
            {
                _onOkButtonAction();
            }

            if (_eventManager != null)
            {
                _eventManager.TriggerEvent(new RestoreGameSpeedEvent());
                _eventManager.TriggerEvent(new UnlockGameInputEvent());
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Mirrors OnOkButton but hides the box before sending the restore events.
        /// </summary>
        private void OnCancelButton()
        {
            if (_onCancelButtonAction != null)
            {
                _onCancelButtonAction();
            }
            gameObject.SetActive(false);
            if (_eventManager != null)
            {
                _eventManager.TriggerEvent(new RestoreGameSpeedEvent());
                _eventManager.TriggerEvent(new UnlockGameInputEvent());
            }
        }
    }
}
