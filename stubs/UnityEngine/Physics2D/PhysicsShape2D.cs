// Stand-in helper for Unity's 2D physics (no Unity counterpart): a collider's shape in world space and the overlap, distance and ray tests on it; internal to the stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A circle, a set of solid polygons (even-odd across paths) or an edge chain with a radius.</summary>
    internal sealed class PhysicsShape2D
    {
        public enum ShapeKind
        {
            Circle,
            Polygon,
            Edge
        }

        public ShapeKind Kind;
        public Vector2 Center;
        public float Radius;
        public readonly List<Vector2[]> Paths = new List<Vector2[]>();
        public Vector2 Min;
        public Vector2 Max;

        public static PhysicsShape2D Circle(Vector2 center, float radius)
        {
            PhysicsShape2D shape = new PhysicsShape2D { Kind = ShapeKind.Circle, Center = center, Radius = Mathf.Abs(radius) };
            shape.UpdateBounds();
            return shape;
        }

        public static PhysicsShape2D Polygon(List<Vector2[]> paths)
        {
            PhysicsShape2D shape = new PhysicsShape2D { Kind = ShapeKind.Polygon };
            shape.Paths.AddRange(paths);
            shape.UpdateBounds();
            return shape;
        }

        public static PhysicsShape2D Edge(Vector2[] points, float radius)
        {
            PhysicsShape2D shape = new PhysicsShape2D { Kind = ShapeKind.Edge, Radius = Mathf.Abs(radius) };
            shape.Paths.Add(points);
            shape.UpdateBounds();
            return shape;
        }

        public bool IsEmpty => Kind != ShapeKind.Circle && TotalPoints() == 0;

        public PhysicsShape2D Translated(Vector2 delta)
        {
            PhysicsShape2D copy = new PhysicsShape2D { Kind = Kind, Center = Center + delta, Radius = Radius };
            foreach (Vector2[] path in Paths)
            {
                Vector2[] moved = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++)
                {
                    moved[i] = path[i] + delta;
                }
                copy.Paths.Add(moved);
            }
            copy.UpdateBounds();
            return copy;
        }

        private int TotalPoints()
        {
            int count = 0;
            foreach (Vector2[] path in Paths)
            {
                count += path.Length;
            }
            return count;
        }

        private void UpdateBounds()
        {
            if (Kind == ShapeKind.Circle)
            {
                Min = Center - new Vector2(Radius, Radius);
                Max = Center + new Vector2(Radius, Radius);
                return;
            }
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            foreach (Vector2[] path in Paths)
            {
                foreach (Vector2 p in path)
                {
                    if (p.x < minX) minX = p.x;
                    if (p.y < minY) minY = p.y;
                    if (p.x > maxX) maxX = p.x;
                    if (p.y > maxY) maxY = p.y;
                }
            }
            if (float.IsPositiveInfinity(minX))
            {
                Min = Max = Center;
                return;
            }
            float pad = Kind == ShapeKind.Edge ? Radius : 0f;
            Min = new Vector2(minX - pad, minY - pad);
            Max = new Vector2(maxX + pad, maxY + pad);
        }

        public bool BoundsOverlap(PhysicsShape2D other)
        {
            return Min.x <= other.Max.x && Max.x >= other.Min.x && Min.y <= other.Max.y && Max.y >= other.Min.y;
        }

        // ---- point tests ----

        public bool ContainsPoint(Vector2 point)
        {
            switch (Kind)
            {
                case ShapeKind.Circle:
                    return (point - Center).sqrMagnitude <= Radius * Radius;
                case ShapeKind.Polygon:
                    return InsidePolygon(point);
                default:
                    return Radius > 0f && DistanceToSegments(point, false) <= Radius;
            }
        }

        private bool InsidePolygon(Vector2 point)
        {
            if (point.x < Min.x || point.x > Max.x || point.y < Min.y || point.y > Max.y)
            {
                return false;
            }
            bool inside = false;
            foreach (Vector2[] path in Paths)
            {
                int n = path.Length;
                for (int i = 0, j = n - 1; i < n; j = i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[j];
                    if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        /// <summary>Distance from a point to the outline (polygon edges, closed) or chain (edge).</summary>
        private float DistanceToSegments(Vector2 point, bool closed)
        {
            return (ClosestOnSegments(point, closed) - point).magnitude;
        }

        private Vector2 ClosestOnSegments(Vector2 point, bool closed)
        {
            float best = float.PositiveInfinity;
            Vector2 bestPoint = point;
            foreach (Vector2[] path in Paths)
            {
                int n = path.Length;
                if (n == 1)
                {
                    float d = (path[0] - point).sqrMagnitude;
                    if (d < best) { best = d; bestPoint = path[0]; }
                    continue;
                }
                int segments = closed ? n : n - 1;
                for (int i = 0; i < segments; i++)
                {
                    Vector2 c = ClosestOnSegment(point, path[i], path[(i + 1) % n]);
                    float d = (c - point).sqrMagnitude;
                    if (d < best) { best = d; bestPoint = c; }
                }
            }
            return bestPoint;
        }

        private static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSq = ab.sqrMagnitude;
            if (lengthSq <= 0f)
            {
                return a;
            }
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSq);
            return a + ab * t;
        }

        /// <summary>The point itself when inside a closed shape, else the nearest point on the shape.</summary>
        public Vector2 ClosestPoint(Vector2 point)
        {
            switch (Kind)
            {
                case ShapeKind.Circle:
                {
                    Vector2 offset = point - Center;
                    if (offset.sqrMagnitude <= Radius * Radius) return point;
                    return Center + offset.normalized * Radius;
                }
                case ShapeKind.Polygon:
                    if (InsidePolygon(point)) return point;
                    return ClosestOnSegments(point, true);
                default:
                {
                    Vector2 onChain = ClosestOnSegments(point, false);
                    Vector2 offset = point - onChain;
                    if (offset.magnitude <= Radius) return point;
                    return onChain + offset.normalized * Radius;
                }
            }
        }

        // ---- shape against shape ----

        public bool Overlaps(PhysicsShape2D other)
        {
            if (IsEmpty || other.IsEmpty || !BoundsOverlap(other))
            {
                return false;
            }
            if (Kind == ShapeKind.Circle)
            {
                return other.OverlapsCircle(Center, Radius);
            }
            if (other.Kind == ShapeKind.Circle)
            {
                return OverlapsCircle(other.Center, other.Radius);
            }
            // Polygon/edge against polygon/edge: crossing segments, or one inside the other.
            float radius = (Kind == ShapeKind.Edge ? Radius : 0f) + (other.Kind == ShapeKind.Edge ? other.Radius : 0f);
            if (SegmentsTouch(other, radius))
            {
                return true;
            }
            if (other.Kind == ShapeKind.Polygon && AnyPointInside(this, other))
            {
                return true;
            }
            if (Kind == ShapeKind.Polygon && AnyPointInside(other, this))
            {
                return true;
            }
            return false;
        }

        public bool OverlapsCircle(Vector2 center, float radius)
        {
            switch (Kind)
            {
                case ShapeKind.Circle:
                {
                    float r = Radius + radius;
                    return (center - Center).sqrMagnitude <= r * r;
                }
                case ShapeKind.Polygon:
                    if (center.x < Min.x - radius || center.x > Max.x + radius || center.y < Min.y - radius || center.y > Max.y + radius) return false;
                    return InsidePolygon(center) || DistanceToSegments(center, true) <= radius;
                default:
                    if (center.x < Min.x - radius || center.x > Max.x + radius || center.y < Min.y - radius || center.y > Max.y + radius) return false;
                    return DistanceToSegments(center, false) <= radius + Radius;
            }
        }

        private static bool AnyPointInside(PhysicsShape2D points, PhysicsShape2D polygon)
        {
            foreach (Vector2[] path in points.Paths)
            {
                if (path.Length > 0 && polygon.InsidePolygon(path[0]))
                {
                    return true;
                }
            }
            return false;
        }

        private bool SegmentsTouch(PhysicsShape2D other, float radius)
        {
            bool closedA = Kind == ShapeKind.Polygon;
            bool closedB = other.Kind == ShapeKind.Polygon;
            foreach (Vector2[] pathA in Paths)
            {
                int na = pathA.Length;
                int segA = closedA ? na : na - 1;
                for (int i = 0; i < segA; i++)
                {
                    Vector2 a1 = pathA[i];
                    Vector2 a2 = pathA[(i + 1) % na];
                    float sMinX = Mathf.Min(a1.x, a2.x) - radius, sMaxX = Mathf.Max(a1.x, a2.x) + radius;
                    float sMinY = Mathf.Min(a1.y, a2.y) - radius, sMaxY = Mathf.Max(a1.y, a2.y) + radius;
                    if (sMaxX < other.Min.x || sMinX > other.Max.x || sMaxY < other.Min.y || sMinY > other.Max.y) continue;
                    foreach (Vector2[] pathB in other.Paths)
                    {
                        int nb = pathB.Length;
                        int segB = closedB ? nb : nb - 1;
                        for (int j = 0; j < segB; j++)
                        {
                            Vector2 b1 = pathB[j];
                            Vector2 b2 = pathB[(j + 1) % nb];
                            if (SegmentDistance(a1, a2, b1, b2) <= radius)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private static float SegmentDistance(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            if (SegmentsIntersect(a1, a2, b1, b2))
            {
                return 0f;
            }
            float d1 = (ClosestOnSegment(a1, b1, b2) - a1).magnitude;
            float d2 = (ClosestOnSegment(a2, b1, b2) - a2).magnitude;
            float d3 = (ClosestOnSegment(b1, a1, a2) - b1).magnitude;
            float d4 = (ClosestOnSegment(b2, a1, a2) - b2).magnitude;
            return Mathf.Min(Mathf.Min(d1, d2), Mathf.Min(d3, d4));
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        private static bool SegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            Vector2 r = p2 - p1;
            Vector2 s = q2 - q1;
            float denominator = Cross(r, s);
            if (Mathf.Abs(denominator) < 1e-12f)
            {
                return false;
            }
            float t = Cross(q1 - p1, s) / denominator;
            float u = Cross(q1 - p1, r) / denominator;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        // ---- rays ----

        /// <summary>First hit of the ray (origin + dir * t, 0 &lt;= t &lt;= maxDistance); a ray starting inside a closed shape hits at 0.</summary>
        public bool Raycast(Vector2 origin, Vector2 direction, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = -direction;
            if (IsEmpty)
            {
                return false;
            }
            if (Kind == ShapeKind.Circle)
            {
                Vector2 m = origin - Center;
                float c = m.sqrMagnitude - Radius * Radius;
                if (c <= 0f)
                {
                    return true;
                }
                float b = Vector2.Dot(m, direction);
                if (b > 0f)
                {
                    return false;
                }
                float discriminant = b * b - c;
                if (discriminant < 0f)
                {
                    return false;
                }
                float t = -b - Mathf.Sqrt(discriminant);
                if (t > maxDistance)
                {
                    return false;
                }
                distance = Mathf.Max(0f, t);
                normal = (origin + direction * distance - Center).normalized;
                return true;
            }
            if (Kind == ShapeKind.Polygon && InsidePolygon(origin))
            {
                return true;
            }
            bool closed = Kind == ShapeKind.Polygon;
            float best = float.PositiveInfinity;
            foreach (Vector2[] path in Paths)
            {
                int n = path.Length;
                int segments = closed ? n : n - 1;
                for (int i = 0; i < segments; i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[(i + 1) % n];
                    Vector2 s = b - a;
                    float denominator = Cross(direction, s);
                    if (Mathf.Abs(denominator) < 1e-12f)
                    {
                        continue;
                    }
                    float t = Cross(a - origin, s) / denominator;
                    float u = Cross(a - origin, direction) / denominator;
                    if (t >= 0f && t <= maxDistance && u >= 0f && u <= 1f && t < best)
                    {
                        best = t;
                        Vector2 perpendicular = new Vector2(-s.y, s.x).normalized;
                        normal = Vector2.Dot(perpendicular, direction) > 0f ? -perpendicular : perpendicular;
                    }
                }
            }
            if (float.IsPositiveInfinity(best))
            {
                return false;
            }
            distance = best;
            return true;
        }
    }
}
