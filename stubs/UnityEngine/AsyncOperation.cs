// Stand-in for UnityEngine.AsyncOperation (Unity engine): an operation that completes on a later frame (scene loads, resource requests).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        internal Action m_Work;          // what completing does (e.g. load the scene)
        internal int m_StartFrame;
        bool m_AllowSceneActivation = true;
        Action<AsyncOperation> m_Completed;

        internal AsyncOperation() { m_StartFrame = Time.frameCount; }

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation
        {
            get { return m_AllowSceneActivation; }
            set { m_AllowSceneActivation = value; }
        }

        /// <summary>
        /// Complete ignores allowSceneActivation; in Unity a scene load with it set to false stops
        /// at progress 0.9 and isDone stays false until it is set back to true.
        /// </summary>
        internal void Complete()
        {
            if (m_IsDone) return;
            m_Progress = 1f;
            m_IsDone = true;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c != null)
            {
                try { c(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }
}
