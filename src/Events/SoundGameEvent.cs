/*
 * Game event naming one sound cue from a nested enum, stored read-only.
 */
namespace Ixmezo.Events {
	public class SoundGameEvent : GameEvent {
		/// <summary>
		/// Members have explicit values in steps of ten, from 10 to 90.
		/// </summary>
		public enum SoundType {
			BUTTON_VALIDATED = 10,
			BUTTON_HOVERED = 20,
			BUILDING_SELECTED = 30,
			BUILDING_PLACEMENT = 40,
			BUILDING_DESTROYED = 50,
			BUILD_FORBIDDEN = 60,
			MILESTONE_ACHIEVED = 70,
			POP_UP_SHOWN = 80,
			BUILDING_UPGRADED = 90,
		}
		
		public readonly SoundType _soundType;

		public SoundGameEvent(SoundType soundType) {
			_soundType = soundType;
		}
	}
}
