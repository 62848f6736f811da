/// <summary>
/// Perk tags; None is the zero default, followed by two specific tags.
/// </summary>
public enum EPerkTag
{
    None,
    FullCounter,
    HigherSummonings
}
