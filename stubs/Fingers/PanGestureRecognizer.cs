// Working replacement for Fingers (DigitalRubyShared): a pan begins when the tracked touches move
// more than ThresholdUnits inches from where they started, executes on each move and ends when a
// tracked touch lifts. The focus is the average of the tracked touches.
namespace DigitalRubyShared {
    public class PanGestureRecognizer : GestureRecognizer {
        private float m_startX;
        private float m_startY;

        public PanGestureRecognizer() {
            ThresholdUnits = 0.2f;
        }

        public float ThresholdUnits { get; set; }

        protected override void OnFrame(bool touchBegan, bool touchMoved, bool touchEnded) {
            if (State == GestureRecognizerState.Failed) {
                return;
            }
            if (State == GestureRecognizerState.Possible) {
                if (touchBegan) {
                    SetFocusToTrackedAverage();
                    m_startX = FocusX;
                    m_startY = FocusY;
                } else if (touchMoved && !touchEnded) {
                    SetFocusToTrackedAverage();
                    float dx = FocusX - m_startX;
                    float dy = FocusY - m_startY;
                    if (dx * dx + dy * dy > PixelsFromInches(ThresholdUnits) * PixelsFromInches(ThresholdUnits)) {
                        TrySetState(GestureRecognizerState.Began);
                    }
                }
                return;
            }
            if (touchEnded) {
                SetFocusToTrackedAverage();
                TrySetState(GestureRecognizerState.Ended);
            } else if (touchMoved) {
                SetFocusToTrackedAverage();
                TrySetState(GestureRecognizerState.Executing);
            }
        }
    }
}
