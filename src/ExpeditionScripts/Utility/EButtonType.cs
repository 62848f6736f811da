/// <summary>
/// Gamepad buttons, used to pick the button sprite of a prompt.
/// </summary>
public enum EButtonType
{
    /// <summary>
    /// Prompts store this as an integer. Reordering buttons changes which sprite saved prompts
    /// pick.
    /// </summary>
    South,
    East,
    West,
    North,
    ShoulderLeft,
    ShoulderRight,
    TriggerLeft,
    TriggerRight,
    Select,
    Start,
    LeftStickUp,
    LeftStickDown,
    LeftStickLeft,
    LeftStickRight,
    LeftStickLeftRight,
    LeftStickUpDown,
    LeftStickAll
}
