/*
 * Represents normal play and turns game events into state changes. Enter registers handlers for
 * victory, pause and demo-completed events through a fresh lifecycle helper. Exit destroys that
 * helper, so none of the handlers fire in other states. Update raises a pause event when F10 is
 * released.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine.InputSystem;

namespace Ixmezo.States
{
    public class IngameState : State<GameStateManager>
    {
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        public override void Enter(GameStateManager owner, EventManager eventManager)
        {
            // A new helper is created on each Enter because Exit destroys the previous one.
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<VictoryGameEvent>(
                gameEvent => OnVictoryGameEvent(gameEvent, owner));
            _eventLifecycleManagerHelper.RegisterManagedEvent<PauseGameEvent>(
                gameEvent => OnPauseGameEvent(gameEvent, owner));
            _eventLifecycleManagerHelper.RegisterManagedEvent<DemoCompletedEvent>(
                gameEvent => OnDemoCompletedGameEvent(gameEvent, owner));
        }

        public override void Update(GameStateManager owner, EventManager eventManager)
        {
            if (Keyboard.current[Key.F10].wasReleasedThisFrame)
            {
                // The key goes through the event system instead of changing state directly. It
                // therefore ends in the same OnPauseGameEvent handler as any other PauseGameEvent.
                eventManager.TriggerEvent(new PauseGameEvent());
            }
        }

        private void OnPauseGameEvent(GameEvent gameEvent, GameStateManager owner)
        {
            owner.ChangeState<PausedGameState>();
        }

        public override void Exit(GameStateManager owner, EventManager eventManager)
        {
            _eventLifecycleManagerHelper.Destroy();
        }

        private void OnVictoryGameEvent(GameEvent gameEvent, GameStateManager owner)
        {
            owner.ChangeState<VictoryGameState>();
        }

        private void OnDemoCompletedGameEvent(GameEvent gameEvent, GameStateManager owner)
        {
            owner.ChangeState<DemoCompletedGameState>();
        }
    }
}
