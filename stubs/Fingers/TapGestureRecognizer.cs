// Working replacement for Fingers (DigitalRubyShared): a tap is one touch that ends within
// ThresholdSeconds and moves at most ThresholdUnits inches; it goes straight to Ended.
using UnityEngine;

namespace DigitalRubyShared {
    public class TapGestureRecognizer : GestureRecognizer {
        private float m_startTime;
        private float m_startX;
        private float m_startY;

        public TapGestureRecognizer() {
            ThresholdSeconds = 0.35f;
            ThresholdUnits = 0.35f;
        }

        public float ThresholdSeconds { get; set; }

        public float ThresholdUnits { get; set; }

        protected override void OnFrame(bool touchBegan, bool touchMoved, bool touchEnded) {
            if (State != GestureRecognizerState.Possible) {
                return;
            }
            GestureTouch touch = m_tracked[0];
            if (touchBegan) {
                m_startTime = Time.unscaledTime;
                m_startX = touch.X;
                m_startY = touch.Y;
            }
            float dx = touch.X - m_startX;
            float dy = touch.Y - m_startY;
            if (Mathf.Sqrt(dx * dx + dy * dy) > PixelsFromInches(ThresholdUnits) ||
                Time.unscaledTime - m_startTime > ThresholdSeconds) {
                TrySetState(GestureRecognizerState.Failed);
                return;
            }
            if (touchEnded) {
                FocusX = touch.X;
                FocusY = touch.Y;
                TrySetState(GestureRecognizerState.Ended);
            }
        }
    }
}
