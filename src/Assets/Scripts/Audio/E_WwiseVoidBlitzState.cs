/// <summary>
/// Void blitz states for Wwise (stg_voidBlitState).
/// </summary>
public enum E_WwiseVoidBlitzState
{
    Standard,
    Targeting,
}
