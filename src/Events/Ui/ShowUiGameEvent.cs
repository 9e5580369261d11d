/*
 * Empty UI game event with an explicit parameterless constructor.
 */
namespace Ixmezo.Events.Ui
{
	public class ShowUiGameEvent : GameEvent
	{
		public ShowUiGameEvent() {	}
	}
}
