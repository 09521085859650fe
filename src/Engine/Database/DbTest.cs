/*
 * Stores the database passed at construction; Run is the public entry point.
 */
using Galtenor.Engine.Database.LowLevel;
using Galtenor.Engine.MiscModels;

namespace Galtenor.Engine.Database
{
	public class DbTest
	{
		private Database db;

		public DbTest(Database db)
		{
			this.db = db;
		}

		public void Run()
		{
		}

		private void Test_CogTaskSession()
		{
		}
	}
}
