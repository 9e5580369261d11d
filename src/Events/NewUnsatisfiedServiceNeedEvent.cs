/*
 * Game event holding one read-only Planet reference and nothing else.
 */
namespace Ixmezo.Events {
	public class NewUnsatisfiedServiceNeedEvent : GameEvent {
		public readonly Planet _planet;

		public NewUnsatisfiedServiceNeedEvent(Planet planet) {
			_planet = planet;
		}
	}
}
