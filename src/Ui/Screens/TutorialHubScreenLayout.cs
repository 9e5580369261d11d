/*
 * Tutorial hub screen. InitialiseDependencies builds one entry button per tutorial, with locked
 * entries shown but disabled. It shows the first tutorial, then hides the game UI, pauses the game
 * and locks game input. Picking an entry shows either an instantiated tutorial prefab or a
 * localised text, in the right column. Back, or Escape, sends the matching show, close,
 * restore-speed and unlock events and destroys the hub.
 */
using System.Collections.Generic;
using Ixmezo.Citizens;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.Structures;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Ixmezo.Ui.Screens
{
    public class TutorialHubScreenLayout : MonoBehaviour
    {
        [SerializeField] private Button _backButton;
        [SerializeField] private IconButton _tutorialEntryButtonPrototype;
        [SerializeField] private VerticalLayoutGroup _tutorialEntriesPanel;
        [SerializeField] private LocalizeStringEvent _selectedTutorialContent;
        [SerializeField] private RectTransform _rightColumnContentPanel;
        
        private EventManager _eventManager;
        private UiResourceManager _uiResourceManager;
        /// <summary>
        /// Holds at most one displayed tutorial prefab, which is destroyed before the next tutorial
        /// is shown.
        /// </summary>
        private TutorialLayout _instancedTutorialLayout;

        private void Start()
        {
            _tutorialEntryButtonPrototype.gameObject.SetActive(false);
            _backButton.onClick.AddListener(OnBackButton);
        }

        public void InitialiseDependencies(GameManager gameManager, EventManager eventManager, UiResourceManager uiResourceManager)
        {
            _eventManager = eventManager;
            _uiResourceManager = uiResourceManager;
            List<TutorialData> tutorialDatas = gameManager.GetTutorialDatas();
            foreach (TutorialData tutorialData in tutorialDatas)
            {
                IconButton tutorialEntryButton = Instantiate(_tutorialEntryButtonPrototype, _tutorialEntriesPanel.transform);
                LocalizeStringEvent labelLocalisation = tutorialEntryButton.GetComponentInChildren<LocalizeStringEvent>();
                // Entry labels come from the tutorial key plus "_NAME"; content text uses the same
                // key plus "_CONTENT".
                labelLocalisation.StringReference.TableEntryReference = $"{tutorialData._tutorialKey}_NAME";
                Button button = tutorialEntryButton.GetComponent<Button>();
                // The foreach variable is fresh on each pass, so each button's closure shows its
                // own tutorial.
                button.onClick.AddListener(() => DisplayTutorial(tutorialData));
                tutorialEntryButton.gameObject.SetActive(true);

                // A locked tutorial still gets a button, but it cannot be clicked and shows its
                // icon.
                button.interactable = tutorialData._isLocked == false;
                tutorialEntryButton._icon.gameObject.SetActive(tutorialData._isLocked);
            }
            
            // The list must not be empty: index 0 of an empty list throws before any of the events
            // below are sent.
            DisplayTutorial(tutorialDatas[0]);
            
            _eventManager.TriggerEvent(new HideUiGameEvent());
            _eventManager.TriggerEvent(new ChangeGameSpeedEvent(TimeSpeed.PAUSED));
            _eventManager.TriggerEvent(new LockGameInputEvent());
        }

        private void DisplayTutorial(TutorialData tutorialData)
        {
            var tutorialPrefab = _uiResourceManager.GetTutorialPrefab(tutorialData._tutorialKey);
            // Any prefab shown earlier is removed first, so switching from a prefab tutorial to a
            // text one leaves only the text.
            if (_instancedTutorialLayout != null)
            {
                Destroy(_instancedTutorialLayout.gameObject);
            }
            if (tutorialPrefab != null)
            {
                _selectedTutorialContent.gameObject.SetActive(false);
                _instancedTutorialLayout = Instantiate(tutorialPrefab, _rightColumnContentPanel);
            }
            else
            {
                _selectedTutorialContent.StringReference.TableEntryReference = $"{tutorialData._tutorialKey}_CONTENT";
                _selectedTutorialContent.gameObject.SetActive(true);
            }
        }

        private void OnBackButton()
        {
            // Sends the inverse events of InitialiseDependencies so the game UI, speed and input
            // are brought back before the hub is destroyed.
            _eventManager.TriggerEvent(new ShowUiGameEvent());
            _eventManager.TriggerEvent(new CloseTutorialHubGameEvent());
            _eventManager.TriggerEvent(new RestoreGameSpeedEvent());
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            
            Destroy(gameObject);
        }

        private void Update()
        {
            if (Keyboard.current[Key.Escape].wasReleasedThisFrame)
            {
                OnBackButton();
            }
        }
    }
}
