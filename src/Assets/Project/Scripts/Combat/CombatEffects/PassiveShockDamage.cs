/*
 * When the holder is attacked and this effect runs as a buff instance, queues one DamageQueueItem
 * per stack, each dealing Damage of Element to the buff's target. Each item is credited to the
 * matching entry of BuffSources, so that list must hold at least Stacks entries.
 */
using System.Collections.Generic;

public class PassiveShockDamage : PassiveEffect
{
	public int Damage;

	public EElement Element;

	public EDebuffType DebuffType;

	public UnityEngine.GameObject VisualEffect;

	public override void OnGettingAttacked(PassiveInstance instance, BaseAction action)
	{
		ActionDamage component = action.GetComponent<ActionDamage>();

		if (instance is BuffInstance)
		{
			List<EElement> elements = new List<EElement>
			{
				Element
			};
			CombinedStat combinedStat = new CombinedStat(instance.Owner, instance.Source, Damage);

			// With DebuffType Burn, every opposing monster's BurnDamageBonus is added to the one
			// shared damage stat. Every queued hit therefore carries the summed bonus.
			foreach (Monster enemy in CombatController.Instance.GetOppositeMonsters(instance.Target))
			{
				if (DebuffType == EDebuffType.Burn)
				{
					combinedStat.Add(enemy.Stats.BurnDamageBonus);
				}
			}

			for (int i = 0; i < (instance as BuffInstance).Stacks; i++)
			{
				action.AddToActionQueue(new DamageQueueItem((instance as BuffInstance).BuffSources[i], instance.Target, combinedStat, elements, base.gameObject.GetComponent<Buff>()));
			}
		}
	}
}
