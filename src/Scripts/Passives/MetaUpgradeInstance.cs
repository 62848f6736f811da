/*
 * Wraps a MetaUpgrade as a passive on a monster, collecting every PassiveEffect component on the
 * source as its effects.
 */
using System.Collections.Generic;

public class MetaUpgradeInstance : PassiveInstance
{
	public MetaUpgrade MetaUpgrade => Source as MetaUpgrade;
	public override List<PassiveEffect> PassiveEffectList { get; }

	public MetaUpgradeInstance(Referenceable source, Monster owner) : base(source, owner)
	{
		PassiveEffectList = new List<PassiveEffect>();
		PassiveEffectList.AddRange(source.GetComponents<PassiveEffect>());
	}
}
