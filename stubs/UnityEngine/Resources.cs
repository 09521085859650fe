// Stand-in for UnityEngine.Resources and TextAsset (Unity's bundled assets): text files from Resources/ beside the program.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(Type, string), Object> placeholders = new Dictionary<(Type, string), Object>();

        // A TextAsset is the file Resources/<path>.<any extension> beside the program, or null;
        // any other type is a blank placeholder of that type (the same one for the same path).
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string file = FindFile(path);
                return file == null ? null : (T)(Object)new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
            }
            Object asset;
            if (!placeholders.TryGetValue((typeof(T), path), out asset))
            {
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileName(path);
                placeholders[(typeof(T), path)] = asset;
            }
            return (T)asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                {
                    return file;
                }
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string name, string text)
        {
            this.name = name;
            this.text = text;
        }

        public string text { get; private set; }
    }
}
