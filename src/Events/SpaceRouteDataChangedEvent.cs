/*
 * Fieldless game event with an explicit empty constructor.
 */
namespace Ixmezo.Events {
	public class SpaceRouteDataChangedEvent : GameEvent {
		public SpaceRouteDataChangedEvent() { }
	}
}
