// Working replacement for DOTween: tweens that the engine stand-in's player loop advances once a
// frame (PlayerLoop.AfterUpdate, scaled game time), moving their targets for real.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    public delegate void TweenCallback();

    public enum Ease {
        Linear,
        InOutSine,
        OutSine,
        OutCirc,
        OutQuad
    }

    public enum RotateMode {
        Fast
    }

    public abstract class Tween {
        internal UnityEngine.Object m_target;
        internal float m_duration;
        internal float m_delay;
        internal bool m_speedBased;
        internal Ease m_ease = Ease.OutQuad;
        internal TweenCallback m_onComplete;
        internal bool m_killed;

        private bool m_started;
        private float m_elapsed;

        // Captures the start value; returns the distance to go (for speed-based tweens), or -1.
        internal abstract float Startup();

        internal abstract void Apply(float t);

        internal void Advance(float dt) {
            if (m_killed) {
                return;
            }
            if (m_target == null) {
                m_killed = true;
                return;
            }
            if (m_delay > 0f) {
                m_delay -= dt;
                if (m_delay > 0f) {
                    return;
                }
                dt = -m_delay;
                m_delay = 0f;
            }
            if (!m_started) {
                m_started = true;
                float distance = Startup();
                if (m_speedBased && distance >= 0f) {
                    m_duration = m_duration > 0f ? distance / m_duration : 0f;
                }
            }
            m_elapsed += dt;
            float p = m_duration > 0f ? Mathf.Clamp01(m_elapsed / m_duration) : 1f;
            Apply(Evaluate(m_ease, p));
            if (p >= 1f) {
                m_killed = true;
                if (m_onComplete != null) {
                    try {
                        m_onComplete();
                    } catch (Exception e) {
                        Debug.LogError(e.ToString());
                    }
                }
            }
        }

        private static float Evaluate(Ease ease, float t) {
            switch (ease) {
                case Ease.Linear:
                    return t;
                case Ease.InOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
                case Ease.OutSine:
                    return Mathf.Sin(t * Mathf.PI * 0.5f);
                case Ease.OutCirc:
                    return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public abstract class Tweener : Tween {
    }

    // One value of a target, read and written through delegates.
    internal sealed class ValueTweener<T> : Tweener {
        private readonly Func<T> m_getter;
        private readonly Action<T> m_setter;
        private readonly Func<T, T, float, T> m_lerp;
        private readonly Func<T, T, float> m_distance;
        private readonly T m_end;
        private T m_start;

        public ValueTweener(UnityEngine.Object target, Func<T> getter, Action<T> setter, T end, float duration,
                            Func<T, T, float, T> lerp, Func<T, T, float> distance) {
            m_target = target;
            m_getter = getter;
            m_setter = setter;
            m_end = end;
            m_duration = duration;
            m_lerp = lerp;
            m_distance = distance;
        }

        internal override float Startup() {
            m_start = m_getter();
            return m_distance != null ? m_distance(m_start, m_end) : -1f;
        }

        internal override void Apply(float t) {
            m_setter(t >= 1f ? m_end : m_lerp(m_start, m_end, t));
        }
    }

    // Keeps the live tweens and advances them after every frame's Update.
    internal static class TweenManager {
        private static readonly List<Tween> ms_tweens = new List<Tween>();

        public static T Add<T>(T tween) where T : Tween {
            // Re-subscribing each time keeps exactly one subscription even if the loop was reset.
            PlayerLoop.AfterUpdate -= Update;
            PlayerLoop.AfterUpdate += Update;
            ms_tweens.Add(tween);
            return tween;
        }

        public static int Kill(UnityEngine.Object target) {
            int count = 0;
            foreach (Tween tween in ms_tweens) {
                if (!tween.m_killed && ReferenceEquals(tween.m_target, target)) {
                    tween.m_killed = true;
                    count++;
                }
            }
            return count;
        }

        private static void Update() {
            float dt = Time.deltaTime;
            Tween[] tweens = ms_tweens.ToArray();
            foreach (Tween tween in tweens) {
                tween.Advance(dt);
            }
            ms_tweens.RemoveAll(t => t.m_killed);
        }
    }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            t.m_ease = ease;
            return t;
        }

        public static T SetSpeedBased<T>(this T t) where T : Tween {
            t.m_speedBased = true;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween {
            t.m_delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            t.m_onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions {
        /// <summary>
        /// The snapping argument is ignored in this stub, here and in DOAnchorPos and DOSizeDelta.
        /// DOTween rounds the tweened values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return TweenManager.Add(new ValueTweener<Vector3>(target, () => target.position, v => target.position = v,
                endValue, duration, Vector3.Lerp, Vector3.Distance));
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return TweenManager.Add(new ValueTweener<Quaternion>(target, () => target.rotation, q => target.rotation = q,
                Quaternion.Euler(endValue), duration, Quaternion.Slerp, Quaternion.Angle));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
            return TweenManager.Add(new ValueTweener<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v,
                endValue, duration, Vector2.Lerp, Vector2.Distance));
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
            return TweenManager.Add(new ValueTweener<Vector2>(target, () => target.sizeDelta, v => target.sizeDelta = v,
                endValue, duration, Vector2.Lerp, Vector2.Distance));
        }

        public static Tweener DOColor(this UnityEngine.UI.Image target, Color endValue, float duration) {
            return TweenManager.Add(new ValueTweener<Color>(target, () => target.color, c => target.color = c,
                endValue, duration, Color.Lerp, null));
        }

        public static Tweener DOColor(this UnityEngine.UI.Text target, Color endValue, float duration) {
            return TweenManager.Add(new ValueTweener<Color>(target, () => target.color, c => target.color = c,
                endValue, duration, Color.Lerp, null));
        }

        // Kills the tweens of this target without completing them; returns how many were killed.
        public static int DOKill(this Component target) {
            return TweenManager.Kill(target);
        }
    }
}
