// Stand-in for UnityEngine.Rigidbody2D (Unity 2D physics): its velocity moves the transform each physics step; dynamic bodies are stopped by solid colliders.
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public class Rigidbody2D : Component
    {
        private Vector2 m_Velocity;
        [System.NonSerialized] private bool m_HasMoveTarget;
        [System.NonSerialized] private Vector2 m_MoveTarget;

        public Rigidbody2D()
        {
            Physics2D.RegisterBody(this);
        }

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;

        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;

        public Vector2 linearVelocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        /// <summary>Force gathered for the next physics step (applied as velocity change, then cleared).</summary>
        public Vector2 totalForce { get; set; }

        public Vector2 position
        {
            get
            {
                Vector3 p = transform.position;
                return new Vector2(p.x, p.y);
            }
            set
            {
                Vector3 p = transform.position;
                transform.position = new Vector3(value.x, value.y, p.z);
            }
        }

        internal bool IsSimulatedInWorld()
        {
            return this != null && simulated && gameObject.IsLiveActive;
        }

        /// <summary>One step: velocity (and gathered force) move the transform; a dynamic body does not enter solid colliders.</summary>
        internal void Step(float deltaTime)
        {
            if (bodyType == RigidbodyType2D.Static)
            {
                m_HasMoveTarget = false;
                return;
            }
            // No gravity is applied here, so only gathered force changes a dynamic body's
            // velocity, unlike Unity, where a dynamic body also falls under gravity by default.
            if (bodyType == RigidbodyType2D.Dynamic && totalForce != Vector2.zero && mass > 0f)
            {
                m_Velocity += totalForce / mass * deltaTime;
            }
            totalForce = Vector2.zero;

            Vector2 start = position;
            Vector2 target;
            if (m_HasMoveTarget)
            {
                target = m_MoveTarget;
                m_HasMoveTarget = false;
            }
            else
            {
                if (m_Velocity == Vector2.zero || deltaTime <= 0f)
                {
                    return;
                }
                target = start + m_Velocity * deltaTime;
            }
            Vector2 delta = target - start;
            if (delta == Vector2.zero)
            {
                return;
            }
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                delta = Physics2D.LimitMove(this, delta);
            }
            if (delta != Vector2.zero)
            {
                position = start + delta;
            }
        }
    }
}
