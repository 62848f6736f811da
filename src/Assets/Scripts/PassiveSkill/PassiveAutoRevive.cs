/// <summary>
/// Lets a non-summoned target escape death once: the first PreventDeath sets a never-reset combat
/// variable, marks the target as being revived and queues a priority 15 trigger healing
/// HealthPercentAmount of max health, so 0.5 of 80 heals 40. Later calls return false.
/// </summary>
public class PassiveAutoRevive : PassiveEffect
{
    public float HealthPercentAmount = 0.5f;

    public override bool PreventDeath(PassiveInstance instance)
    {
        if (instance.Target.IsSummon)
        {
            return false;
        }
        
        if (CombatVariablesManager.Instance.GetVariable(instance) == 0)
        {
            CombatVariablesManager.Instance.SetVariable(instance, 1).ResetType = EVariableResetType.Never;
            instance.Target.State.IsGettingRevived = true;
            QueueTrigger(ReviveTrigger, instance, instance.Target, 15f, 0, 1, false, true);
            return true;
        }

        return false;
    }

    private void ReviveTrigger(Monster target, PassiveInstance instance, int param)
    {
        target.Heal(instance.Owner, instance.Source, new CombinedStat(instance, target.MaxHealth * HealthPercentAmount));
        target.State.IsGettingRevived = false;
    }
}
