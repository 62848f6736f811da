/// <summary>
/// How often a ScreenShakeTrigger shakes: once, repeated at an interval, or at a list of timings.
/// </summary>
public enum EVFXScreenShakeType
{
    /// <summary>
    /// Triggers store this as an integer. Append new types rather than reordering.
    /// </summary>
    PlayOnce,
    Repeat,
    TimingList,
}
