// Stand-in for Unity's Random (Unity is not available here). Own xorshift128 generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s = Seeded(Environment.TickCount ^ Guid.NewGuid().GetHashCode());

        static State Seeded(int seed)
        {
            State n;
            n.s0 = (uint)seed;
            n.s1 = n.s0 * 1812433253u + 1u;
            n.s2 = n.s1 * 1812433253u + 1u;
            n.s3 = n.s2 * 1812433253u + 1u;
            if ((n.s0 | n.s1 | n.s2 | n.s3) == 0) n.s3 = 1;
            return n;
        }

        static uint Next()
        {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
            s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
            return s.s3;
        }

        public static State state { get => s; set => s = value; }
        public static void InitState(int seed) => s = Seeded(seed);

        // [0, 1] inclusive.
        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        // [min, max] inclusive (either order).
        public static float Range(float min, float max) => min + (max - min) * value;

        // [min, max) exclusive; min when equal; (max, min] when reversed. Never throws.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return (int)(min + Next() % (uint)((long)max - min));
            return (int)(min - Next() % (uint)((long)min - max));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
