// Stand-in for UnityEngine.Splines (Unity package): a spline is its list of knots; nearest-point queries treat it as the line through its knots (tangents are not modelled).
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public struct BezierKnot
    {
        /// <summary>
        /// Only the position is kept; Unity's BezierKnot also carries TangentIn, TangentOut and
        /// Rotation.
        /// </summary>
        public float3 Position;

        public BezierKnot(float3 position)
        {
            Position = position;
        }
    }

    public interface ISpline
    {
        bool Closed { get; }
        int Count { get; }
        BezierKnot this[int index] { get; }
    }

    [Serializable]
    public class Spline : ISpline
    {
        [SerializeField] private List<BezierKnot> m_Knots = new List<BezierKnot>();
        [SerializeField] private bool m_Closed;

        public bool Closed
        {
            get { return m_Closed; }
            set { m_Closed = value; }
        }

        public int Count => m_Knots.Count;

        public BezierKnot this[int index] => m_Knots[index];

        public void Add(BezierKnot knot) => m_Knots.Add(knot);
    }

    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] private Spline m_Spline = new Spline();

        public Spline Spline
        {
            get { return m_Spline; }
            set { m_Spline = value; }
        }
    }

    public static class SplineUtility
    {
        /// <summary>The point of the spline nearest to point, and its position t (0..1) along the spline; returns the distance.</summary>
        public static float GetNearestPoint<T>(T spline, float3 point, out float3 nearest, out float t, int resolution = 4, int iterations = 2) where T : ISpline
        {
            // The resolution and iterations arguments are never read in this stub, whereas Unity
            // uses them to refine its sampled search along the curve.
            nearest = point;
            t = 0f;
            int count = spline.Count;
            if (count == 0) return float.PositiveInfinity;
            if (count == 1)
            {
                nearest = spline[0].Position;
                return math.distance(point, nearest);
            }

            int segments = spline.Closed ? count : count - 1;
            float best = float.PositiveInfinity;
            for (int i = 0; i < segments; i++)
            {
                float3 a = spline[i].Position;
                float3 b = spline[(i + 1) % count].Position;
                float3 ab = b - a;
                float lengthSq = math.lengthsq(ab);
                float u = lengthSq > 0f ? math.clamp(math.dot(point - a, ab) / lengthSq, 0f, 1f) : 0f;
                float3 candidate = a + ab * u;
                float distance = math.distance(point, candidate);
                if (distance < best)
                {
                    best = distance;
                    nearest = candidate;
                    t = (i + u) / segments;
                }
            }
            return best;
        }
    }
}
