/*
 * Game event wrapping one SaveData instance in a public mutable field.
 */
namespace Ixmezo.Events
{
	public class LoadGameEvent : GameEvent {

		public SaveData _saveData;

		public LoadGameEvent(SaveData saveData) {
			_saveData = saveData;
		}
	}
}
