// Stand-in for the Unity engine (plain): Object, the base of every engine object, with
// destroyed-equals-null, Destroy at the end of the frame, Instantiate (deep copy) and FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Gives each object a running id and treats destroyed objects as null in comparisons and bool
    /// tests; Destroy is queued to the engine, and the finds scan the engine's live objects.
    /// </summary>
    public class Object {
        private static int s_nextId = 1;
        private string m_name = "";
        private int m_instanceId;
        internal bool m_destroyed;
        internal bool m_destroyQueued;

        public Object() {
            m_instanceId = s_nextId++;
        }

        public virtual string name {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID() {
            return m_instanceId;
        }

        public override string ToString() {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsNull(Object o) {
            return (object)o == null || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            bool an = IsNull(a);
            bool bn = IsNull(b);
            if (an || bn) {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public static implicit operator bool(Object exists) {
            return !IsNull(exists);
        }

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) {
                return;
            }
            Engine.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject;
            if (go == null && target is Component) {
                go = ((Component)target).gameObject;
            }
            if (go != null) {
                // Here a child's root is marked and no warning is logged, whereas Unity warns that
                // DontDestroyOnLoad works only for root objects.
                go.transform.root.gameObject.m_scene = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
            }
        }

        // Instantiate
        public static Object Instantiate(Object original) {
            return Cloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent) {
            return Cloner.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) {
            return Cloner.Clone(original, parent, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // Find (active objects only)
        public static Object FindObjectOfType(Type type) {
            // Only components are searched here, so asking for GameObject finds nothing, whereas
            // Unity also returns GameObjects and other object types.
            foreach (GameObject go in Engine.LiveObjects()) {
                if (!go.activeInHierarchy) {
                    continue;
                }
                foreach (Component c in go.m_components) {
                    if (type.IsInstanceOfType(c) && !IsNull(c)) {
                        return c;
                    }
                }
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type) {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.LiveObjects()) {
                if (!go.activeInHierarchy) {
                    continue;
                }
                foreach (Component c in go.m_components) {
                    if (type.IsInstanceOfType(c) && !IsNull(c)) {
                        found.Add(c);
                    }
                }
            }
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) {
                arr.SetValue(found[i], i);
            }
            return (Object[])arr;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return (T[])FindObjectsOfType(typeof(T));
        }

        internal Object ShallowCopy() {
            Object copy = (Object)MemberwiseClone();
            copy.m_instanceId = s_nextId++;
            copy.m_destroyed = false;
            copy.m_destroyQueued = false;
            return copy;
        }
    }
}
