/*
 * Idle state for a citizen: entering plays the idle animation and looks up the citizen's
 * transporter component, each frame does nothing, and leaving shows the citizen's renderer again.
 */
using Ixmezo.Citizens;
using Ixmezo.Managers;

namespace Ixmezo.States
{
    public class CitizenIdleState : State<CitizenComponent>
    {
        private TransporterComponent _transporterComponent;

        public override void Enter(CitizenComponent owner, EventManager eventManager)
        {
            owner.PlayIdleAnimation();
            _transporterComponent = owner.GetComponent<TransporterComponent>();
        }

        public override void Update(CitizenComponent owner, EventManager eventManager)
        {
        }
        
        public override void Exit(CitizenComponent owner, EventManager eventManager)
        {
            owner.ShowRenderer();
        }
    }
}
