/*
 * Empty game event; its constructor takes nothing and sets nothing.
 */
namespace Ixmezo.Events
{
  public class ResumeGameEvent : GameEvent
  {
    public ResumeGameEvent() { }
  }
}
