// Stand-in for the Unity engine (plain): the coroutine scheduler and the Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    internal static class Coroutines {
        private static List<Coroutine> s_all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name) {
            if (routine == null) {
                return null;
            }
            if (owner.m_destroyed || !owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_name = name;
            co.m_stack.Push(routine);
            s_all.Add(co);
            Step(co);
            return co;
        }

        private static void Finish(Coroutine co) {
            co.m_done = true;
            co.m_wait = null;
            co.m_stack.Clear();
        }

        // Runs the coroutine until its next yield.
        private static void Step(Coroutine co) {
            while (true) {
                if (co.m_stopped || co.m_owner.m_destroyed) {
                    Finish(co);
                    return;
                }
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_stopped) {
                    Finish(co);
                    return;
                }
                if (!moved) {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) {
                    co.m_stack.Push(nested);
                    continue;
                }
                co.m_wait = y;
                co.m_frame = Time.s_frameCount;
                if (y is WaitForSeconds ws) {
                    co.m_waitUntil = Time.time + ws.m_seconds;
                }
                return;
            }
        }

        private static bool Ready(Coroutine co) {
            object w = co.m_wait;
            if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) {
                return false;
            }
            if (w is WaitForSeconds) {
                return Time.time + 1e-5f >= co.m_waitUntil && Time.s_frameCount > co.m_frame;
            }
            if (w is Coroutine other) {
                return other.m_done || other.m_stopped;
            }
            if (w is AsyncOperation op) {
                return op.isDone;
            }
            return Time.s_frameCount > co.m_frame;
        }

        private static void Resume(Func<Coroutine, bool> ready) {
            Coroutine[] snapshot = s_all.ToArray();
            foreach (Coroutine co in snapshot) {
                if (co.m_done) {
                    continue;
                }
                if (co.m_stopped || co.m_owner.m_destroyed) {
                    Finish(co);
                    continue;
                }
                if (ready(co)) {
                    Step(co);
                }
            }
            s_all.RemoveAll(c => c.m_done);
        }

        internal static void ResumeNormal() {
            Resume(Ready);
        }

        internal static void ResumeFixed() {
            Resume(co => co.m_wait is WaitForFixedUpdate);
        }

        internal static void ResumeEndOfFrame() {
            Resume(co => co.m_wait is WaitForEndOfFrame);
        }

        internal static void StopByName(MonoBehaviour owner, string name) {
            foreach (Coroutine co in s_all) {
                if (co.m_owner == (object)owner && co.m_name == name) {
                    co.m_stopped = true;
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner) {
            foreach (Coroutine co in s_all) {
                if (co.m_owner == (object)owner) {
                    co.m_stopped = true;
                }
            }
        }

        internal static void Clear() {
            s_all.Clear();
        }
    }

    internal static class Invokes {
        private sealed class Entry {
            public MonoBehaviour Owner;
            public string Name;
            public float Due;
            public bool Cancelled;
        }

        private static List<Entry> s_entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time) {
            Entry e = new Entry();
            e.Owner = owner;
            e.Name = name;
            e.Due = Time.time + time;
            s_entries.Add(e);
        }

        internal static void Cancel(MonoBehaviour owner, string name) {
            foreach (Entry e in s_entries) {
                if (e.Owner == (object)owner && (name == null || e.Name == name)) {
                    e.Cancelled = true;
                }
            }
            s_entries.RemoveAll(e => e.Cancelled);
        }

        internal static void RunDue() {
            List<Entry> due = s_entries.FindAll(e => !e.Cancelled && e.Due <= Time.time + 1e-5f);
            due.Sort((a, b) => a.Due.CompareTo(b.Due));
            foreach (Entry e in due) {
                if (e.Cancelled) {
                    continue;
                }
                if (e.Owner.m_destroyed) {
                    e.Cancelled = true;
                    continue;
                }
                e.Cancelled = true;
                MethodInfo mi = Engine.FindMethodForValue(e.Owner.GetType(), e.Name, null);
                if (mi == null || mi.GetParameters().Length != 0) {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
                    continue;
                }
                Engine.InvokeLogged(mi, e.Owner, null);
            }
            s_entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Clear() {
            s_entries.Clear();
        }
    }
}
