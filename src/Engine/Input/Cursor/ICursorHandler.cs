/*
 * A filtered listener told of cursor over, out and click, reporting Default or Active state.
 */
namespace Galtenor.Engine.Input.Cursor
{
    public enum CursorState
    {
        Default = 0,
        Active,
    }
    
    public interface ICursorHandler : IFilteredListener
    {
        void OnCursorOver();

        void OnCursorOut();

        void OnCursorClick();

        CursorState GetCursorState();
    }
}
