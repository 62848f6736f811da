/// <summary>
/// UI states for Wwise (stg_uiState).
/// </summary>
public enum E_WwiseUiState
{
    UiClosed,
    UiOpened,
}
