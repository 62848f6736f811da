/*
 * Collects a monster's contribution during a combat and turns it into worthiness points that raise
 * its worthiness level, up to MaxLevel. Raw stats grow through OnTakeDamage, OnHealMonster,
 * OnShieldPreventedDamage and direct increments by other code, and their setters ignore writes
 * made during a combat preview. CalculateWorthinessGained turns the raw stats into whole points
 * per category. WorthinessTotal sums those points with the monster's modifier, and AddWorthiness
 * spends points against the level thresholds. ClearPerCombatNumbers resets both layers, and the
 * per-type getters feed display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
public class MonsterWorthinessManager : MonoBehaviour
{
    public const int MaxLevel = 5;

    public int WorthinessLevel { get; set; }
    public int CurrentWorthiness { get; set; }

    /// <summary>
    /// The threshold for the current level is 300, 450, 750 or 1500 for levels 1 to 4, and 0 at
    /// level 5 or at level 0 before Init.
    /// </summary>
    public int CurrentRequiredWorthinessTotal
    {
        get
        {
            return GetRequiredWorthiness(-1);
        }
    }

    /// <summary>
    /// The threshold of the level after the current one. It is 0 once that level is 5 or more.
    /// </summary>
    public int NextRequiredWorthinessTotal
    {
        get
        {
            return GetRequiredWorthiness(WorthinessLevel + 1);
        }
    }

    /// <summary>
    /// Points still needed for the next level, for example 300 - 120 = 180 at level 1.
    /// </summary>
    public int CurrentRequiredWorthinessLeft
    {
        get
        {
            return CurrentRequiredWorthinessTotal - CurrentWorthiness;
        }
    }

    /// <summary>
    /// The round number recorded when the combat-duration points were computed. It is shown as the
    /// Combat Duration stat.
    /// </summary>
    private int turnSnapShot;

    // DamageDealt, SupportDamageDealt, DamageHealed, DamagePrevented, ActionsPrevented, AetherGenerated
    public float DamageDealt
    {
        get => damageDealt;
        // The setter stores nothing while a combat preview runs, so simulated actions never add to
        // the stat. The five raw stats below follow the same rule.
        set
        {
            if (!CombatStateManager.Instance.IsPreview)
            {
                damageDealt = value;
            }
        }
    }
    public float SupportDamageDealt
    {
        get => supportDamageDealt;
        set
        {
            if (!CombatStateManager.Instance.IsPreview)
            {
                supportDamageDealt = value;
            }
        }
    }
    public float DamageHealed
    {
        get => damageHealed;
        set
        {
            if (!CombatStateManager.Instance.IsPreview)
            {
                damageHealed = value;
            }
        }
    }
    public float DamagePrevented
    {
        get => damagePrevented;
        set
        {
            if (!CombatStateManager.Instance.IsPreview)
            {
                damagePrevented = value;
            }
        }
    }
    public float ActionsPrevented
    {
        get => actionsPrevented;
        set
        {
            if (!CombatStateManager.Instance.IsPreview)
            {
                actionsPrevented = value;
            }
        }
    }
    public float AetherGenerated
    {
        get => aetherGenerated;
        set
        {
            if (!CombatStateManager.Instance.IsPreview)
            {
                aetherGenerated = value;
            }
        }
    }

    /// <summary>
    /// Whole points per category, set by CalculateWorthinessGained and cleared by
    /// ClearPerCombatNumbers.
    /// </summary>
    public int WorthinessDamageDealt { get; set; }
    public int WorthinessSupportDamageDealt { get; set; }
    public int WorthinessDamageHealed { get; set; }
    public int WorthinessDamagePrevented { get; set; }
    public int WorthinessActionsPrevented { get; set; }
    public int WorthinessAetherGenerated { get; set; }

    public int WorthinessCombatDuration { get; set; }

    public int WorthinessBossBonus { get; set; }

    MonsterEncounter.EEncounterType encounterType;

    public int WorthinessTotal
    {
        get
        {
            // The sum of all categories times (1 + modifier), rounded up. For example, 95 points
            // with a modifier of 0.1 gives 104.5, which becomes 105.
            return Mathf.CeilToInt((WorthinessDamageDealt + WorthinessSupportDamageDealt + WorthinessDamageHealed + WorthinessDamagePrevented + WorthinessActionsPrevented + WorthinessAetherGenerated + WorthinessCombatDuration + WorthinessBossBonus) * (1 + monster.Stats.WorthinessModifier.Value));
        }
    }

    private Monster monster;

    private float damageDealt;
    private float supportDamageDealt;
    private float damageHealed;
    private float damagePrevented;
    private float actionsPrevented;
    private float aetherGenerated;

    /// <summary>
    /// Until Init runs, the level is 0 and every threshold is 0, so AddWorthiness does nothing.
    /// </summary>
    public void Init()
    {
        WorthinessLevel = 1;
    }

    private void Awake()
    {
        monster = GetComponent<Monster>();
    }

    public void AddWorthiness(int worthiness)
    {
        // A threshold of 0 (level 0, or level 5 and above) means no points are taken.
        if (CurrentRequiredWorthinessTotal <= 0)
        {
            return;
        }

        if (WorthinessLevel < MaxLevel)
        {
            // At most one level is gained per call. For example, at level 1 with 250 points,
            // adding 100 gives 350, which is at least 300, so the monster reaches level 2 with 50
            // left over.
            CurrentWorthiness += worthiness;

            if (CurrentWorthiness >= CurrentRequiredWorthinessTotal)
            {
                CurrentWorthiness -= CurrentRequiredWorthinessTotal;
                WorthinessLevel++;

                monster.Stats.UpdateDefaultPerks();
                // Reaching MaxLevel drops any leftover points.
                if (WorthinessLevel == MaxLevel)
                {
                    CurrentWorthiness = 0;
                }
            }
        }
    }

    /// <summary>
    /// -1 means the current level. Any other value is used as given, and levels outside 1 to 4
    /// return 0.
    /// </summary>
    private int GetRequiredWorthiness(int overWriteValue = -1)
    {
        int level = overWriteValue == -1 ? WorthinessLevel : overWriteValue;
        switch (level)
        {
            case 1:
                return 300;
            case 2:
                return 450;
            case 3:
                return 750;
            case 4:
                return 1500;
            default:
                return 0;
        }
    }

    public void CalculateWorthinessGained()
    {
        // The cast applies before integer division, so 157.8 damage becomes 157 / 10 = 15. Two
        // prevented actions at biome tier 1 give 2 * 3 = 6. Aether of 5 gives 2, and 3 or less
        // gives 0.
        WorthinessDamageDealt = (int) DamageDealt / 10;
        WorthinessSupportDamageDealt = (int) SupportDamageDealt / 3;
        WorthinessDamageHealed = (int) DamageHealed / 3;
        WorthinessDamagePrevented = (int) DamagePrevented / 5;
        WorthinessActionsPrevented = (int)ActionsPrevented * (2 + GameStateManager.Instance.BiomeTier);
        WorthinessAetherGenerated = Mathf.Max(0, (int) AetherGenerated - 3);
        WorthinessCombatDuration = GetCombatDurationWorthiness();
        WorthinessBossBonus = GetBossBonus();
        turnSnapShot = CombatTimeline.Instance.CurrentRound;
    }

    /// <summary>
    /// The raw setters ignore writes during preview, so calling this during a preview zeroes only
    /// the point fields and the snapshot.
    /// </summary>
    public void ClearPerCombatNumbers()
    {
        DamageDealt = 0f;
        SupportDamageDealt = 0f;
        DamageHealed = 0f;
        DamagePrevented = 0f;
        ActionsPrevented = 0f;
        AetherGenerated = 0f;
        WorthinessDamageDealt = 0;
        WorthinessSupportDamageDealt = 0;
        WorthinessDamageHealed = 0;
        WorthinessDamagePrevented = 0;
        WorthinessActionsPrevented = 0;
        WorthinessAetherGenerated = 0;
        WorthinessCombatDuration = 0;
        WorthinessBossBonus = 0;

        turnSnapShot = 0;
    }

    /// <summary>
    /// Shorter combats earn more: rounds 1 and 2 give 10, round 3 gives 7, round 4 gives 4, round 5
    /// gives 2, and later rounds give 0.
    /// </summary>
    private int GetCombatDurationWorthiness()
    {
        turnSnapShot = CombatTimeline.Instance.CurrentRound;
        switch (CombatTimeline.Instance.CurrentRound)
        {
            case 1:
            case 2:
                return 10;
            case 3:
                return 7;
            case 4:
                return 4;
            case 5:
                return 2;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Champion gives 30, Deity gives 100 and FinalBoss gives 200. Any other type, or no current
    /// encounter, gives 0.
    /// </summary>
    private int GetBossBonus()
    {
        if (CombatController.Instance.CurrentEncounter == null)
        {
            return 0;
        }

        encounterType = CombatController.Instance.CurrentEncounter.EncounterType;

        if (CombatController.Instance.CurrentEncounter.EncounterType == MonsterEncounter.EEncounterType.Champion)
        {
            return 30;
        }

        if (CombatController.Instance.CurrentEncounter.EncounterType == MonsterEncounter.EEncounterType.Deity)
        {
            return 100;
        }

        if (CombatController.Instance.CurrentEncounter.EncounterType == MonsterEncounter.EEncounterType.FinalBoss)
        {
            return 200;
        }

        return 0;
    }

    /// <summary>
    /// Runs on the damaged monster's manager and credits the player monsters listed as sources in
    /// the damage stack.
    /// </summary>
    public void OnTakeDamage(CombinedStat damage, Monster attacker, Referenceable source)
    {
        // Damage between monsters on the same side records nothing.
        if (attacker != null && attacker.BelongsToPlayer == monster.BelongsToPlayer)
        {
            return;
        }
        
        if (!monster.BelongsToPlayer)
        {
            // The share of the potential damage that actually landed, used to scale each stack
            // entry. For example, 60 dealt of 100 potential gives 0.6.
            float damageMultiplier = damage.ValueInt / (float) damage.GetPotentialValueIgnoringReduction();

            // We only get worthiness if dealt damage as target
            foreach (CombinedStat.StatSourcePair statSourcePair in damage.Stack)
            {
                // Only entries from player-owned sources count, and each is credited to the
                // monster returned by GetSourcemonsterForWorthiness.
                if (statSourcePair.SourceMonster.BelongsToPlayer)
                {
                    Monster sourceMonster = statSourcePair.GetSourcemonsterForWorthiness();
                    
                    // the damage could be negative too, in that case it is healing
                    if (statSourcePair.ModifiedDelta > 0)
                    {
                        // It counts as direct damage when the source is the attacker, the damage
                        // comes from a Buff, or the attacker is a summon, and otherwise as support
                        // damage. For example, a delta of 20 at 0.6 adds 12.
                        if (sourceMonster == attacker || source is Buff || (attacker != null && attacker.IsSummon))
                        {
                            sourceMonster.Worthiness.DamageDealt += statSourcePair.ModifiedDelta * damageMultiplier;                            
                        }
                        else
                        {
                            sourceMonster.Worthiness.SupportDamageDealt += statSourcePair.ModifiedDelta * damageMultiplier;        
                        }
                    }
                }
            }
            
            
        }
        else
        {
            // When a player monster is hit, each negative player-sourced delta is a reduction,
            // credited to its source as prevented damage. For example, -15 adds 15.
            foreach (CombinedStat.StatSourcePair statSourcePair in damage.Stack)
            {
                if (statSourcePair.SourceMonster.BelongsToPlayer)
                {
                    Monster sourceMonster = statSourcePair.GetSourcemonsterForWorthiness();

                    if (statSourcePair.ModifiedDelta < 0)
                    {   
                        sourceMonster.Worthiness.DamagePrevented += -statSourcePair.ModifiedDelta;
                    }
                }
            }

            // A monster that is redirecting an attack also counts the full damage it takes as
            // prevented by itself.
            if (monster.State.IsRedirectingAttack)
            {
                DamagePrevented += damage.Value;
            }
        }
    }

    /// <summary>
    /// Counts only a player monster healing a player ally that is not a summon, capped at the
    /// missing health. For example, a heal of 50 with 30 missing adds 30.
    /// </summary>
    public void OnHealMonster(Monster target, CombinedStat healAmount, int healthMissing)
    {
        if (monster.BelongsToPlayer && target.BelongsToPlayer && !target.IsSummon)
        {
            DamageHealed += Mathf.Min(healthMissing, healAmount.Value);
        }
    }

    /// <summary>
    /// Counts under the same ownership and summon rule as healing, adding the full shield amount.
    /// </summary>
    public void OnShieldPreventedDamage(Monster target, float shieldAmount)
    {
        if (monster.BelongsToPlayer && target.BelongsToPlayer && !target.IsSummon)
        {
            DamagePrevented += shieldAmount;
        }
    }

    /// <summary>
    /// Returns the points per category and throws for any value it does not know.
    /// </summary>
    public int GetWorthinessPerStat(WorthinessType worthinessType)
    {
        switch (worthinessType)
        {
            case WorthinessType.DamageDealt:
                return WorthinessDamageDealt;
            case WorthinessType.SupportDamage:
                return WorthinessSupportDamageDealt;
            case WorthinessType.DamageHealed:
                return WorthinessDamageHealed;
            case WorthinessType.DamagePrevented:
                return WorthinessDamagePrevented;
            case WorthinessType.ActionsPrevented:
                return WorthinessActionsPrevented;
            case WorthinessType.AetherGenerated:
                return WorthinessAetherGenerated;
            case WorthinessType.CombatDuration:
                return WorthinessCombatDuration;
            case WorthinessType.BossBonus:
                return WorthinessBossBonus;
            default:
                throw new ArgumentOutOfRangeException(nameof(worthinessType), worthinessType, null);
        }
    }

    /// <summary>
    /// Returns the raw stat truncated to an int. CombatDuration, BossBonus and any other type
    /// return 0.
    /// </summary>
    public int GetStatValue(WorthinessType worthinessType)
    {
        switch (worthinessType)
        {
            case WorthinessType.DamageDealt:
                return (int)DamageDealt;
            case WorthinessType.SupportDamage:
                return (int)SupportDamageDealt;
            case WorthinessType.DamageHealed:
                return (int)DamageHealed;
            case WorthinessType.DamagePrevented:
                return (int)DamagePrevented;
            case WorthinessType.ActionsPrevented:
                return (int)ActionsPrevented;
            case WorthinessType.AetherGenerated:
                return (int)AetherGenerated;
            case WorthinessType.BossBonus:
            default:
                return 0;
            
        }
    }

    /// <summary>
    /// Returns the raw stats rounded to the nearest whole number. CombatDuration shows the recorded
    /// round, and BossBonus shows its points.
    /// </summary>
    public string GetStats(WorthinessType worthinessType)
    {
        switch (worthinessType)
        {
            case WorthinessType.DamageDealt:
                return Mathf.Round(DamageDealt).ToString(CultureInfo.InvariantCulture);
            case WorthinessType.SupportDamage:
                return Mathf.Round(SupportDamageDealt).ToString(CultureInfo.InvariantCulture);
            case WorthinessType.DamageHealed:
                return Mathf.Round(DamageHealed).ToString(CultureInfo.InvariantCulture);
            case WorthinessType.DamagePrevented:
                return Mathf.Round(DamagePrevented).ToString(CultureInfo.InvariantCulture);
            case WorthinessType.ActionsPrevented:
                return Mathf.Round(ActionsPrevented).ToString(CultureInfo.InvariantCulture);
            case WorthinessType.AetherGenerated:
                return Mathf.Round(AetherGenerated).ToString(CultureInfo.InvariantCulture);
            case WorthinessType.CombatDuration:
                return turnSnapShot.ToString();
            case WorthinessType.BossBonus:
                return WorthinessBossBonus.ToString();
            default:
                throw new ArgumentOutOfRangeException(nameof(worthinessType), worthinessType, null);
        }
    }

    /// <summary>
    /// The localized label for each category, used next to the values above.
    /// </summary>
    public static string GetWorthinessTypeString(WorthinessType worthinessType)
    {
        switch (worthinessType)
        {
            case WorthinessType.DamageDealt:
                return Loca.TEXT("Damage Dealt");
            case WorthinessType.SupportDamage:
                return Loca.TEXT("Support Damage");
            case WorthinessType.DamageHealed:
                return Loca.TEXT("Damage Healed");
            case WorthinessType.DamagePrevented:
                return Loca.TEXT("Damage Prevented");
            case WorthinessType.ActionsPrevented:
                return Loca.TEXT("Actions Prevented");
            case WorthinessType.AetherGenerated:
                return Loca.TEXT("Aether Generated");
            case WorthinessType.CombatDuration:
                return Loca.TEXT("Combat Duration");
            case WorthinessType.BossBonus:
                return Loca.TEXT("Boss Bonus");
            default:
                throw new ArgumentOutOfRangeException(nameof(worthinessType), worthinessType, null);
        }
    }
}
