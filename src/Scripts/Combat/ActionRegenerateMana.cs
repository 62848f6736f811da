/// <summary>
/// Modifier holding ManaScaling and ApplyDelay; StartAction schedules nothing.
/// </summary>
public class ActionRegenerateMana : ActionModifier
{
    public SkillScaling ManaScaling;
    public float ApplyDelay = 0f;
    public override void StartAction()
    {
    }
}
