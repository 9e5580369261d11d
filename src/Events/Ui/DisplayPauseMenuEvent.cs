/*
 * Empty UI game event with no fields or constructor.
 */
namespace Ixmezo.Events.Ui
{
	public class DisplayPauseMenuEvent : GameEvent {}
}
