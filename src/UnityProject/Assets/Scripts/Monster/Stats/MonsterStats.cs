/*
 * Holds every combat stat of a monster as a CombinedStat and rebuilds them in Calculate. Each stat
 * is cleared, max health gets its base value, and the monster's SkillManager lets skills and perks
 * add modifiers; enemy level, boss and difficulty scaling follow, and then current health and
 * corruption are clamped. Current health, corruption, shield and max health increase each have a
 * preview copy: while CombatStateManager reports a preview, the properties read and write those
 * copies, which InitializePreview fills from the live values and ClearPreview resets. Default
 * perks come from PerkInfosList or a shift override and are linked to their PerkInfos so that each
 * is created once and can be disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterStats : MonoBehaviour
{ //Modifiers are for non recalculated modifiers (modifying the attack modifier which effects the Attack stat doesnt work)

    /// <summary>
    /// When set, GetBaseMaxHealth returns BaseMaxHealthOverride ahead of any shift override or
    /// BaseMaxHealth.
    /// </summary>
    public bool HasBaseMaxHealthOverride { get; set; } = false;

    public int BaseMaxHealth;

    public int BaseMaxHealthOverride { get; set; } = 0;

    public List<PerkInfos> PerkInfosList;

    private CombinedStat currentHealth;
    private CombinedStat currentCorruption;
    private CombinedStat shield;

    /// <summary>
    /// Routes to PreviewHealth during a preview so that simulated damage or healing leaves the live
    /// value untouched; the stat's BaseValue is truncated to int.
    /// </summary>
    public int CurrentHealth
    {
        get
        {
            if (CombatStateManager.Instance.IsPreview)
                return (int)PreviewHealth.BaseValue;
            return (int)currentHealth.BaseValue;
        }
        set
        {
            if (CombatStateManager.Instance.IsPreview)
                PreviewHealth.BaseValue = value;
            else
                currentHealth.BaseValue = value;
        }
    }

    /// <summary>
    /// Backing value of MaxHealthIncrease outside previews; Calculate adds it to the base max
    /// health.
    /// </summary>
    private int maxHealthIncrease { get; set; }
    public int MaxHealthIncrease
    {
        get
        {
            if (CombatStateManager.Instance.IsPreview)
                return PreviewMaxHealhIncrease;
            return maxHealthIncrease;
        }
        set
        {
            if (CombatStateManager.Instance.IsPreview)
                PreviewMaxHealhIncrease = value;
            else
                maxHealthIncrease = value;
        }
    }
    public int CurrentCorruption
    {
        get
        {
            if (CombatStateManager.Instance.IsPreview)
                return (int)PreviewCorruption.BaseValue;
            return (int)currentCorruption.BaseValue;
        }
        set
        {
            if (CombatStateManager.Instance.IsPreview)
                PreviewCorruption.BaseValue = value;
            else
                currentCorruption.BaseValue = value;
        }
    }
    /// <summary>
    /// Returns the preview shield during a preview; there is no setter, so callers change the
    /// returned stat itself.
    /// </summary>
    public CombinedStat Shield
    {
        get
        {
            if (CombatStateManager.Instance.IsPreview)
                return PreviewShield;
            return shield;
        }
    }

    public Monster Monster { get; set; }
    public CombinedStat MaxHealth { get; set; }
    public CombinedStat Attack { get; set; }
    public CombinedStat Magic { get; set; }
    public CombinedStat Defense { get; set; }
    public CombinedStat ForceCritical { get; set; }
    public int TempForceCritical { get; set; }
    public CombinedStat ReceiveForceCritical { get; set; }
    public int TempReceivedForceCriticals { get; set; }
    public CombinedStat CritDamageBonus { get; set; }
    public CombinedStat CritDamageMultiplier { get; set; }
    public CombinedStat PoisonDamageBonus { get; set; }
    public CombinedStat BurnDamageBonus { get; set; }
    public CombinedStat TerrorDamageBonus { get; set; }
    public CombinedStat TerrorApplicationBonus { get; set; }
    public CombinedStat DotDamageBonus { get; set; }
    public CombinedStat RegenerationHealBonus { get; set; }
    public CombinedStat SidekickDamageBonus { get; set; }
    public CombinedStat HealBonus { get; set; }
    public CombinedStat HealReceivedModifier { get; set; }
    public CombinedStat ShieldBonus { get; set; }
    public CombinedStat ShieldReceivedModifier { get; set; }
    public CombinedStat AdditionalAetherPerTurn { get; set; }
    public CombinedStat WildAetherPerTurn { get; set; }
    public CombinedStat WeaknessModifier { get; set; }
    public CombinedStat CorruptionDamageReduction { get; set; }
    public CombinedStat AttachableSummonLimit { get; set; }
    public CombinedStat AdditionalEssenceOnSummmon { get; set; }
    public CombinedStat BaseDamageModifier { get; set; }
    public CombinedStat DamageModifier { get; set; }
    public CombinedStat NeutralDamageModifier { get; set; }
    public CombinedStat DamageTakenModifier { get; set; }
    public CombinedStat FireDamageModifier { get; set; }
    public CombinedStat WaterDamageModifier { get; set; }
    public CombinedStat WindDamageModifier { get; set; }
    public CombinedStat EarthDamageModifier { get; set; }
    public CombinedStat WildDamageModifier { get; set; }
    public CombinedStat WorthinessModifier { get; set; }
    public CombinedStat WildConversion { get; set; }
    /// <summary>
    /// Ratio of current health to calculated max health, e.g. 15 of 20 gives 0.75.
    /// </summary>
    public float HealthPercent { get { return (float)CurrentHealth / MaxHealth.Value; } }
    public float ShieldPercent { get { return (float)Shield.Value / MaxShield; } }
    /// <summary>
    /// Shields are capped at half of max health rounded up, e.g. a max of 25 gives 13.
    /// </summary>
    public int MaxShield { get { return Mathf.CeilToInt(MaxHealth.Value / 2f); } }

    public CombinedStat PreviewShield { get; set; }
    public CombinedStat PreviewCorruption { get; set; }
    public CombinedStat PreviewHealth { get; set; }
    public int PreviewMaxHealhIncrease { get; set; }

    public CombinedStat CritChance { get; set; }
    public CombinedStat Evasion { get; set; }
    public CombinedStat MissChance { get; set; }
    public CombinedStat DebuffMitigation { get; set; }
    public bool HasCriticalHeals { get; set; }
    public bool HasPerfectEdge { get; set; }
    public bool HasQuickenedSummoning { get; set; }
    public bool AffectedByIncubation { get; set; }
    public float RetainsShields { get; set; }
    public int WildConversionCounter { get; set; }

    /// <summary>
    /// Set by InitializePreview so that its copy runs once per preview; ClearPreview resets it.
    /// </summary>
    protected bool initializedPreview = false;

    /// <summary>
    /// Uses the shift's perk list only when it exists and is non-empty; otherwise it falls back to
    /// PerkInfosList.
    /// </summary>
    public List<PerkInfos> GetPerkInfos(EMonsterShift shift = EMonsterShift.Auto)
    {
        //helper method to determine if shift applies perk override

        MonsterShift shiftPerk = Monster.GetShiftOverride(shift);

        if (shiftPerk != null && shiftPerk.PerksOverride != null && shiftPerk.PerksOverride.Count > 0)
        {
            return shiftPerk.PerksOverride;
        }
        else
        {
            return PerkInfosList;
        }
    }

    /// <summary>
    /// Precedence is the explicit override first, then the shift's HealthOverride when the shift
    /// changes health, then BaseMaxHealth.
    /// </summary>
    public int GetBaseMaxHealth(EMonsterShift shift = EMonsterShift.Auto)
    {
        if (HasBaseMaxHealthOverride)
        {
            return BaseMaxHealthOverride;
        }
        else
        {
            MonsterShift shiftPerk = Monster.GetShiftOverride(shift);

            if (shiftPerk != null && shiftPerk.ChangeHealth)
            {
                return shiftPerk.HealthOverride;
            }
            return BaseMaxHealth;
        }
    }

    /// <summary>
    /// Creates a fresh CombinedStat for every stat. Cleanup calls this too, so anything still
    /// holding an older stat object keeps referring to the discarded instance.
    /// </summary>
    protected virtual void Awake()
    {
        MaxHealth = new CombinedStat();
        Attack = new CombinedStat();
        currentHealth = new CombinedStat();
        currentCorruption = new CombinedStat();
        shield = new CombinedStat();
        PreviewHealth = new CombinedStat();
        PreviewCorruption = new CombinedStat();
        PreviewShield = new CombinedStat();
        Magic = new CombinedStat();
        Defense = new CombinedStat();
        ForceCritical = new CombinedStat();
        ReceiveForceCritical = new CombinedStat();
        CritDamageBonus = new CombinedStat();
        CritDamageMultiplier = new CombinedStat();
        PoisonDamageBonus = new CombinedStat();
        TerrorDamageBonus = new CombinedStat();
        TerrorApplicationBonus = new CombinedStat();
        RegenerationHealBonus = new CombinedStat();
        SidekickDamageBonus = new CombinedStat();
        BurnDamageBonus = new CombinedStat();
        DotDamageBonus = new CombinedStat();
        HealBonus = new CombinedStat();
        HealReceivedModifier = new CombinedStat();
        ShieldBonus = new CombinedStat();
        ShieldReceivedModifier = new CombinedStat();
        AdditionalAetherPerTurn = new CombinedStat();
        WildAetherPerTurn = new CombinedStat();
        WeaknessModifier = new CombinedStat();
        AttachableSummonLimit = new CombinedStat();
        AdditionalEssenceOnSummmon = new CombinedStat();
        CorruptionDamageReduction = new CombinedStat();
        BaseDamageModifier = new CombinedStat();
        DamageModifier = new CombinedStat();
        DamageTakenModifier = new CombinedStat();
        NeutralDamageModifier = new CombinedStat();
        FireDamageModifier = new CombinedStat();
        WaterDamageModifier = new CombinedStat();
        WindDamageModifier = new CombinedStat();
        EarthDamageModifier = new CombinedStat();
        WildDamageModifier = new CombinedStat();
        CritChance = new CombinedStat();
        Evasion = new CombinedStat();
        MissChance = new CombinedStat();
        DebuffMitigation = new CombinedStat();
        WorthinessModifier = new CombinedStat();
        WildConversion = new CombinedStat();
        Monster = GetComponent<Monster>();
        Perks = new List<PerkInstance>();
        DefaultAttackAdditionalElements = new List<EElement>();
        DefaultAttackAdditionalAetherToAdd = new List<EElement>();
        // Goes through the property setter, so during a preview this zeroes the preview increase
        // rather than the live one.
        MaxHealthIncrease = 0;
    }
    public List<PerkInstance> Perks { get; set; }
    /// <summary>
    /// Perk count for monsters that do not belong to the player; see GetPerksAmount.
    /// </summary>
    public int StartPerkCount = 1;

    public PerkInstance AddPerk(PerkInfos perkInfo)
    {
        return AddPerk(perkInfo.Perk.GetComponent<Perk>(), perkInfo.Multiplier);
    }

    /// <summary>
    /// Perks added here are not marked as default perks, and UpdateShift drops them along with the
    /// rest when it clears the list.
    /// </summary>
    public PerkInstance AddPerk(Perk perk, float multiplier)
    {
        PerkInstance instance = new PerkInstance(perk, Monster, multiplier);
        Perks.Add(instance);
        return instance;
    }

    public void UpdateDefaultPerks()
    {
        // Only the first GetPerksAmount entries become perks. Entries that are already linked or
        // disabled are skipped, so repeated calls never add the same entry twice. E.g. a player
        // monster at worthiness 2 with four entries gets instances for entries 0 and 1.
        for (int i = 0; i < GetPerkInfos(EMonsterShift.Auto).Count; i++)
        {
            PerkInfos perk = GetPerkInfos(EMonsterShift.Auto)[i];
            if (i < GetPerksAmount() && perk.LinkedPerkInstance == null && !perk.IsDisabled)
            {
                PerkInstance perkInstance = new PerkInstance(perk.Perk.GetComponent<Perk>(), Monster, perk.Multiplier);
                perkInstance.IsMonstersDefaultPerk = true;
                Perks.Add(perkInstance);
                // RemovePerk and UpdateShift use this link to find the instance again.
                perk.LinkedPerkInstance = perkInstance;
            }
        }
    }
    /// <summary>
    /// Rebuilds perks after a shift change. Every perk instance is dropped and all links on the
    /// current list are cleared, so the defaults are created fresh before stats are recalculated.
    /// </summary>
    public void UpdateShift()
    {
        Perks.Clear();

        foreach (var perkInfo in GetPerkInfos(EMonsterShift.Auto))
        {
            perkInfo.LinkedPerkInstance = null;
        }

        UpdateDefaultPerks();
        Calculate(true);
    }

    /// <summary>
    /// Returns the entry whose index plus one equals the monster's worthiness level, e.g. level 2
    /// returns the second entry; returns null when no entry matches.
    /// </summary>
    public PerkInfos GetLastWorthinessPerk()
    {
        for (int i = 0; i < GetPerkInfos(EMonsterShift.Auto).Count; i++)
        {
            PerkInfos perk = GetPerkInfos(EMonsterShift.Auto)[i];

            if (i == GetPerkInfos(EMonsterShift.Auto).Count || i + 1 == Monster.Worthiness.WorthinessLevel)
            {
                return perk;
            }
        }
        return null;
    }

    public void RemovePerk(PerkInstance perk)
    {
        // Default perks are marked disabled on their PerkInfos so that UpdateDefaultPerks will not
        // recreate them.
        if (perk.IsMonstersDefaultPerk)
        {
            foreach (var perkInfo in GetPerkInfos(EMonsterShift.Auto))
            {
                if (perkInfo.LinkedPerkInstance == perk)
                {
                    perkInfo.IsDisabled = true;
                    perkInfo.LinkedPerkInstance = null;
                }
            }
        }

        Perks.Remove(perk);
    }

    /// <summary>
    /// Checks only instances in Perks, not PerkInfosList entries that have no instance.
    /// </summary>
    public bool HasPerkTag(EPerkTag tag)
    {
        foreach (PerkInstance perk in Perks)
        {
            if (perk.Perk.PerkTag == tag)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Resets all stats by rerunning Awake, which also empties Perks and the default attack element
    /// lists.
    /// </summary>
    public void Cleanup()
    {
        Awake();
    }

    /// <summary>
    /// Health starts at max minus accumulated corruption unless the corruption accessibility
    /// setting is on. E.g. a max of 30 with corruption 12 starts at 18; Calculate's clamp keeps
    /// corruption below max.
    /// </summary>
    public virtual void StartCombat()
    {
        Calculate(true);
        if (GameSettingsController.Instance.AccessibilityDisableCorruption)
            CurrentHealth = MaxHealth.ValueInt;
        else
            CurrentHealth = MaxHealth.ValueInt - CurrentCorruption;

        Monster.UpdateHealthBar();
    }

    /// <summary>
    /// Falls back to GetComponent when Monster is not assigned. Player monsters get one perk per
    /// worthiness level, capped at three.
    /// </summary>
    public int GetPerksAmount()
    {
        Monster monster = Monster;
        if (monster == null)
        {
            monster = GetComponent<Monster>();
        }

        if (monster.BelongsToPlayer)
        {
            return Mathf.Min(3, monster.Worthiness.WorthinessLevel);
        }
        return StartPerkCount;
    }

    public virtual void Calculate(bool updateHealth = true)
    {
        // Remembered before clearing so that the gain in max health can be added to current health
        // further down.
        int previousMax = MaxHealth.ValueInt;
        MaxHealth.Clear(0);
        Attack.Clear(0);
        Magic.Clear(0);
        Defense.Clear(0);
        CritChance.Clear(0);
        ForceCritical.Clear(0);
        ReceiveForceCritical.Clear(0);
        CritDamageBonus.Clear(0);
        CritDamageMultiplier.Clear(0);
        PoisonDamageBonus.Clear(0);
        TerrorDamageBonus.Clear(0);
        TerrorApplicationBonus.Clear(0);
        RegenerationHealBonus.Clear(0);
        SidekickDamageBonus.Clear(0);
        BurnDamageBonus.Clear(0);
        HealBonus.Clear(0);
        HealReceivedModifier.Clear(0);
        ShieldBonus.Clear(0);
        ShieldReceivedModifier.Clear(0);
        DotDamageBonus.Clear(0);
        Evasion.Clear(0);
        AdditionalAetherPerTurn.Clear(0);
        WildAetherPerTurn.Clear(0);
        WeaknessModifier.Clear(0);
        CorruptionDamageReduction.Clear(0);
        // The summon limit starts from the combat controller's per-monster maximum instead of
        // zero, so modifiers adjust that number.
        AttachableSummonLimit.Clear(CombatController.Instance.MaxSummonsPerMonster);
        AdditionalEssenceOnSummmon.Clear(0);
        BaseDamageModifier.Clear(0);
        DamageModifier.Clear(0);
        DamageTakenModifier.Clear(0);
        NeutralDamageModifier.Clear(0);
        FireDamageModifier.Clear(0);
        WaterDamageModifier.Clear(0);
        WindDamageModifier.Clear(0);
        EarthDamageModifier.Clear(0);
        WildDamageModifier.Clear(0);
        WorthinessModifier.Clear(0);
        WildConversion.Clear(0);
        MissChance.Clear(0);
        DebuffMitigation.Clear(0);
        DefaultAttackAdditionalElements.Clear();
        DefaultAttackAdditionalAetherToAdd.Clear();

        HasCriticalHeals = false;
        HasPerfectEdge = false;
        HasQuickenedSummoning = false;
        AffectedByIncubation = false;
        RetainsShields = 0;

        // Base max health goes in first as a flat modifier, before any skill modifiers.
        MaxHealth.Add(Monster, null, GetBaseMaxHealth(EMonsterShift.Auto) + MaxHealthIncrease, CombinedStat.EModifyType.Add, EVariableResetType.Never);

        // Skills and perks contribute their modifiers here, and the late pass runs after all
        // regular ones.
        Monster.SkillManager.OnCalculateStats();
        Monster.SkillManager.OnCalculateStatsLate();

        if (CombatRecorder.Instance == null)    //bonus hp is not added on CombatRecorder, or else these bonuses would show up twice in the player
        {
            // Player monsters gain one max health per level above 1, e.g. level 4 adds 3.
            if (Monster.BelongsToPlayer)
            {
                if (Monster.Level > 1)
                {
                    MaxHealth.Add(Monster, null, Monster.Level - 1, CombinedStat.EModifyType.Add, EVariableResetType.Never);
                }
            }
            else
            {
                // Bosses and deities use the boss multiplier; every other kind uses 1.
                float bossMultiplier = (Monster.MonsterKind == EMonsterKind.Boss || Monster.MonsterKind == EMonsterKind.Deity) ?
                    GameplaySettings.Instance.BossHealthMultiplier : 1f;

                //-1 because multiplication always happens
                //less aggressive exponential growth through pow()
                float levelExponentialMultiplier =
                Mathf.Pow(GameplaySettings.Instance.EnemyHealthExponentialMultiplier, Monster.Level - 1);

                // E.g. a base multiplier of 1 and a per-level multiplier of 0.1 at level 3 give
                // 1.3, and an exponential factor of 1.1 gives 1.1^2 = 1.21 for the line above.
                float healthMultiplier =
                    GameplaySettings.Instance.EnemyHealthBaseMultiplier +
                    (GameplaySettings.Instance.EnemyHealthPerLevelMultiplier * Monster.Level);

                float difficultyMultiplier = GameplaySettings.Instance.GetDifficultyHealthMultiplier(
                    ExplorationController.Instance.Difficulty,
                    Monster.MonsterKind == EMonsterKind.Boss ||
                    Monster.MonsterKind == EMonsterKind.Deity);

                // The product of all four factors scales everything already on the max health
                // stack, including skill modifiers. In the example above, with boss and difficulty
                // at 1, that is 1.3 × 1.21 ≈ 1.57.
                MaxHealth.MultiplyEverythingOnStack(healthMultiplier * levelExponentialMultiplier * bossMultiplier * difficultyMultiplier);
            }
        }

        // The difficulty worthiness bonus is only added while an exploration controller exists.
        if (ExplorationController.Instance != null)
        {
            WorthinessModifier.Add(Monster, null,
                GameplaySettings.Instance.GetDifficultyWorthinessBonus(ExplorationController.Instance.Difficulty),
                CombinedStat.EModifyType.Add, EVariableResetType.Never);
        }

        // When max health rises and updateHealth is set, current health rises by the same amount,
        // e.g. max going from 20 to 25 heals 5. A drop is handled by the cap below instead.
        if (updateHealth && MaxHealth.Value > previousMax)
        {
            CurrentHealth += MaxHealth.ValueInt - previousMax;
        }

        if (CurrentHealth > MaxHealth.Value)
        {
            CurrentHealth = MaxHealth.ValueInt;
        }

        // Corruption stays between 0 and max minus 1, so StartCombat leaves at least 1 health
        // whenever max is at least 1.
        CurrentCorruption = Mathf.Clamp(CurrentCorruption, 0, MaxHealth.ValueInt - 1);
    }

    /// <summary>
    /// Maps a damage amount to corruption through fixed thresholds, e.g. 12 damage gives 3. The
    /// accessibility setting adds 1 to every non-zero result, and damage under 3 always gives 0.
    /// </summary>
    public int GetCausedCorruptionDamage(int damage)
    {
        int reduceCorruption = GameSettingsController.Instance.AccessibilityReduceCorruption ? 1 : 0;

        if (damage >= 20)
            return 5 + reduceCorruption;
        if (damage >= 15)
            return 4 + reduceCorruption;
        if (damage >= 10)
            return 3 + reduceCorruption;
        if (damage >= 6)
            return 2 + reduceCorruption;
        if (damage >= 3)
            return 1 + reduceCorruption;
        return 0;
    }

    /// <summary>
    /// Looks a stat up by enum. CurrentHealth and CurrentCorruption return the live stats even
    /// during a preview, while CurrentShield goes through the preview-aware Shield property.
    /// </summary>
    public virtual CombinedStat GetStat(EStat stat)
    {
        switch (stat)
        {
            case EStat.MaxHealth:
                return MaxHealth;
            case EStat.Attack:
                return Attack;
            case EStat.Magic:
                return Magic;
            case EStat.Defense:
                return Defense;
            case EStat.ForceCritical:
                return ForceCritical;
            case EStat.ReceiveForceCritical:
                return ReceiveForceCritical;
            case EStat.CritDamageBonus:
                return CritDamageBonus;
            case EStat.CritDamageMultiplier:
                return CritDamageMultiplier;
            case EStat.PoisonDamageBonus:
                return PoisonDamageBonus;
            case EStat.TerrorDamageBonus:
                return TerrorDamageBonus;
            case EStat.TerrorApplicationBonus:
                return TerrorApplicationBonus;
            case EStat.RegenerationHealBonus:
                return RegenerationHealBonus;
            case EStat.SidekickDamageBonus:
                return SidekickDamageBonus;
            case EStat.BurnDamageBonus:
                return BurnDamageBonus;
            case EStat.DotDamageBonus:
                return DotDamageBonus;
            case EStat.HealBonus:
                return HealBonus;
            case EStat.AttachableSummonLimit:
                return AttachableSummonLimit;
            case EStat.AdditionalEssenceOnSummmon:
                return AdditionalEssenceOnSummmon;
            case EStat.HealReceivedModifier:
                return HealReceivedModifier;
            case EStat.ShieldBonus:
                return ShieldBonus;
            case EStat.ShieldReceivedModifier:
                return ShieldReceivedModifier;
            case EStat.AdditionalAetherPerTurn:
                return AdditionalAetherPerTurn;
            case EStat.WildAetherPerTurn:
                return WildAetherPerTurn;
            case EStat.BaseDamageModifier:
                return BaseDamageModifier;
            case EStat.DamageModifier:
                return DamageModifier;
            case EStat.DamageTakenModifier:
                return DamageTakenModifier;
            case EStat.CurrentHealth:
                return currentHealth;
            case EStat.CurrentCorruption:
                return currentCorruption;
            case EStat.CurrentShield:
                return Shield;
            case EStat.NeutralDamageModifier:
                return NeutralDamageModifier;
            case EStat.FireDamageModifier:
                return FireDamageModifier;
            case EStat.WaterDamageModifier:
                return WaterDamageModifier;
            case EStat.WindDamageModifier:
                return WindDamageModifier;
            case EStat.EarthDamageModifier:
                return EarthDamageModifier;
            case EStat.WildDamageModifier:
                return WildDamageModifier;
            case EStat.CritChance:
                return CritChance;
            case EStat.Evasion:
                return Evasion;
            case EStat.DebuffMitigation:
                return DebuffMitigation;
            case EStat.MissChance:
                return MissChance;
            case EStat.WorthinessModifier:
                return WorthinessModifier;
            case EStat.WildConversion:
                return WildConversion;
            // This enum value maps to WeaknessModifier.
            case EStat.WeaknessMinDamageOverride:
                return WeaknessModifier;
            case EStat.CorruptionDamageReduction:
                return CorruptionDamageReduction;

        }
        // Unmapped stats log a warning and fall back to MaxHealth, so callers still receive a
        // stat.
        Debug.LogWarning("GetStat(EStat stat) has a undefined case for " + stat.ToString() + " !");  //will show if some bonus stat isnt covered by the switch
        return MaxHealth;
    }

    /// <summary>
    /// Adds the general damage modifier first. It then casts each value from 0 through 4 to
    /// EElement and adds that element's bonus when the list contains it; a list containing Wild
    /// adds the bonus for all five.
    /// </summary>
    public void GetDamageBonus(CombinedStat damage, List<EElement> elements)
    {
        damage.Add(DamageModifier);

        for (int i = 0; i < 5; i++)
        {
            if (elements.Contains((EElement)i) || elements.Contains(EElement.Wild))
            {
                damage.Add(GetElementDamageBonus((EElement)i));
            }
        }
    }
    /// <summary>
    /// Returns null for any element other than the five listed.
    /// </summary>
    public CombinedStat GetElementDamageBonus(EElement element)
    {
        switch (element)
        {
            case EElement.Fire:
                return FireDamageModifier;
            case EElement.Water:
                return WaterDamageModifier;
            case EElement.Wind:
                return WindDamageModifier;
            case EElement.Earth:
                return EarthDamageModifier;
            case EElement.Wild:
                return WildDamageModifier;
        }
        return null;
    }
    /// <summary>
    /// Only the terror debuff prefab gets a bonus; every other buff gets 0.
    /// </summary>
    public int GetBuffApplicationBonus(GameObject buff)
    {
        if (buff == Prefabs.Instance.TerrorDebuff)
            return TerrorApplicationBonus.ValueInt;
        return 0;
    }
    /// <summary>
    /// Copies the live health, corruption, shield and max health increase into their preview
    /// values, setting each base value and adding the live stat onto it. The flag makes later calls
    /// during the same preview do nothing.
    /// </summary>
    public virtual void InitializePreview()
    {
        if (!initializedPreview)
        {
            PreviewShield.Clear(0);
            PreviewShield.BaseValue = shield.BaseValue;
            PreviewShield.Add(shield);
            PreviewHealth.Clear(0);
            PreviewHealth.BaseValue = currentHealth.BaseValue;
            PreviewHealth.Add(currentHealth);
            PreviewCorruption.Clear(0);
            PreviewCorruption.BaseValue = currentCorruption.BaseValue;
            PreviewCorruption.Add(currentCorruption);
            PreviewMaxHealhIncrease = maxHealthIncrease;
            initializedPreview = true;
        }
    }
    /// <summary>
    /// Drops the preview values and recalculates; Calculate runs with updateHealth true.
    /// </summary>
    public virtual void ClearPreview()
    {
        initializedPreview = false;
        PreviewShield.Clear(0);
        PreviewHealth.Clear(0);
        PreviewCorruption.Clear(0);

        PreviewMaxHealhIncrease = 0;
        Calculate();
    }

    /// <summary>
    /// Cleared at the start of every Calculate, so anything added outside Calculate's skill passes
    /// is lost on the next recalculation.
    /// </summary>
    public List<EElement> DefaultAttackAdditionalElements { get; set; }
    public List<EElement> DefaultAttackAdditionalAetherToAdd { get; set; }


}
