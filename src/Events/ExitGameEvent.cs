/*
 * Event with no data, used as a signal to exit the game.
 */
using Ixmezo.Ui;

namespace Ixmezo.Events
{
	public class ExitGameEvent : GameEvent
	{
		public ExitGameEvent()
		{
		}
	}
}
