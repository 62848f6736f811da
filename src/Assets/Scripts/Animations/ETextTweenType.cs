/// <summary>
/// Timing styles for text tweens, from linear and pulses to a custom curve.
/// </summary>
public enum ETextTweenType
{
    Linear,
    PulseOnce,
    PulseEndless,
    Accelerate,
    Custom,
}
