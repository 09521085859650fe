/*
 * Holds a fixed, ordered list of the model types that back the database tables, from the migration
 * record type through research event reports, and hands it out as a sequence.
 */
using System;
using System.Collections.Generic;
using Galtenor.Engine.Account;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.MiscModels;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Quests;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine.Purchases;
using Galtenor.Engine.Research;
using MigrationRecord = Galtenor.Engine.Database.MigrationTool.MigrationRecord;

namespace Galtenor.Engine.Database
{
	public static class TablesList
	{
		private static readonly Type[] c_TablesList =
		{
			typeof(MigrationRecord),
			typeof(User),
			typeof(CogTaskSession),
			typeof(TutorialSettings),

			typeof(MetagameScore),
			typeof(MetagameData),
			typeof(SingleFact),
			typeof(Counter),
			typeof(DbQuest),
			typeof(DbQuestTask),
			typeof(DbTransaction),
			typeof(ResearchEventReport)
		};

		/// <summary>
		/// Returns the array itself rather than a copy, so callers see the types in declared order
		/// with the migration record type first.
		/// </summary>
		public static IEnumerable<Type> Models { get { return c_TablesList; } }
	}
}
