// Part of the Unity engine stand-in: runs coroutines on the frame loop (first step inside StartCoroutine, then by what they yield).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Active = new List<Coroutine>();

        internal static void Reset() { s_Active.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Root = routine;
            co.m_MethodName = methodName;
            co.m_Stack.Push(routine);
            s_Active.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            if (co.m_Running) return;
            co.m_Running = true;
            try
            {
                while (!co.m_Finished)
                {
                    IEnumerator top = co.m_Stack.Peek();
                    bool has;
                    try
                    {
                        has = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, co.m_Owner);
                        Finish(co, false);
                        return;
                    }
                    if (co.m_Finished) return;
                    if (!has)
                    {
                        co.m_Stack.Pop();
                        if (co.m_Stack.Count == 0)
                        {
                            Finish(co, true);
                            return;
                        }
                        continue;
                    }
                    object y = top.Current;
                    IEnumerator nested = y as IEnumerator;
                    if (nested != null)
                    {
                        co.m_Stack.Push(nested);
                        continue;
                    }
                    if (SetWait(co, y)) continue;
                    return;
                }
            }
            finally
            {
                co.m_Running = false;
            }
        }

        // Returns true when the wait is already over (continue at once).
        static bool SetWait(Coroutine co, object y)
        {
            co.m_YieldFrame = Time.frameCount;
            co.m_WaitObject = y;
            if (y == null) { co.m_Wait = CoroutineWait.NextFrame; return false; }
            WaitForSeconds wfs = y as WaitForSeconds;
            if (wfs != null)
            {
                co.m_Wait = CoroutineWait.Seconds;
                co.m_WaitUntil = Time.time + wfs.m_Seconds;
                return false;
            }
            if (y is WaitForEndOfFrame) { co.m_Wait = CoroutineWait.EndOfFrame; return false; }
            if (y is WaitForFixedUpdate) { co.m_Wait = CoroutineWait.FixedUpdate; return false; }
            Coroutine other = y as Coroutine;
            if (other != null)
            {
                if (other.m_Finished) return true;
                co.m_Wait = CoroutineWait.Coroutine;
                return false;
            }
            AsyncOperation op = y as AsyncOperation;
            if (op != null)
            {
                if (op.isDone) return true;
                co.m_Wait = CoroutineWait.AsyncOperation;
                return false;
            }
            co.m_Wait = CoroutineWait.NextFrame;
            return false;
        }

        static void Finish(Coroutine co, bool natural)
        {
            co.m_Finished = true;
            co.m_Stack.Clear();
            s_Active.Remove(co);
            if (!natural) return;
            // Coroutines waiting on this one continue at once, as in Unity.
            foreach (Coroutine w in s_Active.ToArray())
            {
                if (w.m_Finished || w.m_Wait != CoroutineWait.Coroutine || !ReferenceEquals(w.m_WaitObject, co)) continue;
                if (!OwnerLive(w)) continue;
                w.m_Wait = CoroutineWait.None;
                Step(w);
            }
        }

        static bool OwnerLive(Coroutine co)
        {
            MonoBehaviour o = co.m_Owner;
            return !o.m_Destroyed && (object)o.m_GameObject != null && o.m_GameObject.IsLiveActive;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case CoroutineWait.NextFrame: return Time.frameCount > co.m_YieldFrame;
                case CoroutineWait.Seconds: return Time.frameCount > co.m_YieldFrame && Time.time >= co.m_WaitUntil;
                case CoroutineWait.Coroutine: return ((Coroutine)co.m_WaitObject).m_Finished;
                case CoroutineWait.AsyncOperation: return ((AsyncOperation)co.m_WaitObject).isDone;
                default: return false;
            }
        }

        static void RunPhase(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in s_Active.ToArray())
            {
                if (co.m_Finished || co.m_Running) continue;
                if (!OwnerLive(co)) continue;
                if (!ready(co)) continue;
                co.m_Wait = CoroutineWait.None;
                Step(co);
            }
        }

        internal static void RunUpdatePhase() { RunPhase(Ready); }
        internal static void RunFixedPhase() { RunPhase(co => co.m_Wait == CoroutineWait.FixedUpdate && Time.frameCount > co.m_YieldFrame); }
        internal static void RunEndOfFramePhase() { RunPhase(co => co.m_Wait == CoroutineWait.EndOfFrame); }

        internal static void Stop(Coroutine co)
        {
            if (co.m_Finished) return;
            Finish(co, false);
        }

        internal static void StopByEnumerator(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Active.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && ReferenceEquals(co.m_Root, routine)) Finish(co, false);
        }

        internal static void StopByName(MonoBehaviour owner, string name)
        {
            foreach (Coroutine co in s_Active.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && co.m_MethodName == name) Finish(co, false);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (s_Active.Count == 0) return;
            foreach (Coroutine co in s_Active.ToArray())
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co, false);
        }
    }

    internal static class Invokes
    {
        sealed class Entry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Reset() { s_Entries.Clear(); }

        internal static void Add(MonoBehaviour target, string method, float time, float repeat)
        {
            s_Entries.Add(new Entry { Target = target, Method = method, Due = Time.time + Math.Max(0f, time), Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour target, string method)
        {
            foreach (Entry e in s_Entries)
                if (ReferenceEquals(e.Target, target) && (method == null || e.Method == method)) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            foreach (Entry e in s_Entries)
                if (!e.Cancelled && ReferenceEquals(e.Target, target) && (method == null || e.Method == method)) return true;
            return false;
        }

        internal static void Run()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.Cancelled) continue;
                if (e.Target.m_Destroyed) { e.Cancelled = true; continue; }
                if (Time.time < e.Due) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else e.Cancelled = true;
                System.Reflection.MethodInfo m = Lifecycle.FindMethod(e.Target.GetType(), e.Method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
                    e.Cancelled = true;
                    continue;
                }
                Lifecycle.Call(e.Target, m);
            }
            s_Entries.RemoveAll(x => x.Cancelled);
        }
    }
}
