/*
 * Fieldless game event; its type is the whole message.
 */
namespace Ixmezo.Events
{
	public class PauseGameEvent : GameEvent {}
}
