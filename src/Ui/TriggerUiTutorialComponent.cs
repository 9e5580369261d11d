/*
 * Button that asks for the UI tutorial: on Start it takes the event manager from the
 * LoadingManager found in the scene, and each click fires a TriggerTutorialGameEvent with the
 * HELP_SHOW_UI_TUTORIAL key.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class TriggerUiTutorialComponent : MonoBehaviour
    {
        [SerializeField] private Button _triggerButton;

        EventManager _eventManager;

        void Start()
        {
            _eventManager = FindObjectOfType<LoadingManager>()._eventManager;

            _triggerButton.onClick.AddListener(OnTriggerButton);
        }

        void OnTriggerButton()
        {
            _eventManager.TriggerEvent(new TriggerTutorialGameEvent("HELP_SHOW_UI_TUTORIAL"));
        }
    }
}
