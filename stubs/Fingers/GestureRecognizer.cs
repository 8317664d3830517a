// Working replacement for Fingers (DigitalRubyShared): the gesture recognizer base, its states,
// the tracked touch and the callback type. FingersScript feeds it the touches of each frame.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace DigitalRubyShared {
    public enum GestureRecognizerState {
        Possible,
        Began,
        Executing,
        Ended,
        Failed
    }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    public struct GestureTouch {
        private readonly int m_id;
        private readonly float m_x;
        private readonly float m_y;
        private readonly float m_previousX;
        private readonly float m_previousY;

        public GestureTouch(int id, float x, float y, float previousX, float previousY) {
            m_id = id;
            m_x = x;
            m_y = y;
            m_previousX = previousX;
            m_previousY = previousY;
        }

        public int Id { get { return m_id; } }
        public float X { get { return m_x; } }
        public float Y { get { return m_y; } }
        public float PreviousX { get { return m_previousX; } }
        public float PreviousY { get { return m_previousY; } }
    }

    public abstract class GestureRecognizer {
        protected readonly List<GestureTouch> m_tracked = new List<GestureTouch>();
        private readonly ReadOnlyCollection<GestureTouch> m_trackedView;
        private readonly List<GestureRecognizer> m_simultaneous = new List<GestureRecognizer>();
        private readonly List<GestureRecognizer> m_requiredToFail = new List<GestureRecognizer>();
        private List<GestureRecognizer> m_others;

        protected GestureRecognizer() {
            m_trackedView = new ReadOnlyCollection<GestureTouch>(m_tracked);
            MaximumNumberOfTouchesToTrack = 1;
        }

        public event GestureRecognizerStateUpdatedDelegate StateUpdated;

        public GestureRecognizerState State { get; private set; }

        public float FocusX { get; protected set; }

        public float FocusY { get; protected set; }

        public int MaximumNumberOfTouchesToTrack { get; set; }

        public ReadOnlyCollection<GestureTouch> CurrentTrackedTouches { get { return m_trackedView; } }

        public void AllowSimultaneousExecution(GestureRecognizer other) {
            if (!m_simultaneous.Contains(other)) {
                m_simultaneous.Add(other);
            }
            if (!other.m_simultaneous.Contains(this)) {
                other.m_simultaneous.Add(this);
            }
        }

        public void AddRequiredGestureRecognizerToFail(GestureRecognizer other) {
            if (!m_requiredToFail.Contains(other)) {
                m_requiredToFail.Add(other);
            }
        }

        protected bool IsActive {
            get { return State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing; }
        }

        // One frame: every touch seen (ended ones at their last position) and which of them
        // began, moved or ended in this frame.
        internal void ProcessFrame(List<GestureTouch> touches, HashSet<int> began, HashSet<int> moved,
                                   HashSet<int> ended, List<GestureRecognizer> others) {
            m_others = others;
            foreach (GestureTouch touch in touches) {
                int index = IndexOf(touch.Id);
                if (index >= 0) {
                    m_tracked[index] = touch;
                }
            }
            bool anyBegan = false;
            if (State != GestureRecognizerState.Failed) {
                foreach (GestureTouch touch in touches) {
                    if (m_tracked.Count < MaximumNumberOfTouchesToTrack && began.Contains(touch.Id) &&
                        IndexOf(touch.Id) < 0) {
                        m_tracked.Add(touch);
                        anyBegan = true;
                    }
                }
            }
            bool anyMoved = false;
            List<int> endedTracked = new List<int>();
            foreach (GestureTouch touch in m_tracked) {
                anyMoved |= moved.Contains(touch.Id);
                if (ended.Contains(touch.Id)) {
                    endedTracked.Add(touch.Id);
                }
            }
            if (m_tracked.Count > 0) {
                OnFrame(anyBegan, anyMoved, endedTracked.Count > 0);
            }
            foreach (int id in endedTracked) {
                m_tracked.RemoveAt(IndexOf(id));
            }
            if (m_tracked.Count == 0 && State == GestureRecognizerState.Failed) {
                State = GestureRecognizerState.Possible;
            }
        }

        // Called every frame while touches are tracked; ended touches are still in the list.
        protected abstract void OnFrame(bool touchBegan, bool touchMoved, bool touchEnded);

        protected void SetFocusToTrackedAverage() {
            float x = 0f;
            float y = 0f;
            foreach (GestureTouch touch in m_tracked) {
                x += touch.X;
                y += touch.Y;
            }
            FocusX = x / m_tracked.Count;
            FocusY = y / m_tracked.Count;
        }

        protected static float PixelsFromInches(float units) {
            return units * Screen.dpi;
        }

        // Moves to a new state and raises StateUpdated for Began, Executing and Ended. Leaving
        // Possible waits while a required gesture has not failed, and fails while another gesture
        // runs that may not run together with this one. Ended goes back to Possible at once.
        protected bool TrySetState(GestureRecognizerState state) {
            if (state == GestureRecognizerState.Failed) {
                State = state;
                return true;
            }
            if (State == GestureRecognizerState.Possible && state != GestureRecognizerState.Possible) {
                foreach (GestureRecognizer required in m_requiredToFail) {
                    if (required.State != GestureRecognizerState.Failed) {
                        return false;
                    }
                }
                if (m_others != null) {
                    foreach (GestureRecognizer other in m_others) {
                        if (other != this && other.IsActive && !m_simultaneous.Contains(other)) {
                            State = GestureRecognizerState.Failed;
                            return false;
                        }
                    }
                }
            }
            State = state;
            if (state != GestureRecognizerState.Possible && StateUpdated != null) {
                try {
                    StateUpdated(this);
                } catch (System.Exception e) {
                    Debug.LogError(e.ToString());
                }
            }
            if (State == GestureRecognizerState.Ended) {
                State = GestureRecognizerState.Possible;
            }
            return true;
        }

        private int IndexOf(int id) {
            for (int i = 0; i < m_tracked.Count; i++) {
                if (m_tracked[i].Id == id) {
                    return i;
                }
            }
            return -1;
        }
    }
}
