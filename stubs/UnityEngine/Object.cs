// Stand-in for UnityEngine.Object (Unity engine): base of engine objects with Unity's null semantics (a destroyed object equals null), Destroy, Instantiate and Find.
using System;
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextInstanceID = 0;

        int m_InstanceID;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        string m_Name = "";

        public Object()
        {
            InitObject();
        }

        internal void InitObject()
        {
            s_NextInstanceID += 2;
            m_InstanceID = s_NextInstanceID;
            if (m_Name == null) m_Name = "";
        }

        internal static void ResetIds() { s_NextInstanceID = 0; }

        // Alive: not destroyed (Unity's "native object exists").
        internal bool IsAlive { get { return !m_Destroyed; } }

        public string name
        {
            // Nothing here checks m_Destroyed, so a destroyed object still reports its last name,
            // whereas Unity throws a MissingReferenceException when the name of a destroyed object
            // is read.
            get { return GetName(); }
            set { SetName(value); }
        }
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceID; }

        public override int GetHashCode() { return m_InstanceID; }

        public override bool Equals(object other)
        {
            Object otherAsObject = other as Object;
            if ((object)otherAsObject == null && other != null) return false;
            return CompareBaseObjects(this, otherAsObject);
        }

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null || lhs.m_Destroyed;
            bool rhsNull = (object)rhs == null || rhs.m_Destroyed;
            if (lhsNull && rhsNull) return (object)lhs == null || (object)rhs == null || ReferenceEquals(lhs, rhs);
            if (lhsNull || rhsNull) return false;
            return ReferenceEquals(lhs, rhs);
        }

        public static implicit operator bool(Object exists) { return (object)exists != null && !exists.m_Destroyed; }
        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        #region Destroy

        public static void Destroy(Object obj, [DefaultValue("0.0F")] float t)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            Lifecycle.ScheduleDestroy(obj, t);
        }
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void DontDestroyOnLoad(Object target)
        {
            if ((object)target == null || target.m_Destroyed) return;
            GameObject go = target as GameObject;
            Component c = target as Component;
            if ((object)c != null) go = c.gameObject;
            if ((object)go == null) return;
            if ((object)go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            Scenes.MoveToDontDestroyOnLoad(go);
        }

        #endregion

        #region Instantiate

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, true, true, position, rotation); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        #endregion

        #region Find

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object o in Registry.FindObjects(type, includeInactive)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in Registry.FindObjects(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            return new List<Object>(Registry.FindObjects(type, includeInactive)).ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object { return FindObjectOfType<T>(false); }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return SortById(FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include), sortMode);
        }
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) { return SortById(FindObjectsOfType(type, false), sortMode); }
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
        {
            return SortById(FindObjectsOfType(type, findObjectsInactive == FindObjectsInactive.Include), sortMode);
        }
        static T[] SortById<T>(T[] arr, FindObjectsSortMode sortMode) where T : Object
        {
            if (sortMode == FindObjectsSortMode.InstanceID) Array.Sort(arr, (a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return arr;
        }

        #endregion
    }
}
