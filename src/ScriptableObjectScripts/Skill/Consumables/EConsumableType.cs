/// <summary>
/// Two consumable kinds: plain consumables and artifacts, valued 0 and 1.
/// </summary>
public enum EConsumableType
{
    Consumable,
    Artifact,
}
