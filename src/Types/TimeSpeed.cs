namespace Ixmezo.Structures
{
    /// <summary>
    /// Game speed indices as GameManager.ChangeSpeed takes them; the time scale is the index
    /// squared, so 0 pauses.
    /// </summary>
    public static class TimeSpeed
    {
        public const int PAUSED = 0;
    }
}
