// Working replacement for Fingers (DigitalRubyShared): the component that reads the engine
// stand-in's touches each frame (Input.touchCount/GetTouch) and feeds the added gestures. A touch
// that vanishes from the input without an Ended phase counts as ended at its last position.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared {
    public class FingersScript : MonoBehaviour {
        private static FingersScript ms_instance;

        private readonly List<GestureRecognizer> m_gestures = new List<GestureRecognizer>();
        private readonly List<GestureTouch> m_touches = new List<GestureTouch>();
        private readonly Dictionary<int, Vector2> m_lastPositions = new Dictionary<int, Vector2>();
        private readonly HashSet<int> m_began = new HashSet<int>();
        private readonly HashSet<int> m_moved = new HashSet<int>();
        private readonly HashSet<int> m_ended = new HashSet<int>();

        // Found in the scene, or created (kept across scene loads) when there is none.
        public static FingersScript Instance {
            get {
                if (ms_instance == null) {
                    ms_instance = FindObjectOfType<FingersScript>();
                    if (ms_instance == null) {
                        GameObject go = new GameObject("FingersScript");
                        DontDestroyOnLoad(go);
                        ms_instance = go.AddComponent<FingersScript>();
                    }
                }
                return ms_instance;
            }
        }

        // The touches of this frame, those that ended in it included.
        public ICollection<GestureTouch> Touches { get { return m_touches; } }

        public bool AddGesture(GestureRecognizer gesture) {
            if (gesture == null || m_gestures.Contains(gesture)) {
                return false;
            }
            m_gestures.Add(gesture);
            return true;
        }

        private void Update() {
            m_touches.Clear();
            m_began.Clear();
            m_moved.Clear();
            m_ended.Clear();
            for (int i = 0; i < Input.touchCount; i++) {
                Touch touch = Input.GetTouch(i);
                Vector2 position = touch.position;
                Vector2 previous;
                if (!m_lastPositions.TryGetValue(touch.fingerId, out previous) || touch.phase == TouchPhase.Began) {
                    previous = position;
                    m_began.Add(touch.fingerId);
                }
                if (position != previous) {
                    m_moved.Add(touch.fingerId);
                }
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
                    m_ended.Add(touch.fingerId);
                }
                m_touches.Add(new GestureTouch(touch.fingerId, position.x, position.y, previous.x, previous.y));
            }
            foreach (KeyValuePair<int, Vector2> last in m_lastPositions) {
                if (!m_began.Contains(last.Key) && !ContainsTouch(last.Key)) {
                    m_ended.Add(last.Key);
                    m_touches.Add(new GestureTouch(last.Key, last.Value.x, last.Value.y, last.Value.x, last.Value.y));
                }
            }
            m_lastPositions.Clear();
            foreach (GestureTouch touch in m_touches) {
                if (!m_ended.Contains(touch.Id)) {
                    m_lastPositions[touch.Id] = new Vector2(touch.X, touch.Y);
                }
            }
            foreach (GestureRecognizer gesture in m_gestures.ToArray()) {
                gesture.ProcessFrame(m_touches, m_began, m_moved, m_ended, m_gestures);
            }
        }

        private bool ContainsTouch(int id) {
            foreach (GestureTouch touch in m_touches) {
                if (touch.Id == id) {
                    return true;
                }
            }
            return false;
        }
    }
}
