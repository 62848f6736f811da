// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled/disabled (OnEnable/OnDisable).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || (object)m_GameObject == null) return;
                Lifecycle.OnEnabledChanged(this);
            }
        }

        internal override bool IsEnabledForLifecycle { get { return m_Enabled; } }

        public bool isActiveAndEnabled
        {
            get { return !m_Destroyed && m_Enabled && m_EnableCalled; }
        }
    }
}
