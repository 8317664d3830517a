// Stand-in for the Unity engine (plain): Collider and BoxCollider; the collision shapes are handed on
// to Jitter2 by Physics (a collider without a Rigidbody is a static body, a trigger never collides).
using System;

namespace UnityEngine {
    /// <summary>
    /// Unity's Collider also offers attachedRigidbody, ClosestPoint, Raycast, a physics material
    /// and other collider types. This stub has only the members shown, and BoxCollider is its only
    /// shape.
    /// </summary>
    public class Collider : Component {
        [SerializeField] internal bool m_enabled = true;
        [SerializeField] internal bool m_isTrigger;
        [NonSerialized] internal Jitter2.Collision.Shapes.RigidBodyShape m_shape;
        [NonSerialized] internal PhysicsBody m_static;

        public bool enabled {
            get { return m_enabled; }
            set {
                if (m_enabled != value) {
                    m_enabled = value;
                    Physics.Refresh(gameObject, null);
                }
            }
        }

        public bool isTrigger {
            get { return m_isTrigger; }
            set {
                if (m_isTrigger != value) {
                    m_isTrigger = value;
                    Physics.Refresh(gameObject, null);
                }
            }
        }

        // Empty for a disabled collider or an inactive object, as the engine has it.
        public Bounds bounds {
            get {
                if (!m_enabled || !gameObject.activeInHierarchy) {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                Vector3 c;
                Quaternion r;
                Vector3 h;
                WorldBox(out c, out r, out h);
                Vector3 ax = r * new Vector3(h.x, 0f, 0f);
                Vector3 ay = r * new Vector3(0f, h.y, 0f);
                Vector3 az = r * new Vector3(0f, 0f, h.z);
                Vector3 e = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(c, e * 2f);
            }
        }

        // The box in world space: centre, rotation and half extents (scale applied).
        internal virtual void WorldBox(out Vector3 center, out Quaternion rotation, out Vector3 halfExtents) {
            center = transform.position;
            rotation = transform.rotation;
            halfExtents = Vector3.zero;
        }

        // The shape in the body's frame (the body sits at the object's pose).
        internal virtual Jitter2.Collision.Shapes.RigidBodyShape CreateShape() {
            return null;
        }

        internal override void OnAttached() {
            Physics.Register(this);
            Physics.Refresh(gameObject, null);
        }

        internal override void OnActiveChanged(bool activeInHierarchy) {
            Physics.Refresh(gameObject, null);
        }

        internal override void OnDestroyed() {
            Physics.Refresh(gameObject, this);
            Physics.Unregister(this);
        }
    }

    public class BoxCollider : Collider {
        /// <summary>
        /// No public property exposes this centre here. In Unity it can be read and set through
        /// BoxCollider.center.
        /// </summary>
        [SerializeField] internal Vector3 m_center = Vector3.zero;
        [SerializeField] internal Vector3 m_size = new Vector3(1f, 1f, 1f);

        public Vector3 size {
            get { return m_size; }
            set {
                m_size = value;
                Physics.ShapeChanged(this);
            }
        }

        internal override void WorldBox(out Vector3 c, out Quaternion rotation, out Vector3 halfExtents) {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            c = t.TransformPoint(m_center);
            rotation = t.rotation;
            halfExtents = new Vector3(Math.Abs(m_size.x * s.x), Math.Abs(m_size.y * s.y), Math.Abs(m_size.z * s.z)) * 0.5f;
        }

        internal override Jitter2.Collision.Shapes.RigidBodyShape CreateShape() {
            Vector3 s = transform.lossyScale;
            Vector3 size = new Vector3(Math.Abs(m_size.x * s.x), Math.Abs(m_size.y * s.y), Math.Abs(m_size.z * s.z));
            Jitter2.Collision.Shapes.BoxShape box = new Jitter2.Collision.Shapes.BoxShape(
                Math.Max(size.x, 1e-4f), Math.Max(size.y, 1e-4f), Math.Max(size.z, 1e-4f));
            Vector3 offset = Vector3.Scale(m_center, s);
            if (offset == Vector3.zero) {
                return box;
            }
            return new Jitter2.Collision.Shapes.TransformedShape(box, Physics.ToJ(offset));
        }
    }
}
