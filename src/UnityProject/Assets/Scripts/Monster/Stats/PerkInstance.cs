using System.Collections.Generic;
using System.Globalization;

public class PerkInstance : PassiveInstance
{
    public override List<PassiveEffect> PassiveEffectList { get; }

    /// <summary>
    /// Added from the monster's own perk list (PerkInfos), not gained during the run.
    /// </summary>
    public bool IsMonstersDefaultPerk { get; set; }

    public bool IsRare => Perk.IsRare;

    /// <summary>
    /// The boon that granted this perk, if it came from one.
    /// </summary>
    public BoonInstance BoonSource { get; set; }

    public PerkInstance(Perk perk, Monster owner, float multiplier) : base(perk, owner)
    {
        this.multiplier = multiplier;
        PassiveEffectList = new List<PassiveEffect>();
        PassiveEffectList.AddRange(perk.GetComponents<PassiveEffect>());
    }

    public string GetShortDescription()
    {
        return Perk.GetShortDescription(this, true);
    }

    public string GetDisplayValue()
    {
        return Multiplier.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
