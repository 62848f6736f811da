/*
 * Item that stands for the bond with one monster. Its info text names that monster, and its
 * display name gets a localized "Shifted" suffix in brackets when Shift is Shifted.
 */
using UnityEngine;

public class MonsterMemento : BaseItem
{
    public Monster Monster;
    public EMonsterShift Shift;
    public EArea Area;

    public override string GetInfoText()
    {
        return Loca.TEXT_FORMAT("This Memento represents your bond to {0}. It allows you to gain its Soul during runs, as well as to establish a Soulbond with it.", Monster.GetName());
    }

    public override string GetName()
    {
        if(Shift == EMonsterShift.Shifted)
        {
            return base.GetName() + Loca.Space + $"({Loca.TEXT("Shifted")})";
        }

        return base.GetName();
    }
}
