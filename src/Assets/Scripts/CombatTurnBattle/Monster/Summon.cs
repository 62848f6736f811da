/*
 * A monster that belongs to an owner monster in combat and keeps its essence in a
 * MonsterStatsSummon component. InitSummon must run first: it copies the owner's side and starting
 * position index, registers the summon with the combat controller and the owner, creates a hidden
 * essence display outside preview, and initialises the summon stats. Essence then changes through
 * ModifyEssence, which refreshes the display, recalculates stats and shows a floating number.
 * Damage to the owner above a threshold costs one essence, and a sacrifice sets essence to zero
 * and runs the combat death check.
 */
using TMPro;
using UnityEngine;

public class Summon : Monster
{
    public Monster SummonCaster { get; set; }
    public Monster SummonOwner { get; set; }
    public int SummonIndex { get; set; }
    public int SummonLinePosition { get; set; }
    public bool IsSpellcastingSummon;
    public bool IsAttackingSummon;
    public bool OnlyOnePerSide;
    public bool IsStartCombatSummon { get; set; }

    public override bool IsSummon => true;

    public SummonEssenceDisplay EssenceDisplay { get; set; }

    public bool IsPreviewSummon { get; set; }

    public int CurrentEssence
    {
        get => ((MonsterStatsSummon)stats).CurrentEssence;
        set => ((MonsterStatsSummon)stats).CurrentEssence = value;
    }

    private static Color TransparentColor = new Color(1f, 1f, 1f, 0.5f);

    public void InitSummon(Monster caster, Monster owner)
    {
        SummonCaster = caster;
        SummonOwner = owner;
        BelongsToPlayer = owner.BelongsToPlayer;
        SummonIndex = owner.InitialCombatPositionIndex;
        // The owner's current summon count is read before this summon is added to AttachedSummons,
        // so the first summon gets line position 0 and the second gets 1.
        SummonLinePosition = owner.AttachedSummons.Count;

        // You can only preview your own combat stats, so we dont need to instantiate other summon UI elements
        if (!CombatStateManager.Instance.IsPreview)
        {
            // Only summons cast by a player monster go into MonsterManager.Summons, but every
            // summon goes into AllSummons below, in preview as well.
            if (caster.BelongsToPlayer) MonsterManager.Instance.Summons.Add(this);
            EssenceDisplay = Instantiate(Prefabs.Instance.SummonEssenceDisplay, transform)
                .GetComponent<SummonEssenceDisplay>();
            // The display starts hidden and is shown only when UpdateSummonPositionAndState is
            // called with isSelected true.
            EssenceDisplay.SetActive(false);
        }
        else
        {
            IsPreviewSummon = true;
        }

        CombatController.Instance.AllSummons.Add(this);
        owner.AttachedSummons.Add(this);
        ((MonsterStatsSummon)Stats).InitSummon();
    }

    public override MonsterStats Stats
    {
        get
        {
            // The stats component is fetched on first access and cached in the field that
            // CurrentEssence also reads.
            if (stats == null) stats = GetComponent<MonsterStatsSummon>();
            return stats;
        }
        protected set => stats = value;
    }
    
    public void UpdateSummonPositionAndState(bool isSelected, int index)
    {
        SummonLinePosition = index;

        // The null-conditional skips preview summons, which never get a display.
        EssenceDisplay?.SetActive(isSelected);

        var targetPos = CombatController.Instance.Placements.GetSummonPosition(
            this,
            SummonIndex,
            SummonLinePosition,
            isSelected);

        SetCombatPosition(targetPos);
    }
    
    public void SetSummonsTransparent(bool setTransparent)
        => Sprite.color = setTransparent ? TransparentColor : new(1, 1, 1, 1);

    public void UpdateEssenceDisplay()
    {
        if (EssenceDisplay != null && !CombatStateManager.Instance.IsPreview)
            EssenceDisplay.EssenceTextDisplay.text =
                CurrentEssence.ToString();
    }

    //-1 essence for getting hit
    public void OnOwnerReceivesDamage(int damage = int.MaxValue)
    {
        // The threshold is rounded up before the strict comparison, so with a threshold of 4.2
        // (rounded to 5) damage 5 costs nothing and damage 6 costs one essence. A call without an
        // argument uses int.MaxValue and costs one essence unless the rounded threshold is
        // int.MaxValue itself.
        if (damage > ((MonsterStatsSummon)Stats).EssenceLossDamageThreshold.CeilToInt) ModifyEssence(-1);
    }

    public void ModifyEssence(int delta)
    {
        CurrentEssence += delta;
        UpdateEssenceDisplay();
        // Stats are recalculated after every change because the summon's stats depend on its
        // essence.
        Stats.Calculate(true);
        // No number is shown for a zero delta. A positive delta gets a leading "+", so +2 uses the
        // format "+ {0} Essence".
        if (delta != 0) 
            Numbers.ShowText(Loca.TEXT_FORMAT((delta < 0 ? "" : "+") + " {0} Essence", delta),
                EDamageNumberType.CleanseCorruption);
    }

    public void GetSacrificed()
    {
        CurrentEssence = 0;
        // Essence is set to zero and the combat state's death check decides what happens to the
        // summon next.
        CombatController.Instance.State.CheckMonsterDeath();
    }
}
