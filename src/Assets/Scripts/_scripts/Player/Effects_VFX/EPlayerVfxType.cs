/// <summary>
/// The one-shot player effects PlayerVfxController can spawn.
/// </summary>
public enum EPlayerVfxType
{
    None,
    FallDown,
    TeleportAnticipation,
    TeleportMovement,
    TeleportImpactSoft,
    TeleportImpactExplosive,
    DashEffect,
}
