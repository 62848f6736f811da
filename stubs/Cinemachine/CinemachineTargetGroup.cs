// Stand-in for Cinemachine's CinemachineTargetGroup (Unity package): a weighted list of targets; its transform sits at the centre of the members' bounding box, as Cinemachine places it.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        private bool IsEmpty
        {
            get
            {
                foreach (Target t in m_Targets)
                {
                    if (t.target != null && t.weight > 0f) return false;
                }
                return true;
            }
        }

        public void AddMember(Transform t, float weight, float radius)
        {
            int index = m_Targets.Length;
            Array.Resize(ref m_Targets, index + 1);
            m_Targets[index] = new Target { target = t, weight = weight, radius = radius };
        }

        public void RemoveMember(Transform t)
        {
            int index = FindMember(t);
            if (index < 0) return;
            Target[] result = new Target[m_Targets.Length - 1];
            Array.Copy(m_Targets, 0, result, 0, index);
            Array.Copy(m_Targets, index + 1, result, index, m_Targets.Length - index - 1);
            m_Targets = result;
        }

        public int FindMember(Transform t)
        {
            for (int i = 0; i < m_Targets.Length; i++)
            {
                if (m_Targets[i].target == t) return i;
            }
            return -1;
        }

        /// <summary>The bounding box of the weighted members (each grown by its radius).</summary>
        private Bounds BoundingBox
        {
            get
            {
                bool any = false;
                Bounds bounds = new Bounds(transform.position, Vector3.zero);
                foreach (Target t in m_Targets)
                {
                    if (t.target == null || t.weight <= 0f) continue;
                    Bounds member = new Bounds(t.target.position, Vector3.one * (t.radius * 2f));
                    if (!any) bounds = member;
                    else bounds.Encapsulate(member);
                    any = true;
                }
                return bounds;
            }
        }

        /// <summary>
        /// Always moves the group to the centre of the members' bounding box, which matches
        /// Cinemachine's default GroupCenter position mode. This stub offers no other position
        /// mode.
        /// </summary>
        private void LateUpdate()
        {
            if (IsEmpty) return;
            Vector3 center = BoundingBox.center;
            transform.position = center;
        }
    }
}
