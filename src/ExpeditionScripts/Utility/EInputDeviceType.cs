/// <summary>
/// Device the player used most recently, decides which button prompts are shown.
/// </summary>
public enum EInputDeviceType
{
    /// <summary>
    /// Members take their int values by position, so inserting one renumbers all later members.
    /// </summary>
    Keyboard,
    XBoxController,
    DualShockController,
    SwitchController
}
