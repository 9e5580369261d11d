// Stand-in for Unity's Input System package (UnityEngine.InputSystem.Controls): buttons, keys and values
// of the devices, holding this frame's state.
using System;
using System.Text;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private bool _down, _pressEvent, _releaseEvent;

        internal ButtonControl(string layout, string name, string displayName) : base(layout, name, displayName)
        {
        }

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        /// <summary>Host/test API: holds the button down or lets it go; seen by the game from the next frame on.</summary>
        public void SetPressed(bool pressed)
        {
            if (pressed == _down) return;
            _down = pressed;
            if (pressed) _pressEvent = true;
            else _releaseEvent = true;
        }

        /// <summary>Host/test API: a press and release before the next frame (both seen in that frame).</summary>
        public void Tap()
        {
            SetPressed(true);
            SetPressed(false);
        }

        internal void Advance()
        {
            isPressed = _down;
            wasPressedThisFrame = _pressEvent;
            wasReleasedThisFrame = _releaseEvent;
            _pressEvent = _releaseEvent = false;
        }

        internal void Clear()
        {
            _down = _pressEvent = _releaseEvent = false;
            isPressed = wasPressedThisFrame = wasReleasedThisFrame = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) : base("Keyboard", ControlName(key), DisplayName(key))
        {
        }

        private static string ControlName(Key key)
        {
            string text = key.ToString();
            return char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>"W", "1" for Digit1, "Left Shift", "F10".</summary>
        private static string DisplayName(Key key)
        {
            string text = key.ToString();
            if (text.StartsWith("Digit")) return text.Substring(5);
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (i > 0 && char.IsUpper(text[i])) result.Append(' ');
                result.Append(text[i]);
            }
            return result.ToString();
        }
    }

    public class AxisControl : InputControl
    {
        private readonly Func<float> _read;

        internal AxisControl(string layout, string name, Func<float> read) : base(layout, name, name)
        {
            _read = read;
        }

        public float ReadValue() => _read();
    }

    public class Vector2Control : InputControl
    {
        private readonly Func<Vector2> _read;

        internal Vector2Control(string name, string displayName, Func<Vector2> read) : base("Mouse", name, displayName)
        {
            _read = read;
            y = new AxisControl("Mouse", name + "/y", () => _read().y);
        }

        /// <summary>
        /// Only a y axis is built here, from the delegate's y component; Unity's Vector2Control
        /// also offers an x axis.
        /// </summary>
        public AxisControl y { get; }

        public Vector2 ReadValue() => _read();
    }
}
