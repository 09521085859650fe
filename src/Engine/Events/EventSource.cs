/*
 * Tags events with the game area that raised them; Unknown is 0.
 */
namespace Galtenor.Engine.Events
{
    public enum EventSource
    {
        Unknown = 0,
        System,
        Prinoza,
        Metagame,
        CogTask,
        HallOfFame
    }
}
