// Stand-in for UnityEngine.InputSystem.InputControl and its Controls (Unity Input System package): controls of the host's virtual devices.
using System.Text;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal string m_Name;
        internal InputDevice m_Device;

        protected InputControl(string name, InputDevice device)
        {
            m_Name = name;
            m_Device = device;
        }

        public string name => m_Name;
        /// <summary>
        /// The name is split at case changes, e.g. "leftButton" becomes "Left Button". The Input
        /// System reads the display name from the control's layout instead, so the two can differ.
        /// </summary>
        public string displayName => MakeDisplayName(m_Name);
        public InputDevice device => m_Device;
        public string path => m_Device == null || ReferenceEquals(m_Device, this) ? "/" + m_Name : "/" + m_Device.name + "/" + m_Name;

        public override string ToString()
        {
            return path;
        }

        /// <summary>"leftArrow" → "Left Arrow", "space" → "Space".</summary>
        internal static string MakeDisplayName(string controlName)
        {
            if (string.IsNullOrEmpty(controlName))
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < controlName.Length; i++)
            {
                char c = controlName[i];
                if (i == 0)
                {
                    builder.Append(char.ToUpperInvariant(c));
                }
                else if (char.IsUpper(c) && !char.IsUpper(controlName[i - 1]))
                {
                    builder.Append(' ').Append(c);
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string name, InputDevice device) : base(name, device)
        {
        }

        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;

        public AxisControl(string name, InputDevice device) : base(name, device)
        {
        }

        public override float ReadValue()
        {
            return m_Value;
        }
    }

    public class ButtonControl : AxisControl
    {
        internal int m_PressedFrame = -1;
        internal int m_ReleasedFrame = -1;

        public ButtonControl(string name, InputDevice device) : base(name, device)
        {
        }

        /// <summary>
        /// The press point is fixed at 0.5 in this stub. The Input System uses the control's own
        /// press point or the default from its settings.
        /// </summary>
        public bool isPressed => m_Value >= 0.5f;
        public bool wasPressedThisFrame => m_PressedFrame == InputHost.CurrentFrame;
        public bool wasReleasedThisFrame => m_ReleasedFrame == InputHost.CurrentFrame;

        internal void SetPressed(bool pressed)
        {
            if (pressed == isPressed)
            {
                return;
            }
            m_Value = pressed ? 1f : 0f;
            if (pressed)
            {
                m_PressedFrame = InputHost.CurrentFrame;
            }
            else
            {
                m_ReleasedFrame = InputHost.CurrentFrame;
            }
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string name, InputDevice device) : base(name, device)
        {
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_Value;

        public Vector2Control(string name, InputDevice device) : base(name, device)
        {
        }

        public override Vector2 ReadValue()
        {
            return m_Value;
        }
    }
}
