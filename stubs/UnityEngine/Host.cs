// The Unity stand-in's own control surface (no Unity counterpart): runs frames, loads levels, holds input state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        internal struct PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public int frame;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static double Now;
        internal static double LevelStart;
        internal static int Frame;
        internal static string LoadedLevel = "";
        private static readonly List<string> levelIndices = new List<string>();
        private static string pendingLevel;
        private static bool loading;
        private static string persistentDataPath;

        public static float FrameStep { get; set; } = 1f / 60f;

        // DOTween's stand-in steps its tweens here.
        public static event Action FrameTick;

        // Raised by a level load once the old level's objects are gone and the new name is set.
        public static event Action<string> LevelLoading;

        public static string PersistentDataPath
        {
            get { return persistentDataPath ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityStandIn"); }
            set
            {
                persistentDataPath = value;
                PlayerPrefs.Unload();
            }
        }

        // Input: nothing is pressed unless set here. The Down/Up sets hold for one frame: RunFrame
        // clears them at its end; the Held sets, Axes and MousePosition stay until changed.
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();
        public static readonly HashSet<string> ButtonsHeld = new HashSet<string>();
        public static readonly HashSet<string> ButtonsUp = new HashSet<string>();
        public static readonly HashSet<int> MouseButtonsDown = new HashSet<int>();
        public static readonly HashSet<int> MouseButtonsUp = new HashSet<int>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static Vector3 MousePosition;

        // One frame: pending Starts, Updates, coroutines and Invokes, FrameTick, LateUpdates,
        // end-of-frame coroutines, the Starts of scripts woken during the frame, pending destroys;
        // then time advances and a pending level loads.
        public static void RunFrame()
        {
            Frame++;
            StartPending();
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b.IsLive && b.started)
                {
                    b.Send("Update");
                }
            }
            StepCoroutines(false);
            RunInvokes();
            FrameTick?.Invoke();
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b.IsLive && b.started)
                {
                    b.Send("LateUpdate");
                }
            }
            StepCoroutines(true);
            StartPending();
            DestroyPending();
            Now += FrameStep;
            LoadPendingLevel();
            KeysDown.Clear();
            KeysUp.Clear();
            ButtonsUp.Clear();
            MouseButtonsDown.Clear();
            MouseButtonsUp.Clear();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        // Sends OnApplicationQuit to every script, then destroys everything.
        public static void Quit()
        {
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                b.Send("OnApplicationQuit");
            }
            DestroyAll();
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                b.Send("OnApplicationPause", paused);
            }
        }

        // For tests: destroys everything now, forgets prefs held in memory (they are read again
        // from the file), clears the input (the controller's orientation too), sets time and the
        // level name back.
        public static void Reset()
        {
            DestroyAll();
            Coroutines.Clear();
            Invokes.Clear();
            PendingDestroy.Clear();
            pendingLevel = null;
            Now = 0;
            LevelStart = 0;
            Frame = 0;
            LoadedLevel = "";
            levelIndices.Clear();
            PlayerPrefs.Unload();
            KeysHeld.Clear();
            KeysDown.Clear();
            KeysUp.Clear();
            ButtonsHeld.Clear();
            ButtonsUp.Clear();
            MouseButtonsDown.Clear();
            MouseButtonsUp.Clear();
            Axes.Clear();
            MousePosition = Vector3.zero;
            GvrController.Orientation = Quaternion.identity;
        }

        // Application.LoadLevel: at the end of the frame when called during one, else at the end
        // of the next frame.
        internal static void LoadLevel(string name)
        {
            pendingLevel = name;
        }

        private static void StartPending()
        {
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b.IsLive && !b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
            }
        }

        private static void LoadPendingLevel()
        {
            if (loading)
            {
                return;
            }
            loading = true;
            while (pendingLevel != null)
            {
                string name = pendingLevel;
                pendingLevel = null;
                DestroyPending();
                foreach (GameObject go in Objects.ToArray())
                {
                    if (go.transform.parent == null && !go.keepOnLoad)
                    {
                        go.DestroyNow();
                    }
                }
                LoadedLevel = name;
                LevelStart = Now;
                if (!levelIndices.Contains(name))
                {
                    levelIndices.Add(name);
                }
                LevelLoading?.Invoke(name);
                // Unity passes the level's build index; here it is the name's place in the order
                // levels were first loaded since the last Reset, so the first level loaded gives
                // 0.
                int index = levelIndices.IndexOf(name);
                foreach (MonoBehaviour b in LiveBehaviours())
                {
                    b.Send("OnLevelWasLoaded", index);
                }
            }
            loading = false;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var found = new List<MonoBehaviour>();
            foreach (GameObject go in Objects)
            {
                foreach (Component c in go.components)
                {
                    var b = c as MonoBehaviour;
                    if (b != null && b.IsLive)
                    {
                        found.Add(b);
                    }
                }
            }
            return found;
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.Due(endOfFrame))
                {
                    c.Step();
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke invoke in Invokes.ToArray())
            {
                if (Frame > invoke.frame && Now + 1e-5 >= invoke.due)
                {
                    Invokes.Remove(invoke);
                    if (!invoke.target.destroyed)
                    {
                        invoke.target.Send(invoke.method);
                    }
                }
            }
        }

        private static void DestroyPending()
        {
            while (PendingDestroy.Count > 0)
            {
                Object o = PendingDestroy[0];
                PendingDestroy.RemoveAt(0);
                if (o is GameObject go)
                {
                    go.DestroyNow();
                }
                else if (o is Component c)
                {
                    c.DestroyNow();
                }
                else
                {
                    o.destroyed = true;
                }
            }
        }

        private static void DestroyAll()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            Objects.Clear();
        }
    }
}
