// Stand-in for UnityEngine.Animator, RuntimeAnimatorController and AnimatorStateInfo (Unity engine): a state is the controller's clip of that name (an empty state lasts 1 s, as in Unity); time advances each frame and the clip's events are fired; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] clips = new AnimationClip[0];

        internal AnimationClip FindClip(string stateName)
        {
            foreach (AnimationClip clip in clips)
            {
                if (clip != null && clip.name == stateName) return clip;
            }
            return null;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;

        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> running = new List<Animator>();

        static Animator()
        {
            StandInFrameTicker.RegisterReset(() => running.Clear());
        }


        [System.NonSerialized] private string stateName = string.Empty;
        [System.NonSerialized] private AnimationClip stateClip;
        [System.NonSerialized] private float stateTime;
        [System.NonSerialized] private bool startPending;

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        [field: SerializeField] public float speed { get; set; } = 1f;

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            bool sameState = stateName == this.stateName;
            this.stateName = stateName ?? string.Empty;
            stateClip = runtimeAnimatorController != null ? runtimeAnimatorController.FindClip(this.stateName) : null;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                // As in Unity: without a time, a new state starts at 0 and the current state goes on.
                if (!sameState) stateTime = 0f;
            }
            else
            {
                stateTime = normalizedTime * StateLength;
            }
            startPending = true;
            if (!running.Contains(this)) running.Add(this);
            StandInFrameTicker.Register(TickAll);
        }

        private float StateLength => stateClip != null ? stateClip.length : 1f;

        /// <summary>Advances the current state by deltaTime (scaled by speed) and fires its clip's events.</summary>
        public void Update(float deltaTime)
        {
            if (string.IsNullOrEmpty(stateName)) return;
            float from = stateTime;
            stateTime += deltaTime * speed;
            bool includeStart = startPending;
            startPending = false;
            // As in Unity, normalizedTime goes on past 1 after a clip's end; events fire once per pass.
            if (stateClip != null && stateTime > from) AnimationEventDispatcher.FireBetween(gameObject, stateClip, from, stateTime, includeStart);
        }

        private static void TickAll()
        {
            Animator[] current = running.ToArray();
            foreach (Animator animator in current)
            {
                if (animator == null)
                {
                    running.Remove(animator);
                    continue;
                }
                if (animator.isActiveAndEnabled) animator.Update(Time.deltaTime);
            }
        }
    }
}
