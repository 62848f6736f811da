/*
 * At each turn start, a target carrying the configured buff gets a queued trigger whose damage
 * scales with its stacks. When the trigger fires, that damage is combined with allies'
 * DotDamageBonus values, opposing monsters are notified, and the target is hit.
 */
using System.Collections.Generic;

public class PassiveAddDotDamageToDebuff : PassiveEffect
{
    public int Damage;
    public Buff Buff;

    public List<EElement> Elements;
    
    public override void OnTurnStart(PassiveInstance instance)
    {
        var stacks = instance.Target.BuffManager.GetBuffStacks(Buff);
        if (stacks > 0)
        {
            // For example, Damage 10 with 3 stacks queues 30.
            CombatTimeline.Instance.AddCombatTrigger(new DelegateStackTrigger(DotDamage, instance.Owner, instance.Target, Damage * stacks, 0.4f));
        }
    }

    private void DotDamage(Monster monster, Monster target, float damage)
    {
        var combined = new CombinedStat();
        combined.Add(monster, null, damage, CombinedStat.EModifyType.Add, EVariableResetType.Never);
        foreach (var ally in CombatController.Instance.GetAlliedMonsters(monster))
        {
            combined.Add(ally.Stats.DotDamageBonus);
        }

        foreach (var enemy in CombatController.Instance.GetOppositeMonsters(target))
        {
            enemy.SkillManager.OnEnemyDotDamage(Buff, target);
        }
        
        // The target's skills see the combined stat before GetHit applies it.
        target.SkillManager.OnDotDamage(Buff, combined, monster, Elements);
        target.GetHit(combined, false, GetComponent<BaseSkill>(), Elements, monster);

        global::VFX.Play(VFX, target);
    }
}
