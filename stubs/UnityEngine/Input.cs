// Stand-in for UnityEngine.Input (Unity's input devices), KeyCode and Touch: no device, state set through Host.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Host.MousePosition; }
        }

        public static bool GetButton(string buttonName)
        {
            return Host.ButtonsHeld.Contains(buttonName);
        }

        public static bool GetButtonUp(string buttonName)
        {
            return Host.ButtonsUp.Contains(buttonName);
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return Host.Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static bool GetKey(KeyCode key)
        {
            return Host.KeysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Host.KeysDown.Contains(key);
        }

        // By Unity key name ("escape", "left shift"); names without a KeyCode here are never pressed.
        public static bool GetKeyDown(string name)
        {
            KeyCode key;
            return ToKeyCode(name, out key) && Host.KeysDown.Contains(key);
        }

        public static bool GetKeyUp(string name)
        {
            KeyCode key;
            return ToKeyCode(name, out key) && Host.KeysUp.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Host.MouseButtonsDown.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Host.MouseButtonsUp.Contains(button);
        }

        public static Touch GetTouch(int index)
        {
            // Any index gives a default Touch; Unity throws for an index past the current touches.
            return default(Touch);
        }

        public static string[] GetJoystickNames()
        {
            return new string[0];
        }

        private static bool ToKeyCode(string name, out KeyCode key)
        {
            foreach (KeyCode k in System.Enum.GetValues(typeof(KeyCode)))
            {
                // Unity key names that differ from the enum name, such as "up", never match; Unity
                // throws for unknown names rather than returning false.
                if (string.Equals(k.ToString(), name.Replace(" ", ""), System.StringComparison.OrdinalIgnoreCase))
                {
                    key = k;
                    return true;
                }
            }
            key = default(KeyCode);
            return false;
        }
    }

    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        BackQuote = 96,
        Z = 122,
        Keypad1 = 257,
        Keypad2 = 258,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282,
        F2 = 283,
        LeftShift = 304
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }
}
