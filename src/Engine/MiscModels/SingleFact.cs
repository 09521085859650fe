/*
 * Maps a single_facts row: a unique string id and its value.
 */
using SQLite4Unity3d;

namespace Galtenor.Engine.MiscModels
{
	[Table("single_facts")]
	public class SingleFact
	{
		public SingleFact() { }

		[Unique]
		public string FactId { get; set; }
		public string Value { get; set; }
	}
}
