/*
 * SQLite row that holds a metagame's data string; the unique kind column allows only one row per
 * kind.
 */
using SQLite4Unity3d;

namespace Galtenor.Engine.Metagames
{
    [TableAttribute("metagame_data")]
    public class MetagameData
    {
        [Unique]
        public MetagameKind MetagameKind { set; get; }
        public string Data { set; get; }
    }
}
