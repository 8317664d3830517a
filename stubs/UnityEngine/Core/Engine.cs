// Stand-in for the Unity engine (plain): the internal bookkeeping of objects and the life cycle
// messages (Awake, OnEnable, Start, Update, ..., OnDestroy) called by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    internal static class Engine {
        internal sealed class Messages {
            public MethodInfo Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnDestroy;
            public MethodInfo OnApplicationQuit;
        }

        internal sealed class Calls {
            public Action Update, FixedUpdate, LateUpdate;
        }

        private static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        private static List<GameObject> s_objects = new List<GameObject>();
        private static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<MonoBehaviour, Calls> s_calls = new Dictionary<MonoBehaviour, Calls>();
        private static List<Object> s_destroyQueue = new List<Object>();
        private static List<KeyValuePair<Object, float>> s_timedDestroys = new List<KeyValuePair<Object, float>>();
        private static bool s_objectsDirty;

        private static int s_deferDepth;
        private static List<GameObject> s_deferred = new List<GameObject>();

        internal static void Register(GameObject go) {
            s_objects.Add(go);
            if (s_deferDepth > 0) {
                go.m_deferred = true;
                s_deferred.Add(go);
            }
        }

        // While a scene is built, its objects wait; then they wake in hierarchy order, as a loaded scene does.
        internal static void BeginDefer() {
            s_deferDepth++;
        }

        internal static void EndDefer() {
            if (--s_deferDepth > 0) {
                return;
            }
            List<GameObject> built = s_deferred;
            s_deferred = new List<GameObject>();
            foreach (GameObject go in built) {
                go.m_deferred = false;
            }
            foreach (GameObject go in built) {
                if (!go.m_destroyed) {
                    RefreshActive(go.transform.root.gameObject);
                }
            }
        }

        internal static IEnumerable<GameObject> LiveObjects() {
            GameObject[] all = s_objects.ToArray();
            foreach (GameObject go in all) {
                if (!go.m_destroyed && !go.m_isAsset) {
                    yield return go;
                }
            }
        }

        // ---- messages ----
        internal static Messages GetMessages(Type type) {
            Messages m;
            if (s_messages.TryGetValue(type, out m)) {
                return m;
            }
            // Only these nine messages are looked up and called by this bookkeeping; Unity's other
            // messages, such as OnValidate, Reset, OnGUI or OnBecameVisible, are not found here.
            m = new Messages();
            m.Awake = FindMessage(type, "Awake");
            m.OnEnable = FindMessage(type, "OnEnable");
            m.OnDisable = FindMessage(type, "OnDisable");
            m.Start = FindMessage(type, "Start");
            m.Update = FindMessage(type, "Update");
            m.FixedUpdate = FindMessage(type, "FixedUpdate");
            m.LateUpdate = FindMessage(type, "LateUpdate");
            m.OnDestroy = FindMessage(type, "OnDestroy");
            m.OnApplicationQuit = FindMessage(type, "OnApplicationQuit");
            s_messages[type] = m;
            return m;
        }

        private static MethodInfo FindMessage(Type type, string name) {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) {
                        return mi;
                    }
                }
            }
            return null;
        }

        private static readonly Dictionary<(Type, string, Type), MethodInfo> s_methods = new Dictionary<(Type, string, Type), MethodInfo>();

        // A method by name for Invoke/SendMessage/StartCoroutine: parameterless, or one parameter taking value.
        internal static MethodInfo FindMethodForValue(Type type, string name, object value) {
            (Type, string, Type) key = (type, name, value == null ? null : value.GetType());
            MethodInfo mi;
            if (!s_methods.TryGetValue(key, out mi)) {
                mi = SearchMethod(type, name, value);
                s_methods[key] = mi;
            }
            return mi;
        }

        private static MethodInfo SearchMethod(Type type, string name, object value) {
            MethodInfo fallback = null;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) {
                        continue;
                    }
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) {
                        if (value != null) {
                            return mi;
                        }
                        fallback = fallback ?? mi;
                    } else if (ps.Length == 0) {
                        if (value == null) {
                            return mi;
                        }
                        fallback = fallback ?? mi;
                    }
                }
            }
            return fallback;
        }

        internal static object InvokeLogged(MethodInfo mi, object target, object[] args) {
            if (mi == null) {
                return null;
            }
            try {
                return mi.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
            } catch (Exception e) {
                Debug.LogException(e);
            }
            return null;
        }

        private static void CallLogged(Action a) {
            try {
                a();
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        // ---- components ----
        internal static Component CreateComponent(GameObject go, Type type) {
            GameObject prev = Component.s_pendingOwner;
            Component.s_pendingOwner = go;
            Component c;
            try {
                c = (Component)Activator.CreateInstance(type, true);
            } catch (TargetInvocationException e) {
                throw e.InnerException ?? e;
            } finally {
                Component.s_pendingOwner = prev;
            }
            c.m_gameObject = go;
            go.m_components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) {
                mb.m_messages = GetMessages(type);
                s_behaviours.Add(mb);
            }
            return c;
        }

        // After AddComponent on a live object: Awake and OnEnable at once when the object is active.
        internal static void ComponentAdded(Component c) {
            GameObject go = c.m_gameObject;
            if (go.m_deferred || !go.m_reportedActive || !go.activeInHierarchy) {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) {
                WakeBehaviour(mb);
            }
        }

        private static void WakeBehaviour(MonoBehaviour mb) {
            if (!mb.m_awoken) {
                mb.m_awoken = true;
                InvokeLogged(mb.m_messages.Awake, mb, null);
            }
            if (mb.m_enabled && !mb.m_enableCalled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) {
                mb.m_enableCalled = true;
                InvokeLogged(mb.m_messages.OnEnable, mb, null);
            }
        }

        internal static void EnabledChanged(Behaviour b) {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_destroyed || !mb.m_gameObject.m_reportedActive) {
                return;
            }
            if (b.m_enabled) {
                if (mb.m_gameObject.activeInHierarchy) {
                    WakeBehaviour(mb);
                }
            } else if (mb.m_enableCalled) {
                mb.m_enableCalled = false;
                InvokeLogged(mb.m_messages.OnDisable, mb, null);
            }
        }

        // Brings callbacks in line with activeInHierarchy for go and its descendants (hierarchy order).
        internal static void RefreshActive(GameObject root) {
            if (root.m_isAsset || root.m_destroyed) {
                return;
            }
            RefreshRec(root.transform);
        }

        internal static void RefreshActiveForAsset(GameObject root) {
            RefreshRec(root.transform);
        }

        private static void RefreshRec(Transform t) {
            GameObject go = t.m_gameObject;
            if (go.m_destroyed || go.m_deferred) {
                return;
            }
            bool now = go.activeInHierarchy;
            if (now != go.m_reportedActive) {
                go.m_reportedActive = now;
                if (now) {
                    foreach (Component c in go.m_components.ToArray()) {
                        if (!c.m_destroyed) {
                            try {
                                c.OnActiveChanged(true);
                            } catch (Exception e) {
                                Debug.LogException(e);
                            }
                        }
                    }
                    foreach (Component c in go.m_components.ToArray()) {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && !mb.m_destroyed && go.activeInHierarchy) {
                            WakeBehaviour(mb);
                        }
                    }
                } else {
                    foreach (Component c in go.m_components.ToArray()) {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.m_enableCalled) {
                            mb.m_enableCalled = false;
                            InvokeLogged(mb.m_messages.OnDisable, mb, null);
                        }
                        if (mb != null) {
                            Coroutines.StopAll(mb);
                        }
                    }
                    foreach (Component c in go.m_components.ToArray()) {
                        try {
                            c.OnActiveChanged(false);
                        } catch (Exception e) {
                            Debug.LogException(e);
                        }
                    }
                }
            }
            foreach (Transform child in t.m_children.ToArray()) {
                if (child.m_parent == t) {
                    RefreshRec(child);
                }
            }
        }

        internal static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly, Type type = null) {
            if (!includeInactive && !go.activeInHierarchy) {
                return;
            }
            foreach (Component c in go.m_components) {
                if (type != null ? type.IsInstanceOfType(c) : c is T) {
                    list.Add((T)(object)c);
                    if (firstOnly) {
                        return;
                    }
                }
            }
            foreach (Transform child in go.transform.m_children) {
                CollectInChildren(child.m_gameObject, includeInactive, list, firstOnly, type);
                if (firstOnly && list.Count > 0) {
                    return;
                }
            }
        }

        // ---- per-frame calls ----
        private static Calls GetCalls(MonoBehaviour mb) {
            Calls c;
            if (!s_calls.TryGetValue(mb, out c)) {
                c = new Calls();
                Messages m = mb.m_messages;
                if (m.Update != null) {
                    c.Update = (Action)m.Update.CreateDelegate(typeof(Action), mb);
                }
                if (m.FixedUpdate != null) {
                    c.FixedUpdate = (Action)m.FixedUpdate.CreateDelegate(typeof(Action), mb);
                }
                if (m.LateUpdate != null) {
                    c.LateUpdate = (Action)m.LateUpdate.CreateDelegate(typeof(Action), mb);
                }
                s_calls[mb] = c;
            }
            return c;
        }

        private static MonoBehaviour[] Snapshot() {
            if (s_objectsDirty) {
                s_behaviours.RemoveAll(b => b.m_destroyed);
                s_objects.RemoveAll(o => o.m_destroyed);
                s_objectsDirty = false;
            }
            return s_behaviours.ToArray();
        }

        internal static void RunStarts() {
            foreach (MonoBehaviour mb in Snapshot()) {
                if (!mb.m_started && mb.m_awoken && mb.m_enableCalled && !mb.m_destroyed) {
                    mb.m_started = true;
                    object r = InvokeLogged(mb.m_messages.Start, mb, null);
                    if (r is System.Collections.IEnumerator routine) {
                        Coroutines.Start(mb, routine, null);
                    }
                }
            }
        }

        internal static void RunFixedUpdate() {
            foreach (MonoBehaviour mb in Snapshot()) {
                if (mb.m_messages.FixedUpdate != null && mb.m_started && mb.m_enableCalled && !mb.m_destroyed) {
                    CallLogged(GetCalls(mb).FixedUpdate);
                }
            }
        }

        internal static void RunUpdate() {
            foreach (MonoBehaviour mb in Snapshot()) {
                if (mb.m_messages.Update != null && mb.m_started && mb.m_enableCalled && !mb.m_destroyed) {
                    CallLogged(GetCalls(mb).Update);
                }
            }
        }

        internal static void RunLateUpdate() {
            foreach (MonoBehaviour mb in Snapshot()) {
                if (mb.m_messages.LateUpdate != null && mb.m_started && mb.m_enableCalled && !mb.m_destroyed) {
                    CallLogged(GetCalls(mb).LateUpdate);
                }
            }
        }

        internal static void SendApplicationQuit() {
            foreach (MonoBehaviour mb in Snapshot()) {
                if (mb.m_messages.OnApplicationQuit != null && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) {
                    InvokeLogged(mb.m_messages.OnApplicationQuit, mb, null);
                }
            }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t) {
            if (t > 0f) {
                s_timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
                return;
            }
            if (!obj.m_destroyQueued) {
                obj.m_destroyQueued = true;
                s_destroyQueue.Add(obj);
            }
        }

        internal static void ProcessDestroys() {
            if (s_timedDestroys.Count > 0) {
                List<KeyValuePair<Object, float>> due = s_timedDestroys.FindAll(p => p.Value <= Time.time + 1e-5f);
                s_timedDestroys.RemoveAll(p => p.Value <= Time.time + 1e-5f);
                foreach (KeyValuePair<Object, float> p in due) {
                    QueueDestroy(p.Key, 0f);
                }
            }
            while (s_destroyQueue.Count > 0) {
                List<Object> queue = s_destroyQueue;
                s_destroyQueue = new List<Object>();
                foreach (Object o in queue) {
                    if (!o.m_destroyed) {
                        DestroyNow(o);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj) {
            if (obj.m_destroyed) {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null) {
                DestroyGameObject(go, true);
                return;
            }
            Component c = obj as Component;
            if (c != null) {
                if (c is Transform) {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                c.m_gameObject.m_components.Remove(c);
                return;
            }
            obj.m_destroyed = true;
        }

        private static void MarkDestroying(Transform t) {
            t.m_gameObject.m_destroying = true;
            foreach (Transform child in t.m_children) {
                MarkDestroying(child);
            }
        }

        private static void DestroyGameObject(GameObject go, bool detach) {
            Transform t = go.transform;
            if (detach) {
                // an object being destroyed is no longer active in the hierarchy
                MarkDestroying(t);
            }
            if (detach && t.m_parent != null) {
                t.m_parent.m_children.Remove(t);
                t.m_parent = null;
            }
            // children first so a parent's OnDestroy still sees itself alive
            foreach (Transform child in t.m_children.ToArray()) {
                DestroyGameObject(child.m_gameObject, false);
            }
            foreach (Component c in go.m_components.ToArray()) {
                DestroyComponent(c);
            }
            go.m_destroyed = true;
            go.m_reportedActive = false;
            s_objectsDirty = true;
        }

        private static void DestroyComponent(Component c) {
            if (c.m_destroyed) {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) {
                if (mb.m_enableCalled) {
                    mb.m_enableCalled = false;
                    InvokeLogged(mb.m_messages.OnDisable, mb, null);
                }
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (mb.m_awoken) {
                    InvokeLogged(mb.m_messages.OnDestroy, mb, null);
                }
                s_calls.Remove(mb);
                s_objectsDirty = true;
            }
            try {
                c.OnDestroyed();
            } catch (Exception e) {
                Debug.LogException(e);
            }
            c.m_destroyed = true;
        }

        // Reset for tests: every object gone at once, no callbacks.
        internal static void ResetAll() {
            foreach (GameObject go in s_objects) {
                GameObject root = go.transform.root.gameObject;
                if (root.m_isAsset && Resources.IsRegisteredAsset(root)) {
                    continue;
                }
                go.m_destroyed = true;
                foreach (Component c in go.m_components) {
                    // the stand-in components' own hook only (e.g. physics bodies); no script callbacks
                    try {
                        c.OnDestroyed();
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                    c.m_destroyed = true;
                }
            }
            s_objects.RemoveAll(o => o.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_calls.Clear();
            s_destroyQueue.Clear();
            s_timedDestroys.Clear();
            s_deferDepth = 0;
            s_deferred.Clear();
        }
    }
}
