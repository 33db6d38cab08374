// Stand-in for InputAction, its CallbackContext and InputBinding (Unity Input System): keyboard-bound actions raising started/performed/canceled. Written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => path;
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputControl control { get; internal set; }
            public InputActionPhase phase { get; internal set; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public T ReadValue<T>() where T : struct
            {
                return action.ReadValue<T>();
            }
        }

        readonly string type;
        readonly bool isVector2;
        readonly List<InputBinding> bindings = new List<InputBinding>();
        // the keyboard key each binding reads (null for other devices), the composite part's name or null
        readonly List<(KeyControl key, string part)> controls = new List<(KeyControl, string)>();
        Vector2 lastValue;

        public string name { get; }
        public bool enabled { get; private set; } = true;
        public event Action<CallbackContext> started, performed, canceled;

        internal InputAction(string name, string type, string expectedControlType)
        {
            this.name = name;
            this.type = type;
            isVector2 = expectedControlType == "Vector2";
        }

        internal void AddBinding(InputBinding binding)
        {
            bindings.Add(binding);
            var key = binding.path != null && binding.path.StartsWith("<Keyboard>/", StringComparison.OrdinalIgnoreCase)
                ? Keyboard.current.GetKey(binding.path.Substring("<Keyboard>/".Length))
                : null;
            controls.Add((key, binding.isPartOfComposite ? binding.name : null));
            lastValue = Compute();
        }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        public T ReadValue<T>() where T : struct
        {
            var value = enabled ? Compute() : Vector2.zero;
            // Any action can be read here as Vector2 or float. A button action read as Vector2
            // gives (1, 0) or zero, and a Vector2 action read as float gives its length, whereas
            // Unity throws when the requested type does not match the control's value type.
            if (typeof(T) == typeof(Vector2))
                return (T)(object)value;
            if (typeof(T) == typeof(float))
                return (T)(object)(isVector2 ? (float)Math.Sqrt(value.x * value.x + value.y * value.y) : value.x);
            throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from action '{name}'");
        }

        public bool IsPressed()
        {
            return enabled && Compute() != Vector2.zero;
        }

        // The first binding's key as Unity shows it ("<Keyboard>/k" is "K").
        public string GetBindingDisplayString()
        {
            // Unity builds this string from the controls' display names (for example "Left
            // Shift"). Here it is only the first binding's last path segment in upper case, so
            // "<Keyboard>/leftShift" gives "LEFTSHIFT".
            return bindings.Count == 0 ? "" : bindings[0].path.Substring(bindings[0].path.LastIndexOf('/') + 1).ToUpperInvariant();
        }

        public InputBinding? GetBindingForControl(InputControl control)
        {
            var index = controls.FindIndex(c => c.key == control);
            return index < 0 ? null : bindings[index];
        }

        // Vector2 actions: (right - left, up - down) from the held composite parts, normalized
        // (the 2DVector composite's digital-normalized mode). Button actions: (1, 0) while any bound key is held.
        Vector2 Compute()
        {
            float up = 0, down = 0, left = 0, right = 0, button = 0;
            foreach (var (key, part) in controls)
            {
                // Bindings to devices other than the keyboard never change the value here.
                if (key == null || !key.isPressed)
                    continue;
                switch (part)
                {
                    case "up": up = 1; break;
                    case "down": down = 1; break;
                    case "left": left = 1; break;
                    case "right": right = 1; break;
                    case null: button = 1; break;
                }
            }
            if (!isVector2)
                return new Vector2(button, 0);
            float x = right - left, y = up - down;
            var length = (float)Math.Sqrt(x * x + y * y);
            return length > 0 ? new Vector2(x / length, y / length) : Vector2.zero;
        }

        internal void KeyChanged(KeyControl key)
        {
            if (!controls.Exists(c => c.key == key))
                return;
            var old = lastValue;
            lastValue = Compute();
            if (!enabled || old == lastValue)
                return;
            if (old == Vector2.zero)
            {
                Raise(started, InputActionPhase.Started, key);
                Raise(performed, InputActionPhase.Performed, key);
            }
            else if (lastValue == Vector2.zero)
                Raise(canceled, InputActionPhase.Canceled, key);
            else if (type != "Button")
                Raise(performed, InputActionPhase.Performed, key);
        }

        // Like Unity, an exception in one callback is logged and the other callbacks still run.
        void Raise(Action<CallbackContext> handlers, InputActionPhase phase, InputControl control)
        {
            if (handlers == null)
                return;
            var context = new CallbackContext { action = this, control = control, phase = phase };
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
