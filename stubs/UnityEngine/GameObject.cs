// Stand-in for UnityEngine.GameObject (Unity engine): named, tagged, layered object holding components, with activation that drives the lifecycle.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;          // scene of a root object (children use their root's)
        internal bool m_IsPrefabAsset;       // prefab asset: in no scene, gets no lifecycle
        internal long m_CreationOrder;
        string m_Name;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            if (components == null) return;
            foreach (Type t in components) AddComponent(t);
        }

        // Internal: creates the object with a Transform, registered in the current scene (or as a prefab asset while prefabs are built).
        internal GameObject(string name, bool register)
        {
            m_Name = name ?? "";
            Transform t = new Transform();
            t.m_GameObject = this;
            m_Transform = t;
            m_Components.Add(t);
            if (Registry.BuildingPrefabs) m_IsPrefabAsset = true;
            else m_Scene = Scenes.SceneForNewObject();
            Registry.RegisterGameObject(this);
        }

        internal override string GetName() { return m_Name; }
        internal override void SetName(string value) { m_Name = value ?? ""; }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }

        public string tag
        {
            get { return m_Tag; }
            // Any non-empty string is accepted as a tag here, while Unity throws a UnityException
            // when a tag is not defined in the Tag Manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public int layer
        {
            get { return m_Layer; }
            // Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error
            // for any other value.
            set { m_Layer = value; }
        }

        public bool isStatic { get; set; }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || IsPrefabAsset) return false;
                return ActiveInHierarchyRaw;
            }
        }

        internal bool ActiveInHierarchyRaw
        {
            get
            {
                Transform t = m_Transform;
                while ((object)t != null)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                    t = t.m_Parent;
                }
                return true;
            }
        }

        internal bool IsPrefabAsset
        {
            get
            {
                Transform t = m_Transform;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject.m_IsPrefabAsset;
            }
        }

        // Live and active: gets lifecycle calls.
        internal bool IsLiveActive { get { return !m_Destroyed && !IsPrefabAsset && ActiveInHierarchyRaw; } }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores the call here, while Unity throws
            // MissingReferenceException for a member call on a destroyed GameObject.
            if (m_Destroyed) return;
            if (m_ActiveSelf == value) return;
            bool wasLive = IsLiveActive;
            m_ActiveSelf = value;
            bool isLive = IsLiveActive;
            if (wasLive == isLive) return;
            if (isLive) Lifecycle.OnHierarchyActivated(this);
            else Lifecycle.OnHierarchyDeactivated(this);
        }

        public Scene scene
        {
            get
            {
                Transform t = m_Transform;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                SceneData s = t.m_GameObject.m_Scene;
                return s == null ? new Scene() : s.AsScene();
            }
        }
        internal SceneData SceneData
        {
            get
            {
                Transform t = m_Transform;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject.m_Scene;
            }
        }

        #region Components

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException("componentType");
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (componentType == typeof(Transform)) return null;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("Cannot add component of type '" + componentType.Name + "' to '" + name + "': it is abstract or not a Component.");
                return null;
            }
            if (componentType == typeof(RectTransform) || componentType.IsSubclassOf(typeof(RectTransform)))
            {
                if (m_Transform is RectTransform) return null;
                return Transform.ReplaceWithRectTransform(this, componentType);
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            Lifecycle.BeginDefer();
            Component c;
            try
            {
                foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    RequireComponent rc = (RequireComponent)a;
                    AddRequired(rc.m_Type0);
                    AddRequired(rc.m_Type1);
                    AddRequired(rc.m_Type2);
                }
                c = (Component)Cloner.CreateInstance(componentType);
                Cloner.InitSerializedDefaults(c);
                AttachComponent(c);
            }
            finally
            {
                Lifecycle.EndDefer();
            }
            return c;
        }

        void AddRequired(Type t)
        {
            if (t == null || t == typeof(Transform)) return;
            if (GetComponent(t) != null) return;
            if (t.IsAbstract) return;
            AddComponent(t);
        }

        // Attaches a freshly made component and starts its lifecycle if the object is live and active.
        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            Registry.RegisterComponent(c);
            if (IsLiveActive) Lifecycle.Activate(c);
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            if ((object)c == null) return default(T);
            return (T)(object)c;
        }
        /// <summary>
        /// Unlike AddComponent, this does not check whether the object itself is destroyed, so it
        /// still returns that object's components, while Unity throws MissingReferenceException.
        /// </summary>
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return (object)component != null;
        }
        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return (object)component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
        }
        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            if ((object)c == null) return default(T);
            return (T)(object)c;
        }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveInHierarchyRaw) return null;
            Component c = GetComponent(type);
            if ((object)c != null) return c;
            foreach (Transform child in m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if ((object)c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            List<Component> tmp = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, tmp, true);
            foreach (Component c in tmp) results.Add((T)(object)c);
        }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> tmp = new List<Component>();
            CollectInChildren(type, includeInactive, tmp, true);
            return tmp.ToArray();
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> results, bool isStart)
        {
            if (!includeInactive && !m_ActiveSelf) return;
            if (isStart && !includeInactive && !ActiveInHierarchyRaw) return;
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) results.Add(c);
            foreach (Transform child in m_Transform.m_Children)
                if (!child.m_Destroyed) child.m_GameObject.CollectInChildren(type, includeInactive, results, false);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            Component c = GetComponentInParent(typeof(T), includeInactive);
            if ((object)c == null) return default(T);
            return (T)(object)c;
        }
        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Transform t = m_Transform;
            while ((object)t != null)
            {
                if (includeInactive || t.m_GameObject.ActiveInHierarchyRaw)
                {
                    Component c = t.m_GameObject.GetComponent(type);
                    if ((object)c != null) return c;
                }
                t = t.m_Parent;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInParent(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Transform t = m_Transform;
            while ((object)t != null)
            {
                if (includeInactive || t.m_GameObject.ActiveInHierarchyRaw)
                    foreach (Component c in t.m_GameObject.m_Components)
                        if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
                t = t.m_Parent;
            }
        }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            Transform t = m_Transform;
            while ((object)t != null)
            {
                if (includeInactive || t.m_GameObject.ActiveInHierarchyRaw)
                    foreach (Component c in t.m_GameObject.m_Components)
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
                t = t.m_Parent;
            }
            return list.ToArray();
        }

        #endregion

        #region Messages

        #endregion

        #region Find

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (GameObject go in Registry.LiveGameObjects())
                {
                    if ((object)go.m_Transform.m_Parent != null || go.name != rootName) continue;
                    if (rest == null) { if (go.activeInHierarchy) return go; continue; }
                    Transform t = go.m_Transform.Find(rest);
                    if ((object)t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                }
                return null;
            }
            foreach (GameObject go in Registry.LiveGameObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// A tag that is not defined finds nothing and gives null here, while Unity throws a
        /// UnityException for a tag that is not in the Tag Manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Registry.LiveGameObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        #endregion
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
