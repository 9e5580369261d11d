/*
 * Freezes play once the demo is finished and then waits for a quit request. Enter pauses game
 * speed, locks input and registers a QuitGameEvent handler through a lifecycle helper. Exit
 * destroys that helper, so the handler stops firing once another state is active. Quitting resets
 * the time scale, unlocks input and hands over to ExitGameState.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Structures;
using UnityEngine;

namespace Ixmezo.States
{
    public class DemoCompletedGameState : State<GameStateManager>
    {
        private GameManager _gameManager;
        private EventManager _eventManager;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        public override void Enter(GameStateManager owner, EventManager eventManager)
        {
            _eventManager = eventManager;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);

            // The owner is captured in the lambda, so the handler can switch states without
            // storing the owner in a field.
            _eventLifecycleManagerHelper.RegisterManagedEvent<QuitGameEvent>(gameEvent =>
                OnQuitGameEvent(owner, gameEvent));
            eventManager.TriggerEvent(new ChangeGameSpeedEvent(TimeSpeed.PAUSED));
            eventManager.TriggerEvent(new LockGameInputEvent());
        }

        public override void Update(GameStateManager owner, EventManager eventManager)
        {
        }

        public override void Exit(GameStateManager owner, EventManager eventManager)
        {
            _eventLifecycleManagerHelper.Destroy();
        }

        private void OnQuitGameEvent(GameStateManager owner, GameEvent gameEvent)
        {
            Time.timeScale = 1;
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            owner.ChangeState<ExitGameState>();
        }
    }
}
