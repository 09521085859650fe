/*
 * Implemented by anything that wants to be handed dispatched events.
 */
namespace Galtenor.Engine.Events
{
    public interface IEventListener
    {
        void OnEventReceived(Event evt);
    }
}
