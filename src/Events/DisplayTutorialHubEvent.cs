/*
 * Event with no data; UiResourceManager answers it by creating the tutorial hub screen.
 */
namespace Ixmezo.Events
{
	public class DisplayTutorialHubEvent : GameEvent
	{
		public DisplayTutorialHubEvent()
		{
		}
	}
}
