// Working replacement for Lean Localization: GetTranslationText reads the English phrases from
// Localization/Phrases.txt next to the running program (shipped with the main code, one
// `key=value` a line). A missing key answers the key itself.
using System;
using System.Collections.Generic;
using System.IO;

namespace Lean.Localization {
    public static class LeanLocalization {
        private static Dictionary<string, string> ms_phrases;

        public static string GetTranslationText(string name) {
            if (ms_phrases == null) {
                ms_phrases = Load(Path.Combine(AppContext.BaseDirectory, "Localization", "Phrases.txt"));
            }

            string text;
            return name != null && ms_phrases.TryGetValue(name, out text) ? text : name;
        }

        private static Dictionary<string, string> Load(string path) {
            Dictionary<string, string> phrases = new Dictionary<string, string>();
            if (!File.Exists(path)) {
                UnityEngine.Debug.LogWarning("LeanLocalization: no phrases at " + path);
                return phrases;
            }

            foreach (string line in File.ReadAllLines(path)) {
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("#")) continue;
                phrases[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return phrases;
        }
    }
}
