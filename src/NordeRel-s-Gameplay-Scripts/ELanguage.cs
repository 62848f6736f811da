/// <summary>
/// Game languages; OptionsSaveGameData stores the choice as this enum's int value.
/// </summary>
public enum ELanguage
{
    English,
    French,
    German,
    Spanish,
    Chinese,
    Japanese,
    Russian,
    Italian,
    Portuguese,
    Korean,
}
