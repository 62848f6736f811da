// Stand-in for Cinemachine's impulse system (Unity package): an impulse definition creates a timed event in the impulse manager; listeners hold their settings; the shake moves no camera, since nothing is drawn; each impulse writes one `[camera] impulse …` line to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public enum ImpulseShapes
        {
            Custom = 0,
            Recoil = 1,
            Bump = 2,
            Explosion = 3,
            Rumble = 4
        }

        public enum ImpulseTypes
        {
            Uniform = 0,
            Dissipating = 1,
            Propagating = 2,
            Legacy = 3
        }

        public int m_ImpulseChannel = 1;
        public ImpulseShapes m_ImpulseShape = ImpulseShapes.Bump;
        public AnimationCurve m_CustomImpulseShape = new AnimationCurve();
        public float m_ImpulseDuration = 0.2f;
        public ImpulseTypes m_ImpulseType = ImpulseTypes.Uniform;
        public float m_DissipationRate = 0.25f;
        public float m_FrequencyGain = 1f;
        public float m_DissipationDistance = 100f;
        public float m_PropagationSpeed = 343f;

        /// <summary>Starts an impulse at position with the given velocity (direction and strength).</summary>
        public void CreateEvent(Vector3 position, Vector3 velocity)
        {
            Debug.Log($"[camera] impulse at ({position.x:0.##}, {position.y:0.##}) strength {velocity.magnitude:0.##} for {m_ImpulseDuration:0.##} s");
            CinemachineImpulseManager.Instance.AddImpulseEvent(new CinemachineImpulseManager.ImpulseEvent
            {
                m_Channel = m_ImpulseChannel,
                m_Position = position,
                m_Velocity = velocity,
                m_StartTime = Time.time,
                m_Duration = m_ImpulseDuration
            });
        }
    }

    public class CinemachineImpulseManager
    {
        public class ImpulseEvent
        {
            public int m_Channel;
            public Vector3 m_Position;
            public Vector3 m_Velocity;
            public float m_StartTime;
            public float m_Duration;

            public bool Expired => Time.time > m_StartTime + m_Duration;
        }

        private static CinemachineImpulseManager instance;
        private readonly List<ImpulseEvent> activeEvents = new List<ImpulseEvent>();

        public static CinemachineImpulseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CinemachineImpulseManager();
                    UnityEngine.StandInFrameTicker.RegisterReset(() => instance.Clear());
                }
                return instance;
            }
        }

        public void AddImpulseEvent(ImpulseEvent e)
        {
            activeEvents.RemoveAll(x => x.Expired);
            activeEvents.Add(e);
        }

        /// <summary>The events not yet over.</summary>
        internal List<ImpulseEvent> ActiveEvents
        {
            get
            {
                activeEvents.RemoveAll(x => x.Expired);
                return activeEvents;
            }
        }

        public void Clear() => activeEvents.Clear();
    }

    /// <summary>Would shake its camera with the impulses; nothing is drawn, so it only exists to be switched on or off.</summary>
    public class CinemachineImpulseListener : MonoBehaviour
    {
    }

}
