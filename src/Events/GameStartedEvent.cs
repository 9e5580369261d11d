/*
 * Event with no data, marking that the game has started.
 */
namespace Ixmezo.Events
{
	public class GameStartedEvent : GameEvent
	{
		public GameStartedEvent()
		{
		}
	}
}
