/// <summary>
/// Enumerates portal customizations; None is the default zero value of the enum.
/// </summary>
public enum EPortalCustomization
{
    None,
    Witch,
    Knight,
    Merchant,
    AetherSprings,
    Gold,
    AetherDrop,
    MysteryNPC,
    Cook,
    Envoy,
    EpicLootDrop,
    RareLootDrop
}
