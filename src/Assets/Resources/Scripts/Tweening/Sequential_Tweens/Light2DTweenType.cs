/// <summary>
/// Names the ways a 2D light tween can run, including CustomSeparate.
/// </summary>
public enum Light2DTweenType
{
    Linear,
    PulseOnce,
    PulseEndless,
    Accelerate,
    Custom,
    CustomSeparate,
}
