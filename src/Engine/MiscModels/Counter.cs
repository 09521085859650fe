/*
 * Maps a row of the counters table; the column-name constants let handwritten SQL name the same
 * columns as the mapping.
 */
using SQLite4Unity3d;

namespace Galtenor.Engine.MiscModels
{
	[Table("counters")]
	public class Counter
	{
		public const string col_DbId = "DbId";
		public const string col_CounterId = "CounterId";
		public const string col_Value = "Value";

		public Counter() { }

		[Column(col_DbId), PrimaryKey]
		public int DbId { get; set; }
		[Column(col_CounterId)]
		public string CounterId { get; set; }
		[Column(col_Value)]
		public long Value { get; set; }
	}
}
