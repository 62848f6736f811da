/// <summary>
/// Distinguishes two interaction kinds, Talk and Interact; Talk is the zero default.
/// </summary>
public enum InteractionType
{
    Talk,
    Interact
}
