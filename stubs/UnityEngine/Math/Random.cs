// Stand-in for the Unity engine's Random (a seeded xorshift128 generator whose State can be saved and restored): written from what this game's scripts call, not the engine's source.
using System;

namespace UnityEngine {
    public static class Random {
        [Serializable]
        public struct State {
            uint s0, s1, s2, s3;

            internal State(int seed) {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }

            internal uint Next() {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        /// <summary>
        /// The generator starts from seed 0 here, so every run yields the same sequence until
        /// InitState is called, whereas Unity seeds it randomly at startup.
        /// </summary>
        static State s = new State(0);

        public static State state { get => s; set => s = value; }

        public static void InitState(int seed) => s = new State(seed);

        public static float value => (s.Next() & 0x7FFFFF) / (float)0x7FFFFF;

        public static float Range(float min, float max) => min + (max - min) * value;

        public static int Range(int min, int max) {
            if (min == max) return min;
            uint n = s.Next();
            return min < max ? (int)(min + n % (uint)((long)max - min)) : (int)(min - n % (uint)((long)min - max));
        }

        public static Vector2 insideUnitCircle {
            get {
                float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }

        public static Vector3 onUnitSphere {
            get {
                float z = Range(-1f, 1f), a = value * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
