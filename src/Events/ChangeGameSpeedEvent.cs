/*
 * Event requesting a game speed change, given as a read-only index.
 */
namespace Ixmezo.Events
{
	public class ChangeGameSpeedEvent : GameEvent
	{
		public readonly int _gameSpeedIndex;

		public ChangeGameSpeedEvent(int gameSpeedIndex)
		{
			_gameSpeedIndex = gameSpeedIndex;
		}
	}
}
