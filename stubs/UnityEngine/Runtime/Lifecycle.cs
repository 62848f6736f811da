// Part of the Unity engine stand-in: calls the script messages (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy) as Unity does, found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The message methods a component type declares (any visibility, most derived first).
    internal sealed class MessageSet
    {
        static readonly Dictionary<Type, MessageSet> s_Cache = new Dictionary<Type, MessageSet>();

        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
        public MethodInfo OnApplicationQuit, OnApplicationFocus, OnApplicationPause, OnTransformParentChanged, OnTransformChildrenChanged;
        public bool Ticks;

        public static MessageSet For(Type t)
        {
            MessageSet m;
            if (s_Cache.TryGetValue(t, out m)) return m;
            m = new MessageSet();
            m.Awake = Lifecycle.FindMethod(t, "Awake", 0);
            m.OnEnable = Lifecycle.FindMethod(t, "OnEnable", 0);
            m.Start = Lifecycle.FindMethod(t, "Start", 0);
            m.Update = Lifecycle.FindMethod(t, "Update", 0);
            m.LateUpdate = Lifecycle.FindMethod(t, "LateUpdate", 0);
            m.FixedUpdate = Lifecycle.FindMethod(t, "FixedUpdate", 0);
            m.OnDisable = Lifecycle.FindMethod(t, "OnDisable", 0);
            m.OnDestroy = Lifecycle.FindMethod(t, "OnDestroy", 0);
            m.OnApplicationQuit = Lifecycle.FindMethod(t, "OnApplicationQuit", 0);
            m.OnApplicationFocus = Lifecycle.FindMethod(t, "OnApplicationFocus", 1);
            m.OnApplicationPause = Lifecycle.FindMethod(t, "OnApplicationPause", 1);
            m.OnTransformParentChanged = Lifecycle.FindMethod(t, "OnTransformParentChanged", 0);
            m.OnTransformChildrenChanged = Lifecycle.FindMethod(t, "OnTransformChildrenChanged", 0);
            m.Ticks = m.Update != null || m.LateUpdate != null || m.FixedUpdate != null;
            s_Cache[t] = m;
            return m;
        }
    }

    internal static class Lifecycle
    {
        static int s_DeferDepth;
        static readonly List<Component> s_PendingActivation = new List<Component>();
        static readonly List<ScriptableObject> s_PendingSO = new List<ScriptableObject>();
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> s_DelayedDestroys = new List<KeyValuePair<float, Object>>();

        internal static void Reset()
        {
            s_DeferDepth = 0;
            s_PendingActivation.Clear();
            s_PendingSO.Clear();
            s_PendingStart.Clear();
            s_DestroyQueue.Clear();
            s_DelayedDestroys.Clear();
        }

        #region Reflection helpers

        // Finds an instance method by name and parameter count on the type or its bases (private ones included), most derived first.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters) continue;
                    if (m.GetParameters().Length != paramCount) continue;
                    return m;
                }
            }
            return null;
        }

        // Calls a message; exceptions are logged and swallowed, as Unity does. Returns the method's result.
        internal static object Call(object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }

        internal static bool SendMessageTo(Component c, string methodName, object value)
        {
            MethodInfo m = FindMethod(c.GetType(), methodName, 1);
            if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                RunMessageResult(c, Call(c, m, new object[] { value }));
                return true;
            }
            m = FindMethod(c.GetType(), methodName, 0);
            if (m != null)
            {
                RunMessageResult(c, Call(c, m));
                return true;
            }
            return false;
        }

        static void RunMessageResult(Component c, object result)
        {
            IEnumerator e = result as IEnumerator;
            MonoBehaviour mb = c as MonoBehaviour;
            if (e != null && (object)mb != null) mb.StartCoroutine(e);
        }

        #endregion

        #region Deferral (scene setup, Instantiate)

        // While deferred, components that become active wait; Awake/OnEnable run when the outermost scope ends.
        internal static void BeginDefer() { s_DeferDepth++; }

        internal static void EndDefer()
        {
            s_DeferDepth--;
            if (s_DeferDepth > 0) return;
            s_DeferDepth = 0;
            while (s_PendingActivation.Count > 0 || s_PendingSO.Count > 0)
            {
                ScriptableObject[] sos = s_PendingSO.ToArray();
                s_PendingSO.Clear();
                foreach (ScriptableObject so in sos) ActivateScriptableObject(so);
                Component[] pending = s_PendingActivation.ToArray();
                s_PendingActivation.Clear();
                foreach (Component c in pending)
                {
                    if (!c.m_ActivationPending) continue;
                    c.m_ActivationPending = false;
                    if (c.m_Destroyed || (object)c.m_GameObject == null || !c.m_GameObject.IsLiveActive) continue;
                    Activate(c);
                }
            }
        }

        internal static bool Deferring { get { return s_DeferDepth > 0; } }

        #endregion

        #region Activation

        // The component's object is live and active: Awake (first time), then OnEnable if enabled.
        internal static void Activate(Component c)
        {
            if (s_DeferDepth > 0)
            {
                if (!c.m_ActivationPending) { c.m_ActivationPending = true; s_PendingActivation.Add(c); }
                return;
            }
            MessageSet m = MessageSet.For(c.GetType());
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, m.Awake);
                if (c.m_Destroyed || !c.m_GameObject.IsLiveActive) return;
            }
            if (c.IsEnabledForLifecycle && !c.m_EnableCalled)
            {
                c.m_EnableCalled = true;
                Call(c, m.OnEnable);
                QueueStart(c);
            }
        }

        internal static void Deactivate(Component c, bool objectDeactivated)
        {
            if (objectDeactivated)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null) Coroutines.StopAll(mb);
            }
            if (c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                Call(c, MessageSet.For(c.GetType()).OnDisable);
            }
        }

        static void QueueStart(Component c)
        {
            if (c.m_Started || c.m_StartPending) return;
            c.m_StartPending = true;
            s_PendingStart.Add(c);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            GameObject go = b.m_GameObject;
            if (!go.IsLiveActive) return;
            if (b.m_Enabled)
            {
                if (!b.m_Awoken || s_DeferDepth > 0) { Activate(b); return; }
                if (!b.m_EnableCalled)
                {
                    b.m_EnableCalled = true;
                    Call(b, MessageSet.For(b.GetType()).OnEnable);
                    QueueStart(b);
                }
            }
            else
            {
                if (b.m_EnableCalled)
                {
                    b.m_EnableCalled = false;
                    Call(b, MessageSet.For(b.GetType()).OnDisable);
                }
            }
        }

        static void CollectHierarchy(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform t in go.m_Transform.m_Children.ToArray())
                if (!t.m_Destroyed) CollectHierarchy(t.m_GameObject, into);
        }

        // The object went from inactive to active in the hierarchy: activate every component that is now live.
        internal static void OnHierarchyActivated(GameObject root)
        {
            List<GameObject> objs = new List<GameObject>();
            CollectHierarchy(root, objs);
            foreach (GameObject go in objs)
            {
                if (!go.IsLiveActive) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed || !go.IsLiveActive) continue;
                    Activate(c);
                }
            }
        }

        internal static void OnHierarchyDeactivated(GameObject root)
        {
            List<GameObject> objs = new List<GameObject>();
            CollectHierarchy(root, objs);
            foreach (GameObject go in objs)
            {
                if (go.IsLiveActive) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    c.m_ActivationPending = false;
                    Deactivate(c, true);
                }
            }
        }

        internal static void ActivateScriptableObject(ScriptableObject so)
        {
            if (s_DeferDepth > 0)
            {
                s_PendingSO.Add(so);
                return;
            }
            MessageSet m = MessageSet.For(so.GetType());
            Call(so, m.Awake);
            if (so.m_Destroyed) return;
            so.m_SOEnabled = true;
            Call(so, m.OnEnable);
        }

        internal static void SendTransformParentChanged(Transform t)
        {
            if (!t.m_GameObject.IsLiveActive) return;
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                MessageSet m = MessageSet.For(c.GetType());
                if (m.OnTransformParentChanged != null && c.m_EnableCalled) Call(c, m.OnTransformParentChanged);
            }
            if ((object)t.m_Parent != null) SendTransformChildrenChanged(t.m_Parent);
        }

        internal static void SendTransformChildrenChanged(Transform t)
        {
            if (!t.m_GameObject.IsLiveActive) return;
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                MessageSet m = MessageSet.For(c.GetType());
                if (m.OnTransformChildrenChanged != null && c.m_EnableCalled) Call(c, m.OnTransformChildrenChanged);
            }
        }

        #endregion

        #region Frame phases

        internal static void RunPendingStarts()
        {
            int guard = 0;
            // Each pass runs the Starts queued so far; Start calls that enable more components
            // refill the queue, so passes repeat. After 100 passes the loop stops, and anything
            // still queued waits for a later call, a limit Unity does not have.
            while (s_PendingStart.Count > 0 && guard++ < 100)
            {
                Component[] list = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (Component c in list)
                {
                    c.m_StartPending = false;
                    if (c.m_Destroyed || c.m_Started) continue;
                    if (!c.m_EnableCalled)
                    {
                        continue; // disabled again before Start: Start runs when it is next enabled
                    }
                    c.m_Started = true;
                    object r = Call(c, MessageSet.For(c.GetType()).Start);
                    IEnumerator e = r as IEnumerator;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (e != null && (object)mb != null && !mb.m_Destroyed && mb.m_GameObject.IsLiveActive) Coroutines.Start(mb, e, null);
                }
            }
        }

        static bool CanTick(Component c)
        {
            return !c.m_Destroyed && c.m_Started && c.m_EnableCalled && c.m_GameObject.IsLiveActive;
        }

        internal static void RunFixedUpdate()
        {
            foreach (Component c in Registry.TickingSnapshot())
            {
                if (!CanTick(c)) continue;
                MethodInfo m = MessageSet.For(c.GetType()).FixedUpdate;
                if (m != null) Call(c, m);
            }
        }

        internal static void RunUpdate()
        {
            foreach (Component c in Registry.TickingSnapshot())
            {
                if (!CanTick(c)) continue;
                MethodInfo m = MessageSet.For(c.GetType()).Update;
                if (m != null) Call(c, m);
            }
        }

        internal static void RunLateUpdate()
        {
            foreach (Component c in Registry.TickingSnapshot())
            {
                if (!CanTick(c)) continue;
                MethodInfo m = MessageSet.For(c.GetType()).LateUpdate;
                if (m != null) Call(c, m);
            }
        }

        // Sends OnApplicationQuit/Focus/Pause to every live enabled script.
        internal static void Broadcast(string message, object arg)
        {
            foreach (GameObject go in Registry.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed || !c.m_EnableCalled) continue;
                    MessageSet m = MessageSet.For(c.GetType());
                    MethodInfo mi = message == "OnApplicationQuit" ? m.OnApplicationQuit : message == "OnApplicationFocus" ? m.OnApplicationFocus : message == "OnApplicationPause" ? m.OnApplicationPause : null;
                    if (mi != null) Call(c, mi, arg == null ? null : new object[] { arg });
                }
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                s_DelayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
                return;
            }
            if (obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_DestroyQueue.Add(obj);
        }

        // End of frame: destroys what Destroy was called on (and delayed destroys that are due).
        internal static void ProcessDestroyQueue()
        {
            for (int i = s_DelayedDestroys.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroys[i].Key <= Time.time)
                {
                    Object o = s_DelayedDestroys[i].Value;
                    s_DelayedDestroys.RemoveAt(i);
                    if (!o.m_Destroyed && !o.m_DestroyPending) { o.m_DestroyPending = true; s_DestroyQueue.Add(o); }
                }
            }
            int guard = 0;
            // OnDisable and OnDestroy handlers that destroy more objects refill the queue, so
            // passes repeat. After 100 passes the loop stops, and what is left waits for a later
            // call, unlike Unity, which has no such cap.
            while (s_DestroyQueue.Count > 0 && guard++ < 100)
            {
                Object[] list = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null) { DestroyGameObject(go); return; }
            Component c = obj as Component;
            if ((object)c != null) { DestroyComponent(c); return; }
            ScriptableObject so = obj as ScriptableObject;
            if ((object)so != null)
            {
                MessageSet m = MessageSet.For(so.GetType());
                if (so.m_SOEnabled) { so.m_SOEnabled = false; Call(so, m.OnDisable); }
                so.m_Destroyed = true;
                Call(so, m.OnDestroy);
                Registry.AllScriptableObjects.Remove(so);
                return;
            }
            // Any other kind of object is only flagged as destroyed here. Unity also frees what
            // such an object holds, such as a texture's memory.
            obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                c.m_DestroyPending = false;
                return;
            }
            GameObject go = c.m_GameObject;
            if (c is Collider2D collider) Physics2D.ColliderDestroyed(collider);
            if (c.m_EnableCalled)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null) Coroutines.StopAll(mb);
                c.m_EnableCalled = false;
                Call(c, MessageSet.For(c.GetType()).OnDisable);
            }
            MonoBehaviour mb2 = c as MonoBehaviour;
            if ((object)mb2 != null) { Coroutines.StopAll(mb2); Invokes.Cancel(mb2, null); }
            if (c.m_Awoken) Call(c, MessageSet.For(c.GetType()).OnDestroy);
            c.m_Destroyed = true;
            if ((object)go != null) go.m_Components.Remove(c);
            c.m_ActivationPending = false;
            Registry.OnComponentDestroyed(c);
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> objs = new List<GameObject>();
            CollectHierarchy(root, objs);
            foreach (GameObject go in objs) go.m_DestroyPending = true;
            foreach (GameObject go in objs)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is Collider2D collider && !c.m_Destroyed) Physics2D.ColliderDestroyed(collider);
            // OnDisable for everything that was enabled, then OnDestroy for everything that was awoken.
            foreach (GameObject go in objs)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
                    if (c.m_EnableCalled)
                    {
                        c.m_EnableCalled = false;
                        Call(c, MessageSet.For(c.GetType()).OnDisable);
                    }
                }
            }
            foreach (GameObject go in objs)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (c.m_Awoken) Call(c, MessageSet.For(c.GetType()).OnDestroy);
                }
            }
            Transform rt = root.m_Transform;
            if ((object)rt.m_Parent != null)
            {
                rt.m_Parent.m_Children.Remove(rt);
                rt.m_Parent = null;
            }
            foreach (GameObject go in objs)
            {
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                    c.m_ActivationPending = false;
                    Registry.OnComponentDestroyed(c);
                }
                go.m_Destroyed = true;
                Registry.OnGameObjectDestroyed(go);
            }
        }

        #endregion
    }
}
