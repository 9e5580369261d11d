/*
 * End-of-game screen with two buttons: play more fires ResumeGameEvent, main menu fires
 * QuitGameEvent, and both then destroy this screen so it can't be clicked twice.
 * InitialiseDependencies must supply the event manager before either is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixmezo.Events;
using Ixmezo.Managers;

namespace Ixmezo.Ui
{
    public class VictoryScreenLayout : MonoBehaviour
    {
        [SerializeField] private Button _playMoreButton;
        [SerializeField] private Button _mainMenuButton;

        EventManager _eventManager;

        public void InitialiseDependencies(EventManager eventManager)
        {
            _eventManager = eventManager;
        }

        void Start()
        {
            _playMoreButton.onClick.AddListener(OnPlayMoreButton);
            _mainMenuButton.onClick.AddListener(OnMainMenuButton);
        }

        void OnPlayMoreButton()
        {
            _eventManager.TriggerEvent(new ResumeGameEvent());
            Destroy(gameObject);
        }

        void OnMainMenuButton()
        {
            _eventManager.TriggerEvent(new QuitGameEvent());
            Destroy(gameObject);
        }
    }
}
