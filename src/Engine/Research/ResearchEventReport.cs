using System;
using SQLite4Unity3d;

namespace Galtenor.Engine.Research {
    /// <summary>
    /// One research report as stored: when it was made and its content (JSON of a BaseReportData).
    /// </summary>
    [Table("research_event_reports")]
    public class ResearchEventReport {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public DateTime DateTime { get; set; }
        public string Data { get; set; }
    }
}
