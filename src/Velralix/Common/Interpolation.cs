using UnityEngine;

namespace Velralix.Common {
    /// <summary>
    /// Easing from a start value to an end value; the fraction runs from 0 (start) to 1 (end).
    /// </summary>
    public static class Interpolation {
        /// <summary>
        /// Fast at first, slowing towards the end.
        /// </summary>
        public static float EaseOutSine(float start, float end, float fraction) {
            return start + (end - start) * Mathf.Sin(fraction * Mathf.PI * 0.5f);
        }

        /// <summary>
        /// Slow at first, speeding up towards the end.
        /// </summary>
        public static float EaseInSine(float start, float end, float fraction) {
            return start + (end - start) * (1f - Mathf.Cos(fraction * Mathf.PI * 0.5f));
        }

        /// <summary>
        /// Slow at both ends and fast in the middle, along two quarter circles.
        /// </summary>
        public static float EaseInOutCirc(float start, float end, float fraction) {
            float t = fraction * 2f;

            if (t < 1f) {
                return start + (end - start) * 0.5f * (1f - Mathf.Sqrt(1f - t * t));
            }

            t -= 2f;
            return start + (end - start) * 0.5f * (Mathf.Sqrt(1f - t * t) + 1f);
        }
    }
}
