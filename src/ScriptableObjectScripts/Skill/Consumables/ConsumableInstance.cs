/*
 * Runtime state of a consumable skill owned by the aethermancer monster. Charges reads and writes
 * either its own counter or, when the consumable asks for it, the store behind the consumable's
 * charge methods. The maximum is base charges plus AdditionalCharges plus the owner's skill
 * modifier, and ResetCharges, Recharge and UpgradeConsumable all work against that maximum.
 */
using UnityEngine;

public class ConsumableInstance : SkillInstance
{
    /// <summary>
    /// The private counter is used only when the consumable does not supply its own charge methods;
    /// otherwise reads and writes go straight to them, as with the capture consumable's inventory
    /// count.
    /// </summary>
    public int Charges {
        get
        {
            if(!Consumable.UseCustomMethodInsteadOfCharges())
            {
                return currentCharges;
            }
            else
            {
                return Consumable.GetCurrentCharges();
            }
        }
        set
        {
            if (!Consumable.UseCustomMethodInsteadOfCharges())
            {
                currentCharges = value;
            }
            else
            {
                Consumable.SetCurrentCharges(value);
            }
        }
    }

    public Consumable Consumable => Source as Consumable;

    public override BaseSkill Skill => Consumable.Action.GetComponent<BaseSkill>();
    public override BaseAction Action => Consumable.Action.GetComponent<BaseAction>();

    /// <summary>
    /// Owner resolves to the current aethermancer monster each time it is read, and assignments to
    /// it are ignored.
    /// </summary>
    public override Monster Owner { get => MonsterManager.Instance.AethermancerMonster; set { } /* Intentionally unused */ }

    private int currentCharges;
    public int AdditionalCharges { get; set; }

    public ConsumableInstance(Consumable consumable) : base(consumable, MonsterManager.Instance.AethermancerMonster)
    {
        // Charges start full, using the owner modifier as it stands at construction.
        ResetCharges();
    }

    public override string GetName()
    {
        return ((IMenuListDisplayable)Source).GetName() + UpgradeInfos();
    }

    public void ResetCharges()
    {
        currentCharges = GetMaxCharges();
    }

    public void Recharge(int charges)
    {
        // Adds first, then caps at the maximum; for example, 1 charge with a maximum of 3 and a
        // recharge of 5 gives 3. Only the private counter changes, not a custom charge store.
        currentCharges = Mathf.Min(GetMaxCharges(), currentCharges += charges);

    }

    public void UpgradeConsumable(int increase = 1)
    {
        // Upgrading raises the cap and refills to it; for example, base 2 plus one upgrade gives 3
        // full charges.
        AdditionalCharges += increase;
        ResetCharges();
    }

    public int GetMaxCharges()
    {
        // The owner's modifier is added only when an owner exists; for example, base 2, one
        // upgrade and a modifier of 1 give 4.
        if(Owner != null)
        {
            return Consumable.GetBaseCharges() + AdditionalCharges + Owner.SkillManager.GetConsumalbeMaxChargesModifier(this);
        }

        return Consumable.GetBaseCharges() + AdditionalCharges;
    }

    public override string GetInfoText()
    {
        return Consumable.GetInfoText();
    }

    public override void Display(MenuListItem menuItem)
    {

    }

    public string UpgradeInfos()
    {
        // Names gain a " +N" suffix for one to six upgrades; any other count gets no number
        // suffix.
        switch (AdditionalCharges)
        {
            case 1: return Loca.Space + "+1";
            case 2: return Loca.Space + "+2";
            case 3: return Loca.Space + "+3";
            case 4: return Loca.Space + "+4";
            case 5: return Loca.Space + "+5";
            case 6: return Loca.Space + "+6";
            default: return Loca.TEXT("");
        }
    }
}
