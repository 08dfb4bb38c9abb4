// Stand-in for the Input System's InputAction: holds a value the host sets (HostPress, HostRelease,
// HostSetValue) or a bound control feeds; raises started/performed/canceled while enabled.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputAction
    {
        // The callback argument: the action, the phase and the value at the time of the callback.
        public struct CallbackContext
        {
            readonly InputAction m_Action;
            readonly InputActionPhase m_Phase;
            readonly object m_Value;
            readonly InputControl m_Control;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value, InputControl control)
            {
                m_Action = action; m_Phase = phase; m_Value = value; m_Control = control;
            }

            public InputAction action => m_Action;
            public InputControl control => m_Control;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, m_Action?.name);
        }

        internal const float DefaultPressPoint = 0.5f;

        readonly List<InputControl> m_Controls = new List<InputControl>();
        object m_Value;
        InputControl m_ActiveControl;
        bool m_Enabled;
        InputActionPhase m_Phase = InputActionPhase.Waiting;
        // Input updates (counted by InputState) at which the flags below become true.
        int m_PressedUpdate = -1, m_ReleasedUpdate = -1, m_PerformedUpdate = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name ?? "";
            this.type = type;
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled => m_Enabled;
        public InputActionPhase phase => m_Enabled ? m_Phase : InputActionPhase.Disabled;
        public InputControl activeControl => m_Enabled && Magnitude(m_Value) > 0f ? m_ActiveControl : null;
        public ReadOnlyArray<InputControl> controls => new ReadOnlyArray<InputControl>(m_Controls.ToArray());

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            // Initial state check: a value action whose control is already actuated starts at once.
            if (type == InputActionType.Value && Magnitude(m_Value) > 0f) Apply(null, m_Value);
        }

        public void Disable()
        {
            if (!m_Enabled) return;
            bool inProgress = m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;
            m_Phase = InputActionPhase.Waiting;
            if (inProgress) Raise(canceled, InputActionPhase.Canceled, null);
            m_Enabled = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct => m_Enabled ? Convert<TValue>(m_Value, name) : default;
        public bool IsPressed() => m_Enabled && Magnitude(m_Value) >= DefaultPressPoint;

        public override string ToString() => actionMap != null ? actionMap.name + "/" + name : name;

        // --- the host's part ---

        // Presses the action fully (value 1).
        public void HostPress() => HostSetValue(1f);

        // Releases the action (back to its rest value).
        public void HostRelease() => HostSetValue(m_Value is Vector2 ? (object)Vector2.zero : 0f);

        // Sets the action's value (float, Vector2, Vector3, bool, int...) as a bound control would.
        public void HostSetValue(object value) => Apply(null, value);

        // Binds a control: its value changes (InputState.Change) then drive this action.
        public void HostBind(InputControl control)
        {
            if (control == null || m_Controls.Contains(control)) return;
            m_Controls.Add(control);
            control.m_Actions.Add(this);
        }

        internal void Apply(InputControl control, object value)
        {
            bool wasPressed = Magnitude(m_Value) >= DefaultPressPoint;
            bool wasActuated = Magnitude(m_Value) > 0f;
            bool changed = !Equals(m_Value, value);
            m_Value = value;
            if (control != null) m_ActiveControl = control;
            if (!m_Enabled) return;

            float mag = Magnitude(value);
            bool isPressed = mag >= DefaultPressPoint;
            int next = InputState.updateCount + 1;
            if (isPressed && !wasPressed) m_PressedUpdate = next;
            if (!isPressed && wasPressed) m_ReleasedUpdate = next;

            switch (type)
            {
                case InputActionType.PassThrough:
                    if (changed) Perform(control);
                    break;
                case InputActionType.Button:
                    if (mag > 0f && m_Phase == InputActionPhase.Waiting) Start(control);
                    if (isPressed && !wasPressed && m_Phase == InputActionPhase.Started) Perform(control);
                    if (mag <= 0f && wasActuated) Cancel(control);
                    break;
                default:
                    if (mag > 0f)
                    {
                        if (m_Phase == InputActionPhase.Waiting) Start(control);
                        if (changed || m_Phase == InputActionPhase.Started) Perform(control);
                    }
                    else if (wasActuated) Cancel(control);
                    break;
            }
        }

        void Start(InputControl control)
        {
            m_Phase = InputActionPhase.Started;
            Raise(started, InputActionPhase.Started, control);
        }

        void Perform(InputControl control)
        {
            m_Phase = type == InputActionType.PassThrough ? InputActionPhase.Waiting : InputActionPhase.Performed;
            m_PerformedUpdate = InputState.updateCount + 1;
            Raise(performed, InputActionPhase.Performed, control);
        }

        void Cancel(InputControl control)
        {
            if (m_Phase == InputActionPhase.Waiting) return;
            m_Phase = InputActionPhase.Waiting;
            Raise(canceled, InputActionPhase.Canceled, control);
        }

        void Raise(Action<CallbackContext> handlers, InputActionPhase ph, InputControl control)
        {
            handlers?.Invoke(new CallbackContext(this, ph, m_Enabled ? m_Value : null, control ?? m_ActiveControl));
        }

        internal static float Magnitude(object v)
        {
            switch (v)
            {
                case null: return 0f;
                case float f: return Math.Abs(f);
                case double d: return (float)Math.Abs(d);
                case int i: return Math.Abs(i);
                case bool b: return b ? 1f : 0f;
                case Vector2 v2: return v2.magnitude;
                case Vector3 v3: return v3.magnitude;
                default: return 1f;
            }
        }

        // Reads a stored value as TValue; like the real package it throws when the types differ.
        internal static TValue Convert<TValue>(object v, string what) where TValue : struct
        {
            if (v == null) return default;
            if (v is TValue t) return t;
            // Unlike the real Input System, which throws whenever the requested type differs from
            // the control's value type, this stub turns double, int and bool values into float.
            if (typeof(TValue) == typeof(float) && (v is double || v is int))
                return (TValue)(object)System.Convert.ToSingle(v);
            if (typeof(TValue) == typeof(float) && v is bool b) return (TValue)(object)(b ? 1f : 0f);
            throw new InvalidOperationException(
                $"Cannot read value of type '{typeof(TValue).Name}' from '{what}' holding a '{v.GetType().Name}'");
        }
    }
}
