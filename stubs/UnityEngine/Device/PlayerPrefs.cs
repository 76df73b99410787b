// Stand-in for Unity's PlayerPrefs: typed key/value pairs kept in memory and written by Save() to a JSON file
// ({"ints":{..},"floats":{..},"strings":{..}}) at PlayerPrefs.Path (env PLAYERPREFS_PATH, else a file in the home
// or temp folder). Setting Path loads that file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object _lock = new object();
        static string _path;
        static Store _store;

        public static string Path
        {
            get { lock (_lock) return _path ??= DefaultPath(); }
            // Unity's PlayerPrefs has no such property; setting it drops the values held in memory
            // without saving them, and the next read or write loads them from the new file.
            set { lock (_lock) { _path = value ?? DefaultPath(); _store = null; } }
        }

        static string DefaultPath()
        {
            var env = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
            if (!string.IsNullOrEmpty(env)) return env;
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return System.IO.Path.Combine(string.IsNullOrEmpty(home) ? System.IO.Path.GetTempPath() : home, ".unity_playerprefs.json");
        }

        static Store S
        {
            get
            {
                if (_store != null) return _store;
                var path = Path;
                try { _store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
                return _store ??= new Store();
            }
        }

        static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }

        public static void SetInt(string key, int value) { lock (_lock) { Remove(key); S.ints[key] = value; } }
        public static void SetFloat(string key, float value) { lock (_lock) { Remove(key); S.floats[key] = value; } }
        public static void SetString(string key, string value) { lock (_lock) { Remove(key); S.strings[key] = value ?? ""; } }
        public static int GetInt(string key, int defaultValue = 0) { lock (_lock) return S.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { lock (_lock) return S.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { lock (_lock) return S.strings.TryGetValue(key, out var v) ? v : defaultValue; }

        /// <summary>
        /// Unity also writes preferences to disk when the application quits, but here values reach
        /// the file only through this call. It writes a .tmp file beside the target and then moves
        /// it over the target, so a write that throws leaves the old file as it was.
        /// </summary>
        public static void Save()
        {
            lock (_lock)
            {
                var path = Path;
                var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(S, Formatting.Indented));
                File.Move(tmp, path, true);
            }
        }
    }
}
