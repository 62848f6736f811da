/*
 * On the first hit against a target (hit counter zero), adds damage equal to the caster's buff
 * count divided by RequiredBuffs, rounded up. Once the caster holds at least RequiredBuffs buffs,
 * that hit also queues a shield of the same size for the owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveShiningSpark : PassiveEffect
{
	public float RequiredBuffs = 2;

	public override void GetDamageBonusForTarget(BaseAction action, CombinedStat damage, PassiveInstance instance, Monster target, Referenceable source, List<EElement> elements)
	{
		if (action != null && target.GetHitCounter == 0)
		{
			// RequiredBuffs is a float, so the division keeps fractions before rounding up. For
			// example, 3 buffs over 2 gives 1.5, which becomes 2; a single buff still adds 1.
			damage.Add(instance, Mathf.CeilToInt(action.Caster.BuffManager.TotalBuffCount / RequiredBuffs));
		}
	}

	public override void OnHitEnemy(PassiveInstance instance, BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
	{
		if (action != null && target.GetHitCounter == 0 && action.Caster.BuffManager.TotalBuffCount >= RequiredBuffs)
		{
			// The shield amount travels to ApplyShield as the trigger's param.
			QueueTrigger(ApplyShield, instance, instance.Owner, TriggerPrioShield, Mathf.CeilToInt(action.Caster.BuffManager.TotalBuffCount / RequiredBuffs));
		}
	}

	public void ApplyShield(Monster target, PassiveInstance instance, int param)
	{
		target.AddShield(instance.Owner, instance.Source, new CombinedStat(instance, param));
	}
}
