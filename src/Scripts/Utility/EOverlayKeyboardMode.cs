/// <summary>
/// Chooses the on-screen keyboard layout that Utils.ShowOverlayKeyboard requests from Steam.
/// </summary>
public enum EOverlayKeyboardMode
{
    SingleLine,
    MultiLine,
    eMail
}
