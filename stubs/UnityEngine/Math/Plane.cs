// Stand-in for the Unity engine (plain): Plane, points p with Dot(normal, p) + distance = 0.
namespace UnityEngine {
    public struct Plane {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal { get { return m_Normal; } }

        public float GetDistanceToPoint(Vector3 point) {
            return Vector3.Dot(m_Normal, point) + m_Distance;
        }

        public override string ToString() {
            return "(normal:" + m_Normal + ", distance:" + m_Distance + ")";
        }
    }
}
