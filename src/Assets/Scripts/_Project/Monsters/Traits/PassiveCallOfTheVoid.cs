/*
 * At combat start, queues a stack trigger on the owner. While this passive's combat variable
 * equals 1, the next summon the owner makes is flagged as a start-of-combat summon and the
 * variable is reset to 0, so only that summon is flagged.
 */
using UnityEngine;

public class PassiveCallOfTheVoid : PassiveEffect
{
    public override void OnCombatStart(PassiveInstance instance)
    {
        CombatTimeline.Instance.AddCombatTrigger(new DelegateStackTrigger(SummonRandom, instance.Owner, instance.Owner, instance,  1));
    }

    private void SummonRandom(Monster monster, Monster target, PassiveInstance source)
    {
    }

    private bool SummonCondition(Monster caster, BaseAction summonSpell)
    {
        // Accepts summon spells costing at most 2 aether, or any cost once the caster has the
        // HigherSummonings perk tag.
        return (summonSpell.Cost.TotalCurrentAether <= 2 || caster.Stats.HasPerkTag(EPerkTag.HigherSummonings));
    }

    public override void OnSummon_OwnerTrigger(PassiveInstance instance, Monster summon)
    {
        if (CombatVariablesManager.Instance.GetVariable(instance) == 1)
        {
            Summon s = (Summon)summon;
            s.IsStartCombatSummon = true;
            CombatVariablesManager.Instance.SetVariable(instance, 0);
        }
    }

    public override bool IsSummonEnabler(ESummonType eSummonType)
    {
        // Returns true for every summon type.
        return true;
    }
}
