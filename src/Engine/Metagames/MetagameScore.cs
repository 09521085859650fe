/*
 * SQLite row that holds a metagame kind's score; the unique kind column keeps one row per kind.
 */
using SQLite4Unity3d;

namespace Galtenor.Engine.Metagames
{
    [TableAttribute("metagame_scores")]
    public class MetagameScore
    {
        [Unique]
        public MetagameKind MetagameKind { set; get; }
        public int Score { set; get; }
    }
}
