/*
 * Data-free game event; only its type is meaningful to handlers.
 */
namespace Ixmezo.Events
{
	public class RestoreGameSpeedEvent : GameEvent {}
}
