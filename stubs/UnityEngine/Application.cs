// Stand-in for UnityEngine.Application (Unity's player services: data folder, platform, levels), RuntimePlatform, UnityException.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // The folder the host set (Host.PersistentDataPath), created when missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Host.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string loadedLevelName
        {
            get { return Host.LoadedLevel; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }

        // Sends OnApplicationQuit to every script, then destroys everything (Host.Quit).
        public static void Quit()
        {
            Host.Quit();
        }

        // Every object but the DontDestroyOnLoad ones goes; the host builds the level's objects
        // (Host.LevelLoading). Done at the end of the frame, or of the next frame when asked between frames.
        public static void LoadLevel(string name)
        {
            Host.LoadLevel(name);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        LinuxPlayer = 13
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
