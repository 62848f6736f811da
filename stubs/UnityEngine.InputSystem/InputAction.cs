// Stand-in for UnityEngine.InputSystem.InputAction (Unity Input System package): an action that the host presses by name (see InputHost).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction m_Action;
            internal InputActionPhase m_Phase;
            internal InputControl m_Control;
            internal object m_Value;

            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public InputControl control => m_Control;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return InputAction.ConvertValue<TValue>(m_Value);
            }
        }

        internal string m_Name;
        internal InputActionType m_Type;
        internal string m_ExpectedControlType;
        internal Guid m_Id;
        internal InputActionMap m_ActionMap;
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        private bool m_Enabled;
        private InputActionPhase m_Phase = InputActionPhase.Disabled;
        private object m_Value;
        private InputControl m_ActiveControl;
        internal int m_EnableCount;
        internal int m_PressedFrame = -1;
        internal int m_PerformedFrame = -1;
        internal int m_ReleasedFrame = -1;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            m_ExpectedControlType = expectedControlType;
            m_Id = Guid.NewGuid();
            if (!string.IsNullOrEmpty(binding))
            {
                m_Bindings.Add(new InputBinding { path = binding, interactions = interactions, processors = processors, action = name });
            }
        }

        public string name => m_Name;
        public InputActionType type => m_Type;
        public string expectedControlType => m_ExpectedControlType;
        public Guid id => m_Id;
        public InputActionMap actionMap => m_ActionMap;
        public bool enabled => m_Enabled;
        public InputActionPhase phase => m_Phase;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());

        /// <summary>True in the frame in which the action was performed.</summary>
        public bool triggered => m_PerformedFrame == InputHost.CurrentFrame;

        public void Enable()
        {
            if (m_Enabled)
            {
                return;
            }
            m_Enabled = true;
            m_EnableCount++;
            m_Phase = InputActionPhase.Waiting;
            InputHost.Register(this);
        }

        public void Disable()
        {
            if (!m_Enabled)
            {
                return;
            }
            // Unity cancels an action that is in progress when it gets disabled.
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
            {
                Cancel();
            }
            m_Enabled = false;
            m_Phase = InputActionPhase.Disabled;
            m_Value = null;
            InputHost.Unregister(this);
        }

        /// <summary>
        /// Unlike the Input System, which throws InvalidOperationException when the requested type
        /// does not match the control's value type, this stub converts a few pairs in ConvertValue
        /// and otherwise returns default. For example, a Vector2 of (3, 4) read as float gives its
        /// magnitude 5, true read as int gives 1, and a Vector3 read as bool gives false.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            return ConvertValue<TValue>(m_Value);
        }

        /// <summary>
        /// This goes by phase alone, while the Input System compares the control's actuation with
        /// the press point. Here a Value action that is Started or Performed counts as pressed
        /// whatever its value, even a tiny stick deflection.
        /// </summary>
        public bool IsPressed()
        {
            return m_Enabled && (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed);
        }

        public override string ToString()
        {
            return m_ActionMap != null ? m_ActionMap.name + "/" + m_Name : m_Name;
        }

        /// <summary>Press: started then performed, with the given value.</summary>
        internal void Actuate(object value, InputControl control)
        {
            if (!m_Enabled)
            {
                return;
            }
            bool inProgress = m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;
            m_Value = value;
            m_ActiveControl = control;
            m_PerformedFrame = InputHost.CurrentFrame;
            if (!inProgress)
            {
                m_PressedFrame = InputHost.CurrentFrame;
            }
            if (m_Type != InputActionType.PassThrough && !inProgress)
            {
                m_Phase = InputActionPhase.Started;
                Fire(started, InputActionPhase.Started);
            }
            if (!m_Enabled)
            {
                return;
            }
            m_Phase = InputActionPhase.Performed;
            Fire(performed, InputActionPhase.Performed);
        }

        /// <summary>Release: the value goes back to default and canceled is raised.</summary>
        internal void Cancel()
        {
            if (m_Phase != InputActionPhase.Started && m_Phase != InputActionPhase.Performed)
            {
                return;
            }
            m_Value = null;
            m_ReleasedFrame = InputHost.CurrentFrame;
            m_Phase = InputActionPhase.Canceled;
            Fire(canceled, InputActionPhase.Canceled);
            if (m_Phase == InputActionPhase.Canceled)
            {
                m_Phase = m_Enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled;
            }
            m_ActiveControl = null;
        }

        private void Fire(Action<CallbackContext> callbacks, InputActionPhase phase)
        {
            if (callbacks == null)
            {
                return;
            }
            CallbackContext context = new CallbackContext { m_Action = this, m_Phase = phase, m_Control = m_ActiveControl, m_Value = m_Value };
            // As the Input System does: an exception in one callback is logged and the others still run.
            foreach (Delegate callback in callbacks.GetInvocationList())
            {
                try
                {
                    ((Action<CallbackContext>)callback)(context);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        internal static TValue ConvertValue<TValue>(object value) where TValue : struct
        {
            if (value == null)
            {
                return default(TValue);
            }
            if (value is TValue exact)
            {
                return exact;
            }
            object result = null;
            Type target = typeof(TValue);
            if (target == typeof(float))
            {
                if (value is bool b) result = b ? 1f : 0f;
                else if (value is int i) result = (float)i;
                else if (value is double d) result = (float)d;
                else if (value is Vector2 v2) result = v2.magnitude;
            }
            else if (target == typeof(bool))
            {
                if (value is float f) result = f >= 0.5f;
                else if (value is int i) result = i != 0;
                else if (value is Vector2 v2) result = v2 != Vector2.zero;
            }
            else if (target == typeof(int))
            {
                if (value is float f) result = (int)f;
                else if (value is bool b) result = b ? 1 : 0;
            }
            else if (target == typeof(double))
            {
                if (value is float f) result = (double)f;
            }
            else if (target == typeof(Vector3))
            {
                if (value is Vector2 v2) result = (Vector3)v2;
            }
            else if (target == typeof(Vector2))
            {
                if (value is Vector3 v3) result = (Vector2)v3;
            }
            return result is TValue converted ? converted : default(TValue);
        }
    }
}
