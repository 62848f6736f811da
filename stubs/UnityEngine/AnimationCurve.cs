// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine): keyframed curve evaluated with Hermite interpolation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = 3
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public float inWeight;
        public float outWeight;
        public WeightedMode weightedMode;

        public Keyframe(float time, float value)
        {
            this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; inWeight = 1f / 3f; outWeight = 1f / 3f; weightedMode = WeightedMode.None;
        }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; inWeight = 1f / 3f; outWeight = 1f / 3f; weightedMode = WeightedMode.None;
        }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; this.inWeight = inWeight; this.outWeight = outWeight; weightedMode = WeightedMode.Both;
        }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();
        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) m_Keys.AddRange(keys);
            Sort();
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); Sort(); }
        }
        public Keyframe this[int index] { get { return m_Keys[index]; } }
        public int length { get { return m_Keys.Count; } }

        void Sort() { m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++)
                if (m_Keys[i].time == key.time) return -1;
            m_Keys.Add(key);
            Sort();
            return m_Keys.IndexOf(key);
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            Keyframe first = m_Keys[0], last = m_Keys[n - 1];
            float start = first.time, end = last.time;
            float span = end - start;
            if (time < start)
            {
                if (span > 0f && preWrapMode == WrapMode.Loop) time = start + Mathf.Repeat(time - start, span);
                else if (span > 0f && preWrapMode == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, span);
                else return first.value;
            }
            else if (time > end)
            {
                if (span > 0f && postWrapMode == WrapMode.Loop) time = start + Mathf.Repeat(time - start, span);
                else if (span > 0f && postWrapMode == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, span);
                else return last.value;
            }
            for (int i = 0; i < n - 1; i++)
            {
                Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
                if (time >= k0.time && time <= k1.time)
                {
                    float dt = k1.time - k0.time;
                    if (dt <= 0f) return k1.value;
                    if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
                    float t = (time - k0.time) / dt;
                    float t2 = t * t, t3 = t2 * t;
                    float h00 = 2f * t3 - 3f * t2 + 1f;
                    float h10 = t3 - 2f * t2 + t;
                    float h01 = -2f * t3 + 3f * t2;
                    float h11 = t3 - t2;
                    // Each tangent is scaled only by the segment's duration: inWeight, outWeight
                    // and weightedMode are never read here, whereas Unity bends a weighted segment
                    // by those weights.
                    return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
                }
            }
            return last.value;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0.0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0f, 0.0f), new Keyframe(timeEnd, valueEnd, 0.0f, 0.0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.m_Keys.Count != m_Keys.Count) return false;
            for (int i = 0; i < m_Keys.Count; i++) if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            return true;
        }
        public override bool Equals(object o) { return Equals(o as AnimationCurve); }
        public override int GetHashCode() { return m_Keys.Count; }
    }
}
