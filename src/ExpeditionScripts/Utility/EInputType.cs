/// <summary>
/// Input actions that can be shown as a button prompt (see <see cref="InputUtils.GetAction"/>).
/// The names are also used as tags in texts (see <see cref="TextButtonPromptInserter"/>).
/// </summary>
public enum EInputType
{
    Confirm,
    ConfirmEnterOnly,
    Cancel,
    Interact,
    Menu,
    LeftMonster,
    RightMonster,
    Navigate,
    ReportBug,
    ToggleTooltips,
    SwitchFormField,
    SwitchFormFieldPrevious,
    Dash,
    OpenMap
}
