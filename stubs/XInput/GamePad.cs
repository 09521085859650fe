// Stand-in for XInputDotNetPure (XInput game pads): no pad is connected, so every button reads Released.
namespace XInputDotNetPure
{
    public enum ButtonState
    {
        Pressed,
        Released
    }

    public enum PlayerIndex
    {
        One
    }

    public struct GamePadButtons
    {
        internal GamePadButtons(ButtonState a, ButtonState b)
        {
            A = a;
            B = b;
        }

        public ButtonState A { get; }
        public ButtonState B { get; }
    }

    public struct GamePadDPad
    {
        internal GamePadDPad(ButtonState up, ButtonState down, ButtonState left, ButtonState right)
        {
            Up = up;
            Down = down;
            Left = left;
            Right = right;
        }

        public ButtonState Up { get; }
        public ButtonState Down { get; }
        public ButtonState Left { get; }
        public ButtonState Right { get; }
    }

    public struct GamePadState
    {
        internal GamePadState(GamePadButtons buttons, GamePadDPad dPad)
        {
            Buttons = buttons;
            DPad = dPad;
        }

        public GamePadButtons Buttons { get; }
        public GamePadDPad DPad { get; }
    }

    public static class GamePad
    {
        /// <summary>
        /// playerIndex is ignored and the same all-released state is built on every call, whereas
        /// XInputDotNetPure reads the live pad of that player.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            ButtonState released = ButtonState.Released;
            return new GamePadState(new GamePadButtons(released, released), new GamePadDPad(released, released, released, released));
        }
    }
}
