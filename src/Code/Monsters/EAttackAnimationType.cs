/// <summary>
/// Ways an attack is animated; Boomerang makes a Projectile fly back to its owner after the hit.
/// </summary>
public enum EAttackAnimationType
{
    WalkAttack,
    Fly,
    Projectile,
    Boomerang,
    Teleport
}
