/*
 * Empty UI game event; only its type is meaningful.
 */
namespace Ixmezo.Events.Ui
{
	public class DisplayFeedbackScreenEvent : GameEvent {}
}
