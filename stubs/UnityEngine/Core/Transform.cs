// Stand-in for the Unity engine (plain): Transform and RectTransform (hierarchy, local and world
// position, rotation and scale, directions, Rotate, LookAt, point and direction conversions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public enum Space {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition = Vector3.zero;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;

        internal Transform() {
        }

        internal void CopyFrom(Transform other) {
            m_localPosition = other.m_localPosition;
            m_localRotation = other.m_localRotation;
            m_localScale = other.m_localScale;
            m_parent = other.m_parent;
            if (m_parent != null) {
                m_parent.m_children[m_parent.m_children.IndexOf(other)] = this;
            }
            m_children.AddRange(other.m_children);
            foreach (Transform c in m_children) {
                c.m_parent = this;
            }
            other.m_children.Clear();
            other.m_parent = null;
        }

        // Hierarchy
        public Transform parent {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent) {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays) {
            if (parent == m_parent) {
                return;
            }
            for (Transform t = parent; t != null; t = t.m_parent) {
                if (t == this) {
                    return;
                }
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            int oldScene = root.gameObject.m_scene;
            if (m_parent != null) {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null) {
                parent.m_children.Add(this);
            } else {
                m_gameObject.m_scene = oldScene;
            }
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.RefreshActive(m_gameObject);
        }

        private static float Div(float a, float b) {
            return b == 0f ? a : a / b;
        }

        public Transform root {
            get {
                Transform t = this;
                while (t.m_parent != null) {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index) {
            if (index < 0 || index >= m_children.Count) {
                throw new UnityException("Transform child out of bounds");
            }
            return m_children[index];
        }

        public Transform Find(string n) {
            Transform t = this;
            foreach (string part in n.Split('/')) {
                Transform found = null;
                foreach (Transform c in t.m_children) {
                    if (c.name == part) {
                        found = c;
                        break;
                    }
                }
                if (found == null) {
                    return null;
                }
                t = found;
            }
            return t;
        }

        public IEnumerator GetEnumerator() {
            return new List<Transform>(m_children).GetEnumerator();
        }

        // Local values
        public Vector3 localPosition {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation {
            get { return m_localRotation; }
            set { m_localRotation = Normalize(value); }
        }

        public Vector3 localScale {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        // World values
        public Vector3 position {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        private static Quaternion Normalize(Quaternion q) {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (m < 1e-8f) {
                return Quaternion.identity;
            }
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        // Movement
        public void Rotate(Vector3 eulers) {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo) {
            Quaternion r = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) {
                localRotation = m_localRotation * r;
            } else {
                rotation = r * rotation;
            }
        }

        public void LookAt(Vector3 worldPosition) {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) {
                return;
            }
            rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // Conversions
        public Vector3 TransformPoint(Vector3 p) {
            Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) {
            return rotation * d;
        }
    }

    public sealed class RectTransform : Transform {
        private Vector2 m_sizeDelta = new Vector2(100f, 100f);
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() {
        }

        public Vector2 anchoredPosition {
            // Anchors are not modelled: this is just the local x and y, where Unity measures
            // anchoredPosition from the anchor reference point.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        public Vector2 pivot {
            get { return m_pivot; }
            set { m_pivot = value; }
        }

        public Rect rect {
            get {
                // Built only from sizeDelta and pivot, so sizeDelta 200 by 100 with pivot 0.5, 0.5
                // gives x -100, y -50, width 200, height 100; in Unity the size also depends on
                // the anchors and the parent's rect.
                return new Rect(-m_sizeDelta.x * m_pivot.x, -m_sizeDelta.y * m_pivot.y, m_sizeDelta.x, m_sizeDelta.y);
            }
        }

        internal void CopyRectFrom(RectTransform o) {
            m_sizeDelta = o.m_sizeDelta;
            m_pivot = o.m_pivot;
        }
    }

    public class UnityException : Exception {
        public UnityException(string message) : base(message) {
        }
    }
}
