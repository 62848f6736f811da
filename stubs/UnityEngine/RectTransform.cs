// Stand-in for UnityEngine.RectTransform (Unity engine): UI transform with anchors, pivot and size; rect computed from the parent rect (no layout drawing).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition = Vector2.zero;
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal float m_LocalZ;

        public RectTransform() { }

        RectTransform ParentRect { get { return m_Parent as RectTransform; } }

        // Rect of the parent in its local space (a parent without RectTransform counts as zero-sized).
        Rect ParentRectValue
        {
            get
            {
                RectTransform p = ParentRect;
                return (object)p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
            }
        }

        // Point in parent space the anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRectValue;
                Vector2 a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 r = AnchorReference;
                return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalZ);
            }
            set
            {
                Vector2 r = AnchorReference;
                m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
                m_LocalZ = value.z;
                m_LocalPosition = value;
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRectValue;
                Vector2 size = new Vector2((m_AnchorMax.x - m_AnchorMin.x) * pr.width + m_SizeDelta.x, (m_AnchorMax.y - m_AnchorMin.y) * pr.height + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// Only the field changes here; the inherited m_LocalPosition keeps its old value until
        /// localPosition is set, while in Unity setting this moves the transform at once.
        /// </summary>
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

    }
}
