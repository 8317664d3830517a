// Stand-in for the Unity engine (plain): Component, Behaviour and MonoBehaviour (coroutines, Invoke),
// and the hooks other stand-in components (physics) use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        [ThreadStatic] internal static GameObject s_pendingOwner;
        internal GameObject m_gameObject;

        public Component() {
            m_gameObject = s_pendingOwner;
        }

        public GameObject gameObject {
            get { return m_gameObject; }
        }

        public Transform transform {
            get { return m_gameObject == null ? null : m_gameObject.transform; }
        }

        public override string name {
            get { return m_gameObject == null ? base.name : m_gameObject.name; }
            set {
                if (m_gameObject != null) {
                    m_gameObject.name = value;
                }
            }
        }

        public bool CompareTag(string tag) {
            return m_gameObject.CompareTag(tag);
        }

        // Hooks for other stand-in components (not Unity API).
        internal virtual void OnAttached() {
        }

        internal virtual void OnActiveChanged(bool activeInHierarchy) {
        }

        internal virtual void OnDestroyed() {
        }

        public T GetComponent<T>() {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>() {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            return m_gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>() {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component {
        internal bool m_enabled = true;

        public bool enabled {
            get { return m_enabled; }
            set {
                if (m_enabled == value) {
                    return;
                }
                m_enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled {
            get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy && !m_destroyed; }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_enableCalled;
        internal Engine.Messages m_messages;

        public Coroutine StartCoroutine(IEnumerator routine) {
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value) {
            System.Reflection.MethodInfo mi = Engine.FindMethodForValue(GetType(), methodName, value);
            if (mi == null || !typeof(IEnumerator).IsAssignableFrom(mi.ReturnType)) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = mi.GetParameters().Length == 0 ? null : new object[] { value };
            IEnumerator routine;
            try {
                routine = (IEnumerator)mi.Invoke(this, args);
            } catch (System.Reflection.TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) {
            Coroutines.StopByName(this, methodName);
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) {
                routine.m_stopped = true;
            }
        }

        public void StopAllCoroutines() {
            Coroutines.StopAll(this);
        }

        /// <summary>
        /// Invoke is the only timed call this class offers; Unity's MonoBehaviour also has
        /// InvokeRepeating, CancelInvoke and IsInvoking, which are absent here.
        /// </summary>
        public void Invoke(string methodName, float time) {
            Invokes.Add(this, methodName, time);
        }
    }

    public sealed class Coroutine {
        internal MonoBehaviour m_owner;
        internal string m_name;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_waitUntil;
        internal int m_frame;
        internal bool m_stopped;
        internal bool m_done;

        internal Coroutine() {
        }
    }

    public sealed class WaitForSeconds {
        internal float m_seconds;

        public WaitForSeconds(float seconds) {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate {
    }

    public sealed class WaitForEndOfFrame {
    }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }

        public object Current {
            get { return null; }
        }

        public bool MoveNext() {
            return keepWaiting;
        }

        public virtual void Reset() {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        private float m_until = -1f;

        public WaitForSecondsRealtime(float time) {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting {
            get {
                if (m_until < 0f) {
                    m_until = Time.realtimeSinceStartup + waitTime;
                }
                // The 1e-5 second slack lets this wait end that much before its deadline, whereas
                // Unity keeps waiting while the real time is still below it.
                if (Time.realtimeSinceStartup + 1e-5f >= m_until) {
                    m_until = -1f;
                    return false;
                }
                return true;
            }
        }
    }
}
