/// <summary>
/// Kinds of buff entry: a buff, a debuff or a note.
/// </summary>
public enum EBuffType
{
    Buff,
    Debuff,
    Note
}
