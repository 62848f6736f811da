/// <summary>
/// What the dialogue display shows for one dialogue node: the two characters, the text and the options to choose from.
/// </summary>
public class DialogueDisplayData
{
    public DialogueCharacter LeftCharacter;
    public DialogueCharacter RightCharacter;
    public string DialogueText;
    /// <summary>
    /// True if the left character is the one speaking.
    /// </summary>
    public bool ShowCharacterLeft;
    public string[] DialogueOptions;
    public bool IsChoiceEvent;
    public bool AllOptionsSmall;
    public bool LastOptionIsSmall;
    public bool EnableMonsterDetails;

    public DialogueDisplayData(DialogueCharacter leftCharacter, DialogueCharacter rightCharacter, string dialogueText, bool showCharacterLeft, string[] dialogueOptions,
        bool isChoiceEvent, bool allOptionsSmall, bool lastOptionIsSmall, bool enableMonsterDetails)
    {
        LeftCharacter = leftCharacter;
        RightCharacter = rightCharacter;
        DialogueText = dialogueText;
        ShowCharacterLeft = showCharacterLeft;
        DialogueOptions = dialogueOptions;
        IsChoiceEvent = isChoiceEvent;
        AllOptionsSmall = allOptionsSmall;
        LastOptionIsSmall = lastOptionIsSmall;
        EnableMonsterDetails = enableMonsterDetails;
    }
}
