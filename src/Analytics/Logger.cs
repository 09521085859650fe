using System.Text;
using Galtenor.Engine;
using UnityEngine;

namespace Galtenor.Analytics {
    /// <summary>
    /// Google Analytics events, each built as a measurement-protocol hit (the tracking code of the
    /// scene's AnalyticsTrackingCodeProvider, this device's id, category, action, label, value) and
    /// written to the log: there is no sender here.
    /// </summary>
    public static class Logger {
        private const string c_SingleShotFactPrefix = "Galtenor.Analytics.SingleShot.";

        private static GaltenorEnvironment s_Environment = null;
        private static string s_TrackingCode = null;

        public static void SubmitEnvironment(GaltenorEnvironment environment) {
            s_Environment = environment;
            var provider = Object.FindObjectOfType<AnalyticsTrackingCodeProvider>() as IGoogleAnalyticsTrackingCodeProvider;
            s_TrackingCode = provider != null ? provider.GetTrackingCode(Application.platform) : null;
        }

        public static void ReleaseEnvironment(GaltenorEnvironment environment) {
            if (ReferenceEquals(s_Environment, environment))
                s_Environment = null;
        }

        /// <summary>
        /// Label and value are optional: a null or empty label and a null value are left out.
        /// </summary>
        public static void ReportEvent(string category, string action, string label = null, long? value = null) {
            var hit = new StringBuilder("v=1&t=event");
            Append(hit, "tid", s_TrackingCode);
            Append(hit, "cid", SystemTools.GetDeviceId());
            Append(hit, "ec", category);
            Append(hit, "ea", action);
            Append(hit, "el", label);
            Append(hit, "ev", value.HasValue ? value.Value.ToString() : null);
            Debug.Log("Analytics: " + hit);
        }

        /// <summary>
        /// Sent once per user: a single fact in the submitted environment's database remembers
        /// each event already sent.
        /// </summary>
        public static void ReportSingleShotEvent(string category, string action, string label) {
            var db = s_Environment.Account.Database;
            var factId = string.Format("{0}{1}.{2}.{3}", c_SingleShotFactPrefix, category, action, label);
            if (db.SelectSingleFactValue(factId) == "true")
                return;

            db.UpdateSingleFactValue(factId, "true");
            ReportEvent(category, action, label);
        }

        private static void Append(StringBuilder hit, string name, string value) {
            if (!string.IsNullOrEmpty(value))
                hit.Append('&').Append(name).Append('=').Append(System.Uri.EscapeDataString(value));
        }
    }
}
