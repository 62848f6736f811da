/// <summary>
/// Three choices of when a dynamic tutorial is shown.
/// </summary>
public enum EShowDynamicTutorial
{
    ExplorationOnly,
    TutorialOnly,
    Always
}
