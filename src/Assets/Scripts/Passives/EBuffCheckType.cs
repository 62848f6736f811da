/// <summary>
/// Selects whether a check looks for any buff or any debuff.
/// </summary>
public enum EBuffCheckType
{
    AnyBuff,
    AnyDebuff
}
