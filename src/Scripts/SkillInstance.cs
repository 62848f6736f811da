/*
 * Wraps one Referenceable source (a skill, action, trait, perk or buff) as it belongs to a
 * specific Monster. It adds per-instance state on top of the shared source: a unique id, a power
 * multiplier, corruption stats and flags that change its name, elements, cost and free-action
 * status. Display calls are forwarded to the source through casts to the menu and action-bar
 * interfaces. The combat hooks at the end pass round, action and combat events on to the Corrupted
 * stat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillInstance : IMenuListDisplayable
{
    public Referenceable Source { get; set; }
    public bool showWeight;

    public virtual float Multiplier
    {
        get
        {
            return multiplier;
        }
        set
        {
            multiplier = value;
        }
    }

    public virtual Monster Owner { get; set; }

    public bool IsEnhanced { get; private set; }

    public int InstanceID { get; set; }

    public float Weight { get; set; }

    public bool IsTemporary { get; set; }

    public Sprite TemporaryIcon { get; set; }

    public Sprite TemporaryOutline { get; set; }

    public bool IsDisabled { get; set; }

    public bool IsFreeActionAndCostNoAether
    {
        get;
        set;
    }

    public bool HideInInspector
    {
        get
        {
            // Hidden if the own flag is set or the source is a Trait marked to hide in
            // inspections, so setting false cannot unhide such a trait.
            return hideInInspector || (Trait != null && Trait.HideInInspections);
        }
        set
        {
            hideInInspector = value;
        }
    }

    public bool IsCounterAttack
    {
        get;
        set;
    }

    public bool IsBreachTheVoid
    {
        get;
        set;
    }

    public bool IsLivingTome
    {
        get;
        set;
    }

    public bool IsSummonAction
    {
        get;
        set;
    }

    public virtual BaseSkill Skill
    {
        get
        {
            // Each of these typed accessors is an `as` cast of Source, returning null when Source
            // is not of that type.
            return Source as BaseSkill;
        }
    }

    public virtual BaseAction Action
    {
        get
        {
            return Source as BaseAction;
        }
    }

    public virtual Trait Trait
    {
        get
        {
            return Source as Trait;
        }
    }
    public virtual Perk Perk
    {
        get
        {
            return Source as Perk;
        }
    }
    public virtual Buff Buff
    {
        get
        {
            return Source as Buff;
        }
    }

    protected bool hideInInspector;
    protected float multiplier;
    /// <summary>
    /// Filled lazily by GetActionCost for Breach the Void or Living Tome, then reused on later
    /// calls.
    /// </summary>
    protected Aether costOverride;

    public virtual int SkillUsedCount { get; set; }

    public virtual List<SkillInstance> SubSkills { get; set; }

    public CombinedStat Corrupted { get; set; }

    public Color CorruptionColor { get; set; }

    public SkillInstance(Referenceable source, Monster owner)
    {
        Source = source;
        Owner = owner;
        multiplier = 1f;
        // Takes the current global counter and then bumps it, e.g. a counter of 7 gives this
        // instance id 7 and leaves 8 for the next one.
        InstanceID = GameController.Instance.SkillInstanceCounter;
        GameController.Instance.SkillInstanceCounter++;
        Corrupted = new CombinedStat();
    }

    public virtual string GetName()
    {
        if(IsCounterAttack)
        {
            // A counter attack shows a fixed localized name instead of the source's name.
            return Loca.TEXT("Counter Attack");
        }

        // The explicit cast throws if Source does not implement IMenuListDisplayable.
        return ((IMenuListDisplayable)(object)Source).GetName();
    }

    public virtual string GetInfoText()
    {
        return ((IMenuListDisplayable)(object)Source).GetInfoText();
    }

    public virtual Sprite GetIcon()
    {
        return ((IMenuListDisplayable)(object)Source).GetIcon();
    }

    public virtual Sprite GetBigIcon()
    {
        // The null-conditional only covers a null Source; a non-null source lacking
        // IActionBarDisplayable still makes the cast throw.
        return ((IActionBarDisplayable)(object)Source)?.GetBigIcon();
    }

    public virtual Sprite GetSmallIcon()
    {
        return ((IActionBarDisplayable)(object)Source)?.GetSmallIcon();
    }

    public virtual Sprite GetCutSmallIcon()
    {
        return ((IActionBarDisplayable)(object)Source)?.GetCutSmallIcon();
    }

    public virtual void Display(MenuListItem menuItem)
    {
        // A menu item may carry a tooltip, a combat entry or both, and each one present is set up
        // with this instance.
        SkillTooltip skillTooltip = menuItem.GetComponent<SkillTooltip>();
        if (skillTooltip != null)
        {
            skillTooltip.Open(this);
        }

        CombatMenuItem combatMenuItem = menuItem.GetComponent<CombatMenuItem>();
        if (combatMenuItem != null)
        {
            combatMenuItem.SetAction(this);
        }
    }

    public void SetEnhanced(bool isEnhanced)
    {
        IsEnhanced = isEnhanced;
        if (isEnhanced)
        {
            // Enhancing sets 1.5 for traits and 1.2 for anything else, overwriting any value set
            // through Multiplier; un-enhancing resets it to 1.
            multiplier = (Source is Trait) ? 1.5f : 1.2f;
            return;
        }

        multiplier = 1f;
    }

    public List<EElement> GetActionElements()
    {
        if(IsBreachTheVoid)
        {
            // Breach the Void replaces the action's elements with a fresh list holding only Wild.
            List<EElement> elements = new List<EElement>();
            elements.Add(EElement.Wild);
            return elements;
        }

        return Action.Elements;
    }

    public Aether GetActionCost()
    {
        // Checked first, so a free no-cost instance costs nothing even when also Breach the Void
        // or Living Tome.
        if (IsFreeActionAndCostNoAether)
        {
            return new Aether();
        }

        if (IsBreachTheVoid)
        {
            if (costOverride == null)
            {
                // Converts the action's whole current aether total to Wild, e.g. a total of 3
                // becomes 3 Wild.
                costOverride = new Aether(EElement.Wild, Action.Cost.TotalCurrentAether);
            }
            return costOverride;
        }

        if(IsLivingTome)
        {
            if (costOverride == null)
            {
                costOverride = new Aether();
            }
            return costOverride;
        }

        return Action.Cost;
    }

    public bool IsFreeAction()
    {
        // Short-circuits in order; the summon case counts as free only while the owner has
        // Quickened Summoning and has not yet used its free action.
        return Action.IsFreeAction()
            || IsFreeActionAndCostNoAether
            || IsBreachTheVoid
            || IsLivingTome
            || (Owner.Stats.HasQuickenedSummoning
                && !Owner.State.UsedFreeAction
                && Action != null
                && Action.GetComponent<ActionSummon>() != null);
    }

    public void OnCombatEnd()
    {
        Corrupted.OnCombatEnd();
    }

    public void OnRoundStart()
    {
        Corrupted.OnRoundStart();
    }

    public void OnActionEnd()
    {
        Corrupted.OnActionEnd();
    }
}
