/*
 * Game event carrying one public boolean flag set by its constructor.
 */
namespace Ixmezo.Events
{
	public class LoadingIconDisplayEvent : GameEvent {
		public bool _doesDisplayScreen;
		public LoadingIconDisplayEvent(bool doesDisplayScreen) {
			_doesDisplayScreen = doesDisplayScreen;
		}
	}
}
