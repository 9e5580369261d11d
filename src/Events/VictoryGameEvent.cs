/*
 * Empty game event with an explicit parameterless constructor.
 */
namespace Ixmezo.Events
{
	public class VictoryGameEvent : GameEvent
	{
		public VictoryGameEvent() { }
	}
}
