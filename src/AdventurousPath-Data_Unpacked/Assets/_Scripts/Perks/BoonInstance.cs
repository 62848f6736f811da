/*
 * A boon applied to a monster, counting combats against the boon's duration.
 */
using System.Collections.Generic;

public class BoonInstance : PassiveInstance
{
    /// <summary>
    /// Null when the source is not a Boon.
    /// </summary>
    public new Boon Boon => Source as Boon;

    public List<PerkInstance> AppliedPerks;

    public override List<PassiveEffect> PassiveEffectList { get; }

    public int CombatCount { get; set; }

    public BoonInstance(Referenceable source, Monster owner) : base(source, owner)
    {
        PassiveEffectList = new List<PassiveEffect>();
        // The effects are the PassiveEffect components on the source, collected once at
        // construction.
        PassiveEffectList.AddRange(source.GetComponents<PassiveEffect>());
    }

    public int GetRemainingCombats()
    {
        // For example, a duration of 3 after 1 combat leaves 2. The result is not clamped at zero.
        return Boon.BoonDuration - CombatCount;
    }
}
