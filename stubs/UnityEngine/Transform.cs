// Stand-in for UnityEngine.Transform (Unity engine): position/rotation/scale in a parent/child hierarchy (world = parent * local).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        // Replaces the plain Transform of an object by a RectTransform (as Unity does when a UI component is added).
        internal static Component ReplaceWithRectTransform(GameObject go, Type type)
        {
            Transform old = go.m_Transform;
            RectTransform rt = (RectTransform)Cloner.CreateInstance(type);
            rt.m_GameObject = go;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null)
            {
                int idx = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[idx] = rt;
            }
            foreach (Transform c in old.m_Children)
            {
                c.m_Parent = rt;
                rt.m_Children.Add(c);
            }
            old.m_Children.Clear();
            int ci = go.m_Components.IndexOf(old);
            go.m_Components[ci] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        #region Local and world values

        public virtual Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }
        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(value); }
        }
        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }
        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                if ((object)m_Parent == null) return local;
                return m_Parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get
            {
                if ((object)m_Parent == null) return localPosition;
                return m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            }
            set
            {
                if ((object)m_Parent == null) localPosition = value;
                else localPosition = m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
            }
        }

        public Quaternion rotation
        {
            get
            {
                if ((object)m_Parent == null) return m_LocalRotation;
                return m_Parent.rotation * m_LocalRotation;
            }
            set
            {
                if ((object)m_Parent == null) m_LocalRotation = Quaternion.Normalize(value);
                else m_LocalRotation = Quaternion.Normalize(Quaternion.Inverse(m_Parent.rotation) * value);
            }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if ((object)m_Parent == null) return m_LocalScale;
                return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
            }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }
        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        #endregion

        #region Movement

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if ((object)relativeTo != null) position += relativeTo.TransformDirection(translation);
            else position += translation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion eulerRot = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
            if (relativeTo == Space.Self) localRotation = localRotation * eulerRot;
            else rotation = rotation * (Quaternion.Inverse(rotation) * eulerRot * rotation);
        }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void LookAt(Transform target) { if ((object)target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if ((object)target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        #endregion

        #region Space conversion

        public Vector3 TransformPoint(Vector3 position) { return localToWorldMatrix.MultiplyPoint3x4(position); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

        #endregion

        #region Hierarchy

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }
        public int hierarchyCount
        {
            get
            {
                int n = 1;
                foreach (Transform c in m_Children) n += c.hierarchyCount;
                return n;
            }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_Destroyed) return;
            if (ReferenceEquals(parent, m_Parent)) return;
            if ((object)parent != null && parent.m_Destroyed) parent = null;
            if ((object)parent != null && (ReferenceEquals(parent, this) || parent.IsChildOf(this)))
            {
                Debug.LogError("Cannot set the parent of '" + name + "' to itself or one of its children.");
                return;
            }
            Vector3 worldPos = Vector3.zero;
            Quaternion worldRot = Quaternion.identity;
            Vector3 worldScale = Vector3.one;
            if (worldPositionStays)
            {
                worldPos = position;
                worldRot = rotation;
                worldScale = lossyScale;
            }

            GameObject go = m_GameObject;
            bool wasLive = go.IsLiveActive;
            SceneData oldScene = go.SceneData;
            bool wasAsset = go.IsPrefabAsset;

            if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if ((object)parent != null) parent.m_Children.Add(this);
            else
            {
                go.m_Scene = wasAsset ? null : oldScene;
                go.m_IsPrefabAsset = wasAsset;
            }

            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                if ((object)parent == null) m_LocalScale = worldScale;
                else
                {
                    Vector3 ps = parent.lossyScale;
                    m_LocalScale = new Vector3(ps.x != 0 ? worldScale.x / ps.x : worldScale.x, ps.y != 0 ? worldScale.y / ps.y : worldScale.y, ps.z != 0 ? worldScale.z / ps.z : worldScale.z);
                }
            }
            OnParentChanged();

            bool isLive = go.IsLiveActive;
            if (wasLive != isLive)
            {
                if (isLive) Lifecycle.OnHierarchyActivated(go);
                else Lifecycle.OnHierarchyDeactivated(go);
            }
            Lifecycle.SendTransformParentChanged(this);
        }

        internal virtual void OnParentChanged() { }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException("name");
            string[] parts = n.Split('/');
            Transform current = this;
            foreach (string part in parts)
            {
                if (part.Length == 0) continue;
                Transform found = null;
                if (part == "..") found = current.m_Parent;
                else
                {
                    foreach (Transform c in current.m_Children)
                        if (!c.m_Destroyed && c.name == part) { found = c; break; }
                }
                if ((object)found == null) return null;
                current = found;
            }
            return current;
        }

        public void DetachChildren()
        {
            foreach (Transform c in m_Children.ToArray()) c.SetParent(null, true);
        }

        public bool IsChildOf(Transform parent)
        {
            if ((object)parent == null) return false;
            Transform t = this;
            while ((object)t != null)
            {
                if (ReferenceEquals(t, parent)) return true;
                t = t.m_Parent;
            }
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, which also reorders root
            // objects among the scene's roots.
            if ((object)m_Parent == null) return;
            List<Transform> list = m_Parent.m_Children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
            Lifecycle.SendTransformChildrenChanged(m_Parent);
        }

        public IEnumerator GetEnumerator() { return new Enumerator(this); }

        class Enumerator : IEnumerator
        {
            readonly Transform outer;
            int currentIndex = -1;
            internal Enumerator(Transform outer) { this.outer = outer; }
            public object Current { get { return outer.GetChild(currentIndex); } }
            public bool MoveNext()
            {
                int childCount = outer.childCount;
                return ++currentIndex < childCount;
            }
            public void Reset() { currentIndex = -1; }
        }

        #endregion
    }
}
