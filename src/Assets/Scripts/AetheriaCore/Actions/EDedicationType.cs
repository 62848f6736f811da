/// <summary>
/// Whether an action is dedicated, free, or either (Any).
/// </summary>
public enum EDedicationType
{
    Any,
    DedicatedAction,
    FreeAction
}
