/*
 * Item whose only addition to BaseItem is a fixed localized info text.
 */
using UnityEngine;

public class MonsterSoul : BaseItem
{
    public override string GetInfoText()
    {
        return Loca.TEXT("Monster Soul that can be used to rebirth a monster at the Monster Shrine");
    }
}
