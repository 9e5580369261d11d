/*
 * Game event carrying whether photo mode is enabled as one read-only flag.
 */
namespace Ixmezo.Events
{
	public class PhotoModeToggleEvent : GameEvent {
		public readonly bool _isPhotoModeEnabled;

		public PhotoModeToggleEvent(bool isPhotoModeEnabled) {
			_isPhotoModeEnabled = isPhotoModeEnabled;
		}
	}
}
