/*
 * Cursor type with no members beyond its VRCursor base.
 */
namespace Galtenor.Engine.Input.Cursor
{
    public class Cursor : VRCursor {}
}
