// Working replacement for Fingers (DigitalRubyShared): a scale tracks two touches and begins when
// their distance changes by more than ThresholdUnits inches, executes on each move and ends when
// one of them lifts. The focus is their midpoint.
using UnityEngine;

namespace DigitalRubyShared {
    public class ScaleGestureRecognizer : GestureRecognizer {
        private bool m_hasStart;
        private float m_startDistance;

        public ScaleGestureRecognizer() {
            MaximumNumberOfTouchesToTrack = 2;
            ThresholdUnits = 0.15f;
        }

        public float ThresholdUnits { get; set; }

        protected override void OnFrame(bool touchBegan, bool touchMoved, bool touchEnded) {
            if (State == GestureRecognizerState.Failed) {
                return;
            }
            if (State == GestureRecognizerState.Possible) {
                if (m_tracked.Count < 2 || touchEnded) {
                    m_hasStart = false;
                    return;
                }
                float distance = Distance();
                if (!m_hasStart || touchBegan) {
                    m_startDistance = distance;
                    m_hasStart = true;
                } else if (Mathf.Abs(distance - m_startDistance) > PixelsFromInches(ThresholdUnits)) {
                    SetFocusToTrackedAverage();
                    TrySetState(GestureRecognizerState.Began);
                }
                return;
            }
            if (touchEnded) {
                m_hasStart = false;
                SetFocusToTrackedAverage();
                TrySetState(GestureRecognizerState.Ended);
            } else if (touchMoved) {
                SetFocusToTrackedAverage();
                TrySetState(GestureRecognizerState.Executing);
            }
        }

        private float Distance() {
            float dx = m_tracked[1].X - m_tracked[0].X;
            float dy = m_tracked[1].Y - m_tracked[0].Y;
            return Mathf.Sqrt(dx * dx + dy * dy);
        }
    }
}
