/*
 * Empty UI game event; constructor takes nothing and sets nothing.
 */
namespace Ixmezo.Events.Ui
{
	public class HideUiGameEvent : GameEvent
	{
		public HideUiGameEvent() {	}
	}
}
