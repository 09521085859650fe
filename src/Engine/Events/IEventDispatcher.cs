/*
 * The single entry point through which code sends out an Event.
 */
namespace Galtenor.Engine.Events
{
    public interface IEventDispatcher
    {
        void DispatchEvent(Event evt);
    }
}
