/*
 * Fieldless UI game event; its type alone is the signal.
 */
namespace Ixmezo.Events.Ui
{
	public class HidePauseUiGameEvent : GameEvent
	{
		public HidePauseUiGameEvent() {}
	}
}
