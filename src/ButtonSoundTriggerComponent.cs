/*
 * Makes the sibling Button raise sound events through the event manager held by the scene's
 * LoadingManager: a validated sound on click and a hovered sound on pointer enter.
 */
using Ixmezo.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Ixmezo
{
    /// <summary>
    /// Triggers a button press or hover sound
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonSoundTriggerComponent : MonoBehaviour
    {
        private Managers.EventManager _eventManager;

        private Button _button;

        private void Start()
        {
            _button = GetComponent<Button>();
            Managers.LoadingManager loadingManager = FindObjectOfType<Managers.LoadingManager>();
            // Without a LoadingManager no listeners are added, so the button stays silent.
            if (loadingManager != null)
            {
                _eventManager = loadingManager._eventManager;
                _button.onClick.AddListener(() =>
                {
                    _eventManager.TriggerEvent<SoundGameEvent>(new(SoundGameEvent.SoundType.BUTTON_VALIDATED));
                });

                var entry = new EventTrigger.Entry() { eventID = EventTriggerType.PointerEnter };
                // A new EventTrigger component supplies the pointer-enter callback; the entry is
                // already in its list, so adding the listener afterwards still takes effect.
                gameObject.AddComponent<EventTrigger>().triggers.Add(entry);
                entry.callback.AddListener((_) =>
                {
                    _eventManager.TriggerEvent<SoundGameEvent>(new(SoundGameEvent.SoundType.BUTTON_HOVERED));
                });
            }
        }
    }
}
