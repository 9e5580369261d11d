/*
 * Holds the game paused with the pause menu open. Enter registers handlers for resume, load and
 * quit. It then shows the pause menu, pauses game speed, locks input and hides the UI. Exit shows
 * the UI again and destroys the handlers. Resuming restores speed and input and returns to
 * IngameState. Loading and quitting both reset the time scale, unlock input and go to
 * ExitGameState, which chooses between EnterGameState and the menu based on the pending save data.
 */
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.Structures;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ixmezo.States
{
    public class PausedGameState : State<GameStateManager>
    {
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private EventManager _eventManager;

        public override void Enter(GameStateManager owner, EventManager eventManager)
        {
            _eventManager = eventManager;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<ResumeGameEvent>(gameEvent =>
                OnResumeGameEvent(gameEvent, owner));
            _eventLifecycleManagerHelper.RegisterManagedEvent<LoadGameEvent>(gameEvent =>
                OnLoadGameEvent(owner, gameEvent));
            _eventLifecycleManagerHelper.RegisterManagedEvent<QuitGameEvent>(gameEvent =>
                OnQuitGameEvent(owner, gameEvent));

            eventManager.TriggerEvent(new DisplayPauseMenuEvent());
            eventManager.TriggerEvent(new ChangeGameSpeedEvent(TimeSpeed.PAUSED));
            eventManager.TriggerEvent(new LockGameInputEvent());
            eventManager.TriggerEvent(new HideUiGameEvent());
        }

        public override void Update(GameStateManager owner, EventManager eventManager)
        {
            // Escape or F10 resumes only while the owner's UI layer index is zero or below. With a
            // higher index the keys are ignored here. The resume is raised as an event, so it runs
            // through OnResumeGameEvent.
            if (owner.GetUiLayerIndex() <= 0 && (   Keyboard.current[Key.Escape].wasReleasedThisFrame ||
                                                    Keyboard.current[Key.F10].wasReleasedThisFrame))
            {
                eventManager.TriggerEvent(new ResumeGameEvent());
            }
        }

        public override void Exit(GameStateManager owner, EventManager eventManager)
        {
            eventManager.TriggerEvent(new ShowUiGameEvent());

            _eventLifecycleManagerHelper.Destroy();
        }

        private void OnResumeGameEvent(GameEvent gameEvent, GameStateManager owner)
        {
            _eventManager.TriggerEvent(new RestoreGameSpeedEvent());
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            owner.ChangeState<IngameState>();
        }

        private void OnLoadGameEvent(GameStateManager owner, GameEvent gameEvent)
        {
            // The time scale is set directly to 1 before leaving, rather than through
            // RestoreGameSpeedEvent as the resume path does.
            Time.timeScale = 1;
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            owner.ChangeState<ExitGameState>();
        }

        private void OnQuitGameEvent(GameStateManager owner, GameEvent gameEvent)
        {
            Time.timeScale = 1;
            _eventManager.TriggerEvent(new UnlockGameInputEvent());
            owner.ChangeState<ExitGameState>();
        }
    }
}
