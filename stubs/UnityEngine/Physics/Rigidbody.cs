// Stand-in for the Unity engine (plain): Rigidbody and ForceMode, handed on to a Jitter2 body
// (dynamic, or kinematic when isKinematic) that carries the colliders of its object.
using System;

namespace UnityEngine {
    /// <summary>
    /// Only Force and Impulse are defined here, with Unity's values; Unity's ForceMode also has
    /// Acceleration and VelocityChange.
    /// </summary>
    public enum ForceMode {
        Force = 0,
        Impulse = 1
    }

    public class Rigidbody : Component {
        [SerializeField] internal float m_mass = 1f;
        [SerializeField] internal float m_drag;
        [SerializeField] internal float m_angularDrag = 0.05f;
        [SerializeField] internal bool m_isKinematic;
        [NonSerialized] internal PhysicsBody m_sim;
        // kept while the object has no body (inactive)
        [NonSerialized] internal Vector3 m_velocity;
        [NonSerialized] internal Vector3 m_angularVelocity;
        // world force, torque and impulses gathered until the next step
        [NonSerialized] internal Vector3 m_force;
        [NonSerialized] internal Vector3 m_torque;
        [NonSerialized] internal Vector3 m_impulse;
        [NonSerialized] internal Vector3 m_angularImpulse;
        [NonSerialized] internal bool m_pending;
        [NonSerialized] internal bool m_wakePending;

        public float mass {
            get { return m_mass; }
            set {
                m_mass = Math.Max(value, 1e-7f);
                if (m_sim != null) {
                    m_sim.m_body.SetMassInertia(m_mass);
                }
            }
        }

        public float drag {
            get { return m_drag; }
            set { m_drag = Math.Max(value, 0f); }
        }

        public float angularDrag {
            get { return m_angularDrag; }
            set { m_angularDrag = Math.Max(value, 0f); }
        }

        public bool isKinematic {
            get { return m_isKinematic; }
            set {
                if (m_isKinematic != value) {
                    m_isKinematic = value;
                    Physics.Refresh(gameObject, null);
                }
            }
        }

        public Vector3 velocity {
            get { return m_sim == null ? m_velocity : Physics.ToV(m_sim.m_body.Velocity); }
            set {
                m_velocity = value;
                if (m_sim != null && !m_isKinematic) {
                    m_sim.m_body.Velocity = Physics.ToJ(value);
                }
            }
        }

        public Vector3 angularVelocity {
            get { return m_sim == null ? m_angularVelocity : Physics.ToV(m_sim.m_body.AngularVelocity); }
            set {
                m_angularVelocity = value;
                if (m_sim != null && !m_isKinematic) {
                    m_sim.m_body.AngularVelocity = Physics.ToJ(value);
                }
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
            if (mode == ForceMode.Impulse) {
                m_impulse += force;
            } else {
                m_force += force;
            }
            m_pending = true;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
            Vector3 arm = position - (m_sim != null ? Physics.ToV(m_sim.m_body.Position) : transform.position);
            if (mode == ForceMode.Impulse) {
                m_impulse += force;
                m_angularImpulse += Vector3.Cross(arm, force);
            } else {
                m_force += force;
                m_torque += Vector3.Cross(arm, force);
            }
            m_pending = true;
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
            if (mode == ForceMode.Impulse) {
                m_angularImpulse += torque;
            } else {
                m_torque += torque;
            }
            m_pending = true;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
            AddTorque(transform.rotation * torque, mode);
        }

        public bool IsSleeping() {
            return m_sim == null || (!m_sim.m_body.IsActive && !m_wakePending);
        }

        public void WakeUp() {
            if (m_sim != null) {
                m_sim.m_body.SetActivationState(true);
                m_wakePending = true;
            }
        }

        internal override void OnAttached() {
            Physics.Refresh(gameObject, null);
        }

        internal override void OnActiveChanged(bool activeInHierarchy) {
            Physics.Refresh(gameObject, null);
        }

        internal override void OnDestroyed() {
            Physics.Refresh(gameObject, this);
        }
    }
}
