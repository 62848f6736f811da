/// <summary>
/// Run difficulties. Values below Novice mean that no difficulty was chosen.
/// </summary>
public enum EDifficulty
{
    Default,
    Novice,
    Normal,
    Heroic,
    Mythic,
}
