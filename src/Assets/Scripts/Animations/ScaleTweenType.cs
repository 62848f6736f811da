/// <summary>
/// Scale tween styles: linear, pulses, eased curves, a custom curve and a cubic jump.
/// </summary>
public enum ScaleTweenType
{
    Linear,
    PulseOnce,
    PulseEndless,
    Accelerated,
    Decelerated,
    Custom,
    CubicJump,
}
