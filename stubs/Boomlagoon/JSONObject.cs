// Working replacement for Boomlagoon JSON: the JSONObject members SaveSystem calls (Parse, Add,
// ContainsKey, the indexer's Str, ToString), with parsing and writing handed to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace Boomlagoon.JSON {
    public class JSONValue {
        public string Str { get; private set; }

        public JSONValue(string str) {
            Str = str;
        }

        public static implicit operator JSONValue(string str) {
            return new JSONValue(str);
        }
    }

    public class JSONObject {
        private readonly Dictionary<string, JSONValue> m_values = new Dictionary<string, JSONValue>();

        public JSONValue this[string key] {
            get { return m_values[key]; }
        }

        public void Add(string key, JSONValue value) {
            m_values[key] = value;
        }

        public bool ContainsKey(string key) {
            return m_values.ContainsKey(key);
        }

        /// <summary>An empty or unreadable text, or one that is not an object, gives null.</summary>
        public static JSONObject Parse(string jsonString) {
            if (string.IsNullOrEmpty(jsonString)) return null;

            try {
                using (JsonDocument doc = JsonDocument.Parse(jsonString)) {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;

                    JSONObject result = new JSONObject();
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject()) {
                        // Non-string values are kept as their raw JSON text in Str, so the number
                        // 3 gives "3". Boomlagoon keeps them typed and sets Str only for strings,
                        // and ToString here writes every value back as a string.
                        string str = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                        result.m_values[p.Name] = new JSONValue(str);
                    }
                    return result;
                }
            } catch (JsonException) {
                return null;
            }
        }

        public override string ToString() {
            Dictionary<string, string> plain = new Dictionary<string, string>();
            foreach (KeyValuePair<string, JSONValue> pair in m_values) {
                plain[pair.Key] = pair.Value.Str;
            }
            return JsonSerializer.Serialize(plain);
        }
    }
}
