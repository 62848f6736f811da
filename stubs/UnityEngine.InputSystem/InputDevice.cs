// Stand-in for the Input System devices (Unity Input System package): a virtual keyboard and mouse that the host drives; no gamepad is connected.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        public InputDevice(string name) : base(name, null)
        {
            m_Device = this;
        }
    }

    public class Keyboard : InputDevice
    {
        static Keyboard()
        {
            InputHost.EnsureDevices();
        }

        public static Keyboard current { get; internal set; }

        public Keyboard() : base("Keyboard")
        {
            anyKey = new ButtonControl("anyKey", this);
            ctrlKey = new KeyControl("ctrl", this);
        }

        /// <summary>The control that host presses of actions come from.</summary>
        public ButtonControl anyKey { get; }
        public KeyControl ctrlKey { get; }
    }

    public class Pointer : InputDevice
    {
        public Pointer(string name) : base(name)
        {
            position = new Vector2Control("position", this);
        }

        public Vector2Control position { get; }
    }

    public class Mouse : Pointer
    {
        static Mouse()
        {
            InputHost.EnsureDevices();
        }

        public static Mouse current { get; internal set; }

        public Mouse() : base("Mouse")
        {
            leftButton = new ButtonControl("leftButton", this);
        }

        public ButtonControl leftButton { get; }
    }

    public class Gamepad : InputDevice
    {
        /// <summary>No gamepad is connected in the headless run.</summary>
        public static Gamepad current { get; internal set; }

        public Gamepad(string name = "Gamepad") : base(name)
        {
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
        public DualShockGamepad() : base("DualShockGamepad")
        {
        }
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad
    {
        public SwitchProControllerHID() : base("SwitchProControllerHID")
        {
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>The Input System's low-level namespace, which the game imports; no member is used.</summary>
    public static class InputState
    {
    }
}
