// Stand-in for the Unity engine's PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            /// <summary>
            /// Strings is read from the file and counted by HasKey and DeleteKey, but this stub has
            /// no GetString or SetString, unlike Unity, which has both.
            /// </summary>
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;
        static string s_LoadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // Read from the file on first use (again if persistentDataPath has changed since).
        static Store Data
        {
            get
            {
                if (s_Store == null || s_LoadedFrom != FilePath)
                {
                    s_LoadedFrom = FilePath;
                    s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return s_Store;
            }
        }

        // A null key is the empty key, as the engine passes it on.
        static string Key(string key) => key ?? "";

        public static bool HasKey(string key) =>
            Data.Ints.ContainsKey(Key(key)) || Data.Floats.ContainsKey(Key(key)) || Data.Strings.ContainsKey(Key(key));

        public static void DeleteKey(string key)
        {
            Data.Ints.Remove(Key(key));
            Data.Floats.Remove(Key(key));
            Data.Strings.Remove(Key(key));
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Data.Ints.TryGetValue(Key(key), out int v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Data.Ints[Key(key)] = value;
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue) => Data.Floats.TryGetValue(Key(key), out float v) ? v : defaultValue;

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            Data.Floats[Key(key)] = value;
        }

        /// <summary>
        /// Only this call writes the file in this stub. Unity also writes the preferences by itself
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }
    }
}
