// Stand-in for the Unity engine (plain): the player loop (not Unity API: RunFrame, Run, Reset,
// AfterUpdate, FrameCount, prefab helpers) and Time.
using System;

namespace UnityEngine {
    /// <summary>
    /// Drives a simulated frame of a fixed 1/60 s: input, pending scenes and starts, as many fixed
    /// steps with physics as time allows, then updates, coroutines, invokes, late updates and
    /// destroys, with Time reading the counters it advances.
    /// </summary>
    public static class PlayerLoop {
        public const float FrameTime = 1f / 60f;

        public static event Action AfterUpdate;

        public static int FrameCount {
            get { return Time.s_frameCount; }
        }

        public static void RunFrame() {
            Time.s_frameCount++;
            Time.s_unscaledDeltaTime = FrameTime;
            Time.s_deltaTime = FrameTime * Time.timeScale;
            // times are kept in double so long runs do not drift
            Time.s_unscaledTime += 1.0 / 60.0;
            Time.s_time += 1.0 / 60.0 * Time.timeScale;

            Input.BeginFrame();
            SceneManagement.SceneManager.ProcessPending();
            Engine.RunStarts();

            float step = Time.fixedDeltaTime;
            while (step > 0f && Time.s_fixedTime + step <= Time.s_time + 1e-7) {
                Time.s_fixedTime += step;
                Time.s_inFixedStep = true;
                try {
                    Engine.RunFixedUpdate();
                    Simulate(step);
                    Coroutines.ResumeFixed();
                } finally {
                    Time.s_inFixedStep = false;
                }
            }

            Engine.RunStarts();
            Engine.RunUpdate();
            Coroutines.ResumeNormal();
            Invokes.RunDue();
            if (AfterUpdate != null) {
                try {
                    AfterUpdate();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
            Engine.RunLateUpdate();
            Coroutines.ResumeEndOfFrame();
            Engine.ProcessDestroys();
            Input.EndFrame();
        }

        public static void Run(float seconds) {
            double elapsed = 0.0;
            while (elapsed + 1e-6 < seconds) {
                RunFrame();
                elapsed += Time.timeScale == 0f ? 1.0 / 60.0 : 1.0 / 60.0 * Time.timeScale;
            }
        }

        private static void Simulate(float step) {
            try {
                Physics.Simulate(step);
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        // Destroys every object at once and clears scenes, time, input, coroutines and invokes.
        public static void Reset() {
            Engine.ResetAll();
            Coroutines.Clear();
            Invokes.Clear();
            SceneManagement.SceneManager.ResetScenes();
            Time.ResetTime();
            Input.ResetInput();
            PlayerPrefs.Reload();
            Random.ResetSeed();
            Debug.Logged.Clear();
            Application.IsQuitRequested = false;
        }

        // A GameObject that is an asset (a prefab): not in any scene, never active, no callbacks;
        // Instantiate makes live copies of it.
        public static GameObject CreatePrefab(string name) {
            GameObject go = new GameObject(name, false, true);
            go.m_isAsset = true;
            return go;
        }

        // Turns an existing root GameObject into a prefab asset (see CreatePrefab).
        public static void MakePrefab(GameObject go) {
            if (go.transform.parent != null) {
                go.transform.SetParent(null, true);
            }
            go.m_isAsset = true;
            Engine.RefreshActiveForAsset(go);
        }
    }

    public static class Time {
        internal static int s_frameCount;
        internal static double s_time;
        internal static double s_unscaledTime;
        internal static double s_fixedTime;
        internal static float s_deltaTime;
        internal static float s_unscaledDeltaTime;
        internal static bool s_inFixedStep;
        private static float s_timeScale = 1f;

        public static float deltaTime {
            get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
        }

        public static float unscaledDeltaTime {
            get { return s_unscaledDeltaTime; }
        }

        public static float time {
            get { return (float)(s_inFixedStep ? s_fixedTime : s_time); }
        }

        public static float unscaledTime {
            get { return (float)s_unscaledTime; }
        }

        /// <summary>
        /// This is simulated unscaled time, advancing 1/60 s per frame, not the wall-clock time
        /// Unity reports.
        /// </summary>
        public static float realtimeSinceStartup {
            get { return (float)s_unscaledTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale {
            get { return s_timeScale; }
            set { s_timeScale = Math.Max(0f, value); }
        }

        internal static void ResetTime() {
            s_frameCount = 0;
            s_time = 0.0;
            s_unscaledTime = 0.0;
            s_fixedTime = 0.0;
            s_deltaTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_inFixedStep = false;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
