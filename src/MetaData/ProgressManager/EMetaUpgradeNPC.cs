/// <summary>
/// The NPCs in Pilgrims Rest that offer meta upgrades.
/// </summary>
public enum EMetaUpgradeNPC
{
    Witch,
    Lurker,
    Decorator,
}
