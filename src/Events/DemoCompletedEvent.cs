/*
 * Event with no data; UiResourceManager answers it by opening the demo-completed screen.
 */
namespace Ixmezo.Events
{
    public class DemoCompletedEvent : GameEvent
    {
    }
}
