using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Retaliation: whenever the monster is hit, it hits the attacker back with elemental damage (per stack for buffs).
/// The buff description shows the element in place of {0}.
/// </summary>
public class PassiveRetaliateAttack : PassiveEffect
{
    public int Damage = 1;
    public List<EElement> Elements = new List<EElement>();

    public override void OnRetaliate(PassiveInstance instance, BaseAction action, Monster attacker)
    {
        // Only a living attacker from the other side is hit back; a null attacker and same-side
        // hits are ignored.
        if (attacker == null || attacker.BelongsToPlayer == instance.Target.BelongsToPlayer || attacker.IsDead)
        {
            return;
        }

        // The instance's stack count is handed to the queued trigger.
        PassiveStackTrigger trigger = QueueTrigger(RetaliateHit, instance, attacker, TriggerPrioRetaliate, 0, instance.Stacks);
        StartRetaliateVFX(instance, trigger);
    }

    /// <summary>
    /// Damage is scaled by the instance multiplier, e.g. Damage 1 with Multiplier 3 gives a base of
    /// 3.
    /// </summary>
    private void RetaliateHit(Monster target, PassiveInstance instance, int param)
    {
        // the retaliation itself can't be retaliated, otherwise two retaliating monsters would hit each other forever
        instance.Target.HitEnemy(target, null, new CombinedStat(instance, Damage * instance.Multiplier, EVariableResetType.Never), GetElements(instance), instance.Source, instance, 0, true);
    }

    private List<EElement> GetElements(SkillInstance instance)
    {
        // Breach the Void replaces all elements with Wild; GetElementString does the same, so hit
        // and description agree.
        return instance.IsBreachTheVoid ? new List<EElement> { EElement.Wild } : Elements;
    }

    public string GetElementString(bool isBreachTheVoid)
    {
        List<EElement> elements = isBreachTheVoid ? new List<EElement> { EElement.Wild } : Elements;
        List<string> names = new List<string>();
        foreach (EElement element in elements)
        {
            names.Add(ColorCodes.ElementString(element));
        }
        // Two elements give name + space + And + space + name.
        return string.Join(Loca.Space + Loca.And + Loca.Space, names);
    }
}
