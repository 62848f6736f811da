/// <summary>
/// Which animation an action plays: a spell cast or a physical attack.
/// </summary>
public enum EActionAnimationType
{
    CastSpell,
    PhysicalAttack
}
