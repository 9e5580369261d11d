/*
 * Fires a single sound event of the configured type when the object starts, using the event
 * manager held by the scene's loading manager.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine;

namespace Ixmezo
{
    public class SoundTriggerComponent : MonoBehaviour
    {
        [SerializeField] 
        private SoundGameEvent.SoundType _soundType;

        private EventManager _eventManager;

        private void Start()
        {
            _eventManager = FindObjectOfType<LoadingManager>()._eventManager;
            
            _eventManager.TriggerEvent(new SoundGameEvent(_soundType));
        }
    }
}
