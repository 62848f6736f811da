/*
 * Keeps two stores: per-ID counts per statistic, and one running total per statistic.
 * IsSingleIntStatistic chooses the store for each increase, read and fun-fact request. The
 * IncreaseStatistic overloads feed into each other, and the skill form counts once per monster
 * type of the skill. LoadDataCore rebuilds both stores from GameData, and SaveData writes them
 * back as SerializableStatistic records. The manager registers with SaveFileManager in Start and
 * unregisters in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Counts what happens over all runs (monsters revived and killed, skills learned and used, NPCs met...).
/// Most statistics count per ID (monster, monster type, NPC, area, zone type, small event); the others are a single number.
/// Used by dialogue requirements and the fun facts; saved with the core data.
/// </summary>
public class StatisticsManager : MonoBehaviour, ISaveFile
{
    public static StatisticsManager Instance { get; private set; }

    /// <summary>
    /// Inner tables are made on first increase, so a statistic or ID never counted reads as 0.
    /// </summary>
    private readonly Dictionary<EStatistic, Dictionary<int, int>> perIDStatistics = new Dictionary<EStatistic, Dictionary<int, int>>();
    private readonly Dictionary<EStatistic, int> singleStatistics = new Dictionary<EStatistic, int>();

    #region Unity

    private void Awake()
    {
        // A duplicate destroys its object; Instance stays on the first manager.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    private void Start()
    {
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }

    #endregion

    #region Statistics

    /// <summary>
    /// Statistics that are a single number; the others count per ID.
    /// </summary>
    private static bool IsSingleIntStatistic(EStatistic statistic)
    {
        // Only these five are totals; every other EStatistic member, including any added later,
        // falls to default and counts per ID.
        switch (statistic)
        {
            case EStatistic.MaverickSkillLearned:
            case EStatistic.ItemsBoughtAtMerchant:
            case EStatistic.GoldSpentAtMerchant:
            case EStatistic.ElementalChallengeFailedCount:
            case EStatistic.LurkerTeethSpent:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Single number statistics increase by the value; per ID statistics count the value as ID, once.
    /// </summary>
    public void IncreaseStatistic(EStatistic statistic, int value = 1)
    {
        // For example, (GoldSpentAtMerchant, 50) adds 50 to the total, while (NPCInteraction, 7)
        // adds 1 to the count of ID 7.
        if (IsSingleIntStatistic(statistic))
        {
            // TryGetValue leaves current at 0 when nothing is stored, so the first increase stores
            // value itself.
            singleStatistics.TryGetValue(statistic, out int current);
            singleStatistics[statistic] = current + value;
        }
        else
        {
            IncreaseStatistic(statistic, value, 1);
        }
    }

    public void IncreaseStatistic(EStatistic statistic, int id, int amount)
    {
        // For a total, id is ignored and amount is added. The one-value overload then takes its
        // single-number branch, so the two overloads don't call each other endlessly.
        if (IsSingleIntStatistic(statistic))
        {
            IncreaseStatistic(statistic, amount);
            return;
        }

        if (!perIDStatistics.TryGetValue(statistic, out Dictionary<int, int> counts))
        {
            counts = new Dictionary<int, int>();
            perIDStatistics.Add(statistic, counts);
        }

        counts.TryGetValue(id, out int current);
        // amount is added as given, so a negative amount lowers the count.
        counts[id] = current + amount;
    }

    /// <summary>
    /// Counts a learned or used skill: once per monster type of the skill, or once if it's a maverick skill.
    /// </summary>
    public void IncreaseStatistic(EStatistic statistic, SkillInstance skill)
    {
        if (skill == null || skill.Skill == null)
            return;

        // Maverick skills count as one total, and only when the skill is a maverick skill; other
        // skills leave it unchanged.
        if (statistic == EStatistic.MaverickSkillLearned)
        {
            if (skill.Skill.MaverickSkill)
                IncreaseStatistic(statistic, 1);
            return;
        }

        if (skill.Skill.Types == null)
            return;

        // A skill with two types adds 1 to each type's ID, so the per-type counts can add up to
        // more than the number of skills. Null entries and objects without MonsterType are
        // skipped.
        foreach (GameObject type in skill.Skill.Types)
        {
            MonsterType monsterType = type != null ? type.GetComponent<MonsterType>() : null;
            if (monsterType != null)
                IncreaseStatistic(statistic, (int)monsterType.Type, 1);
        }
    }

    private int GetStatistic(EStatistic statistic, int id)
    {
        if (IsSingleIntStatistic(statistic))
        {
            // For a total, id is ignored.
            singleStatistics.TryGetValue(statistic, out int value);
            return value;
        }

        if (perIDStatistics.TryGetValue(statistic, out Dictionary<int, int> counts) && counts.TryGetValue(id, out int count))
            return count;

        return 0;
    }

    public bool CheckStatisticMin(EStatistic statistic, int id, int minCount)
    {
        // For example, (NPCInteraction, 7, 3) is true once NPC 7 has been counted 3 times; a
        // minCount of 0 holds even with nothing recorded.
        return GetStatistic(statistic, id) >= minCount;
    }

    public List<int> GetAllInteractedNPCIDs()
    {
        if (perIDStatistics.TryGetValue(EStatistic.NPCInteraction, out Dictionary<int, int> counts))
            return counts.Where(x => x.Value > 0).Select(x => x.Key).ToList();

        return new List<int>();
    }

    /// <summary>
    /// A fun fact: the name of a random entry of the statistic, its count in number. Empty if there is nothing to tell.
    /// </summary>
    public string GetRandomSubStatisticOfStatistic(EStatistic statistic, ref int number)
    {
        if (IsSingleIntStatistic(statistic))
        {
            // For a total, the returned text is the enum member's name.
            number = GetStatistic(statistic, 0);
            return statistic.ToString();
        }

        // Returns empty and leaves number as the caller passed it.
        if (!perIDStatistics.TryGetValue(statistic, out Dictionary<int, int> counts) || counts.Count == 0)
            return string.Empty;

        List<int> ids = counts.Keys.ToList();
        // Random.Range with int bounds excludes the max, so every stored ID is equally likely.
        int id = ids[UnityEngine.Random.Range(0, ids.Count)];
        number = counts[id];
        // The name can be empty when the lookup fails, even though number has already been set.
        return GetSubStatisticName(statistic, id);
    }

    private string GetSubStatisticName(EStatistic statistic, int id)
    {
        switch (statistic)
        {
            case EStatistic.MonstersRevived:
            case EStatistic.EnemyMonsterKilled:
            case EStatistic.PlayerMonsterKilledByMonster:
            case EStatistic.RunDefeatedByEnemyMonster:
                // Looks in WorldData first, then for a monster prefab with this ID; gives empty if
                // neither is found.
                Monster monster = WorldData.Instance.GetReferenceable(id, false) as Monster;
                if (monster == null)
                {
                    GameObject prefab = GameController.Instance.GetMonsterPrefab(id);
                    monster = prefab != null ? prefab.GetComponent<Monster>() : null;
                }
                return monster != null ? monster.GetName() : string.Empty;
            case EStatistic.SkillTypeLearned:
            case EStatistic.SkillTypeUsed:
            case EStatistic.TriggerTypeTriggered:
                // The ID is the monster type value stored by the skill overload.
                return Loca.GetTypeName((EMonsterType)id);
            case EStatistic.NPCInteraction:
                DialogueCharacter character = Prefabs.Instance.DialogueCharacters.FirstOrDefault(x => x.CharacterID == id);
                return character != null ? character.CharacterName : string.Empty;
            case EStatistic.MapZoneChoice:
                return Loca.GetPortalCustomisationToString((EPortalCustomization)id);
            case EStatistic.AreaVisitedCount:
                // Looks through every area's level biome for a matching LevelID and returns that
                // asset's name.
                TilemapLevelBiome biome = SceneLoader.Instance.Areas.Select(x => x.LevelBiome).FirstOrDefault(x => x != null && x.LevelID == id);
                return biome != null ? biome.name : string.Empty;
            default:
                // SmallEventUsedCount and any other unlisted per-ID statistic show the raw ID.
                return id.ToString();
        }
    }

    #endregion

    #region Save & Load

    public bool LoadDataCore(GameData data)
    {
        try
        {
            // Clearing first makes a load replace the stored data rather than merge with it. An
            // exception midway keeps what was read so far and returns false.
            perIDStatistics.Clear();
            singleStatistics.Clear();

            foreach (SerializableStatistic savedStatistic in data.Statistics)
            {
                // Statistics are saved by int value, so reordering EStatistic would map saved
                // numbers to other statistics.
                EStatistic statistic = (EStatistic)savedStatistic.StatisticType;
                // The record's own flag picks the store, not IsSingleIntStatistic. Per-ID records
                // with a null dictionary are skipped.
                if (savedStatistic.IsSingleIntStat)
                {
                    singleStatistics[statistic] = savedStatistic.SingleStat;
                }
                else if (savedStatistic.IntDictionary != null)
                {
                    // Copied into a new dictionary, so later counting doesn't change the loaded
                    // GameData.
                    perIDStatistics[statistic] = new Dictionary<int, int>(savedStatistic.IntDictionary);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading Core Data in the Statistics Manager!");
            return false;
        }

        return true;
    }

    public bool LoadDataRun(GameData data)
    {
        // Statistics exist only in core data, so run and bubble loads succeed without reading
        // anything.
        return true;
    }

    public bool LoadDataBubble(GameData data)
    {
        return true;
    }

    public void SaveData(GameData data)
    {
        // Cleared first so each save writes every statistic exactly once.
        data.Statistics.Clear();

        foreach (KeyValuePair<EStatistic, int> statistic in singleStatistics)
        {
            data.Statistics.Add(new SerializableStatistic()
            {
                StatisticType = (int)statistic.Key,
                IsSingleIntStat = true,
                SingleStat = statistic.Value,
            });
        }

        foreach (KeyValuePair<EStatistic, Dictionary<int, int>> statistic in perIDStatistics)
        {
            // Copied entry by entry into the SerializableDictionary type that GameData stores.
            SerializableDictionary<int, int> counts = new SerializableDictionary<int, int>();
            foreach (KeyValuePair<int, int> count in statistic.Value)
            {
                counts.Add(count.Key, count.Value);
            }

            data.Statistics.Add(new SerializableStatistic()
            {
                StatisticType = (int)statistic.Key,
                IsSingleIntStat = false,
                IntDictionary = counts,
            });
        }
    }

    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }

    #endregion
}
