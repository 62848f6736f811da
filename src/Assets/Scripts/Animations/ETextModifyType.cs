/// <summary>
/// The text property a TextTween changes.
/// </summary>
public enum ETextModifyType
{
    CharacterSpacing,
}
