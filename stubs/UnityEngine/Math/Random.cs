// Part of the stand-in for the Unity engine: Random, a seeded xorshift128 generator as Unity's.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint x, y, z, w;
        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            x = (uint)seed;
            y = x * 1812433253u + 1u;
            z = y * 1812433253u + 1u;
            w = z * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x007FFFFFu) * (1f / 8388607f);
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(Next() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float zz = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(Math.Max(0f, 1f - zz * zz));
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), zz);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
