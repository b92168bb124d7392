// Stand-in for UnityEngine's Random (engine maths), written for this game's callers.
namespace UnityEngine
{
    // One shared generator; InitState reseeds it so runs can be repeated.
    public static class Random
    {
        private static System.Random s_Rng = new System.Random();

        public static void InitState(int seed)
        {
            s_Rng = new System.Random(seed);
        }

        // 0..1, both ends included.
        public static float value
        {
            get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); }
        }

        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // min..max-1; returns min when the range is empty, and a value in (max, min] when max < min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
                return minInclusive;
            if (minInclusive < maxExclusive)
                return s_Rng.Next(minInclusive, maxExclusive);
            return minInclusive - s_Rng.Next(0, minInclusive - maxExclusive);
        }
    }
}
