// Stand-in for the Unity engine (plain): Collision (what OnCollisionEnter/OnCollisionExit receive)
// and RaycastHit (what the Physics queries return).
namespace UnityEngine {
    public class Collision {
        internal Collider m_collider;
        internal Vector3 m_impulse;
        internal Vector3 m_relativeVelocity;

        public Collider collider {
            get { return m_collider; }
        }

        public Vector3 impulse {
            get { return m_impulse; }
        }

        public Vector3 relativeVelocity {
            get { return m_relativeVelocity; }
        }
    }

    public struct RaycastHit {
        internal Vector3 m_point;
        internal Vector3 m_normal;
        /// <summary>
        /// Unity's RaycastHit exposes this publicly as distance. Here it stays internal.
        /// </summary>
        internal float m_distance;
        internal Collider m_collider;

        public Vector3 point {
            get { return m_point; }
        }

        public Vector3 normal {
            get { return m_normal; }
        }

        public Collider collider {
            get { return m_collider; }
        }
    }
}
