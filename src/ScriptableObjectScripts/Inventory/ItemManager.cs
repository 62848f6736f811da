/*
 * Acts as the lookup for the game's item data, which sits in lists set in the inspector. Queries
 * filter those lists with LINQ and return new lists, so callers can change a result without
 * touching the source. Equipment queries first expand each base piece through its Upgrade chain,
 * then filter by rarity and type; the random pick builds on that. Affix queries compare a
 * monster's perk instances with the Perk component on each affix's prefab, and the team variants
 * read the active team from MonsterManager. Consumable lookups use ExplorationController's current
 * area when that controller exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Knows every item of the game: mementos, equipment, consumables, the special items and the affix pools of equipment.
/// </summary>
public class ItemManager : MonoBehaviour
{
    /// <summary>
    /// Pairs an area with its own consumable pool. GetConsumablesForArea uses this pool instead of
    /// the global list whenever the pool is not empty.
    /// </summary>
    [System.Serializable]
    public class AreaConsumables
    {
        public EArea Area;
        public List<Consumable> Consumables = new List<Consumable>();
    }

    /// <summary>
    /// Not a stored singleton: each access goes through GameController.Instance, so that controller
    /// must exist before this is read.
    /// </summary>
    public static ItemManager Instance => GameController.Instance.ItemManager;

    [Header("Items")]
    public List<MonsterMemento> Mementos = new List<MonsterMemento>();
    public List<Equipment> Equipments = new List<Equipment>();
    public List<Consumable> Consumables = new List<Consumable>();
    public List<AreaConsumables> ConsumablesPerArea = new List<AreaConsumables>();

    [Header("Special Items")]
    public BlankMemento BlankMementoItem;
    public MonsterSoul MonsterSoulItem;
    public ExpItem ExpItem;
    /// <summary>
    /// GetConsumablesForArea strips this entry from its global fallback pool, so it is never rolled
    /// from there as area loot.
    /// </summary>
    public Consumable CaptureAction;

    [Header("Affixes")]
    public List<PerkInfos> CommonAffixes = new List<PerkInfos>();
    public List<PerkInfos> RareAffixes = new List<PerkInfos>();
    public List<PerkInfos> CurseAffixes = new List<PerkInfos>();

    #region Mementos

    /// <summary>
    /// Returns the first memento whose monster has the same ID and whose shift matches. Null
    /// entries and mementos without a monster are skipped, and null comes back when nothing
    /// matches; the monster argument itself is dereferenced, so it must not be null.
    /// </summary>
    public MonsterMemento GetMementoForMonster(Monster monster, EMonsterShift shift)
    {
        return Mementos.FirstOrDefault(memento => memento != null && memento.Monster != null && memento.Monster.ID == monster.ID && memento.Shift == shift);
    }

    public bool DoesMementoExist(Monster monster, EMonsterShift shift)
    {
        return GetMementoForMonster(monster, shift) != null;
    }

    #endregion

    #region Special Items

    public BlankMemento GetBlankMementoItem()
    {
        return BlankMementoItem;
    }

    public MonsterSoul GetMonsterSoulItem()
    {
        return MonsterSoulItem;
    }

    public ExpItem GetExpItem()
    {
        return ExpItem;
    }

    public Consumable GetCaptureAction()
    {
        return CaptureAction;
    }

    #endregion

    #region Consumables

    /// <summary>
    /// Returns a copy, so callers may add or remove entries without altering the inspector list.
    /// </summary>
    public List<Consumable> GetAllConsumables()
    {
        return new List<Consumable>(Consumables);
    }

    /// <summary>
    /// The consumables that can be found in the current area (all consumables if the area has no own list).
    /// </summary>
    public List<Consumable> GetConsumablesForArea()
    {
        // With no exploration controller there is no current area, so the global fallback is used.
        if (ExplorationController.Instance != null)
        {
            AreaConsumables areaConsumables = ConsumablesPerArea.Find(x => x.Area == ExplorationController.Instance.CurrentArea);
            // An area entry whose list is empty counts as missing and also falls back.
            if (areaConsumables != null && areaConsumables.Consumables.Count > 0)
                return new List<Consumable>(areaConsumables.Consumables);
        }

        // The fallback is the global list without the capture action. Area-specific lists are
        // returned as they are, without this filter.
        return Consumables.Where(consumable => consumable != CaptureAction).ToList();
    }

    #endregion

    #region Equipment

    /// <summary>
    /// All equipment with the upgraded versions of each (every rarity).
    /// </summary>
    public List<Equipment> GetEquipmentWithRarities()
    {
        List<Equipment> result = new List<Equipment>();
        foreach (Equipment equipment in Equipments)
        {
            Equipment current = equipment;
            // The Contains check stops a chain walk at any piece already added, so shared or
            // looping upgrade chains end and add each piece once. Example: bases A and B both
            // upgrading to C give A, C, B.
            while (current != null && !result.Contains(current))
            {
                result.Add(current);
                current = current.Upgrade;
            }
        }
        return result;
    }

    public List<Equipment> GetEquipments(ERarity rarity)
    {
        // Rebuilds the whole upgrade-chain list on each call before filtering it by rarity.
        return GetEquipmentWithRarities().Where(equipment => equipment.EquipmentRarity == rarity).ToList();
    }

    /// <summary>
    /// A random equipment of the type and rarity; equipment in the exclusion list is only picked if nothing else is left.
    /// </summary>
    public Equipment GetRandomEquipment(Equipment.EEquipmentType equipmentType, ERarity rarity, List<Equipment> exclude = null)
    {
        List<Equipment> candidates = GetEquipments(rarity).Where(equipment => equipment.EquipmentType == equipmentType).ToList();
        // The exclusion only applies while it leaves at least one candidate. If every candidate is
        // excluded, the unfiltered candidates are kept.
        if (exclude != null && candidates.Any(equipment => !exclude.Contains(equipment)))
        {
            candidates = candidates.Where(equipment => !exclude.Contains(equipment)).ToList();
        }

        if (candidates.Count == 0)
        {
            Debug.LogError($"Item Manager: there is no {rarity} equipment of type {equipmentType}.");
            return null;
        }

        // The integer overload of Random.Range excludes its maximum, so any index from 0 to
        // Count-1 can come up.
        return candidates[Random.Range(0, candidates.Count)];
    }

    #endregion

    #region Affixes

    public List<PerkInfos> GetAllAffixes()
    {
        // Common affixes followed by rare ones; curse affixes are not part of this list.
        return CommonAffixes.Concat(RareAffixes).ToList();
    }

    public List<PerkInfos> GetAllCurseAffixes()
    {
        return new List<PerkInfos>(CurseAffixes);
    }

    public List<PerkInfos> GetAvailableCommonAffixesForMonster(Monster monster)
    {
        return CommonAffixes.Where(affix => !HasPerk(monster, affix)).ToList();
    }

    public List<PerkInfos> GetAvailableRareAffixesForMonster(Monster monster)
    {
        return RareAffixes.Where(affix => !HasPerk(monster, affix)).ToList();
    }

    /// <summary>
    /// Affixes that at least one monster of the team doesn't have yet.
    /// </summary>
    public List<PerkInfos> GetAvailableCommonAffixesForTeam()
    {
        return CommonAffixes.Where(IsAvailableForTeam).ToList();
    }

    public List<PerkInfos> GetAvailableRareAffixesForTeam()
    {
        return RareAffixes.Where(IsAvailableForTeam).ToList();
    }

    private bool IsAvailableForTeam(PerkInfos affix)
    {
        List<Monster> team = MonsterManager.Instance.Active;
        // An empty team makes every affix available. Otherwise, one active monster lacking the
        // perk is enough.
        return team.Count == 0 || team.Any(monster => !HasPerk(monster, affix));
    }

    private static bool HasPerk(Monster monster, PerkInfos affix)
    {
        // An affix with no Perk prefab, or whose prefab has no Perk component, counts as not
        // owned, so it is always offered.
        Perk perk = affix.Perk != null ? affix.Perk.GetComponent<Perk>() : null;
        return perk != null && monster.Stats.Perks != null && monster.Stats.Perks.Any(instance => instance.Perk == perk);
    }

    #endregion
}
