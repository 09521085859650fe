// Stand-in for UnityEngine.PlayerPrefs (Unity's small key/value store), kept in PlayerPrefs.json in persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Store Current
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return store;
            }
        }

        // Forgets what is held in memory: the next call reads the file again.
        internal static void Unload()
        {
            store = null;
        }

        private static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Current));
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Current.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            // Every set rewrites the whole file at once, whereas Unity keeps changes in memory
            // until PlayerPrefs.Save is called or the application quits.
            Current.Ints[key] = value;
            Save();
        }

        public static string GetString(string key)
        {
            string value;
            return Current.Strings.TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Current.Strings[key] = value;
            Save();
        }
    }
}
