/// <summary>
/// Action categories, plus catch-all and combined values such as SpellOrAttack and MassTarget.
/// </summary>
public enum EActionType
{
    None,
    Any,
    Spell,
    PhysicalAttack,
    DefaultAttack,
    DefaultAction,
    Consumable,
    SpellOrAttack,
    PhysicalOrDefaultAttack,
    SingleTarget,
    MassTarget
}
