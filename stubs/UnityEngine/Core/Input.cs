// Stand-in for the Unity engine (plain): Input fed by the start (not Unity API: PressKey, SetTouches),
// Touch, TouchPhase and KeyCode.
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Holds keys and touches queued by PressKey and SetTouches until BeginFrame makes them current
    /// for one frame; EndFrame clears them, and KeyCode has only Escape, with Unity's value.
    /// </summary>
    public enum KeyCode {
        Escape = 27
    }

    public enum TouchPhase {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch {
        public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase) {
            this.fingerId = fingerId;
            this.position = position;
            this.deltaPosition = deltaPosition;
            this.phase = phase;
            deltaTime = PlayerLoop.FrameTime;
            tapCount = 1;
        }

        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input {
        private static readonly HashSet<KeyCode> s_pendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        private static Touch[] s_pendingTouches = new Touch[0];
        private static Touch[] s_touches = new Touch[0];

        // Not Unity API: the key is down during the next frame only.
        public static void PressKey(KeyCode key) {
            s_pendingKeys.Add(key);
        }

        // Not Unity API: the touches seen during the next frame only.
        public static void SetTouches(params Touch[] touches) {
            s_pendingTouches = touches ?? new Touch[0];
        }

        public static bool GetKeyDown(KeyCode key) {
            return s_keys.Contains(key);
        }

        public static int touchCount {
            get { return s_touches.Length; }
        }

        public static Touch GetTouch(int index) {
            return s_touches[index];
        }

        internal static void BeginFrame() {
            s_keys.Clear();
            s_keys.UnionWith(s_pendingKeys);
            s_pendingKeys.Clear();
            s_touches = s_pendingTouches;
            s_pendingTouches = new Touch[0];
        }

        internal static void EndFrame() {
            s_keys.Clear();
            s_touches = new Touch[0];
        }

        internal static void ResetInput() {
            s_pendingKeys.Clear();
            s_pendingTouches = new Touch[0];
            EndFrame();
        }
    }
}
