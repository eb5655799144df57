// Stand-in for the Unity engine: seedable pseudo-random numbers (xorshift128, shared and locked).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly object gate = new object();
        static uint s0, s1, s2, s3;

        // Seeded differently at each start, as the engine is.
        static Random()
        {
            InitState(Guid.NewGuid().GetHashCode());
        }

        // Restarts the sequence; the same seed gives the same numbers.
        public static void InitState(int seed)
        {
            lock (gate)
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        static uint Next()
        {
            lock (gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        // In [0, 1], both ends included.
        public static float value
        {
            get { return (Next() & 0x7FFFFFu) * (1f / 8388607f); }
        }

        // In [min, max], both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // In [min, max) when min < max; in (max, min] when max < min; min when equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - (long)(Next() % (ulong)((long)minInclusive - maxExclusive)));
            }
            return minInclusive;
        }

        // Uniform over the disc of radius 1.
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, Mathf.PI * 2f);
                float radius = Mathf.Sqrt(value);
                return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
            }
        }
    }
}
