/*
 * Report sink: Init takes the database, Report takes text, Close ends it.
 */
using Galtenor.Engine.Database;
using Galtenor.Engine.Loader;

namespace Galtenor.Engine.Reporting
{
    public interface IReporter
    {
        void Init(Galtenor.Engine.Database.Database db);

        void Close();

        void Report(string reportContent);
    }
}
