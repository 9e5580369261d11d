/*
 * Game event carrying only a lifecycle stage value; its ToString is exactly that value's own
 * ToString.
 */
using Ixmezo.Types;

namespace Ixmezo.Events {
	public class PopulationDecreaseEvent : GameEvent {
		public EventLifecycleType _eventLifecycleType;

		public PopulationDecreaseEvent(EventLifecycleType eventLifecycleType) {
			this._eventLifecycleType = eventLifecycleType;
		}

		public override string ToString() {
			return _eventLifecycleType.ToString();
		}
	}
}
