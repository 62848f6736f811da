/*
 * Runtime equipment item that wraps an Equipment asset as a passive effect with a multiplier and
 * random affix perks. The constructor copies the asset's passive effects and rolls as many affixes
 * as GetAffixCountForEquipment returns, one of which may be rare. GetRandomAffixes builds a
 * separate candidate list without attaching it. Both rely on DetermineRandomAffix, which draws
 * from ItemManager's common or rare pools and skips perks already on the item, as well as any
 * elemental conversion once the item has one.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class EquipmentInstance : PassiveInstance
{
    public Equipment Equipment
    {
        // Is null when the source is not an Equipment.
        get => Source as Equipment;
    }
    protected List<PassiveEffect> fullEffectList = new List<PassiveEffect>();
    /// <summary>
    /// Holds only the asset's effects, copied in the constructor; affixes are kept apart in
    /// Affixes.
    /// </summary>
    public override List<PassiveEffect> PassiveEffectList
    {
        get
        {
            return fullEffectList;
        }
    }

    public List<PerkInstance> Affixes { get; set; }
    public EquipmentInstance(Equipment equipment, Monster owner, float multiplier, bool addAffixes = true, float rareAffixChance = 0f) : base(equipment, owner)
    {
        this.multiplier = multiplier;
        if (Equipment.PassiveEffectList == null)
        {
            Debug.Log("Equipment.PassiveEffectList == null !" + Equipment.Name);
        }
        Affixes = new List<PerkInstance>();
        fullEffectList.AddRange(Equipment.PassiveEffectList);

        // Add random affixes if affixe count is above zero.
        int affixCount = Equipment.GetAffixCountForEquipment();
        if (addAffixes && affixCount > 0)
        {
            // Example: affixCount 3, rareAffixChance 0.2 and a roll of 0.1 give two common
            // affixes, then one rare, so the total stays 3. Empty pools can leave fewer.
            bool addRareAffix = Random.Range(0f, 1f) < rareAffixChance;
            for (int x = 0; x < affixCount - (addRareAffix ? 1 : 0); x++)
            {
                AddRandomAffix(owner);
            }
            if (addRareAffix)
            {
                AddRandomAffix(owner, true);
            }
        }
    }
    /// <summary>
    /// A null result, meaning no affix is left in the pool, is dropped without error.
    /// </summary>
    public void AddRandomAffix(Monster monster, bool isRareAffix = false)
    {
        PerkInstance newAffix = DetermineRandomAffix(monster, null, isRareAffix);
        if (newAffix != null)
        {
            Affixes.Add(newAffix);
        }
    }

    public void AddAffix(PerkInstance newAffix)
    {
        Affixes.Add(newAffix);
    }
    /// <summary>
    /// Returns candidates without adding them to Affixes. It stops at the first empty draw and
    /// passes the growing list along, so no perk repeats within the result. The optional rare affix
    /// is appended only if one is available.
    /// </summary>
    public List<PerkInstance> GetRandomAffixes(Monster monster = null, int amount = 3, float rareAffixChance = 0f)
    {
        List<PerkInstance> affixes = new List<PerkInstance>();
        bool addRareAffix = Random.Range(0f, 1f) < rareAffixChance;
        for (int x = 0; x < amount - (addRareAffix ? 1 : 0); x++)
        {
            PerkInstance randomAffix = DetermineRandomAffix(monster, affixes);
            if (randomAffix != null)
            {
                affixes.Add(randomAffix);
            }
            else
            {
                break;
            }
        }
        if (addRareAffix)
        {
            PerkInstance randomAffix = DetermineRandomAffix(monster, affixes, true);
            if (randomAffix != null)
            {
                affixes.Add(randomAffix);
            }
        }
        return affixes;
    }

    private PerkInstance DetermineRandomAffix(Monster monsterToCheck, List<PerkInstance> affixesToExclude = null, bool isRareAffix = false)
    {
        List<PerkInfos> affixConditions;
        if (!isRareAffix)
        {
            // Uses the pools for the given monster when one is passed, otherwise the team-wide
            // pools.
            affixConditions = monsterToCheck != null ?
                                ItemManager.Instance.GetAvailableCommonAffixesForMonster(monsterToCheck) :
                                ItemManager.Instance.GetAvailableCommonAffixesForTeam();
        }
        else
        {
            affixConditions = monsterToCheck != null ?
                                ItemManager.Instance.GetAvailableRareAffixesForMonster(monsterToCheck) :
                                ItemManager.Instance.GetAvailableRareAffixesForTeam();
        }

        // Works on a copy so the removals below leave ItemManager's list unchanged.
        List<PerkInfos> infosList = new List<PerkInfos>(affixConditions);
        if (affixesToExclude != null)
        {
            for (int i = 0; i < affixesToExclude.Count; i++)
            {
                infosList.RemoveAll(x => x.Perk.GetComponent<Perk>() == affixesToExclude[i].Perk);
            }
        }

        // Removes perks the item already has, and every elemental conversion if the item already
        // carries one.
        infosList.RemoveAll(x => Affixes.Exists(a => x.Perk.GetComponent<Perk>() == a.Perk || x.Perk.GetComponent<Perk>().IsElementalConversion() && a.Perk.IsElementalConversion()));

        if (infosList.Count == 0)
        {
            return null;
        }
        PerkInfos info = infosList[Random.Range(0, infosList.Count)];
        Perk perk = info.Perk.GetComponent<Perk>();

        //If already have an affix of same type don't duplicate, reroll instead
        foreach (PerkInstance affix in Affixes)
        {
            if (perk == affix.Perk || perk.IsElementalConversion() && affix.Perk.IsElementalConversion())
            {
                return DetermineRandomAffix(monsterToCheck, affixesToExclude, isRareAffix);
            }
        }

        // The new perk takes the item's Owner and the multiplier from the pool entry.
        return new PerkInstance(perk, Owner, info.Multiplier);
    }
}
