// Stand-in for UnityEngine.Random: a seedable shared random generator (System.Random) with the ranges the game draws.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _generator = new System.Random();

        public static void InitState(int seed) => _generator = new System.Random(seed);

        /// <summary>An int in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive > minInclusive ? _generator.Next(minInclusive, maxExclusive) : minInclusive;

        /// <summary>A float between min and max.</summary>
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (maxInclusive - minInclusive) * (float) _generator.NextDouble();
    }
}
