// Stand-in for Unity's Input System package (UnityEngine.InputSystem): the keyboard and the mouse, whose
// key and button states the host or a test sets; the frame driver advances them once a frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>Keys of the keyboard. A key's control name is its name with a lower-case first letter ("w", "leftShift", "f10").</summary>
    public enum Key
    {
        /// <summary>
        /// Many of Unity's keys, such as the numpad, meta and lock keys, have no entry in this
        /// stub.
        /// </summary>
        None,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, PrintScreen,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>Something the player presses or moves, named by its path ("&lt;Keyboard&gt;/w").</summary>
    public class InputControl
    {
        internal InputControl(string layout, string name, string displayName)
        {
            this.name = name;
            this.displayName = displayName;
            // Control paths here take the binding form "<Keyboard>/w", so Resolve can compare them
            // with binding paths directly; in Unity a control's path names the device instead, as
            // "/Keyboard/w".
            path = "<" + layout + ">/" + name;
        }

        public string name { get; }
        public string displayName { get; }
        public string path { get; }
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        internal Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None) _keys[key] = new KeyControl(key);
            }
        }

        /// <summary>
        /// Never null here, because one keyboard always exists; Unity's Keyboard.current is null
        /// when no keyboard is present, and Mouse.current likewise.
        /// </summary>
        public static Keyboard current => InputFrame.keyboard;

        public KeyControl this[Key key] => _keys[key];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl deleteKey => this[Key.Delete];

        internal IEnumerable<KeyControl> keys => _keys.Values;
    }

    public class Mouse
    {
        private float _scrollX, _scrollY, _pendingScrollX, _pendingScrollY;

        internal Mouse()
        {
            position = new Vector2Control("position", "Position", () => _position);
            scroll = new Vector2Control("scroll", "Scroll", () => new Vector2(_scrollX, _scrollY));
        }

        private Vector2 _position;

        public static Mouse current => InputFrame.mouse;

        public Vector2Control position { get; }
        /// <summary>The wheel's movement during this frame.</summary>
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; } = new ButtonControl("Mouse", "leftButton", "Left Button");
        public ButtonControl rightButton { get; } = new ButtonControl("Mouse", "rightButton", "Right Button");
        public ButtonControl middleButton { get; } = new ButtonControl("Mouse", "middleButton", "Middle Button");

        /// <summary>Host/test API: moves the pointer (screen pixels), at once.</summary>
        public void SetPosition(Vector2 screenPosition) => _position = screenPosition;

        /// <summary>Host/test API: turns the wheel; the game reads it during the next frame.</summary>
        public void AddScroll(Vector2 delta)
        {
            _pendingScrollX += delta.x;
            _pendingScrollY += delta.y;
        }

        internal IEnumerable<ButtonControl> buttons => new[] { leftButton, rightButton, middleButton };

        internal void Advance()
        {
            foreach (ButtonControl button in buttons) button.Advance();
            _scrollX = _pendingScrollX;
            _scrollY = _pendingScrollY;
            _pendingScrollX = _pendingScrollY = 0;
        }

        internal void Clear()
        {
            foreach (ButtonControl button in buttons) button.Clear();
            _position = new Vector2(0, 0);
            _scrollX = _scrollY = _pendingScrollX = _pendingScrollY = 0;
        }
    }

    /// <summary>The devices and what runs once a frame: key transitions, rebinding operations.</summary>
    internal static class InputFrame
    {
        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebindings =
            new List<InputActionRebindingExtensions.RebindingOperation>();

        static InputFrame()
        {
            FrameDriver.BeforeUpdate += Advance;
            FrameDriver.Resetting += Reset;
        }

        internal static IEnumerable<ButtonControl> AllButtons()
        {
            foreach (KeyControl key in keyboard.keys) yield return key;
            foreach (ButtonControl button in mouse.buttons) yield return button;
        }

        /// <summary>The button a binding path names ("&lt;Keyboard&gt;/w", "&lt;Mouse&gt;/leftButton"), or null.</summary>
        internal static ButtonControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            foreach (ButtonControl button in AllButtons())
            {
                if (string.Equals(button.path, path, StringComparison.OrdinalIgnoreCase)) return button;
            }
            return null;
        }

        internal static void Invoke<T>(Action<T> callback, T argument)
        {
            try
            {
                callback?.Invoke(argument);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private static void Advance()
        {
            foreach (KeyControl key in keyboard.keys) key.Advance();
            mouse.Advance();
            foreach (var operation in rebindings.ToArray()) operation.Check();
        }

        private static void Reset()
        {
            foreach (KeyControl key in keyboard.keys) key.Clear();
            mouse.Clear();
            foreach (InputAction action in enabledActions.ToArray()) action.Disable();
            rebindings.Clear();
        }
    }
}
