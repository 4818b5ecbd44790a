// Stand-in for Unity's Random: repeatable pseudo-random numbers from a fixed seed (re-seeded on Host reset).
namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 12345;
        static System.Random rng = new System.Random(DefaultSeed);

        static Random()
        {
            Host.OnReset += () => InitState(DefaultSeed);
        }

        static void InitState(int seed) { rng = new System.Random(seed); }

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        /// <summary>Integer in [minInclusive, maxExclusive); returns min when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;

        /// <summary>Float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;
    }
}
