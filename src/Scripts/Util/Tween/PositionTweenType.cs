/// <summary>
/// Ten named kinds of position tween; the enum itself carries no behaviour.
/// </summary>
public enum PositionTweenType
{
    Linear,
    PulseOnce,
    PulseEndless,
    Jump,
    Accelerated,
    Decelerated,
    DecelerateAccelerate,
    CubicJump,
    Custom,
    Boomerang,
}
