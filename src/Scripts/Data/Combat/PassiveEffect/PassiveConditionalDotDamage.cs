/*
 * At the owner's turn start, each opposing monster that carries Debuff gets a timeline trigger
 * that deals Damage to it. When the trigger fires, DotDamage adds the DotDamageBonus of every
 * monster allied with the hit monster to the base damage. It then notifies each monster on the
 * other side through OnEnemyDotDamage and lets the hit monster's skills adjust the stat through
 * OnDotDamage. Only after that does it apply the hit and play the effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveConditionalDotDamage : PassiveEffect
{
    public int Damage;
    public List<EElement> Elements;
    public GameObject Debuff;

    public override void OnTurnStart(PassiveInstance instance)
    {
        foreach (Monster target in CombatController.Instance.GetOppositeMonsters(instance.Owner))
        {
            if (target.BuffManager.GetBuff(this.Debuff.GetComponent<Buff>()) != null)
            {
                // The hit monster is passed as both delegate monsters, so inside DotDamage both
                // the monster and the target are the damaged monster. Damage arrives as the float
                // parameter, with 0.4 as the trigger duration.
                CombatTimeline.Instance.AddCombatTrigger(new DelegateStackTrigger(DotDamage, target, target, Damage, 0.4f));
            }
        }
    }

    private void DotDamage(Monster monster, Monster target, float damage)
    {
        CombinedStat stat = new CombinedStat();
        stat.Add(monster, null, damage, CombinedStat.EModifyType.Add);

        foreach (Monster ally in CombatController.Instance.GetAlliedMonsters(monster))
        {
            stat.Add(ally.Stats.DotDamageBonus);
        }

        Buff buff = GetComponent<Buff>();
        foreach (Monster combatController in CombatController.Instance.GetOppositeMonsters(target))
        {
            combatController.SkillManager.OnEnemyDotDamage(buff, target);
        }

        // This runs before GetHit, so skill changes to stat are included in the damage that is
        // applied.
        monster.SkillManager.OnDotDamage(buff, stat, monster, Elements);
        monster.GetHit(stat, false, GetComponent<BaseSkill>(), Elements, monster, null, 0, false);
        global::VFX.Play(VFX, target);
    }
}
