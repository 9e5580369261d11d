// Stand-in for UnityEngine.Time (Unity's engine core): advanced by the frame driver, one Step a frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float realDelta)
        {
            unscaledDeltaTime = realDelta;
            // Unlike Unity, deltaTime is not capped at maximumDeltaTime, and realtimeSinceStartup
            // below follows these steps rather than the real clock.
            deltaTime = realDelta * timeScale;
            time += deltaTime;
            unscaledTime += realDelta;
            realtimeSinceStartup += realDelta;
            frameCount++;
        }

        internal static void Reset()
        {
            time = unscaledTime = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
