using System;

namespace Galtenor.Engine.Research {
    /// <summary>
    /// Common part of the research reports: when the report was made (UTC).
    /// </summary>
    public abstract class BaseReportData {
        public DateTime time = DateTime.UtcNow;
    }
}
