/// <summary>
/// Explicit values keep each element's int cast fixed even if members are reordered.
/// </summary>
public enum EElement
{
    Fire = 0,
    Water = 1,
    Wind = 2,
    Earth = 3,
    Wild = 4,
    Neutral = 5,
    Any = 6,
    None = 7,
    Physical = 8,
    Magical = 9
}
