/*
 * A per-kind metagame factory: it reports its MetagameKind and creates the executor, tutorial
 * executor, audio executor and data parser.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Database;
using Galtenor.Engine.Tutorials;

namespace Galtenor.Engine.Metagames
{
    public interface IMetagameBuilder
    {
        MetagameKind GetKind();

        IMetagameExecutor CreateMetagameExecutor();

        ITutorialExecutor CreateTutoralExecutor();

        IAudioExecutor CreateAudioExecutor();

        IMetagameDataParser CreateDataParser();
    }
}
