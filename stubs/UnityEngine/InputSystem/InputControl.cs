// Stand-in for the Input System's controls, devices and InputState: a control holds the value the
// host (or InputState.Change) gives it and passes it on to the actions bound to it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] m_Array;
        public ReadOnlyArray(TValue[] array) { m_Array = array; }
        public int Count => m_Array?.Length ?? 0;
        public TValue this[int index] => m_Array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(m_Array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal object m_Value;

        protected InputControl(string path) { this.path = path ?? ""; }

        public string path { get; }
        public InputDevice device { get; internal set; }

        // The host's part (and InputState.Change): sets the control's value and feeds bound actions.
        public virtual void HostSetValue(object value)
        {
            m_Value = value;
            foreach (var a in m_Actions) a.Apply(this, value);
        }

        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string path) : base(path) { }
        public TValue ReadValue() => InputAction.Convert<TValue>(m_Value, path);
    }

    public abstract class InputDevice : InputControl
    {
        protected InputDevice(string path) : base(path) { }
    }

    public class Keyboard : InputDevice
    {
        public Keyboard() : base("/Keyboard")
        {
            pageDownKey = new KeyControl("/Keyboard/pageDown") { device = this };
        }

        public static Keyboard current { get; private set; } = new Keyboard();

        public KeyControl pageDownKey { get; }

        // The host's part: which keyboard is current (null for none).
        public static void HostSetCurrent(Keyboard keyboard) => current = keyboard;

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset() => current = new Keyboard();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        public AxisControl(string path) : base(path) { }
    }

    public class ButtonControl : AxisControl
    {
        int m_PressedUpdate = -1, m_ReleasedUpdate = -1;

        public ButtonControl(string path) : base(path) { }

        public float pressPoint { get; set; } = InputAction.DefaultPressPoint;
        public bool isPressed => InputAction.Magnitude(m_Value) >= pressPoint;
        public bool wasPressedThisFrame => m_PressedUpdate == InputState.updateCount;

        public override void HostSetValue(object value)
        {
            bool was = isPressed;
            base.HostSetValue(value);
            // Seen by the next frame's input update, as the real input events are.
            if (isPressed && !was) m_PressedUpdate = InputState.updateCount + 1;
            if (!isPressed && was) m_ReleasedUpdate = InputState.updateCount + 1;
        }

        public void HostPress() => HostSetValue(1f);
        public void HostRelease() => HostSetValue(0f);
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string path) : base(path) { }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        // Input updates so far: one at the start of each frame.
        public static int updateCount { get; private set; }

        public static void Change<TState>(InputControl control, TState state) where TState : struct
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            control.HostSetValue(state);
        }

        [StandIn.HostHook(StandIn.HostPhase.EarlyFrame)]
        static void HostInputUpdate() => updateCount++;

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset() => updateCount = 0;
    }
}
