// Stand-in for Unity's UnityEngine.Random: a seeded System.Random; the int Range excludes its max, the float Range includes it.
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        static readonly System.Random generator = new System.Random(12345);

        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);

        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = generator.NextDouble() * 2.0 - 1.0, phi = generator.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
            }
        }
    }
}
