/*
 * When a debuff is applied outside preview, each applied stack has an independent
 * DoubleDebuffChance roll, and the successful rolls are added as extra stacks in one call.
 */
using UnityEngine;

public class PassiveEffectSkull : PassiveEffect
{
	public float DoubleDebuffChance = 0.15f;

	public override void OnApplyBuff(PassiveInstance instance, Monster target, Buff buff, int stacks)
	{
		if (IsPreview())
        {
			return;
        }

		if (buff.BuffType == EBuffType.Debuff)
		{
			int doubledStacks = 0;
			for (int i = 0; i < stacks; i++) 
			{
				if (Random.Range(0f, 1f) < DoubleDebuffChance)
				{
					doubledStacks++;
				}
			}

			
			if (doubledStacks > 0)
			{
				target.BuffManager.AddBuff(buff, instance.Owner, instance.Source, doubledStacks);
			}
		}

	}
}
