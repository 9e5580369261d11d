/*
 * Defines the three callbacks a StateMachine invokes: Enter on switching in, Update on each tick,
 * and Exit on switching out.
 */
using Ixmezo.Managers;

namespace Ixmezo.States
{
    public abstract class State<TYPE_OWNER>
    {
        public abstract void Enter(TYPE_OWNER owner, EventManager eventManager);

        public abstract void Update(TYPE_OWNER owner, EventManager eventManager);

        public abstract void Exit(TYPE_OWNER owner, EventManager eventManager);
    }
}
