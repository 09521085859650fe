using System;

namespace Galtenor.Analytics {
    /// <summary>
    /// An analytics event set in the inspector or read from data (XmlLoader). One without a
    /// category or an action, such as Disabled, reports nothing.
    /// </summary>
    [Serializable]
    public class EventDesc {
        public string category;
        public string action;
        public string label;
        public long value;
        public bool reportValue;

        public static EventDesc Disabled {
            get { return new EventDesc(); }
        }

        /// <summary>
        /// The stored value goes with the event only when reportValue is set.
        /// </summary>
        public void Report() {
            Report(reportValue ? value : (long?)null);
        }

        public void ReportValue(long value) {
            Report((long?)value);
        }

        private void Report(long? eventValue) {
            if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(action))
                return;

            Logger.ReportEvent(category, action, label, eventValue);
        }
    }
}
