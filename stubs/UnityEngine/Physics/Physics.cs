// Stand-in for the Unity engine (plain): Physics (Simulate with gravity, Raycast, RaycastAll, SphereCast,
// SphereCastAll, CheckBox with layer masks), handed on to one Jitter2 World. Simulate takes the
// Transform moves that scripts made, steps the world, applies drag, writes the bodies' poses back
// and raises OnCollisionEnter/OnCollisionExit.
using System;
using System.Collections.Generic;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using JBody = Jitter2.Dynamics.RigidBody;

namespace UnityEngine {
    // One Jitter2 body: a Rigidbody with the colliders of its object, or one static collider.
    internal sealed class PhysicsBody {
        internal JBody m_body;
        internal Rigidbody m_rigidbody;
        internal Collider m_collider;
        internal GameObject m_gameObject;
        internal readonly List<Collider> m_colliders = new List<Collider>();
        internal Vector3 m_scale;
        internal Vector3 m_lastPosition;
        internal Quaternion m_lastRotation;
        internal Vector3 m_preVelocity;
        internal JVector m_postVelocity;
    }

    public static class Physics {
        // Settings of the simulation: one friction for every body (Jitter2 takes the larger of
        // two), no bounce.
        private const float Friction = 0.3f;
        private const int Substeps = 2;
        private const int SolverIterations = 12;
        private const int RelaxIterations = 6;
        private const float SleepVelocity = 0.1f;
        private const double SleepSeconds = 0.5;

        private sealed class Pair {
            internal Collider m_a;
            internal Collider m_b;
        }

        private static World s_world;
        /// <summary>
        /// Gravity is fixed here. Unity lets scripts read and set it through Physics.gravity, which
        /// changes the world's gravity.
        /// </summary>
        private static readonly Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);
        private static readonly List<PhysicsBody> s_bodies = new List<PhysicsBody>();
        private static readonly List<Collider> s_colliders = new List<Collider>();
        private static readonly Dictionary<ulong, Collider> s_shapes = new Dictionary<ulong, Collider>();
        private static Dictionary<long, Pair> s_pairs = new Dictionary<long, Pair>();
        private static Dictionary<long, Pair> s_nextPairs = new Dictionary<long, Pair>();

        private static World TheWorld {
            get {
                if (s_world == null) {
                    s_world = new World();
                    s_world.Gravity = ToJ(s_gravity);
                    s_world.SubstepCount = Substeps;
                    s_world.SolverIterations = (SolverIterations, RelaxIterations);
                    // repeatable runs and tests
                    s_world.SolveMode = SolveMode.Deterministic;
                }
                return s_world;
            }
        }

        // ---- simulation ----

        public static void Simulate(float step) {
            if (step <= 0f) {
                return;
            }
            Purge();
            if (s_bodies.Count == 0) {
                return;
            }
            World world = TheWorld;
            foreach (PhysicsBody sim in s_bodies) {
                TakeTransform(sim);
                Rigidbody rb = sim.m_rigidbody;
                if (rb != null) {
                    rb.m_wakePending = false;
                    if (rb.m_pending) {
                        ApplyPending(rb, sim.m_body, step);
                    }
                    sim.m_preVelocity = ToV(sim.m_body.Velocity);
                }
            }

            world.Step(step, false);

            foreach (PhysicsBody sim in s_bodies) {
                Rigidbody rb = sim.m_rigidbody;
                // kinematic bodies only move with their Transform
                if (rb == null || !sim.m_body.IsActive || sim.m_body.MotionType != MotionType.Dynamic) {
                    continue;
                }
                sim.m_postVelocity = sim.m_body.Velocity;
                ref RigidBodyData data = ref sim.m_body.Data;
                data.Velocity *= 1f / (1f + rb.m_drag * step);
                data.AngularVelocity *= 1f / (1f + rb.m_angularDrag * step);
                Transform t = sim.m_gameObject.transform;
                t.position = ToV(sim.m_body.Position);
                t.rotation = ToQ(sim.m_body.Orientation);
                sim.m_lastPosition = t.position;
                sim.m_lastRotation = t.rotation;
            }

            // Only Enter and Exit are raised. Unity also sends OnCollisionStay for every touching
            // pair each step, and the OnTrigger messages for triggers. Here a trigger sends
            // nothing.
            RaiseCollisions(step);
        }

        // A script's move of the Transform (or a new scale) is taken by the body.
        private static void TakeTransform(PhysicsBody sim) {
            Transform t = sim.m_gameObject.transform;
            Vector3 p = t.position;
            Quaternion r = t.rotation;
            if (!Same(p, sim.m_lastPosition) || !Same(r, sim.m_lastRotation)) {
                sim.m_body.Position = ToJ(p);
                sim.m_body.Orientation = ToJ(r);
                sim.m_lastPosition = p;
                sim.m_lastRotation = r;
                if (sim.m_body.MotionType == MotionType.Dynamic) {
                    sim.m_body.SetActivationState(true);
                }
            }
            if (!Same(t.lossyScale, sim.m_scale)) {
                SetShapes(sim, new List<Collider>(sim.m_colliders), true);
            }
        }

        private static void ApplyPending(Rigidbody rb, JBody body, float step) {
            if (body.MotionType == MotionType.Dynamic) {
                Vector3 dv = (rb.m_force * step + rb.m_impulse) / rb.m_mass;
                JVector angular = ToJ(rb.m_torque * step + rb.m_angularImpulse);
                JQuaternion q = body.Orientation;
                JSymmetricMatrix inverseInertia = body.InverseInertia;
                JVector local = JVector.ConjugatedTransform(angular, q);
                local = JVector.Transform(local, inverseInertia);
                JVector dw = JVector.Transform(local, q);
                body.Velocity = body.Velocity + ToJ(dv);
                body.AngularVelocity = body.AngularVelocity + dw;
                body.SetActivationState(true);
            }
            rb.m_force = Vector3.zero;
            rb.m_torque = Vector3.zero;
            rb.m_impulse = Vector3.zero;
            rb.m_angularImpulse = Vector3.zero;
            rb.m_pending = false;
        }

        // Touching collider pairs are compared with the last step's: new ones enter, lost ones exit.
        private static void RaiseCollisions(float step) {
            List<KeyValuePair<GameObject, Collision>> enters = null;
            List<KeyValuePair<GameObject, Collision>> exits = null;
            s_nextPairs.Clear();
            foreach (PhysicsBody sim in s_bodies) {
                // each contact is listed by both bodies; the pair key takes it once
                foreach (Arbiter arbiter in sim.m_body.Contacts) {
                    ref ContactData cd = ref arbiter.Handle.Data;
                    Collider a;
                    Collider b;
                    if (!s_shapes.TryGetValue(cd.Key.Key1, out a) || !s_shapes.TryGetValue(cd.Key.Key2, out b)) {
                        continue;
                    }
                    long key = PairKey(a, b);
                    if (s_nextPairs.ContainsKey(key)) {
                        continue;
                    }
                    Pair pair;
                    if (s_pairs.TryGetValue(key, out pair)) {
                        s_nextPairs[key] = pair;
                        continue;
                    }
                    pair = new Pair { m_a = a, m_b = b };
                    s_nextPairs[key] = pair;
                    if (!Reports(a, b)) {
                        continue;
                    }
                    Vector3 impulse = IsDynamic(a) ? Impulse(a, step) : -Impulse(b, step);
                    Vector3 va = PreVelocity(a);
                    Vector3 vb = PreVelocity(b);
                    if (enters == null) {
                        enters = new List<KeyValuePair<GameObject, Collision>>();
                    }
                    enters.Add(new KeyValuePair<GameObject, Collision>(a.gameObject,
                        new Collision { m_collider = b, m_impulse = impulse, m_relativeVelocity = va - vb }));
                    enters.Add(new KeyValuePair<GameObject, Collision>(b.gameObject,
                        new Collision { m_collider = a, m_impulse = -impulse, m_relativeVelocity = vb - va }));
                }
            }
            foreach (KeyValuePair<long, Pair> kv in s_pairs) {
                if (s_nextPairs.ContainsKey(kv.Key)) {
                    continue;
                }
                Collider a = kv.Value.m_a;
                Collider b = kv.Value.m_b;
                // a collider that left the simulation (disabled, inactive, destroyed) sends nothing
                if (a.m_shape == null || b.m_shape == null || !Reports(a, b)) {
                    continue;
                }
                if (exits == null) {
                    exits = new List<KeyValuePair<GameObject, Collision>>();
                }
                Vector3 va = Velocity(a);
                Vector3 vb = Velocity(b);
                exits.Add(new KeyValuePair<GameObject, Collision>(a.gameObject,
                    new Collision { m_collider = b, m_relativeVelocity = va - vb }));
                exits.Add(new KeyValuePair<GameObject, Collision>(b.gameObject,
                    new Collision { m_collider = a, m_relativeVelocity = vb - va }));
            }
            Dictionary<long, Pair> swap = s_pairs;
            s_pairs = s_nextPairs;
            s_nextPairs = swap;
            Send(exits, "OnCollisionExit");
            Send(enters, "OnCollisionEnter");
        }

        private static void Send(List<KeyValuePair<GameObject, Collision>> list, string message) {
            if (list == null) {
                return;
            }
            foreach (KeyValuePair<GameObject, Collision> kv in list) {
                if (!Object.IsNull(kv.Key) && !Object.IsNull(kv.Value.m_collider)) {
                    kv.Key.SendMessage(message, kv.Value, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // The impulse the contacts gave a dynamic body over the step (its momentum change less gravity).
        private static Vector3 Impulse(Collider c, float step) {
            PhysicsBody sim = LiveRigidbody(c.gameObject, null).m_sim;
            // This is the change in the whole body's momentum, so a body that touches several
            // colliders in one step reports the same sum for each new pair. In Unity,
            // Collision.impulse holds only that pair's contact impulses.
            Vector3 dv = ToV(sim.m_postVelocity) - sim.m_preVelocity - s_gravity * step;
            return dv * sim.m_rigidbody.m_mass;
        }

        // Collision messages need a non-kinematic Rigidbody on one side.
        private static bool Reports(Collider a, Collider b) {
            return IsDynamic(a) || IsDynamic(b);
        }

        private static bool IsDynamic(Collider c) {
            Rigidbody rb = LiveRigidbody(c.gameObject, null);
            return rb != null && rb.m_sim != null && !rb.m_isKinematic;
        }

        private static Vector3 PreVelocity(Collider c) {
            Rigidbody rb = LiveRigidbody(c.gameObject, null);
            return rb != null && rb.m_sim != null ? rb.m_sim.m_preVelocity : Vector3.zero;
        }

        private static Vector3 Velocity(Collider c) {
            Rigidbody rb = LiveRigidbody(c.gameObject, null);
            return rb != null ? rb.velocity : Vector3.zero;
        }

        private static long PairKey(Collider a, Collider b) {
            int i = a.GetInstanceID();
            int j = b.GetInstanceID();
            if (i > j) {
                int k = i;
                i = j;
                j = k;
            }
            return ((long)i << 32) | (uint)j;
        }

        // ---- bodies (called by the components' lifecycle hooks and setters) ----

        internal static void Register(Collider c) {
            if (!s_colliders.Contains(c)) {
                s_colliders.Add(c);
            }
        }

        internal static void Unregister(Collider c) {
            s_colliders.Remove(c);
        }

        /// <summary>
        /// Only the object's own components are searched. In Unity a collider on a child of a
        /// Rigidbody's object joins that Rigidbody as a compound shape. Here, through Refresh, such
        /// a collider becomes its own static body.
        /// </summary>
        internal static Rigidbody LiveRigidbody(GameObject go, Component leaving) {
            if (Object.IsNull(go)) {
                return null;
            }
            foreach (Component c in go.m_components) {
                Rigidbody rb = c as Rigidbody;
                if (rb != null && rb != leaving && !rb.m_destroyed) {
                    return rb;
                }
            }
            return null;
        }

        // Brings the bodies of one object in line with its components and active state; leaving is a
        // component being destroyed.
        internal static void Refresh(GameObject go, Component leaving) {
            if ((object)go == null) {
                return;
            }
            bool live = !go.m_destroyed && go.activeInHierarchy;
            Rigidbody rb = live ? LiveRigidbody(go, leaving) : null;
            List<Collider> colliders = new List<Collider>();
            foreach (Component c in go.m_components) {
                Collider col = c as Collider;
                if (col != null && col != leaving && !col.m_destroyed) {
                    colliders.Add(col);
                }
            }
            foreach (Component c in go.m_components) {
                Rigidbody other = c as Rigidbody;
                if (other != null && other != rb && other.m_sim != null) {
                    RemoveBody(other.m_sim);
                }
            }
            Collider leavingCollider = leaving as Collider;
            if (leavingCollider != null && leavingCollider.m_static != null) {
                RemoveBody(leavingCollider.m_static);
            }
            // statics first, so a collider moving into the Rigidbody's body keeps its new shape
            foreach (Collider col in colliders) {
                bool wanted = rb == null && live && col.m_enabled && !col.m_isTrigger;
                if (!wanted && col.m_static != null) {
                    RemoveBody(col.m_static);
                }
            }
            if (rb != null) {
                if (rb.m_sim == null) {
                    rb.m_sim = CreateBody(go, rb, null);
                }
                JBody body = rb.m_sim.m_body;
                MotionType motion = rb.m_isKinematic ? MotionType.Kinematic : MotionType.Dynamic;
                if (body.MotionType != motion) {
                    body.MotionType = motion;
                    if (motion == MotionType.Kinematic) {
                        body.Velocity = JVector.Zero;
                        body.AngularVelocity = JVector.Zero;
                    }
                }
                List<Collider> solid = new List<Collider>();
                foreach (Collider col in colliders) {
                    if (col.m_enabled && !col.m_isTrigger) {
                        solid.Add(col);
                    }
                }
                SetShapes(rb.m_sim, solid, false);
                return;
            }
            foreach (Collider col in colliders) {
                if (live && col.m_enabled && !col.m_isTrigger && col.m_static == null) {
                    col.m_static = CreateBody(go, null, col);
                    SetShapes(col.m_static, new List<Collider> { col }, true);
                }
            }
        }

        internal static void ShapeChanged(Collider c) {
            PhysicsBody sim = c.m_static;
            if (sim == null) {
                Rigidbody rb = LiveRigidbody(c.gameObject, null);
                sim = rb == null ? null : rb.m_sim;
            }
            if (sim != null && sim.m_colliders.Contains(c)) {
                SetShapes(sim, new List<Collider>(sim.m_colliders), true);
            }
        }

        private static PhysicsBody CreateBody(GameObject go, Rigidbody rb, Collider staticCollider) {
            Purge();
            PhysicsBody sim = new PhysicsBody();
            sim.m_gameObject = go;
            sim.m_rigidbody = rb;
            sim.m_collider = staticCollider;
            JBody body = TheWorld.CreateRigidBody();
            sim.m_body = body;
            body.Tag = sim;
            body.Friction = Friction;
            body.Restitution = 0f;
            body.Damping = (0f, 0f);
            body.DeactivationThreshold = (SleepVelocity, SleepVelocity);
            body.DeactivationTime = TimeSpan.FromSeconds(SleepSeconds);
            Transform t = go.transform;
            sim.m_lastPosition = t.position;
            sim.m_lastRotation = t.rotation;
            body.Position = ToJ(sim.m_lastPosition);
            body.Orientation = ToJ(sim.m_lastRotation);
            if (rb == null) {
                body.MotionType = MotionType.Static;
            } else if (rb.m_isKinematic) {
                body.MotionType = MotionType.Kinematic;
            } else {
                body.SetMassInertia(rb.m_mass);
                body.Velocity = ToJ(rb.m_velocity);
                body.AngularVelocity = ToJ(rb.m_angularVelocity);
            }
            s_bodies.Add(sim);
            return sim;
        }

        private static void RemoveBody(PhysicsBody sim) {
            ClearShapes(sim);
            Rigidbody rb = sim.m_rigidbody;
            if (rb != null) {
                rb.m_velocity = ToV(sim.m_body.Velocity);
                rb.m_angularVelocity = ToV(sim.m_body.AngularVelocity);
                rb.m_sim = null;
            }
            if (sim.m_collider != null) {
                sim.m_collider.m_static = null;
            }
            if (s_world != null && sim.m_body.IsValid) {
                s_world.Remove(sim.m_body);
            }
            s_bodies.Remove(sim);
        }

        private static void ClearShapes(PhysicsBody sim) {
            foreach (Collider c in sim.m_colliders) {
                if (c.m_shape != null) {
                    s_shapes.Remove(c.m_shape.ShapeId);
                    if (sim.m_body.IsValid) {
                        sim.m_body.RemoveShape(c.m_shape, MassInertiaUpdateMode.Preserve);
                    }
                    c.m_shape = null;
                }
            }
            sim.m_colliders.Clear();
        }

        private static void SetShapes(PhysicsBody sim, List<Collider> colliders, bool rebuild) {
            if (!rebuild && colliders.Count == sim.m_colliders.Count) {
                bool same = true;
                for (int i = 0; i < colliders.Count; i++) {
                    if (colliders[i] != sim.m_colliders[i]) {
                        same = false;
                    }
                }
                if (same) {
                    return;
                }
            }
            ClearShapes(sim);
            sim.m_scale = sim.m_gameObject.transform.lossyScale;
            foreach (Collider c in colliders) {
                RigidBodyShape shape = c.CreateShape();
                if (shape == null) {
                    continue;
                }
                c.m_shape = shape;
                sim.m_body.AddShape(shape, MassInertiaUpdateMode.Preserve);
                s_shapes[shape.ShapeId] = c;
                sim.m_colliders.Add(c);
            }
            if (sim.m_rigidbody != null) {
                sim.m_body.SetMassInertia(sim.m_rigidbody.m_mass);
            }
        }

        // Drops what objects destroyed without callbacks (a reset) left behind.
        private static void Purge() {
            for (int i = s_bodies.Count - 1; i >= 0; i--) {
                PhysicsBody sim = s_bodies[i];
                bool gone = sim.m_gameObject.m_destroyed
                    || (sim.m_rigidbody != null && sim.m_rigidbody.m_destroyed)
                    || (sim.m_collider != null && sim.m_collider.m_destroyed);
                if (gone) {
                    RemoveBody(sim);
                }
            }
            s_colliders.RemoveAll(c => c.m_destroyed);
            // a fresh world once everything is gone, so runs after a reset repeat exactly
            if (s_bodies.Count == 0 && s_world != null) {
                s_world.Dispose();
                s_world = null;
                s_pairs.Clear();
                s_shapes.Clear();
            }
        }

        // ---- queries (over the enabled colliders of active objects, triggers included) ----

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            // Unity also has overloads that take the origin and direction separately, default
            // maxDistance to infinity and layerMask to the default raycast layers, and take a
            // QueryTriggerInteraction. Here only this full form exists.
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in s_colliders) {
                RaycastHit hit;
                if (Accept(c, layerMask) && RayBox(c, ray.origin, ray.direction.normalized, maxDistance, out hit)) {
                    if (!found || hit.m_distance < hitInfo.m_distance) {
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in s_colliders) {
                RaycastHit hit;
                if (Accept(c, layerMask) && RayBox(c, ray.origin, ray.direction.normalized, maxDistance, out hit)) {
                    hits.Add(hit);
                }
            }
            // Hits are sorted nearest first here. Unity's RaycastAll returns its hits in no
            // guaranteed order.
            hits.Sort((x, y) => x.m_distance.CompareTo(y.m_distance));
            return hits.ToArray();
        }

        // Colliders that the sphere overlaps at the start are not hit (as the engine does).
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in s_colliders) {
                RaycastHit hit;
                bool overlap;
                if (Accept(c, layerMask) && SphereBox(c, ray.origin, ray.direction.normalized, radius, maxDistance, out hit, out overlap) && !overlap) {
                    if (!found || hit.m_distance < hitInfo.m_distance) {
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }

        // Colliders overlapped at the start come first with distance 0, point zero and the normal
        // against the sweep (as the engine does).
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in s_colliders) {
                RaycastHit hit;
                bool overlap;
                if (Accept(c, layerMask) && SphereBox(c, ray.origin, ray.direction.normalized, radius, maxDistance, out hit, out overlap)) {
                    hits.Add(hit);
                }
            }
            // Hits are sorted here as well, so hits that overlap at the start, at distance 0, come
            // first. Unity's SphereCastAll gives no guaranteed order.
            hits.Sort((x, y) => x.m_distance.CompareTo(y.m_distance));
            return hits.ToArray();
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask) {
            SupportPrimitives.Box probe = new SupportPrimitives.Box(ToJ(Abs(halfExtents)));
            JQuaternion probeRot = ToJ(orientation);
            JVector probePos = ToJ(center);
            foreach (Collider c in s_colliders) {
                if (!Accept(c, layermask)) {
                    continue;
                }
                Vector3 cc;
                Quaternion cr;
                Vector3 ch;
                // Each collider is tested as the box from WorldBox. Unity tests the collider's
                // actual shape.
                c.WorldBox(out cc, out cr, out ch);
                SupportPrimitives.Box box = new SupportPrimitives.Box(ToJ(ch));
                JQuaternion boxRot = ToJ(cr);
                JVector boxPos = ToJ(cc);
                if (NarrowPhase.Overlap(box, probe, boxRot, probeRot, boxPos, probePos)) {
                    return true;
                }
            }
            return false;
        }

        private static bool Accept(Collider c, int layerMask) {
            if (Object.IsNull(c) || !c.m_enabled) {
                return false;
            }
            GameObject go = c.gameObject;
            return ((1 << go.layer) & layerMask) != 0 && go.activeInHierarchy;
        }

        // Ray against the collider's box (slab test in the box's frame); a ray starting inside misses.
        private static bool RayBox(Collider c, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) {
            hit = new RaycastHit();
            Vector3 center;
            Quaternion rotation;
            Vector3 half;
            c.WorldBox(out center, out rotation, out half);
            Quaternion inv = Quaternion.Inverse(rotation);
            Vector3 lo = inv * (origin - center);
            Vector3 ld = inv * direction;
            float[] o = { lo.x, lo.y, lo.z };
            float[] d = { ld.x, ld.y, ld.z };
            float[] h = { half.x, half.y, half.z };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(d[i]) < 1e-9f) {
                    if (o[i] < -h[i] || o[i] > h[i]) {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i];
                float t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) {
                    float k = t1;
                    t1 = t2;
                    t2 = k;
                }
                if (t1 > enter) {
                    enter = t1;
                    axis = i;
                }
                if (t2 < exit) {
                    exit = t2;
                }
            }
            if (axis < 0 || enter < 0f || enter > exit || enter > maxDistance) {
                return false;
            }
            float side = d[axis] > 0f ? -1f : 1f;
            Vector3 n = axis == 0 ? new Vector3(side, 0f, 0f) : axis == 1 ? new Vector3(0f, side, 0f) : new Vector3(0f, 0f, side);
            hit.m_point = origin + direction * enter;
            hit.m_normal = rotation * n;
            hit.m_distance = enter;
            hit.m_collider = c;
            return true;
        }

        private static bool SphereBox(Collider c, Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit, out bool overlap) {
            hit = new RaycastHit();
            overlap = false;
            Vector3 center;
            Quaternion rotation;
            Vector3 half;
            c.WorldBox(out center, out rotation, out half);
            SupportPrimitives.Box box = new SupportPrimitives.Box(ToJ(half));
            SupportPrimitives.Sphere sphere = new SupportPrimitives.Sphere(radius);
            JQuaternion boxRot = ToJ(rotation);
            JQuaternion sphereRot = JQuaternion.Identity;
            JVector boxPos = ToJ(center);
            JVector spherePos = ToJ(origin);
            if (NarrowPhase.Overlap(box, sphere, boxRot, sphereRot, boxPos, spherePos)) {
                overlap = true;
                hit.m_point = Vector3.zero;
                hit.m_normal = -direction;
                hit.m_distance = 0f;
                hit.m_collider = c;
                return true;
            }
            JVector still = JVector.Zero;
            JVector sweep = ToJ(direction);
            JVector pointA;
            JVector pointB;
            JVector normal;
            float lambda;
            if (!NarrowPhase.Sweep(box, sphere, boxRot, sphereRot, boxPos, spherePos, still, sweep,
                    out pointA, out pointB, out normal, out lambda)) {
                return false;
            }
            if (lambda < 0f || lambda > maxDistance || float.IsNaN(lambda)) {
                return false;
            }
            Vector3 n = ToV(normal).normalized;
            if (Vector3.Dot(n, direction) > 0f) {
                n = -n;
            }
            hit.m_point = ToV(pointA);
            hit.m_normal = n;
            hit.m_distance = lambda;
            hit.m_collider = c;
            return true;
        }

        // ---- conversions ----

        internal static JVector ToJ(Vector3 v) {
            return new JVector(v.x, v.y, v.z);
        }

        internal static JQuaternion ToJ(Quaternion q) {
            return new JQuaternion(q.x, q.y, q.z, q.w);
        }

        internal static Vector3 ToV(JVector v) {
            return new Vector3(v.X, v.Y, v.Z);
        }

        internal static Quaternion ToQ(JQuaternion q) {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        private static Vector3 Abs(Vector3 v) {
            return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        }

        private static bool Same(Vector3 a, Vector3 b) {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        private static bool Same(Quaternion a, Quaternion b) {
            return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
        }
    }
}
