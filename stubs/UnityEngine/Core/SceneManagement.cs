// Stand-in for the Unity engine (plain): scenes built by registered builders (not Unity API:
// SceneManager.RegisterScene), SceneManager, Scene, LoadSceneMode and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Scenes are built by calling the builder registered under their name, and its index in
    /// registration order serves as the build index. LoadScene builds at once, while the async load
    /// and unload calls are queued and carried out by ProcessPending at the start of a later frame,
    /// which completes their AsyncOperation. A single-mode load first unloads every loaded scene
    /// and destroys root objects of no scene. New objects join the scene being built, or else the
    /// active one.
    /// </summary>
    public class AsyncOperation {
        private bool m_isDone;

        public bool isDone {
            get { return m_isDone; }
        }

        internal void Complete() {
            m_isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode {
        Single = 0,
        Additive = 1
    }

    public struct Scene {
        private readonly int m_handle;

        internal Scene(int handle) {
            m_handle = handle;
        }

        internal int handle {
            get { return m_handle; }
        }

        public string name {
            get {
                SceneManager.SceneData d = SceneManager.Data(m_handle);
                return d == null ? null : d.Name;
            }
        }

        public int buildIndex {
            get {
                SceneManager.SceneData d = SceneManager.Data(m_handle);
                return d == null ? -1 : d.BuildIndex;
            }
        }

        public GameObject[] GetRootGameObjects() {
            List<GameObject> roots = new List<GameObject>();
            if (m_handle == 0) {
                return roots.ToArray();
            }
            foreach (GameObject go in Engine.LiveObjects()) {
                if (go.transform.parent == null && go.m_scene == m_handle) {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public override bool Equals(object other) {
            return other is Scene s && s.m_handle == m_handle;
        }

        public override int GetHashCode() {
            return m_handle;
        }
    }

    public static class SceneManager {
        internal const int DontDestroyOnLoadHandle = -1;

        internal sealed class SceneData {
            public int Handle;
            public string Name;
            public int BuildIndex;
            public bool Loaded;
        }

        private sealed class Pending {
            public bool Load;
            public string Name;
            public LoadSceneMode Mode;
            public int Handle;
            public int Frame;
            public AsyncOperation Op;
        }

        private static readonly List<KeyValuePair<string, Action>> s_builders = new List<KeyValuePair<string, Action>>();
        private static readonly List<SceneData> s_loaded = new List<SceneData>();
        private static readonly List<SceneData> s_known = new List<SceneData>();
        private static readonly List<Pending> s_pending = new List<Pending>();
        private static readonly SceneData s_dontDestroy = new SceneData { Handle = DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
        private static int s_nextHandle = 1;
        private static int s_active;
        private static int s_building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        // Not Unity API: a scene's builder; the first registered is build index 0.
        public static void RegisterScene(string name, Action build) {
            for (int i = 0; i < s_builders.Count; i++) {
                if (s_builders[i].Key == name) {
                    s_builders[i] = new KeyValuePair<string, Action>(name, build);
                    return;
                }
            }
            s_builders.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static SceneData Data(int handle) {
            if (handle == DontDestroyOnLoadHandle) {
                return s_dontDestroy;
            }
            foreach (SceneData d in s_known) {
                if (d.Handle == handle) {
                    return d;
                }
            }
            return null;
        }

        internal static int SceneForNewObject() {
            return s_building != 0 ? s_building : s_active;
        }

        public static bool SetActiveScene(Scene scene) {
            SceneData d = Data(scene.handle);
            if (d == null || !d.Loaded || d.Handle == DontDestroyOnLoadHandle) {
                return false;
            }
            s_active = d.Handle;
            return true;
        }

        private static Scene GetSceneByName(string name) {
            foreach (SceneData d in s_loaded) {
                if (d.Name == name) {
                    return new Scene(d.Handle);
                }
            }
            return new Scene(0);
        }

        private static int IndexOf(string name) {
            for (int i = 0; i < s_builders.Count; i++) {
                if (s_builders[i].Key == name) {
                    return i;
                }
            }
            return -1;
        }

        // Builds the scene at once (single mode).
        public static void LoadScene(string sceneName) {
            if (IndexOf(sceneName) < 0) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // Unity completes a LoadScene call in the next frame, not before it returns as here.
            Build(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            if (IndexOf(sceneName) < 0) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            Pending p = new Pending { Load = true, Name = sceneName, Mode = mode, Frame = Time.s_frameCount, Op = new AsyncOperation() };
            s_pending.Add(p);
            return p.Op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) {
            SceneData d = Data(scene.handle);
            // Unloading the last loaded scene is allowed here, whereas Unity refuses it with an
            // error and returns null.
            if (d == null || !d.Loaded || d.Handle == DontDestroyOnLoadHandle) {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            Pending p = new Pending { Load = false, Handle = d.Handle, Frame = Time.s_frameCount, Op = new AsyncOperation() };
            s_pending.Add(p);
            return p.Op;
        }

        // Called by the player loop at the start of each frame.
        internal static void ProcessPending() {
            List<Pending> due = s_pending.FindAll(p => p.Frame < Time.s_frameCount);
            s_pending.RemoveAll(p => p.Frame < Time.s_frameCount);
            foreach (Pending p in due) {
                if (p.Load) {
                    Build(p.Name, p.Mode);
                } else {
                    SceneData d = Data(p.Handle);
                    if (d != null && d.Loaded) {
                        Unload(d);
                    }
                }
                p.Op.Complete();
            }
        }

        private static void Build(string name, LoadSceneMode mode) {
            if (mode == LoadSceneMode.Single) {
                foreach (SceneData old in s_loaded.ToArray()) {
                    Unload(old);
                }
                // objects that belong to no scene go as well
                foreach (GameObject go in Engine.LiveObjects()) {
                    if (go.transform.parent == null && go.m_scene == 0) {
                        Engine.DestroyNow(go);
                    }
                }
            }
            SceneData d = new SceneData { Handle = s_nextHandle++, Name = name, BuildIndex = IndexOf(name), Loaded = true };
            s_loaded.Add(d);
            s_known.Add(d);
            if (mode == LoadSceneMode.Single || s_active == 0) {
                s_active = d.Handle;
            }
            int prevBuilding = s_building;
            s_building = d.Handle;
            Engine.BeginDefer();
            try {
                s_builders[d.BuildIndex].Value();
            } catch (Exception e) {
                Debug.LogException(e);
            } finally {
                s_building = prevBuilding;
                Engine.EndDefer();
            }
            if (sceneLoaded != null) {
                try {
                    sceneLoaded(new Scene(d.Handle), mode);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private static void Unload(SceneData d) {
            foreach (GameObject go in new Scene(d.Handle).GetRootGameObjects()) {
                Engine.DestroyNow(go);
            }
            d.Loaded = false;
            s_loaded.Remove(d);
            if (s_active == d.Handle) {
                s_active = s_loaded.Count > 0 ? s_loaded[0].Handle : 0;
            }
            if (sceneUnloaded != null) {
                try {
                    sceneUnloaded(new Scene(d.Handle));
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetScenes() {
            s_loaded.Clear();
            s_known.Clear();
            s_pending.Clear();
            s_active = 0;
            s_building = 0;
            // handlers of the destroyed objects go with them
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
