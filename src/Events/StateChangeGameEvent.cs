/*
 * Game event carrying a System.Type for the new state; ToString prints that type's full name.
 */
using System;

namespace Ixmezo.Events
{
	public class StateChangeGameEvent : GameEvent {

		public Type _newStateType;

		public StateChangeGameEvent(Type newStateType) {
			this._newStateType = newStateType;
		}

		public override string ToString() {
			return _newStateType.ToString();
		}
	}
}
