// Stand-in for the Unity engine's PlayerPrefs: typed keys kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store s_store;
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        // Reads the file of the current persistentDataPath.
        internal static void Load()
        {
            s_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), s_options) : new Store();
        }

        private static Store Data
        {
            get
            {
                if (s_store == null)
                    Load();
                return s_store;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, s_options));
        }

        private static void Remove(string a_key)
        {
            Data.Ints.Remove(a_key);
            Data.Floats.Remove(a_key);
            Data.Strings.Remove(a_key);
        }

        /// <summary>
        /// Each setter and delete writes the file at once, unlike Unity, which keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string a_key, int a_value) { Remove(a_key); Data.Ints[a_key] = a_value; Save(); }
        public static void SetFloat(string a_key, float a_value) { Remove(a_key); Data.Floats[a_key] = a_value; Save(); }
        public static void SetString(string a_key, string a_value) { Remove(a_key); Data.Strings[a_key] = a_value ?? ""; Save(); }

        public static int GetInt(string a_key, int a_default = 0)
        {
            return Data.Ints.TryGetValue(a_key, out int v) ? v : a_default;
        }

        public static float GetFloat(string a_key, float a_default = 0f)
        {
            return Data.Floats.TryGetValue(a_key, out float v) ? v : a_default;
        }

        public static string GetString(string a_key, string a_default = "")
        {
            return Data.Strings.TryGetValue(a_key, out string v) ? v : a_default;
        }

        public static bool HasKey(string a_key)
        {
            return Data.Ints.ContainsKey(a_key) || Data.Floats.ContainsKey(a_key) || Data.Strings.ContainsKey(a_key);
        }

        public static void DeleteKey(string a_key) { Remove(a_key); Save(); }

        public static void DeleteAll() { s_store = new Store(); Save(); }
    }
}
