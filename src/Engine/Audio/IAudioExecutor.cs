/*
 * Joins runnable and event-listener contracts under one audio type, adding nothing.
 */
using Galtenor.Engine.Events;

namespace Galtenor.Engine.Audio
{
    public interface IAudioExecutor : IRunnable, IEventListener
    {
    }
}
