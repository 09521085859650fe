/*
 * Names each kind of input event, with Any as 0. It also declares a filter record that pairs an
 * input type with a listener, a trigger flag and child listeners.
 */
using System;

namespace Galtenor.Engine.Input
{
    public enum InputType
    {
        Any = 0,

        CursorClick,
        CursorOver,
        CursorOut,

        Click,

        BackClick,

        SwipeLeft,
        SwipeRight,
        SwipeUp,
        SwipeDown,

        StartDrag,
        MoveDrag,
        StopDrag
    }

    public struct InputFilter
    {
        public InputType Type;
        public IFilteredListener Listener;

        public bool IsTrigger;
        public IFilteredListener[] Children;
    }
}
