// Stand-in for the Unity engine (plain): GameObject, with active state, tag, layer, components,
// the component lookups, Find by tag and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Holds an object's flags, tag and component list, with the Transform added first, and answers
    /// component lookups by walking that list in order; Find and SendMessage go through the
    /// engine's live objects and methods.
    /// </summary>
    public sealed class GameObject : Object {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_reportedActive;
        internal bool m_isAsset;
        internal bool m_destroying;
        internal bool m_deferred;
        internal int m_scene;
        private string m_tag = "Untagged";

        public GameObject(string name) : this(name, null) {
        }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            m_scene = SceneManagement.SceneManager.SceneForNewObject();
            Engine.Register(this);
            bool rect = false;
            if (components != null) {
                foreach (Type t in components) {
                    if (typeof(RectTransform).IsAssignableFrom(t)) {
                        rect = true;
                    }
                }
            }
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            m_reportedActive = !m_deferred;
            if (components != null) {
                foreach (Type t in components) {
                    if (!typeof(Transform).IsAssignableFrom(t)) {
                        AddComponent(t);
                    }
                }
            }
        }

        // internal: a bare object without callbacks, used by Instantiate and prefab creation
        internal GameObject(string name, bool rect, bool active) {
            this.name = name;
            m_scene = SceneManagement.SceneManager.SceneForNewObject();
            m_activeSelf = active;
            Engine.Register(this);
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
        }

        public Transform transform {
            get { return m_transform; }
        }

        public GameObject gameObject {
            get { return this; }
        }

        public string tag {
            get { return m_tag; }
            set { m_tag = value ?? "Untagged"; }
        }

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        /// <summary>
        /// An undefined tag simply compares false here, while Unity logs an error for a tag that is
        /// not defined.
        /// </summary>
        public bool CompareTag(string tag) {
            return m_tag == tag;
        }

        public bool activeSelf {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy {
            get {
                Transform t = m_transform;
                while (t != null) {
                    GameObject go = t.m_gameObject;
                    if (!go.m_activeSelf || go.m_isAsset || go.m_destroying || go.m_destroyed) {
                        return false;
                    }
                    t = t.m_parent;
                }
                return true;
            }
        }

        public void SetActive(bool value) {
            if (m_destroyed || m_activeSelf == value) {
                return;
            }
            m_activeSelf = value;
            Engine.RefreshActive(this);
        }

        // Components
        public Component AddComponent(Type componentType) {
            if (m_destroyed) {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (typeof(RectTransform).IsAssignableFrom(componentType) && !(m_transform is RectTransform)) {
                    SwapToRectTransform();
                    return m_transform;
                }
                return null;
            }
            Component c = Engine.CreateComponent(this, componentType);
            c.OnAttached();
            Engine.ComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        internal void SwapToRectTransform() {
            Transform old = m_transform;
            RectTransform rt = new RectTransform();
            rt.m_gameObject = this;
            rt.CopyFrom(old);
            m_transform = rt;
            m_components[m_components.IndexOf(old)] = rt;
        }

        public Component GetComponent(Type type) {
            foreach (Component c in m_components) {
                if (type.IsInstanceOfType(c)) {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() {
            foreach (Component c in m_components) {
                if (c is T t) {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>() {
            List<T> list = new List<T>();
            foreach (Component c in m_components) {
                if (c is T t) {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            List<T> list = new List<T>();
            Engine.CollectInChildren(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            List<T> list = new List<T>();
            Engine.CollectInChildren(this, includeInactive, list, false);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type) {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            List<Component> list = new List<Component>();
            Engine.CollectInChildren(this, includeInactive, list, false, type);
            return list.ToArray();
        }

        // Find
        public static GameObject FindGameObjectWithTag(string tag) {
            // An undefined tag just finds nothing here, whereas Unity throws a UnityException for
            // a tag that is not defined.
            foreach (GameObject go in Engine.LiveObjects()) {
                if (go.activeInHierarchy && go.m_tag == tag) {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) {
            return FindGameObjectWithTag(tag);
        }

        // SendMessage
        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool received = false;
            foreach (Component c in m_components.ToArray()) {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || IsNull(mb)) {
                    continue;
                }
                MethodInfo mi = Engine.FindMethodForValue(mb.GetType(), methodName, value);
                if (mi == null) {
                    continue;
                }
                received = true;
                object[] args = mi.GetParameters().Length == 0 ? null : new object[] { value };
                Engine.InvokeLogged(mi, mb, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}
