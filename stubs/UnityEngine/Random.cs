// Stand-in for UnityEngine.Random (Unity engine): deterministic xorshift128 generator with Unity's seeding; state round-trips.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        static uint x, y, z, w;

        /// <summary>
        /// The generator starts from seed 0, so every run gives the same sequence until InitState
        /// or state is set, unlike Unity, which seeds it with a random value at startup.
        /// </summary>
        static Random() { InitState(0); }

        internal static void Reset() { InitState(0); }

        public static void InitState(int seed)
        {
            x = (uint)seed;
            y = x * 1812433253u + 1u;
            z = y * 1812433253u + 1u;
            w = z * 1812433253u + 1u;
        }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed
        {
            get { return (int)x; }
            set { InitState(value); }
        }

        public static State state
        {
            get { return new State { s0 = (int)x, s1 = (int)y, s2 = (int)z, s3 = (int)w }; }
            set { x = (uint)value.s0; y = (uint)value.s1; z = (uint)value.s2; w = (uint)value.s3; }
        }

        static uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }

        // Uniform float in [0, 1] (both ends included, as Unity's).
        static float NextFloat() { return (NextUInt() & 0x7FFFFFu) * (1f / 8388607f); }

        public static float value { get { return NextFloat(); } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)(maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % span);
            }
            else
            {
                uint span = (uint)(minInclusive - maxExclusive);
                return (int)(minInclusive - NextUInt() % span);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = NextFloat() * Mathf.PI * 2f;
                float r = Mathf.Sqrt(NextFloat());
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float zz = NextFloat() * 2f - 1f;
                float angle = NextFloat() * Mathf.PI * 2f;
                float r = Mathf.Sqrt(1f - zz * zz);
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, zz);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                float r = (float)Math.Pow(NextFloat(), 1.0 / 3.0);
                return dir * r;
            }
        }

        public static Quaternion rotation
        {
            get
            {
                float u1 = NextFloat(), u2 = NextFloat(), u3 = NextFloat();
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(2f * Mathf.PI * u2), a * Mathf.Cos(2f * Mathf.PI * u2), b * Mathf.Sin(2f * Mathf.PI * u3), b * Mathf.Cos(2f * Mathf.PI * u3));
            }
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, NextFloat());
            float s = Mathf.Lerp(saturationMin, saturationMax, NextFloat());
            float v = Mathf.Lerp(valueMin, valueMax, NextFloat());
            Color result = Color.HSVToRGB(h, s, v, true);
            result.a = Mathf.Lerp(alphaMin, alphaMax, NextFloat());
            return result;
        }
    }
}
