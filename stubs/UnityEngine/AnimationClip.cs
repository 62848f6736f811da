// Stand-in for UnityEngine.Motion, AnimationClip and AnimationEvent (Unity engine): a clip is its length, loop setting and events; it holds no curves.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        [SerializeField] private List<AnimationEvent> clipEvents = new List<AnimationEvent>();
        [SerializeField] private bool looping;

        /// <summary>Length in seconds (set when the clip is authored).</summary>
        [field: SerializeField] public float length { get; set; }

        /// <summary>As Motion.averageDuration: a clip's duration is its length.</summary>
        public float averageDuration => length;

        public bool isLooping
        {
            get { return looping; }
            set { looping = value; }
        }

        /// <summary>A copy of the clip's events, sorted by time, as in Unity.</summary>
        public AnimationEvent[] events
        {
            get { return clipEvents.ToArray(); }
            set
            {
                clipEvents.Clear();
                if (value != null) clipEvents.AddRange(value);
                clipEvents.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            clipEvents.Add(evt);
            clipEvents.Sort((a, b) => a.time.CompareTo(b.time));
        }

        internal List<AnimationEvent> EventList => clipEvents;
    }

    [System.Serializable]
    public sealed class AnimationEvent
    {
        [field: SerializeField] public float time { get; set; }
        public string functionName { get; set; } = string.Empty;
        public string stringParameter { get; set; } = string.Empty;
        [field: SerializeField] public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }
}
