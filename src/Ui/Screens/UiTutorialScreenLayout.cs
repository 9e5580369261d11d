/*
 * Step-through tutorial screen. On Start it takes the event manager from the LoadingManager and
 * hides all its panels. If a tutorial hub exists, it shows the game UI and deactivates the hub,
 * then reveals the first panel. Each Next press reveals one more panel and plays a button sound,
 * and earlier panels stay visible. The press after the last panel destroys the screen and, if it
 * hid the hub, reactivates the hub and hides the game UI again.
 */
using System.Collections.Generic;
using Ixmezo.Citizens;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.Structures;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Ixmezo.Ui.Screens
{
    public class UiTutorialScreenLayout : MonoBehaviour
    {
        [SerializeField] private Button _nextButton;
        [SerializeField] private List<RectTransform> _tutorialPanels;

        private EventManager _eventManager;
        /// <summary>
        /// Number of panels already revealed, which is also the index of the next panel to show.
        /// </summary>
        private int _tutorialPanelIndex;
        private TutorialHubScreenLayout _tutorialHubScreenLayout;

        private void Start()
        {
            _eventManager = FindObjectOfType<LoadingManager>()._eventManager;
            _nextButton.onClick.AddListener(OnNextButton);
            _tutorialPanelIndex = 0;
            foreach (RectTransform tutorialPanel in _tutorialPanels)
            {
                tutorialPanel.gameObject.SetActive(false);
            }

            _tutorialHubScreenLayout = FindObjectOfType<TutorialHubScreenLayout>();
            if (_tutorialHubScreenLayout != null)
            {
                _eventManager.TriggerEvent(new ShowUiGameEvent());
                _tutorialHubScreenLayout.gameObject.SetActive(false);
            }

            // Shows the first panel straight away and advances the index to 1. With an empty list
            // the screen destroys itself at once and gives the hub back.
            OnNextButton();
        }

        private void OnNextButton()
        {
            // Example with three panels: Start shows panel 0, two presses show panels 1 and 2, and
            // the third press closes the screen.
            if (_tutorialPanelIndex < _tutorialPanels.Count)
            {
                _tutorialPanels[_tutorialPanelIndex].gameObject.SetActive(true);
                _tutorialPanelIndex++;
                _eventManager.TriggerEvent(new SoundGameEvent(SoundGameEvent.SoundType.BUTTON_VALIDATED));
            }
            else
            {
                // Destroy takes effect at the end of the frame, so the hub is still restored by
                // the lines below.
                Destroy(gameObject);
                if (_tutorialHubScreenLayout != null)
                {
                    _tutorialHubScreenLayout.gameObject.SetActive(true);
                    _eventManager.TriggerEvent(new HideUiGameEvent());
                }
            }
        }
    }
}
