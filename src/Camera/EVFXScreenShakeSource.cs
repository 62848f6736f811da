/// <summary>
/// Where a ScreenShakeTrigger takes its shake from: a ShakeEventData asset or its own custom values.
/// </summary>
public enum EVFXScreenShakeSource
{
    /// <summary>
    /// Triggers store this as an integer. Append new sources rather than reordering.
    /// </summary>
    Asset,
    Custom,
}
