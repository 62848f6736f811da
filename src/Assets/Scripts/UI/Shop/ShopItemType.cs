/// <summary>
/// Lists the five kinds of goods a shop item can stand for.
/// </summary>
public enum ShopItemType
{
    Equipment,
    Consumable,
    MonsterSoul,
    BlankMemento,
    Exp,
}
