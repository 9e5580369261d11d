/*
 * Game event carrying one read-only tutorial key string.
 */
namespace Ixmezo.Events
{
	public class TriggerTutorialGameEvent : GameEvent {
		public readonly string _tutorialKey;

		public TriggerTutorialGameEvent(string tutorialKey) {
			this._tutorialKey = tutorialKey;
		}
	}
}
