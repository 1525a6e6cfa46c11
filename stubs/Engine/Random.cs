// Part of the plain stand-in of the Unity engine.

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // Sets the seed, for runs that must repeat.
        internal static void InitState(int seed) { rng = new System.Random(seed); }

        // A float in min..max.
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)rng.NextDouble();
        }

        // An int from min up to but not including max; min when they are equal.
        public static int Range(int min, int max)
        {
            if (min < max) return rng.Next(min, max);
            if (min > max) return min - rng.Next(0, min - max);
            return min;
        }
    }
}
