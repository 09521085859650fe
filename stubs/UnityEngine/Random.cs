// Stand-in for UnityEngine.Random (Unity's random numbers): the members the game calls, plus InitState to seed it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        // Restarts the sequence from a seed, so a run can be repeated.
        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        // A number in 0..1, both ends included.
        public static float value
        {
            get { return generator.Next(0, 16777217) / 16777216f; }
        }

        // A number from min up to but not including max; min when they are equal, and one in (max, min] when max is the smaller.
        public static int Range(int min, int max)
        {
            if (max > min)
            {
                return generator.Next(min, max);
            }
            if (max < min)
            {
                return (int)(max + 1 + (long)(generator.NextDouble() * ((long)min - max)));
            }
            return min;
        }

        // A number from min to max, both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = generator.NextDouble() * 2.0 - 1.0;
                double angle = generator.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)), (float)z);
            }
        }
    }
}
