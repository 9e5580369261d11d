/*
 * Game event carrying one read-only take-off count, set at construction.
 */
namespace Ixmezo.Events
{
	public class LaunchSpaceshipEvent : GameEvent {
		public readonly int _takeOffCount;
		
		public LaunchSpaceshipEvent(int takeOffCount) {
			_takeOffCount = takeOffCount;
		}
	}
}
