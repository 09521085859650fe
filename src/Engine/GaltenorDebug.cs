using System.Diagnostics;

namespace Galtenor.Engine.Log {
    public static class GaltenorDebug {
        /// <summary>
        /// Calls to these methods, argument evaluation included, are removed at compile time unless
        /// GALTENOR_ENABLE_LOGGING is defined for the calling assembly.
        /// </summary>
        [Conditional("GALTENOR_ENABLE_LOGGING")]
        public static void Log(string fmt, params object[] prms) {
            // Format placeholders must match the argument count, or string.Format throws.
            var text = string.Format(fmt, prms);
            UnityEngine.Debug.Log(text);
        }

        [Conditional("GALTENOR_ENABLE_LOGGING")]
        public static void LogError(string fmt, params object[] prms) {
            var text = string.Format(fmt, prms);
            UnityEngine.Debug.LogError(text);
        }

        [Conditional("GALTENOR_ENABLE_LOGGING")]
        public static void LogWarning(string fmt, params object[] prms) {
            var text = string.Format(fmt, prms);
            UnityEngine.Debug.LogWarning(text);
        }
    }
}
