// Stand-in for UnityEngine.Events (Unity engine): UnityEvent/UnityAction with persistent (inspector-set, copied by Instantiate) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners set "in the inspector" (by the host's scene/prefab setup). They are copied, with their targets remapped, by Instantiate.
        internal List<Delegate> m_PersistentCalls = new List<Delegate>();
        // Listeners added by code with AddListener: not copied by Instantiate (as in Unity).
        [NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public void RemoveAllListeners() { m_Calls.Clear(); }

        internal void AddPersistent(Delegate call) { if (call != null) m_PersistentCalls.Add(call); }
        protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }
        /// <summary>
        /// Unlike Unity, where RemoveListener removes only listeners added by code, this stub also
        /// removes a matching persistent listener, so GetPersistentEventCount can drop after a call
        /// to RemoveListener.
        /// </summary>
        protected void RemoveCall(Delegate call)
        {
            if (call == null) return;
            for (int i = m_Calls.Count - 1; i >= 0; i--)
                if (m_Calls[i].Equals(call)) m_Calls.RemoveAt(i);
            for (int i = m_PersistentCalls.Count - 1; i >= 0; i--)
                if (m_PersistentCalls[i].Equals(call)) m_PersistentCalls.RemoveAt(i);
        }

        // Snapshot so listeners may add/remove listeners while being invoked.
        protected Delegate[] GetCallsSnapshot()
        {
            Delegate[] all = new Delegate[m_PersistentCalls.Count + m_Calls.Count];
            m_PersistentCalls.CopyTo(all, 0);
            m_Calls.CopyTo(all, m_PersistentCalls.Count);
            return all;
        }

        // Persistent listeners whose target is a destroyed Object are skipped, as Unity does.
        protected static bool IsLiveTarget(Delegate d)
        {
            Object o = d.Target as Object;
            if ((object)o != null && o == null) return false;
            return true;
        }

        // Used by Instantiate: copies persistent calls, pointing them at the clone of their target when it has one.
        internal void CopyPersistentFrom(UnityEventBase source, Func<Object, Object> remap)
        {
            m_PersistentCalls.Clear();
            foreach (Delegate d in source.m_PersistentCalls)
            {
                Object target = d.Target as Object;
                if ((object)target != null && remap != null)
                {
                    Object mapped = remap(target);
                    if (!ReferenceEquals(mapped, target))
                    {
                        m_PersistentCalls.Add(Delegate.CreateDelegate(d.GetType(), mapped, d.Method));
                        continue;
                    }
                }
                m_PersistentCalls.Add(d);
            }
        }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke()
        {
            foreach (Delegate d in GetCallsSnapshot())
                if (IsLiveTarget(d)) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in GetCallsSnapshot())
                if (IsLiveTarget(d)) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in GetCallsSnapshot())
                if (IsLiveTarget(d)) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in GetCallsSnapshot())
                if (IsLiveTarget(d)) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate d in GetCallsSnapshot())
                if (IsLiveTarget(d)) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }

    // Host-facing (mirrors UnityEditor.Events.UnityEventTools): adds a listener as if set in the inspector, so Instantiate copies it.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { unityEvent.AddPersistent(call); }
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) { unityEvent.AddPersistent(call); }
        public static void AddPersistentListener<T0, T1>(UnityEvent<T0, T1> unityEvent, UnityAction<T0, T1> call) { unityEvent.AddPersistent(call); }
        public static void AddPersistentListener<T0, T1, T2>(UnityEvent<T0, T1, T2> unityEvent, UnityAction<T0, T1, T2> call) { unityEvent.AddPersistent(call); }
        public static void AddPersistentListener<T0, T1, T2, T3>(UnityEvent<T0, T1, T2, T3> unityEvent, UnityAction<T0, T1, T2, T3> call) { unityEvent.AddPersistent(call); }
    }
}
