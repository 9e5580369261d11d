/*
 * Fieldless UI game event; its type alone carries the request.
 */
namespace Ixmezo.Events.Ui
{
	public class DisplayOptionsMenuEvent : GameEvent {}
}
