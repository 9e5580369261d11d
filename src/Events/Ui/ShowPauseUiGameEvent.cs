/*
 * Fieldless UI game event; only its type carries meaning.
 */
namespace Ixmezo.Events.Ui
{
	public class ShowPauseUiGameEvent : GameEvent
	{
		public ShowPauseUiGameEvent() {}
	}
}
