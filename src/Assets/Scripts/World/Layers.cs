// Indices of the project's physics layers (GameObject.layer)
public enum Layers
{
    Default = 0,
    Player = 6,
    PlayerProjectile = 7
}
