// Stand-in for UnityEngine.Time (Unity engine): fixed-step clock, 1/60 s per frame, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;

        static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_TimeSinceLevelLoadStart, s_FixedTime, s_FixedAccumulator;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = FrameSeconds;
        static int s_FrameCount;
        internal static bool s_InFixedStep;

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_TimeSinceLevelLoadStart = s_FixedTime = s_FixedAccumulator = 0f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = FrameSeconds;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }

        internal static void BeginFrame()
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = FrameSeconds;
            s_DeltaTime = FrameSeconds * s_TimeScale;
            s_UnscaledTime += s_UnscaledDeltaTime;
            s_Time += s_DeltaTime;
            s_FixedAccumulator += s_DeltaTime;
        }

        // Fixed steps due this frame (one a frame at timeScale 1, none while paused), as Unity's fixed timestep.
        internal static bool TryBeginFixedStep()
        {
            if (s_FixedAccumulator + 1e-6f < s_FixedDeltaTime) return false;
            s_FixedAccumulator -= s_FixedDeltaTime;
            s_FixedTime += s_FixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void OnSceneLoaded() { s_TimeSinceLevelLoadStart = s_Time; }

        /// <summary>
        /// This is always the scaled frame time, unlike Unity, where Time.time read inside
        /// FixedUpdate returns fixedTime.
        /// </summary>
        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float fixedTime { get { return s_FixedTime; } }
        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }
        public static int frameCount { get { return s_FrameCount; } }
        /// <summary>
        /// This is the simulated unscaled clock advanced 1/60 s per frame, not wall-clock time as
        /// in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
    }
}
