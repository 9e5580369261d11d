/*
 * Freezes play after a victory and offers to continue or quit. Enter registers resume and quit
 * handlers through a lifecycle helper, pauses game speed and locks input. Exit destroys the
 * helper. Resuming restores speed and input and returns to IngameState. Quitting sets the time
 * scale to 1, unlocks input and goes to ExitGameState.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Structures;
using UnityEngine;

namespace Ixmezo.States
{
    public class VictoryGameState : State<GameStateManager>
    {
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private EventManager _eventManager;

        public override void Enter(GameStateManager owner, EventManager eventManager)
        {
            _eventManager = eventManager;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            // This is the same resume path as PausedGameState, so continuing after a victory goes
            // straight back into normal play.
            _eventLifecycleManagerHelper.RegisterManagedEvent<ResumeGameEvent>(
                gameEvent => OnResumeGameEvent(gameEvent, owner));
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

        private void OnResumeGameEvent(GameEvent gameEvent, GameStateManager owner)
        {
            _eventManager.TriggerEvent(new RestoreGameSpeedEvent());
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            owner.ChangeState<IngameState>();
        }

        private void OnQuitGameEvent(GameStateManager owner, GameEvent gameEvent)
        {
            Time.timeScale = 1;
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            owner.ChangeState<ExitGameState>();
        }
    }
}
