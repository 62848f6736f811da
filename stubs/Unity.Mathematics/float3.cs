// Stand-in for Unity.Mathematics (Unity package): the float3 vector and the math functions the game uses, with real arithmetic.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => b * a;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);

        public bool Equals(float3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is float3 other && Equals(other);
        /// <summary>
        /// Hashes with HashCode.Combine, whose results change from one process to the next;
        /// Unity.Mathematics hashes through math.hash and gives the same value on every run. Equal
        /// vectors still hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => "float3(" + x + "f, " + y + "f, " + z + "f)";
    }

    public static class math
    {
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => (float)Math.Sqrt(lengthsq(v));
        public static float distancesq(float3 a, float3 b) => lengthsq(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
        public static float clamp(float x, float a, float b) => Math.Max(a, Math.Min(b, x));
    }
}
