/*
 * Holds the tunable numbers for combat damage, affix chances, overworld encounter odds and
 * per-difficulty enemy scaling. Its helpers turn these numbers into values for a given case. The
 * shifted monster chance depends on two passive meta upgrades read from the save file manager. The
 * difficulty helpers pick a Heroic or Mythic field and fall back to neutral values for other
 * difficulties.
 */
using UnityEngine;

public class GameplaySettings : MonoBehaviour
{
    /// <summary>
    /// This reads the field on the persistent GameController, so it only works once
    /// GameController.Instance exists and has this component assigned.
    /// </summary>
    public static GameplaySettings Instance => GameController.Instance.GameplaySettings;
    
    [Header("Combat Settings")]
    public int BaseAetherBlitzDamage = 2;
    public int AetherBlitzHeightAdvantageDamage = 1;

    [Header("Equipment Rare Affix Chances")]
    public float LootDropRareAffixChance = 0.15f;
    public float KnightUpgradeRareAffixChance = 0.15f;
    public float MerchantEquipmentRareAffixChance = 0.3f;
    
    [Header("Overworld Settings")]
    public float ShiftedMonsterChance = 0.03f;
    public float ShiftedChampionChance = 0.1f;
    public float ShiftedHiddenMonsterChance = 0.1f;
    public float HiddenEncounterChance = 0.33f;

    [Header("Difficulty Settings - Base")]
    public float EnemyHealthBaseMultiplier = 0.55f;
    public float EnemyHealthPerLevelMultiplier = 0.12f;
    public float EnemyHealthExponentialMultiplier = 1.1f;
    public float BossHealthMultiplier = 3.5f;
    public float NormalCorruptionCap = 0.75f;
    
    [Header("Difficulty Settings - Heroic")]
    public float HeroicHealthMultiplier = 1.2f;
    public float HeroicBossHealthMultiplier = 1.5f; 
    public float HeroicCorruptionCap = 0.99f;
    public float HeroicWorthinessBonus = 0.2f;
    
    [Header("Difficulty Settings - Mythic")]
    public float MythicHealthMultiplier = 1.3f;
    public float MythicBossHealthMultiplier = 1.8f;
    public int MythicPoiseIncrease = 1;
    public int MythicBossPoiseIncrease = 2;
    public int MythicDamageIncrease2ndBiome = 1;
    public int MythicDamageIncrease3rdBiome = 2;
    public float MythicWorthinessBonus = 0.4f;

    public float GetShiftedMonsterChance(MonsterEncounter.EEncounterType encounterType)
    {
        // Without the enabling upgrade, every encounter type returns 0, whatever the configured
        // chances.
        if (!SaveFileManager.instance.HasPassiveMetaUpgrade(PassiveRunBonus.EBonusType.EnablesShiftedMonsters))
            return 0f;

        // The second upgrade doubles the chosen chance. With the defaults, a Champion encounter
        // goes from 0.1 to 0.2 and a Regular or Ambush encounter goes from 0.03 to 0.06.
        float multiplier = SaveFileManager.instance.HasPassiveMetaUpgrade(PassiveRunBonus.EBonusType.IncreaseShiftedMonsterChances) ? 2 : 1;

        if (encounterType == MonsterEncounter.EEncounterType.Regular ||
            encounterType == MonsterEncounter.EEncounterType.Ambush)
        {
            return ShiftedMonsterChance * multiplier;
        }
        else if (encounterType == MonsterEncounter.EEncounterType.Champion)
        {
            return ShiftedChampionChance * multiplier;
        }
        else if(encounterType == MonsterEncounter.EEncounterType.HiddenMonsters)
        {
            return ShiftedHiddenMonsterChance * multiplier;
        }

        // Encounter types other than the four checked above never get a shifted monster.
        return 0f;
    }

    public float GetDifficultyHealthMultiplier(EDifficulty difficulty, bool isBoss)
    {
        // Default and unlisted difficulties leave health unscaled at 1. With the inspector
        // defaults, a Mythic boss gets 1.8 and a Heroic non-boss gets 1.2.
        switch (difficulty)
        {
            case EDifficulty.Default:
                return 1f;
            case EDifficulty.Heroic:
                return isBoss ? HeroicBossHealthMultiplier : HeroicHealthMultiplier;
            case EDifficulty.Mythic:
                return isBoss ? MythicBossHealthMultiplier : MythicHealthMultiplier;
            default:
                return 1f;
        }
    }

    public float GetDifficultyWorthinessBonus(EDifficulty difficulty)
    {
        // Returns 0 for Default or unlisted difficulties. Otherwise it returns the Heroic or
        // Mythic field, which defaults to 0.2 or 0.4.
        switch (difficulty)
        {
            case EDifficulty.Default:
                return 0f;
            case EDifficulty.Heroic:
                return HeroicWorthinessBonus;
            case EDifficulty.Mythic:
                return MythicWorthinessBonus;
            default:
                return 0f;
        }
    }
}
