/*
 * Rewrites a hit's element list to Wild for the first hits of a damaging action, either when the
 * owner hits an enemy or when the owner is hit, chosen by EffectType. Both changes happen in the
 * early hit hooks, so the element list and damage are altered before the hit is processed further.
 * On the being-hit side, a buff instance can also add one point of damage per stack plus each
 * opponent's dot and terror damage bonuses, subtract debuff mitigation scaled by a summed count,
 * and give up half its stacks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class PassiveEffectWildAttack : PassiveEffect
{
    public enum EEffectType
    {
        OnHitEnemy,
        OnBeingHit
    }

    /// <summary>
    /// Compared against the target's hit counter: with the default 1 only the hit at counter 0
    /// converts, while 2 converts the hits at counters 0 and 1.
    /// </summary>
    [FormerlySerializedAs("NumberOfAttacksConvertedToWildDamage")]
    public float NumberOfHitsConvertedToWildDamage = 1;

    public EEffectType EffectType;

    public bool ConsumeStacks;
    public bool IncreaseDamageByStacks;

    public override void OnHitEnemyEarly(PassiveInstance instance, BaseAction action, Monster target, CombinedStat damage, List<EElement> elements)
    {
        if (action != null
            && EffectType == EEffectType.OnHitEnemy
            && action.IsActionSubType(EActionSubType.DamagingAction)
            && target.GetHitCounter < NumberOfHitsConvertedToWildDamage)
        {
            // Clearing first makes Wild the only element of the hit rather than an extra one.
            elements.Clear();
            elements.Add(EElement.Wild);
        }
    }

    public override void OnBeingHitEarly(PassiveInstance instance, BaseAction action, CombinedStat damage, List<EElement> elements)
    {
        if (action != null
            && EffectType == EEffectType.OnBeingHit
            && action.IsActionSubType(EActionSubType.DamagingAction)
            && instance.Target.GetHitCounter < NumberOfHitsConvertedToWildDamage)
        {
            elements.Clear();
            elements.Add(EElement.Wild);

            if (IncreaseDamageByStacks)
            {
                if (instance is BuffInstance buffInstance)
                {
                    // Counts one per stack here, plus the rounded-up opponent bonuses below; the
                    // total is the count passed with the target's DebuffMitigation.
                    var numberOfStacks = 0;
                    for (var i = 0; i < instance.Stacks; i++)
                    {
                        damage.Add(buffInstance.BuffSources[i], buffInstance.Source, 1, CombinedStat.EModifyType.Add);
                        numberOfStacks++;
                    }
                    
                    foreach (var opponent in CombatController.Instance.GetOppositeMonsters(instance.Target))
                    {
                        damage.Add(opponent.Stats.DotDamageBonus);
                        damage.Add(opponent.Stats.TerrorDamageBonus);
                        numberOfStacks += opponent.Stats.DotDamageBonus.CeilToInt;
                        numberOfStacks += opponent.Stats.TerrorDamageBonus.CeilToInt;
                    }
                    
                    // Example: 2 stacks and one opponent with bonuses 0.4 and 1.2 give 2 + 1 + 2 =
                    // 5.
                    damage.Subtract(instance.Target.Stats.DebuffMitigation, numberOfStacks);
                }
            }
            
            // Stacks are consumed only while the target's "Tunneling" combat variable is zero;
            // RemoveBuff takes half the current stacks rounded up, so 5 stacks lose 3.
            if (ConsumeStacks && instance is BuffInstance && CombatVariablesManager.Instance.GetVariable(instance.Target, "Tunneling") == 0)
            {
                instance.Target.BuffManager.RemoveBuff(instance.Buff, Mathf.CeilToInt(instance.Target.BuffManager.GetBuffStacks(instance.Buff) * 0.5f), true);
            }
        }
    }
}
