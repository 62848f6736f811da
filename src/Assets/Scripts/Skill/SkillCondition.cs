/*
 * Serializable rule a passive checks against a target monster, picked by ConditionType and
 * compared with Param. Health, shield, buff and aether cases only read state; the trigger-limit
 * cases also write counters in CombatVariablesManager, so each true result uses up a charge. None
 * and any unlisted type pass.
 */
using UnityEngine;

[System.Serializable]
public class SkillCondition
{
    /// <summary>
    /// Unity stores enum fields by number, so new entries go at the end to keep saved choices.
    /// </summary>
    public enum EConditionType
    {
        None,
        HealthBelow,
        BuffTypeEqualAboveOnTarget,
        HasAether,
        BuffEqualAboveOnTarget,
        TriggerOncePerMonster,
        ShieldEqualAbove,
        TriggerOncePerMonsterPerTurn,
        HealthEqualAbove,
        BuffEqualAboveOnTraitOwner,
        BuffExactCountOnTarget,
        TriggerOncePerTurn,
        BuffLessThanOnTarget,
        TriggerOncePerAction,
        TriggerXTimesPerMonster,
        HealthEqualBelow,
        HealthEqualAboveTraitOwner
    }

    public EConditionType ConditionType;
    public float Param;

    [DrawIfMulti("ConditionType", EConditionType.BuffEqualAboveOnTarget, EConditionType.BuffEqualAboveOnTraitOwner, EConditionType.BuffExactCountOnTarget, EConditionType.BuffLessThanOnTarget)]
    public GameObject Buff;

    [DrawIf("ConditionType", EConditionType.BuffTypeEqualAboveOnTarget)]
    public EBuffType BuffType;

    [DrawIf("ConditionType", EConditionType.HasAether)]
    public EElement AetherType;

    public virtual bool Evaluate(PassiveInstance instance, Monster target)
    {
        bool isPreview = CombatStateManager.Instance.IsPreview;
        switch (ConditionType)
        {
            // HealthBelow is strict while HealthEqualBelow includes Param; Param is compared
            // directly with HealthPercent, so it must use the same scale.
            case EConditionType.HealthBelow: return target.Stats.HealthPercent < Param;
            case EConditionType.HealthEqualBelow: return target.Stats.HealthPercent <= Param;
            case EConditionType.HealthEqualAbove: return target.Stats.HealthPercent >= Param;
            // This and BuffEqualAboveOnTraitOwner check the passive's owner instead of the target.
            case EConditionType.HealthEqualAboveTraitOwner: return instance.Owner.Stats.HealthPercent >= Param;
            case EConditionType.ShieldEqualAbove: return target.Shield >= Param;

            case EConditionType.BuffTypeEqualAboveOnTarget: return target.BuffManager.GetBuffTypeStacks(BuffType) >= Param;
            // These buff cases need Buff set, since its Buff component is looked up.
            case EConditionType.BuffExactCountOnTarget: return target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) == Param;
            case EConditionType.BuffEqualAboveOnTarget:  return target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) >= Param;
            case EConditionType.BuffLessThanOnTarget:  return target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) < Param;
            case EConditionType.BuffEqualAboveOnTraitOwner:  return instance.Owner.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) >= Param;

            case EConditionType.HasAether:
                var aether = CombatController.Instance.GetAether(instance.Owner).Aether;
                // The owner's stored aether of that element plus its skills' modifier must reach
                // Param; 2 stored and +1 against Param 3 passes.
                return aether.Get(AetherType) + instance.Owner.SkillManager.GetTotalAetherModifierForElement(aether, AetherType) >= Param;

            case EConditionType.TriggerOncePerAction:
                // Param's text is the variable key, so conditions with different Params count
                // separately.
                if (CombatVariablesManager.Instance.GetVariable(instance, Param.ToString()) == 0)
                {
                    // Reset at action end, so this passes once per action.
                    CombatVariablesManager.Instance.SetVariable(instance, Param.ToString(), 1).ResetType = EVariableResetType.OnActionEnd;
                    return true;
                }
                return false;
            
            case EConditionType.TriggerOncePerTurn:
                if (CombatVariablesManager.Instance.GetVariable(instance, Param.ToString()) == 0)
                {
                    CombatVariablesManager.Instance.SetVariable(instance, Param.ToString(), 1).ResetType = EVariableResetType.OnRoundStart;
                    // The owner's Counter variable is hidden for the rest of the round and shown
                    // again at round start, except in preview.
                    var combatVar = CombatVariablesManager.Instance.GetCombatVariable(instance, instance.Owner, "Counter");
                    if (combatVar != null && !isPreview)
                    {
                        combatVar.IsDisplayed = false;
                        combatVar.MakeDisplayedAtRoundStart = true;
                    }
                    
                    return true;
                }
                return false;
            
            case EConditionType.TriggerOncePerMonster:
                // Keyed per target with no reset type set here, so it passes once for each
                // monster.
                if (CombatVariablesManager.Instance.GetVariable(instance, target, "TriggerOnce") == 0)
                {
                    CombatVariablesManager.Instance.SetVariable(instance, target, "TriggerOnce", 1);
                    var combatVar = CombatVariablesManager.Instance.GetCombatVariable(instance, instance.Owner, "Counter");
                    if (combatVar != null && !isPreview)
                    {
                        // Counter is hidden once used, outside preview.
                        combatVar.IsDisplayed = false;
                    }
                    return true;
                }
                return false;

            case EConditionType.TriggerXTimesPerMonster:
                // Counts per target up to Param: with Param 2, the third check on the same monster
                // fails.
                if (CombatVariablesManager.Instance.GetVariable(instance, target, "TriggerXTimes") < Param)
                {
                    CombatVariablesManager.Instance.IncreaseVariable(instance, target, "TriggerXTimes", 1);
                    return true;
                }
                return false;
            
            case EConditionType.TriggerOncePerMonsterPerTurn:
                if (CombatVariablesManager.Instance.GetVariable(instance, target, Param.ToString()) == 0)
                {
                    // Key combines Param and target, cleared each round start.
                    CombatVariablesManager.Instance.SetVariable(instance, target, Param.ToString(), 1).ResetType = EVariableResetType.OnRoundStart;
                    return true;
                }
                return false;
            
            default: return true;
        }
    }
}
