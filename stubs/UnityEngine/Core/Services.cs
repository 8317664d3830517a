// Stand-in for the Unity engine (plain): Resources (served from registrations), PlayerPrefs (a json
// file), Application, Debug, SystemInfo, Screen, LayerMask, Random and small enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    public static class Resources {
        private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        // Not Unity API: serves asset at path. A path ending in "/" is a folder placeholder.
        public static void Register(string path, Object asset) {
            s_assets[path] = asset;
            GameObject go = asset as GameObject;
            if (go != null && !go.m_isAsset) {
                PlayerLoop.MakePrefab(go);
            }
        }

        internal static bool IsRegisteredAsset(Object asset) {
            return s_assets.ContainsValue(asset);
        }

        public static Object Load(string path) {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance) {
            Object asset;
            if (s_assets.TryGetValue(path, out asset) && Fits(asset, systemTypeInstance)) {
                return asset;
            }
            // Where Unity gives null for a path with no asset, this stub falls back to the
            // registered folder placeholder that is the longest prefix of the path and fits the
            // type.
            string best = null;
            foreach (KeyValuePair<string, Object> p in s_assets) {
                if (p.Key.EndsWith("/") && path.StartsWith(p.Key) && Fits(p.Value, systemTypeInstance)) {
                    if (best == null || p.Key.Length > best.Length) {
                        best = p.Key;
                    }
                }
            }
            return best == null ? null : s_assets[best];
        }

        public static T[] LoadAll<T>(string path) where T : Object {
            List<T> list = new List<T>();
            string folder = path.Length == 0 || path.EndsWith("/") ? path : path + "/";
            foreach (KeyValuePair<string, Object> p in s_assets) {
                if ((p.Key.StartsWith(folder) || p.Key == path) && !p.Key.EndsWith("/") && Fits(p.Value, typeof(T))) {
                    list.Add((T)Fits(p.Value, typeof(T)));
                }
            }
            return list.ToArray();
        }

        // The asset itself, or the component of that type on a GameObject asset.
        private static Object Fits(Object asset, Type type) {
            if (type.IsInstanceOfType(asset)) {
                return asset;
            }
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type)) {
                return go.GetComponent(type);
            }
            return null;
        }
    }

    public static class PlayerPrefs {
        private sealed class Data {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Data s_data;

        private static string FilePath {
            get { return Path.Combine(Application.persistentDataPath, "prefs.json"); }
        }

        private static Data D {
            get {
                if (s_data == null) {
                    Reload();
                }
                return s_data;
            }
        }

        internal static void Reload() {
            s_data = new Data();
            try {
                if (File.Exists(FilePath)) {
                    s_data = JsonSerializer.Deserialize<Data>(File.ReadAllText(FilePath)) ?? new Data();
                }
            } catch (Exception e) {
                Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
                s_data = new Data();
            }
        }

        private static void Write() {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s_data, new JsonSerializerOptions { WriteIndented = true }));
        }

        private static void Remove(string key) {
            D.ints.Remove(key);
            D.strings.Remove(key);
        }

        public static void SetInt(string key, int value) {
            Remove(key);
            D.ints[key] = value;
            // Each set rewrites the whole prefs file at once, where Unity keeps changes in memory
            // until Save or quitting.
            Write();
        }

        public static int GetInt(string key, int defaultValue) {
            int v;
            return D.ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) {
            Remove(key);
            D.strings[key] = value;
            Write();
        }

        public static string GetString(string key, string defaultValue) {
            string v;
            return D.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void Save() {
            Write();
        }

        public static bool HasKey(string key) {
            return D.ints.ContainsKey(key) || D.strings.ContainsKey(key);
        }
    }

    public enum RuntimePlatform {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19
    }

    public static class Application {
        // Not Unity API: set by Quit; the start ends when it sees it.
        public static bool IsQuitRequested { get; set; }

        public static RuntimePlatform platform {
            // Always Android, unlike Unity, which reports the platform actually running.
            get { return RuntimePlatform.Android; }
        }

        public static string persistentDataPath {
            get {
                // Unity uses a fixed per-platform folder; here it is GAME_DATA_DIR or a userdata
                // folder under the working directory, created on each read.
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) {
                    dir = Path.Combine(Directory.GetCurrentDirectory(), "userdata");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string dataPath {
            // Unlike Unity, this is the same folder as persistentDataPath.
            get { return persistentDataPath; }
        }

        public static void OpenURL(string url) {
            // Only prints the link, where Unity opens it.
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit() {
            Console.WriteLine("Quit");
            IsQuitRequested = true;
            Engine.SendApplicationQuit();
        }
    }

    public static class Debug {
        // Not Unity API: every error and warning line since Reset.
        public static readonly List<string> Logged = new List<string>();

        public static void Log(object message) {
            Console.Error.WriteLine("[Log] " + message);
        }

        public static void LogWarning(object message) {
            Write("[Warning] " + message);
        }

        public static void LogError(object message) {
            Write("[Error] " + message);
        }

        public static void LogException(Exception exception) {
            LogError(exception);
        }

        private static void Write(string line) {
            lock (Logged) {
                Logged.Add(line);
            }
            Console.Error.WriteLine(line);
        }
    }

    public static class SystemInfo {
        public static string deviceUniqueIdentifier {
            get {
                using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create()) {
                    // Derived from the full data folder path, so it changes with that folder,
                    // unlike Unity's identifier of the device.
                    byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(Application.persistentDataPath)));
                    return Convert.ToHexString(hash).ToLowerInvariant();
                }
            }
        }

        public static string deviceModel {
            get { return "Stand-in device"; }
        }

        public static string operatingSystem {
            get { return "Android OS (stand-in)"; }
        }
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen {
        /// <summary>
        /// Settable defaults; in Unity width, height and dpi come from the real display and cannot
        /// be set.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 400f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public struct LayerMask {
        private static readonly string[] s_names = new string[32];
        private int m_mask;

        static LayerMask() {
            s_names[0] = "Default";
            s_names[1] = "TransparentFX";
            s_names[2] = "Ignore Raycast";
            s_names[4] = "Water";
            s_names[5] = "UI";
        }

        public int value {
            get { return m_mask; }
            set { m_mask = value; }
        }

        public static implicit operator int(LayerMask mask) {
            return mask.m_mask;
        }

        public static implicit operator LayerMask(int intVal) {
            LayerMask m;
            m.m_mask = intVal;
            return m;
        }

        // Not Unity API: a project layer (the project's settings).
        public static void DefineLayer(int layer, string name) {
            s_names[layer] = name;
        }

        public static int NameToLayer(string layerName) {
            for (int i = 0; i < 32; i++) {
                if (s_names[i] == layerName) {
                    return i;
                }
            }
            return -1;
        }
    }

    public static class Random {
        /// <summary>
        /// A fixed seed repeats the same values on every run and after each ResetSeed, unlike
        /// Unity, which seeds differently at each start.
        /// </summary>
        private const int Seed = 12345;
        private static System.Random s_random = new System.Random(Seed);

        internal static void ResetSeed() {
            s_random = new System.Random(Seed);
        }

        public static int Range(int minInclusive, int maxExclusive) {
            if (maxExclusive <= minInclusive) {
                return minInclusive;
            }
            return s_random.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive) {
            return minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    public enum SendMessageOptions {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute {
        public readonly string header;

        public HeaderAttribute(string header) {
            this.header = header;
        }
    }
}
