/*
 * Adds stagger in steps of triggering damage: 32 damage at increment 15 is 2 steps, each worth
 * PoiseDamageIncreasePerIncrementReached. Null damage adds none.
 */
using System.Collections.Generic;

public class PassiveSmite : PassiveEffect
{
	public int DamageIncrement = 15;

	public int PoiseDamageIncreasePerIncrementReached = 1;

	public override int GetAdditionalStagger(PassiveInstance instance, Monster attacker, BaseAction action, List<EElement> elements, CombinedStat triggeringDamage)
	{
		if (triggeringDamage == null)
		{
			return 0;
		}

		return triggeringDamage.CeilToInt / DamageIncrement * PoiseDamageIncreasePerIncrementReached;
	}
}
