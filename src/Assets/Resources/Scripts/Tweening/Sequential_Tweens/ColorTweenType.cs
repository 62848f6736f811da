/// <summary>
/// Names the ways a color tween can run, from Linear to Gradient.
/// </summary>
public enum ColorTweenType
{
    Linear,
    PulseOnce,
    PulseEndless,
    Accelerate,
    Custom,
    Gradient,
}
