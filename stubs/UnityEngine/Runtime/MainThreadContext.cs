// Part of the Unity engine stand-in: like Unity's UnitySynchronizationContext, `await` continuations in scripts run on the frame loop (once a frame), not on pool threads.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal static readonly MainThreadContext Instance = new MainThreadContext();
        readonly Queue<KeyValuePair<SendOrPostCallback, object>> m_Queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        readonly object m_Lock = new object();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Lock) m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state) { d(state); }

        public override SynchronizationContext CreateCopy() { return this; }

        internal void Clear() { lock (m_Lock) m_Queue.Clear(); }

        // Runs the continuations posted so far.
        internal void Execute()
        {
            KeyValuePair<SendOrPostCallback, object>[] work;
            lock (m_Lock)
            {
                if (m_Queue.Count == 0) return;
                work = m_Queue.ToArray();
                m_Queue.Clear();
            }
            foreach (KeyValuePair<SendOrPostCallback, object> w in work)
            {
                try { w.Key(w.Value); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // Runs an engine entry point with this context current on the calling thread.
        internal static void Run(Action a)
        {
            SynchronizationContext previous = Current;
            SetSynchronizationContext(Instance);
            try { a(); }
            finally { SetSynchronizationContext(previous); }
        }
    }
}
