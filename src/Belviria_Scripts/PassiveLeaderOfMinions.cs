/// <summary>
/// Counts the damaging actions the owner starts, in a displayed combat variable created at combat
/// start with round-start reset. Allied summons gain damage, heal and shield bonuses in proportion
/// to that count. Each counted action makes every allied summon recalculate its stats.
/// OnCalculateStats applies the bonuses only when the target is a summon and the variable exists.
/// </summary>
public class PassiveLeaderOfMinions : PassiveEffect
{
    public int DamageIncreasePerAttack = 1;

    public int HealIncreasePerAttack = 1;

    public int ShieldIncreasePerAttack = 1;

    public override void OnCombatStart(PassiveInstance instance)
    {
        CombatVariable cv = CombatVariablesManager.Instance.InitVariable(instance, EVariableResetType.OnRoundStart);
        cv.IsDisplayed = true;
        return;
    }

    public override void OnActionStarted(PassiveInstance instance, BaseAction action)
    {
        if (instance.Owner != action.Caster)
            return;

        if (!action.IsActionSubType(EActionSubType.DamagingAction, null))
            return;

        CombatVariablesManager.Instance.IncreaseVariable(instance, 1);

        // Recalculation is needed because the bonuses are only applied inside OnCalculateStats.
        foreach (Summon summon in CombatController.Instance.GetAlliedSummons(instance.Owner))
            summon.Stats.Calculate();
    }

    public override void OnCalculateStats(PassiveInstance instance)
    {
        if (!instance.Target.IsSummon)
            return;

        CombatVariable cv = CombatVariablesManager.Instance.GetCombatVariable(instance);

        if (cv != null)
        {
            // Two counted actions with the default increases of 1 give each summon +2 damage, +2
            // heal and +2 shield bonus.
            instance.Target.Stats.DamageModifier.Add(instance, DamageIncreasePerAttack * cv.Value, CombinedStat.EModifyType.Add);
            instance.Target.Stats.HealBonus.Add(instance, HealIncreasePerAttack * cv.Value, CombinedStat.EModifyType.Add);
            instance.Target.Stats.ShieldBonus.Add(instance, ShieldIncreasePerAttack * cv.Value, CombinedStat.EModifyType.Add);
        }

        return;
    }
}
