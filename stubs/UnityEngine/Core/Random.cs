// Stand-in for the Unity engine's Random: a seeded xorshift128 generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal uint s0, s1, s2, s3;
        }

        static State s_State = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            var s = new State { s0 = (uint)seed };
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
            return s;
        }

        public static State state
        {
            get => s_State;
            set => s_State = value;
        }

        public static void InitState(int seed) => s_State = Seeded(seed);

        static uint NextUInt()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        // In [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        // In [min, max], both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // In [min, max), max excluded (min when they are equal).
        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            if (min > max)
                return max + 1 + (int)(NextUInt() % (uint)(min - max));
            return min + (int)(NextUInt() % (uint)(max - min));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        /// <summary>
        /// This is private in this stub. Unity offers the same kind of point through the public
        /// property onUnitSphere.
        /// </summary>
        static Vector3 OnUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere => OnUnitSphere * Mathf.Pow(value, 1f / 3f);
    }
}
