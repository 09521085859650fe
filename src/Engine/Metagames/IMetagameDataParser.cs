/*
 * A data parser given callbacks in Init, then fed strings; the callbacks take data, optionally
 * with a score.
 */
using Galtenor.Engine.Database;

namespace Galtenor.Engine.Metagames
{
    public interface IMetagameDataManagerCallbacks
    {
        void Update(string data);
        void Update(string data, int score);
    }

    public interface IMetagameDataParser
    {
        void Init(IMetagameDataManagerCallbacks callbacks);

        void Parse(string data);
    }
}
