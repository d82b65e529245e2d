// Stand-in for Unity's PlayerPrefs: int, float and string values kept in PlayerPrefs.json under
// Application.persistentDataPath; every change is written at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object s_Lock = new object();
        static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        static Store s_Store;
        static string s_File;

        static Store Data
        {
            get
            {
                if (s_Store == null) Reload();
                return s_Store;
            }
        }

        // Reads the file under the current persistentDataPath (PlayerLoop.Reset calls this).
        internal static void Reload()
        {
            lock (s_Lock)
            {
                s_File = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                s_Store = null;
                if (File.Exists(s_File))
                {
                    try
                    {
                        s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(s_File), s_Options);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: could not read " + s_File + ": " + e.Message);
                    }
                }
                if (s_Store == null) s_Store = new Store();
            }
        }

        static void Write()
        {
            lock (s_Lock)
            {
                File.WriteAllText(s_File, JsonSerializer.Serialize(s_Store, s_Options));
            }
        }

        static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.ints[key] = value;
            Write();
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Data.floats[key] = value;
            Write();
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.strings[key] = value ?? "";
            Write();
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Data.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float value;
            return Data.floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Data.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Remove(key);
            Write();
        }

        public static void DeleteAll()
        {
            if (s_File == null) Reload();
            s_Store = new Store();
            Write();
        }

        public static void Save()
        {
            // Unity's Save writes pending changes to disk, but here every setter has already
            // written the file. So this rewrites the same contents, and it does nothing until the
            // store has been loaded.
            if (s_Store != null) Write();
        }
    }
}
