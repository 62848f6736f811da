/*
 * Combines several perks into one instance and builds its text by asking each PerkInfos entry's
 * perk for its description. Short descriptions are joined with a spaced slash, full ones with
 * newlines, and no separator follows the last entry.
 */
using System.Collections.Generic;

public class MergedPerkInstance : PerkInstance
{
    public List<PerkInfos> PerkInfos;
    public MergedPerkInstance(Perk perk, Monster owner, float multiplier, List<PerkInfos> perks) : base(perk, owner, multiplier)
    {
        this.multiplier = multiplier;
        this.PerkInfos = perks;
    }
     
    public string GetShortDescription()
    {
        string text = string.Empty;

        for (var i=0;i<PerkInfos.Count;i++)
        {
            var monsterPerk = PerkInfos[i];
            var perk = monsterPerk.Perk.GetComponent<Perk>();
            // Each entry gets a fresh ownerless PerkInstance, so its own multiplier, not the
            // merged one, shapes the text.
            text += perk.GetShortDescription((new PerkInstance(perk, null, monsterPerk.Multiplier)), false);
            if (i != PerkInfos.Count - 1)
            {
                text += Loca.Space + "/" + Loca.Space;
            }
        }
        return text;
    }

    public string GetDescription()
    {
        string text = string.Empty;
        
        for (var i=0;i<PerkInfos.Count;i++)
        {
            var monsterPerk = PerkInfos[i];
            var perk = monsterPerk.Perk.GetComponent<Perk>();
            text += perk.GetDescription((new PerkInstance(perk, null, monsterPerk.Multiplier)), true);
            if (i != PerkInfos.Count - 1)
            {
                text += "\n";
            }
        }

        return text;
    }
}
