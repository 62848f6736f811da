// Stand-in for UnityEngine.Collider2D and its shapes (Unity 2D physics): colliders keep their shape; overlaps and trigger contacts are computed from it in world space.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        private static int nextId;

        [System.NonSerialized] internal readonly int physicsId;
        [System.NonSerialized] private int shapeVersion;
        [System.NonSerialized] private int cachedVersion = -1;
        [System.NonSerialized] private Vector3 cachedPosition;
        [System.NonSerialized] private Quaternion cachedRotation;
        [System.NonSerialized] private Vector3 cachedScale;
        [System.NonSerialized] private PhysicsShape2D cachedShape;
        [System.NonSerialized] internal bool isBeingDestroyed;
        private Vector2 m_Offset;
        private bool m_IsTrigger;

        protected Collider2D()
        {
            physicsId = ++nextId;
            Physics2D.RegisterCollider(this);
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Vector2 offset
        {
            get { return m_Offset; }
            set { m_Offset = value; ShapeChanged(); }
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>World-space box around the shape (z from the transform).</summary>
        public Bounds bounds
        {
            get
            {
                PhysicsShape2D shape = GetWorldShape();
                Vector2 center = (shape.Min + shape.Max) * 0.5f;
                Vector2 size = shape.Max - shape.Min;
                return new Bounds(new Vector3(center.x, center.y, transform.position.z), new Vector3(size.x, size.y, 0f));
            }
        }

        /// <summary>The number of shapes the collider is made of: none while it has no points.</summary>
        public int shapeCount
        {
            get
            {
                PhysicsShape2D shape = GetWorldShape();
                return shape.IsEmpty ? 0 : shape.Kind == PhysicsShape2D.ShapeKind.Circle ? 1 : shape.Paths.Count;
            }
        }

        /// <summary>The point itself when inside the shape, else the nearest point on it (an edge chain has no inside).</summary>
        public Vector2 ClosestPoint(Vector2 position)
        {
            return GetWorldShape().ClosestPoint(position);
        }

        /// <summary>True while both colliders are on and their shapes overlap.</summary>
        public bool IsTouching(Collider2D collider)
        {
            // In this stub, IsTouching checks the shapes as they are when it is called and needs
            // no Rigidbody2D on either side. Unity instead answers from the contacts found in the
            // last physics step, so there a transform moved since that step, or a pair with no
            // body, can give a different result.
            if (collider == null || !IsActiveInWorld() || !collider.IsActiveInWorld() || Physics2D.GetIgnoreCollision(this, collider))
            {
                return false;
            }
            return GetWorldShape().Overlaps(collider.GetWorldShape());
        }

        internal bool IsActiveInWorld()
        {
            return this != null && !isBeingDestroyed && enabled && gameObject.IsLiveActive;
        }

        protected void ShapeChanged()
        {
            shapeVersion++;
        }

        internal PhysicsShape2D GetWorldShape()
        {
            Transform t = transform;
            Vector3 position = t.position;
            Quaternion rotation = t.rotation;
            Vector3 scale = t.lossyScale;
            if (cachedShape == null || cachedVersion != shapeVersion || position != cachedPosition || rotation != cachedRotation || scale != cachedScale)
            {
                cachedShape = BuildWorldShape(t);
                cachedVersion = shapeVersion;
                cachedPosition = position;
                cachedRotation = rotation;
                cachedScale = scale;
            }
            return cachedShape;
        }

        internal abstract PhysicsShape2D BuildWorldShape(Transform t);

        internal Vector2 ToWorld(Transform t, Vector2 local)
        {
            Vector3 world = t.TransformPoint(new Vector3(local.x + m_Offset.x, local.y + m_Offset.y, 0f));
            return new Vector2(world.x, world.y);
        }

        internal Vector2[] ToWorld(Transform t, IList<Vector2> local)
        {
            Vector2[] world = new Vector2[local.Count];
            for (int i = 0; i < local.Count; i++)
            {
                world[i] = ToWorld(t, local[i]);
            }
            return world;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; ShapeChanged(); }
        }

        internal override PhysicsShape2D BuildWorldShape(Transform t)
        {
            Vector2 half = m_Size * 0.5f;
            Vector2[] corners = ToWorld(t, new[]
            {
                new Vector2(-half.x, -half.y), new Vector2(half.x, -half.y), new Vector2(half.x, half.y), new Vector2(-half.x, half.y)
            });
            return PhysicsShape2D.Polygon(new List<Vector2[]> { corners });
        }
    }

    public class CircleCollider2D : Collider2D
    {
        private float m_Radius = 0.5f;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; ShapeChanged(); }
        }

        internal override PhysicsShape2D BuildWorldShape(Transform t)
        {
            Vector3 scale = t.lossyScale;
            float factor = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            return PhysicsShape2D.Circle(ToWorld(t, Vector2.zero), m_Radius * factor);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        private readonly List<Vector2[]> m_Paths = new List<Vector2[]>();

        /// <summary>The first path's points; setting them makes the collider a single path.</summary>
        public Vector2[] points
        {
            get { return m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; }
            set
            {
                m_Paths.Clear();
                m_Paths.Add(value != null ? (Vector2[])value.Clone() : new Vector2[0]);
                ShapeChanged();
            }
        }

        public int pathCount
        {
            get { return m_Paths.Count; }
            set
            {
                int count = Mathf.Max(0, value);
                while (m_Paths.Count > count) m_Paths.RemoveAt(m_Paths.Count - 1);
                while (m_Paths.Count < count) m_Paths.Add(new Vector2[0]);
                ShapeChanged();
            }
        }

        public Vector2[] GetPath(int index)
        {
            return (Vector2[])m_Paths[index].Clone();
        }

        public void SetPath(int index, Vector2[] points)
        {
            m_Paths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
            ShapeChanged();
        }

        public void SetPath(int index, List<Vector2> points)
        {
            SetPath(index, points != null ? points.ToArray() : null);
        }

        internal override PhysicsShape2D BuildWorldShape(Transform t)
        {
            List<Vector2[]> world = new List<Vector2[]>();
            foreach (Vector2[] path in m_Paths)
            {
                if (path.Length > 0)
                {
                    world.Add(ToWorld(t, path));
                }
            }
            return PhysicsShape2D.Polygon(world);
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set
            {
                m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0];
                ShapeChanged();
            }
        }

        public int pointCount => m_Points.Length;

        internal override PhysicsShape2D BuildWorldShape(Transform t)
        {
            return PhysicsShape2D.Edge(ToWorld(t, m_Points), 0f);
        }
    }
}
