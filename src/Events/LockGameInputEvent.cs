/*
 * Empty game event; only its type conveys any meaning.
 */
namespace Ixmezo.Events
{
	public class LockGameInputEvent : GameEvent {}
}
