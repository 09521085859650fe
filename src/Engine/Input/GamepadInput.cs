/*
 * Gamepad back end for the first XInput player. Each frame it polls the pad and compares with the
 * previous poll: a newly pressed B raises back, the D-pad a swipe, and A a click.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    public class GamepadInput : BaseInput
    {
        XInputDotNetPure.GamePadState State;
        XInputDotNetPure.GamePadState PrevState;

        public override void Start()
        {
        }

        public override void Update(List<IInputListener> listeners)
        {
            PrevState = State;
            State = XInputDotNetPure.GamePad.GetState(XInputDotNetPure.PlayerIndex.One);

            if (GetButtonDown(State.Buttons.B, PrevState.Buttons.B))
                OnBack(listeners);

            // Swipes and the A click share one chain, so at most one fires per frame, in the order
            // left, right, up, down, A; B is checked on its own.
            if (GetButtonDown(State.DPad.Left, PrevState.DPad.Left))
                OnSwipe(listeners, InputType.SwipeLeft);
            else if (GetButtonDown(State.DPad.Right, PrevState.DPad.Right))
                OnSwipe(listeners, InputType.SwipeRight);
            else if (GetButtonDown(State.DPad.Up, PrevState.DPad.Up))
                OnSwipe(listeners, InputType.SwipeUp);
            else if (GetButtonDown(State.DPad.Down, PrevState.DPad.Down))
                OnSwipe(listeners, InputType.SwipeDown);
            else if (GetButtonDown(State.Buttons.A, PrevState.Buttons.A))
                OnClick(listeners);
        }

        bool GetButtonDown(XInputDotNetPure.ButtonState buttonState, XInputDotNetPure.ButtonState buttonPrevState)
        {
            // Edge detection: true only on the poll where the button goes from released to
            // pressed, so holding it fires once.
            return buttonPrevState == XInputDotNetPure.ButtonState.Released && buttonState == XInputDotNetPure.ButtonState.Pressed;
        }
    }
}
