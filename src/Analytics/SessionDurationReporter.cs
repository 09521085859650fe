using Galtenor.Engine;
using UnityEngine;

namespace Galtenor.Analytics {
    /// <summary>
    /// Measures how long an environment's session runs in the foreground (time paused does not
    /// count) and reports it through the Logger, in whole seconds, when closed.
    /// </summary>
    public class SessionDurationReporter : MonoBehaviour {
        private float startTime;
        private float duration;

        public static SessionDurationReporter Create(GaltenorEnvironment environment) {
            var go = new GameObject(typeof(SessionDurationReporter).Name);
            DontDestroyOnLoad(go);
            var reporter = go.AddComponent<SessionDurationReporter>();
            reporter.startTime = Time.realtimeSinceStartup;
            return reporter;
        }

        void OnApplicationPause(bool paused) {
            if (paused)
                duration += Time.realtimeSinceStartup - startTime;
            else
                startTime = Time.realtimeSinceStartup;
        }

        public void Close() {
            duration += Time.realtimeSinceStartup - startTime;
            Logger.ReportEvent("Session", "Duration", null, (long)duration);
            // On quit the environment closes after the scene's objects are gone, this one included.
            if (this != null)
                Destroy(gameObject);
        }
    }
}
