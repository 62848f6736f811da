/// <summary>
/// Rotation tween styles: linear, endless, accelerated or decelerated.
/// </summary>
public enum RotationTweenType
{
    Linear,
    Endless,
    Accelerated,
    Decelerated,
}
