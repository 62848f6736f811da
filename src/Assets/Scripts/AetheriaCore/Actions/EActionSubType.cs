/// <summary>
/// Effect categories for actions, with catch-all and combined values such as Any.
/// </summary>
public enum EActionSubType
{
    Any,
    DamagingAction,
    NonDamagingAction,
    HealingAction,
    ShieldingAction,
    SummonAction,
    BuffAction,
    DebuffAction,
    HealingOrShieldingAction,
    NonCookingConsumingAction
}
