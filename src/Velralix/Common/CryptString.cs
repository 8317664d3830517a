using System;
using System.Text;

namespace Velralix.Common {
    /// <summary>
    /// Reversible scrambling of the save data: the UTF-8 bytes of the text are mixed with the
    /// bytes of the key and written as Base64. Decode undoes Encode with the same key; an empty
    /// key leaves the bytes as they are, and the empty text stays empty both ways.
    /// </summary>
    public static class CryptString {
        public static string Encode(string text, string key) {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Mix(bytes, key);
            return Convert.ToBase64String(bytes);
        }

        public static string Decode(string text, string key) {
            byte[] bytes = Convert.FromBase64String(text);
            Mix(bytes, key);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// XOR with the key repeated, so applying it twice gives the bytes back.
        /// </summary>
        private static void Mix(byte[] bytes, string key) {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);

            if (keyBytes.Length == 0) {
                return;
            }

            for (int i = 0; i < bytes.Length; i++) {
                bytes[i] ^= keyBytes[i % keyBytes.Length];
            }
        }
    }
}
