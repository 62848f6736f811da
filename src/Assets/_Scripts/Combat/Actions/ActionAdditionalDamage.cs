/*
 * Adds extra hits on top of an action's main effect. StartAction picks the target (the action's
 * own, or one resolved from Target), turns it into a list of monsters, and queues one
 * DamageQueueItem per monster on the action's queue after ApplyDelay. GetDescription shows Damage
 * plus the owner's damage bonus for the action's elements.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extra damage an action deals besides its main effect: to the action's target, or, with OverrideTarget, to other
/// monsters (e.g. all other enemies, or the caster itself).
/// </summary>
public class ActionAdditionalDamage : ActionModifier
{
    public int Damage = 1;
    public float ApplyDelay = 0f;
    public bool OverrideTarget;
    [DrawIf("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public ETargetType Target = ETargetType.AllOtherEnemies;

    public override void StartAction()
    {
        // With OverrideTarget, Target is resolved relative to the action's target cast to Monster,
        // which is null when the action targets a MonsterList.
        ITargetable targetable = OverrideTarget ? GetTarget(Target, Action.Target as Monster) : Action.Target;
        foreach (Monster monster in GetMonsters(targetable))
        {
            DamageQueueItem queueItem = new DamageQueueItem(Action.Caster, monster, Damage, Action.Elements, Action);
            Action.AddToActionQueue(queueItem, Action.GetActionQueueTime(monster, ApplyDelay));
        }
    }

    /// <summary>
    /// One monster gives a one-item list and a MonsterList is copied. Anything else, null included,
    /// gives an empty list, so nothing is queued.
    /// </summary>
    private List<Monster> GetMonsters(ITargetable targetable)
    {
        if (targetable is Monster monster)
        {
            return new List<Monster> { monster };
        }

        if (targetable is MonsterList monsterList)
        {
            return new List<Monster>(monsterList.Monsters);
        }

        return new List<Monster>();
    }

    public override string GetDescription(SkillInstance skillInstance)
    {
        CombinedStat damage = new CombinedStat();
        damage.Add(skillInstance.Owner, Action, Damage, CombinedStat.EModifyType.Add);
        skillInstance.Owner.Stats.GetDamageBonus(damage, Action.Elements);
        return Loca.TEXT_FORMAT("Deals {0} additional damage to {1}.", ColorCodes.InfoText(damage.ValueInt), GetTargetString(OverrideTarget ? Target : Action.TargetType));
    }
}
