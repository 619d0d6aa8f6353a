// Stand-in for the Unity engine: the input system's devices, controls and actions
// (UnityEngine.InputSystem). The host presses buttons, moves the mouse and adds gamepads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public InputDevice device { get; protected set; }
    }

    public class InputDevice : InputControl
    {
        public InputDevice() { device = this; }
        public string name { get; protected set; }
        public override string ToString() => name;
    }

    public class Keyboard : InputDevice
    {
        public Keyboard() { name = "Keyboard"; anyKey = new ButtonControl(this); }
        public static Keyboard current => InputDevices.Keyboard;
        public ButtonControl anyKey { get; }
    }

    public class Mouse : InputDevice
    {
        public Mouse() { name = "Mouse"; position = new Vector2Control(this); }
        public static Mouse current => InputDevices.Mouse;
        public Vector2Control position { get; }
    }

    public class Gamepad : InputDevice
    {
        public Gamepad() { buttonSouth = new ButtonControl(this); }
        public static Gamepad current => InputDevices.Gamepads.LastOrDefault();
        public static IReadOnlyList<Gamepad> all => InputDevices.Gamepads;
        public ButtonControl buttonSouth { get; }
        public float LowFrequencyMotor { get; private set; }
        public float HighFrequencyMotor { get; private set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            LowFrequencyMotor = lowFrequency;
            HighFrequencyMotor = highFrequency;
        }

        internal void Name(int number) => name = "Gamepad" + number;
    }

    public static class InputSystem
    {
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            T device = new T();
            if (device is Gamepad gamepad)
            {
                InputDevices.Gamepads.Add(gamepad);
                gamepad.Name(InputDevices.Gamepads.Count);
            }
            return device;
        }
    }

    /// <summary>The devices that are connected and the actions that are enabled.</summary>
    internal static class InputDevices
    {
        internal static Keyboard Keyboard = new Keyboard();
        internal static Mouse Mouse = new Mouse();
        internal static readonly List<Gamepad> Gamepads = new List<Gamepad>();
        internal static readonly List<InputAction> EnabledActions = new List<InputAction>();

        internal static void Reset()
        {
            Keyboard = new Keyboard();
            Mouse = new Mouse();
            Gamepads.Clear();
            EnabledActions.Clear();
        }
    }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        private readonly List<string> bindings = new List<string>();

        public event Action<CallbackContext> started;

        public void AddBinding(string path) => bindings.Add(path);
        public void Enable() => InputDevices.EnabledActions.Add(this);
        public void Disable() => InputDevices.EnabledActions.Remove(this);

        /// <summary>A gamepad's south button is its Submit.</summary>
        internal static void ButtonPressed(ButtonControl button)
        {
            if (!(button.device is Gamepad gamepad) || button != gamepad.buttonSouth) return;
            foreach (InputAction action in InputDevices.EnabledActions.ToList())
            {
                if (action.bindings.Contains("<Gamepad>/{Submit}") || action.bindings.Contains("<Gamepad>/buttonSouth"))
                {
                    action.started?.Invoke(new CallbackContext(InputActionPhase.Started, button, null));
                }
            }
        }

        public readonly struct CallbackContext
        {
            private readonly object value;

            public CallbackContext(InputActionPhase phase, InputControl control, object value)
            {
                this.phase = phase;
                this.control = control;
                this.value = value;
            }

            public InputActionPhase phase { get; }
            public InputControl control { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            /// <summary>A Canceled callback carries the zero value.</summary>
            public T ReadValue<T>() where T : struct => phase != InputActionPhase.Canceled && value is T typed ? typed : default;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private int pressedFrame = -1;

        public ButtonControl(InputDevice owner) { device = owner; }

        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;

        /// <summary>Host hook: the button goes down in the next frame; a gamepad's Submit actions start now.</summary>
        public void Press()
        {
            pressedFrame = Time.frameCount + 1;
            InputAction.ButtonPressed(this);
        }
    }

    public class Vector2Control : InputControl
    {
        private Vector2 value;

        public Vector2Control(InputDevice owner) { device = owner; }

        public Vector2 ReadValue() => value;

        /// <summary>Host hook: moves the control to this value.</summary>
        public void Set(Vector2 newValue) => value = newValue;
    }
}
