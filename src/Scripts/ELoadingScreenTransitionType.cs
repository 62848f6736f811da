/// <summary>
/// Loading screen transition kinds; Default is the zero value, AetherBlitzed is 1.
/// </summary>
public enum ELoadingScreenTransitionType
{
    Default,
    AetherBlitzed,
}
