/*
 * Toggles an event history panel from a button and, while the panel is open, rebuilds its text
 * every frame from the game manager's message history and pending messages. Opening the panel
 * hides the milestone display, closing it shows the milestone again, and every click hides the
 * toast panel. InitialiseDependencies supplies the managers and gives the button its localized
 * tooltip.
 */
using System.Text;
using Ixmezo.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Ixmezo.Ui
{
    public class HistoryUiLayout : MonoBehaviour
    {
        [SerializeField] private Button _historyButton;
        [SerializeField] private RectTransform _historyPanel;
        [SerializeField] private TMP_Text _historyText;

        private GameManager _gameManager;
        private IngameUiLayout _ingameUiLayout;
        private Tooltipable _historyButtonTooltipable;

        public void InitialiseDependencies(GameManager gameManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _ingameUiLayout = ingameUiLayout;
            
            _historyButtonTooltipable = _historyButton.GetComponent<Tooltipable>();
            _historyButtonTooltipable.InitialiseDependencies(ingameUiLayout);
            _historyButtonTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                "UI_HISTORY_BUTTON_TOOLTIP_TEXT")); 
        }

        private void Start()
        {
            _historyButton.onClick.AddListener(OnHistoryButton);
            _historyPanel.gameObject.SetActive(false);
        }

        private void OnHistoryButton()
        {
            // The state is read before toggling, so a true value means this click closes the
            // panel.
            bool isPanelEnabled = _historyPanel.gameObject.activeSelf;
            _historyPanel.gameObject.SetActive(!isPanelEnabled);
            _ingameUiLayout.HideToastPanel();

            if (isPanelEnabled)
            {
                _ingameUiLayout.ShowMilestone();
            }
            else
            {
                _ingameUiLayout.HideMilestone();
            }
        }

        private void Update()
        {
            if (_historyPanel.gameObject.activeSelf)
            {
                int maxDisplayableElement = 10;
                var pendingMessages = _gameManager.GetEventMessages();
                var eventMessagesHistory = _gameManager.GetEventMessagesHistory();
                var messageBuilder = new StringBuilder();

                // Pending messages take their share of the 10-line budget first. Example: 3
                // pending and 20 history entries leave 7 history lines, starting at index 13,
                // followed by the 3 pending ones, for 10 lines in all.
                int historyElement = maxDisplayableElement - pendingMessages.Count;
                // With fewer history entries than the budget, the start is clamped to 0. With more
                // than 10 pending messages, the start passes the end and no history line is shown.
                int startingIndex = Mathf.Max(0, eventMessagesHistory.Count - historyElement);
                for (int index = startingIndex; index < eventMessagesHistory.Count; index++)
                {
                    messageBuilder.AppendLine(eventMessagesHistory[index]._messageContent);
                }
                
                // Pending messages are appended from the last index down to the first.
                for (int index = pendingMessages.Count - 1; index >= 0; index--)
                {
                    messageBuilder.AppendLine(pendingMessages[index]._messageContent);
                }
                
                _historyText.SetText(messageBuilder.ToString());
            }
        }

        public void HideHistoryPanel()
        {
            _historyPanel.gameObject.SetActive(false);
        }
    }
}
