/// <summary>
/// Exploration abilities; None means no ability, and SearchCommand is the other member.
/// </summary>
public enum EExplorationAbility
{
    None,
    SearchCommand
}
