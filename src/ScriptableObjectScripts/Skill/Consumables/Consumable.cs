/*
 * Item that carries a skill prefab in Action plus charge settings. By default each instance counts
 * its own charges starting from BaseCharges. A subclass that returns true from
 * UseCustomMethodInsteadOfCharges must also override GetCurrentCharges and SetCurrentCharges,
 * because the base versions throw.
 */
using UnityEngine;

public class Consumable : BaseItem
{
    public GameObject Action;
    public EConsumableType ConsumableType;

    [SerializeField] private int BaseCharges = 2;

    [TextArea(2, 5)]
    [Localisation()]
    public string Description;

    public override string GetInfoText()
    {
        return Loca.Localize(Description);
    }

    public int GetBaseCharges()
    {
        return BaseCharges;
    }

    public virtual bool UseCustomMethodInsteadOfCharges()
    {
        return false;
    }

    /// <summary>
    /// Reached through ConsumableInstance.Charges only when UseCustomMethodInsteadOfCharges is
    /// true.
    /// </summary>
    public virtual int GetCurrentCharges()
    {
        throw new System.Exception("OverwriteCurrentChargesWithCustomFunction should not be set. If this a basic Consumable i dont even know how you got here.");
    }

    public virtual void SetCurrentCharges(int value)
    {
        throw new System.Exception("OverwriteCurrentChargesWithCustomFunction should not be set. If this a basic Consumable i dont even know how you got here.");
    }
}
