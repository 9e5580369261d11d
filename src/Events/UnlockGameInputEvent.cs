/*
 * Empty game event; its type alone conveys the signal.
 */
namespace Ixmezo.Events
{
	public class UnlockGameInputEvent : GameEvent {}
}
