/// <summary>
/// Kinds of dialogue character: a Default value and three specific roles.
/// </summary>
public enum EDialogueCharacterType
{
    Default,
    Ivy,
    Lurker,
    RescueCharacter,
}
