/*
 * Extends monster stats with essence for summons. Max essence and the essence-loss damage
 * threshold are rebuilt before the base calculation, current essence has a preview copy, and perks
 * meant for the summon's owner are created here. InitSummon needs the summon's owner to be set,
 * because it creates owner perks, recalculates the owner's stats and fills essence to max.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterStatsSummon : MonsterStats
{
    [Header("Summon Stats")]
    public int BaseMaxEssence = 5;
    public int BaseEssenceLossDamageThreshold = 5;

    public List<PerkInfos> PerksToApplyToOwner;

    private CombinedStat currentEssence { get; set; }
    private CombinedStat previewEssence { get; set; }

    public Summon Summon
    {
        get
        {
            return (Summon)Monster;
        }
    }

    public bool IsStartCombatSummon { get; set; } = false;

    public CombinedStat MaxEssence { get; set; }
    /// <summary>
    /// The setter always writes the preview copy and writes the live value only outside a preview,
    /// so the two match after real changes.
    /// </summary>
    public int CurrentEssence
    {
        get
        {
            if (CombatStateManager.Instance.IsPreview)
                return (int)previewEssence.BaseValue;
            return (int)currentEssence.BaseValue;
        }
        set
        {
            previewEssence.BaseValue = value;
            if (!CombatStateManager.Instance.IsPreview)
                currentEssence.BaseValue = value;
        }
    }
    public CombinedStat AdditionalMaxEssence { get; set; }
    public CombinedStat EssenceLossDamageThreshold { get; set; }
    public List<PerkInstance> PerksForOwner { get; set; }

    protected override void Awake()
    {
        MaxEssence = new CombinedStat();
        EssenceLossDamageThreshold = new CombinedStat();
        PerksForOwner = new List<PerkInstance>();
        currentEssence = new CombinedStat();
        previewEssence = new CombinedStat();
        base.Awake();
    }

    public void InitSummon()
    {
        SetUpStats();
        Calculate(true);
        currentEssence.BaseValue = MaxEssence.ValueInt;
        previewEssence.BaseValue = MaxEssence.ValueInt;
    }

    /// <summary>
    /// Replaces the base version entirely: summons only refresh their essence display here, with no
    /// recalculation or health reset.
    /// </summary>
    public override void StartCombat()
    {
        Summon.UpdateEssenceDisplay();
    }

    private void SetUpStats()
    {
        // Owner perks are built with the owner as their monster, while the summon action perk
        // belongs to the summon itself. The owner is then recalculated so that the new perks
        // count.
        foreach (PerkInfos info in PerksToApplyToOwner)
        {
            PerksForOwner.Add(new PerkInstance(info.Perk.GetComponent<Perk>(), ((Summon)Monster).SummonOwner, info.Multiplier));
        }

        PerksForOwner.Add(new PerkInstance(Prefabs.Instance.SummonActionPerk.GetComponent<Perk>(), Monster, 1));
        ((Summon)Monster).SummonOwner.Stats.Calculate();
    }

    public override void Calculate(bool updateHealth = true)
    {
        MaxEssence.Clear(0);
        EssenceLossDamageThreshold.Clear(0);
        MaxEssence.Add(Monster, null, BaseMaxEssence, CombinedStat.EModifyType.Add, EVariableResetType.Never);
        // Max essence is BaseMaxEssence plus the owner's AdditionalEssenceOnSummmon, e.g. 5 plus 2
        // gives 7.
        MaxEssence.Add(Summon.SummonOwner.Stats.AdditionalEssenceOnSummmon);
        EssenceLossDamageThreshold.Add(Monster, null, BaseEssenceLossDamageThreshold, CombinedStat.EModifyType.Add, EVariableResetType.Never);
        base.Calculate(updateHealth);
    }

    public override CombinedStat GetStat(EStat stat)
    {
        switch (stat)
        {
            case EStat.MaxEssence:
                return MaxEssence;
            case EStat.CurrentEssence:
                return currentEssence;
            case EStat.EssenceLossDamageThreshold:
                return EssenceLossDamageThreshold;
        }
        return base.GetStat(stat);
    }

    /// <summary>
    /// The essence copy shares the base flag, which is checked here before base.InitializePreview
    /// sets it.
    /// </summary>
    public override void InitializePreview()
    {
        if (!initializedPreview)
        {
            previewEssence.Clear(0);
            previewEssence.BaseValue = currentEssence.BaseValue;
            previewEssence.Add(currentEssence);
        }
        base.InitializePreview();
    }

    public override void ClearPreview()
    {
        previewEssence.Clear(0);
        base.ClearPreview();
    }
}
