// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Key/value settings kept in Application.persistentDataPath/PlayerPrefs.json. Every change is written at once,
    /// so values survive a restart even when the program is killed.
    /// </summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static Store cache;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Store Data
        {
            get
            {
                if (cache != null) return cache;
                cache = new Store();
                string path = FilePath;
                if (File.Exists(path))
                {
                    try
                    {
                        cache = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store();
                    }
                    catch (JsonException e)
                    {
                        // A file that is not valid JSON is only logged in this stub. The settings
                        // start empty, and the next change overwrites the file.
                        Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
                    }
                }
                return cache;
            }
        }

        internal static void ResetCache()
        {
            cache = null;
        }

        private static void Write()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(Data, Formatting.Indented));
            File.Move(tmp, path, true);
        }

        private static void RemoveKey(Store d, string key)
        {
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            Store d = Data;
            RemoveKey(d, key);
            d.ints[key] = value;
            Write();
        }

        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static void SetFloat(string key, float value)
        {
            Store d = Data;
            RemoveKey(d, key);
            d.floats[key] = value;
            Write();
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float v;
            return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static void SetString(string key, string value)
        {
            Store d = Data;
            RemoveKey(d, key);
            d.strings[key] = value ?? "";
            Write();
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static bool HasKey(string key)
        {
            Store d = Data;
            return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            RemoveKey(Data, key);
            Write();
        }

        public static void DeleteAll()
        {
            cache = new Store();
            Write();
        }

        public static void Save()
        {
            Write();
        }
    }
}
