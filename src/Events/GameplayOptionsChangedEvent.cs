/*
 * A data-free game event whose type alone is the signal.
 */
namespace Ixmezo.Events
{
	public class GameplayOptionsChangedEvent : GameEvent {}
}
