/*
 * Report data that adds a CogTaskKind and a difficulty to BaseReportData.
 */
using Galtenor.Engine.CogTasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Galtenor.Engine.Research {    
    public class CogtaskReport : BaseReportData {       
        /// <summary>
        /// Newtonsoft writes this as the enum member's name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CogTaskKind kind;
        public int difficulty = -1;                    
    }
}
