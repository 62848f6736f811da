// Stand-in for Cinemachine 2 cameras (Unity package): virtual cameras with priority, follow target, lens and a framing body; the brain makes the highest-priority enabled one live, raises its activation event and moves its Unity camera there; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
        Transform Follow { get; set; }
        Transform LookAt { get; set; }
    }

    [Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;

        public static LensSettings Default => new LensSettings { OrthographicSize = 10f };
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCameraBase> enabledCameras = new List<CinemachineVirtualCameraBase>();
        private static int activationCounter;

        static CinemachineVirtualCameraBase()
        {
            UnityEngine.StandInFrameTicker.RegisterReset(() => enabledCameras.Clear());
        }

        [SerializeField] public int m_Priority = 10;
        [NonSerialized] internal int activationOrder;

        public string Name => name;

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        public abstract Transform Follow { get; set; }
        public abstract Transform LookAt { get; set; }

        protected virtual void OnEnable()
        {
            activationOrder = ++activationCounter;
            if (!enabledCameras.Contains(this)) enabledCameras.Add(this);
        }

        protected virtual void OnDisable()
        {
            enabledCameras.Remove(this);
        }

        /// <summary>Puts the camera at a position and rotation at once.</summary>
        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }

        /// <summary>Called by the brain each frame while this camera is live.</summary>
        internal virtual void UpdateCameraState()
        {
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        [SerializeField] public Transform m_Follow;
        [SerializeField] public Transform m_LookAt;
        [SerializeField] public LensSettings m_Lens = LensSettings.Default;

        public override Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        public override Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        /// <summary>The pipeline components (body, aim, noise) of this camera, on its object or a child.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T component = GetComponent<T>();
            return component != null ? component : GetComponentInChildren<T>(true);
        }

        internal override void UpdateCameraState()
        {
            CinemachineFramingTransposer body = GetCinemachineComponent<CinemachineFramingTransposer>();
            if (body != null && body.enabled && m_Follow != null)
            {
                // The framing body keeps the target at the screen centre (damping is not modelled).
                Vector3 target = m_Follow.position + body.m_TrackedObjectOffset;
                transform.position = new Vector3(target.x, target.y, transform.position.z);
            }
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            CinemachineVirtualCameraBase vcam = GetComponentInParent<CinemachineVirtualCameraBase>();
            if (vcam != null)
            {
                vcam.transform.position = pos;
                vcam.transform.rotation = rot;
            }
        }
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
        public float m_LookaheadTime;
        public float m_MinimumOrthoSize = 1f;
        public float m_MaximumOrthoSize = 5000f;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        [Serializable]
        public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera>
        {
        }

        public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();

        [NonSerialized] private CinemachineVirtualCameraBase liveCamera;

        /// <summary>The camera made live by the last update.</summary>
        public ICinemachineCamera ActiveVirtualCamera => liveCamera == null ? null : liveCamera;

        /// <summary>Picks the highest-priority enabled camera (the latest enabled on a tie), moves the Unity camera to it and raises the activation event when it changed.</summary>
        private void LateUpdate()
        {
            CinemachineVirtualCameraBase best = null;
            foreach (CinemachineVirtualCameraBase vcam in CinemachineVirtualCameraBase.enabledCameras.ToArray())
            {
                if (vcam == null || !vcam.isActiveAndEnabled) continue;
                if (best == null || vcam.Priority > best.Priority || (vcam.Priority == best.Priority && vcam.activationOrder > best.activationOrder)) best = vcam;
            }

            CinemachineVirtualCameraBase previous = liveCamera == null ? null : liveCamera;
            liveCamera = best;
            if (best != null)
            {
                best.UpdateCameraState();
                transform.position = best.transform.position;
                transform.rotation = best.transform.rotation;
                Camera output = GetComponent<Camera>();
                CinemachineVirtualCamera virtualCamera = best as CinemachineVirtualCamera;
                if (output != null && virtualCamera != null) output.orthographicSize = virtualCamera.m_Lens.OrthographicSize;
            }
            if (!ReferenceEquals(previous, best) && best != null)
            {
                m_CameraActivatedEvent.Invoke(best, previous);
            }
        }
    }
}
