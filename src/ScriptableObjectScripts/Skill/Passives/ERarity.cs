/// <summary>
/// Three rarity tiers valued 0 to 2; chests cast weighted indices onto them.
/// </summary>
public enum ERarity
{
    Common,
    Rare,
    Epic,
}
