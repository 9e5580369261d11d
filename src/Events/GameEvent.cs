namespace Ixmezo.Events
{
    /// <summary>
    ///   Base event class. All other event know to the system should be derivate from this class.
    /// </summary>
    public class GameEvent { }
}
