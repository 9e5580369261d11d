/*
 * Leaves the current session. If save data is pending, Enter goes straight to EnterGameState.
 * Otherwise the state lingers until its first Update, which switches to MainMenuState. Whichever
 * state follows, Exit fades the screen and all audio channels.
 */
using Ixmezo.Events;
using Ixmezo.Managers;

namespace Ixmezo.States
{
    public class ExitGameState : State<GameStateManager>
    {
        private AudioManager _audioManager;

        public ExitGameState(AudioManager audioManager)
        {
            _audioManager = audioManager;
        }

        public override void Enter(GameStateManager owner, EventManager eventManager)
        {
            if (owner.GetPendingSaveData() != null)
            {
                owner.ChangeState<EnterGameState>();
            }
        }

        public override void Update(GameStateManager owner, EventManager eventManager)
        {
            owner.ChangeState<MainMenuState>();
        }

        public override void Exit(GameStateManager owner, EventManager eventManager)
        {
            eventManager.TriggerEvent(new FadeScreenEvent(0f, 1f));
            _audioManager.FadeAllChannel();
        }
    }
}
