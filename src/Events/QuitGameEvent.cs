/*
 * Empty game event with an explicit parameterless constructor and no fields.
 */
namespace Ixmezo.Events
{
  public class QuitGameEvent : GameEvent
  {
    public QuitGameEvent() { }
  }
}
