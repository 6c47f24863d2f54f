// Stand-in for the Unity engine's Random (this machine has no Unity): the members the project calls, with Unity's semantics.
using System;

namespace UnityEngine
{
    public static class Random
    {
        // Fixed default seed so that runs repeat.
        private const int DefaultSeed = 12345;
        private static System.Random s_Rng = new System.Random(DefaultSeed);

        internal static void Reset() => InitState(DefaultSeed);

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        // Uniform in [0, 1], both ends inclusive.
        public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return s_Rng.Next(minInclusive, maxExclusive);
            if (minInclusive > maxExclusive) return (int)(minInclusive - s_Rng.NextInt64(0, (long)minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float r = MathF.Sqrt(value);
                return new Vector2(r * MathF.Cos(angle), r * MathF.Sin(angle));
            }
        }
    }
}
