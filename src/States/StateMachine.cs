/*
 * Keeps one registered instance per state type and tracks the active one. ChangeState exits the
 * current state and enters the requested instance. It skips Exit on the first change and does
 * nothing when the requested type is already current.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Managers;

namespace Ixmezo.States
{
    public class StateMachine<TYPE_OWNER>
    {
        private State<TYPE_OWNER> _currentState;
        private readonly Dictionary<Type, State<TYPE_OWNER>> _states = new Dictionary<Type, State<TYPE_OWNER>>();
        private EventManager _eventManager;

        public StateMachine()
        {

        }

        public StateMachine(EventManager eventManager)
        {
            // With the parameterless constructor this stays null, and states receive null as their
            // event manager.
            _eventManager = eventManager;
        }

        public void RegisterState<TYPE_STATE>(TYPE_STATE state) where TYPE_STATE : State<TYPE_OWNER>
        {
            // Dictionary.Add throws if the same state type is registered twice.
            _states.Add(typeof(TYPE_STATE), state);
        }

        public void Update(TYPE_OWNER owner)
        {
            // ChangeState must have been called once before this, since there is no current state
            // until then.
            _currentState.Update(owner, _eventManager);
        }

        public bool IsCurrentState<TYPE_STATE>()
        {
            return typeof(TYPE_STATE) == _currentState.GetType();
        }

        public void ChangeState<TYPE_STATE>(TYPE_OWNER owner) where TYPE_STATE : State<TYPE_OWNER>
        {
            if (_currentState == null || !IsCurrentState<TYPE_STATE>())
            {
                if (_currentState != null)
                {
                    _currentState.Exit(owner, _eventManager);
                }

                // The requested type must have been registered, or this lookup throws.
                _currentState = _states[typeof(TYPE_STATE)];
                _currentState.Enter(owner, _eventManager);
            }
        }
    }
}
