/*
 * Tracks which kind of device the player used last and announces changes. Awake builds and enables
 * the input actions and hooks the started phase of seven Main actions to InputReceived.
 * InputReceived classifies the device that fired, and only when the kind differs from RecentDevice
 * does it store the new kind and raise onDeviceChanged. UI code subscribes through
 * AddDeviceChangedListener and RemoveDeviceChangedListener.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class InputTracker : MonoBehaviour
{
    public InputActions Input { get; set; }
    public EInputDeviceType RecentDevice { get; set; }

    public static InputTracker Instance
    {
        get
        {
            return GameController.Instance.InputTracker;
        }
    }

    [SerializeField] private UnityEvent onDeviceChanged;

    void Awake()
    {
        DetermineCurrentDevice(true);

        // A fresh event is created here, so only listeners added at runtime through
        // AddDeviceChangedListener after Awake are notified.
        onDeviceChanged = new UnityEvent();
        Input = new InputActions();
        // Only the started phase is hooked, so each press is counted once rather than again on
        // performed or canceled.
        Input.Main.Navigate.started += ctx => InputReceived(ctx);
        Input.Main.Confirm.started += ctx => InputReceived(ctx);
        Input.Main.Cancel.started += ctx => InputReceived(ctx);
        Input.Main.LeftMonster.started += ctx => InputReceived(ctx);
        Input.Main.RightMonster.started += ctx => InputReceived(ctx);
        Input.Main.Interact.started += ctx => InputReceived(ctx);
        Input.Main.OpenMenu.started += ctx => InputReceived(ctx);
        Input.Enable();
    }

    private void InputReceived(InputAction.CallbackContext context)
    {
        // Any device that is not a Gamepad, such as a keyboard or mouse, yields Keyboard.
        var currentDevice = DetermineCurrentDevice(context.control.device is Gamepad);

        if (RecentDevice != currentDevice)
        {
            RecentDevice = currentDevice;
            onDeviceChanged.Invoke();
        }
    }

    private EInputDeviceType DetermineCurrentDevice(bool isGamepad)
    {
        // The gamepad kind is read from Gamepad.current, not from the device that fired; with no
        // current gamepad the result falls back to Keyboard.
        if (isGamepad && Gamepad.current is not null)
        {
            if (Gamepad.current is UnityEngine.InputSystem.DualShock.DualShockGamepad)
            {
                return EInputDeviceType.DualShockController;
            }
            else if (Gamepad.current is UnityEngine.InputSystem.Switch.SwitchProControllerHID)
            {
                return EInputDeviceType.SwitchController;
            }
            else
            {
                // Any other gamepad layout is treated as an XBox controller.
                return EInputDeviceType.XBoxController;
            }
        }

        return EInputDeviceType.Keyboard;
    }

    public void AddDeviceChangedListener(UnityAction callback)
    {
        onDeviceChanged.AddListener(callback);
    }

    public void RemoveDeviceChangedListener(UnityAction callback)
    {
        onDeviceChanged.RemoveListener(callback);
    }
}
