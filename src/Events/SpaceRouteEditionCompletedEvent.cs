/*
 * Game event without fields; its type alone carries meaning.
 */
namespace Ixmezo.Events {
	public class SpaceRouteEditionCompletedEvent : GameEvent {
		public SpaceRouteEditionCompletedEvent() { }
	}
}
