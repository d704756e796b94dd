// Stand-in for UnityEngine.Random: a seeded generator.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed) => _random = new System.Random(seed);

        /// <summary>Float in [min, max].</summary>
        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);

        /// <summary>Int in [min, max), or min when max is not above min.</summary>
        public static int Range(int min, int max) => max <= min ? min : _random.Next(min, max);

        public static float value => (float)_random.NextDouble();
    }
}
