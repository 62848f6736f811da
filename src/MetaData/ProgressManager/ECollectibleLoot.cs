/// <summary>
/// Kinds of collectible loot: gold, aether and lurker teeth.
/// </summary>
public enum ECollectibleLoot
{
    Gold,
    Aether,
    LurkerTeeth,
}
