/*
 * Wraps the generated GameInputs action set and raw mouse queries for the rest of the game. Lock
 * and unlock events only flip a flag that callers read through AreGameInputLocked; none of the
 * mouse methods here consult it. Update records where the right button went down, so that
 * IsRightButtonUpAsButton can treat a release near that spot as a click.
 */
using Ixmezo.Events;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ixmezo.Managers
{
    public class InputManager: MonoBehaviour
    {
        private Vector2 _rightMouseButtonDownPosition;
        private bool _areGameInputLocked;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        
        private GameInputs _gameInputs;

        public void InitialiseDependencies(EventManager eventManager)
        {
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<LockGameInputEvent>(OnLockGameInputEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<UnlockGameInputEvent>(OnUnlockGameInputEvent);
        }

        /// <summary>
        /// GameInputs is created and enabled only here, so GetGameInputs returns null and
        /// GetPlayerActions cannot be used before Start has run.
        /// </summary>
        private void Start()
        {
            _gameInputs = new GameInputs();
            _gameInputs.Enable();
        }
        
        public GameInputs GetGameInputs()
        {
            return _gameInputs;
        }
        
        public GameInputs.PlayerActions GetPlayerActions()
        {
            return _gameInputs.Player;
        }

        private void OnLockGameInputEvent(GameEvent gameEvent)
        {
            _areGameInputLocked = true;
        }
        
        private void OnUnlockGameInputEvent(GameEvent gameEvent)
        {
            _areGameInputLocked = false;
        }

        public bool IsLeftButtonDown()
        {
            return Mouse.current.leftButton.wasPressedThisFrame;
        }
        
        public bool IsLeftButtonUp()
        {
            return Mouse.current.leftButton.wasReleasedThisFrame;
        }

        public bool IsRightButtonUpAsButton()
        {
            // A release counts as a click only if the pointer is under 10 pixels from the press
            // position recorded in Update. For example, a press at (100,100) and a release at
            // (106,108) are exactly 10 apart, so the release is rejected.
            return Mouse.current.rightButton.wasReleasedThisFrame &&
                   Vector3.Distance(Mouse.current.position.ReadValue(), _rightMouseButtonDownPosition) < 10;
        }

        public void Update()
        {
            if (Mouse.current.rightButton.wasPressedThisFrame)
            {
                _rightMouseButtonDownPosition = Mouse.current.position.ReadValue();
            }
        }
        
        public bool AreGameInputLocked()
        {
            return _areGameInputLocked;
        }
    }
}
