/*
 * Game event carrying only a read-only reference to one Planet.
 */
namespace Ixmezo.Events {
	public class NewSatisfiedServiceNeedEvent : GameEvent {
		public readonly Planet _planet;

		public NewSatisfiedServiceNeedEvent(Planet planet) {
			_planet = planet;
		}
	}
}
