// Stand-in for Keyboard, Mouse and their controls (Unity Input System): keys the host presses and releases, the pointer position. Written from the project's callers.
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; }

        internal InputControl(string name)
        {
            this.name = name;
        }
    }

    public class ButtonControl : InputControl
    {
        public bool isPressed { get; internal set; }

        internal ButtonControl(string name) : base(name)
        {
        }
    }

    public class KeyControl : ButtonControl
    {
        internal readonly KeyCode keyCode;
        internal int downFrame = -1, upFrame = -1;

        internal KeyControl(string name, KeyCode keyCode) : base(name)
        {
            this.keyCode = keyCode;
        }
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;

        internal Vector2Control(string name) : base(name)
        {
        }

        public Vector2 ReadValue()
        {
            return value;
        }
    }

    public class Keyboard
    {
        readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Never null here; Unity's Keyboard.current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        // Host-facing: the key goes down (the actions bound to it react, then the focused UI element gets
        // a KeyDownEvent); legacy Input.GetKeyDown sees it in the next frame that runs.
        public void Press(string controlName)
        {
            var key = GetKey(controlName);
            if (key.isPressed)
                return;
            key.isPressed = true;
            key.downFrame = Time.frameCount + 1;
            InputSystem.KeyChanged(key);
            UIToolkitHost.SendKeyDown(key.keyCode, Character(key.name));
        }

        public void Release(string controlName)
        {
            var key = GetKey(controlName);
            if (!key.isPressed)
                return;
            key.isPressed = false;
            key.upFrame = Time.frameCount + 1;
            InputSystem.KeyChanged(key);
        }

        char Character(string name)
        {
            if (name == "space")
                return ' ';
            if (name.Length != 1 || !char.IsLetterOrDigit(name[0]))
                return '\0';
            return Held("leftShift") || Held("rightShift") ? char.ToUpperInvariant(name[0]) : name[0];
        }

        bool Held(string name)
        {
            return keys.TryGetValue(name, out var key) && key.isPressed;
        }

        // Control names as in binding paths (`e`, `1`, `enter`, `leftShift`, `upArrow`...), matched to KeyCode.
        internal KeyControl GetKey(string controlName)
        {
            if (keys.TryGetValue(controlName, out var key))
                return key;
            // Unlike Unity's keyboard, whose key controls are fixed, a control is made on first
            // use from any name that parses to a KeyCode: "enter" gives Return, "1" gives Alpha1
            // and "leftCtrl" gives LeftControl; other names throw.
            var lower = controlName.ToLowerInvariant();
            var codeName = lower == "enter" ? "Return"
                : lower.Length == 1 && char.IsDigit(lower[0]) ? "Alpha" + lower
                : lower.EndsWith("ctrl") ? char.ToUpperInvariant(lower[0]) + controlName.Substring(1, controlName.Length - 5) + "Control"
                : char.ToUpperInvariant(controlName[0]) + controlName.Substring(1);
            if (!char.IsLetter(codeName[0]) || !Enum.TryParse(codeName, out KeyCode code))
                throw new ArgumentException($"Unknown keyboard control '{controlName}'");
            key = new KeyControl(lower.Length == 1 ? lower : char.ToLowerInvariant(controlName[0]) + controlName.Substring(1), code);
            keys[controlName] = key;
            return key;
        }

        internal KeyControl Find(KeyCode code)
        {
            foreach (var key in keys.Values)
            {
                if (key.keyCode == code)
                    return key;
            }
            return null;
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control("position");

        // Host-facing: moves the pointer (screen coordinates).
        public void WarpCursorPosition(Vector2 position)
        {
            // This only sets the value that position.ReadValue returns, whereas Unity moves the
            // operating system's cursor.
            this.position.value = position;
        }
    }
}
