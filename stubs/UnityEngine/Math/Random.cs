// Part of the stand-in for the Unity engine: Random, on .NET's generator (nothing seeds it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static float value => (float)generator.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        // The scripts draw an index below a count; an empty range (max <= min) gives min.
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;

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
