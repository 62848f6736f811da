/// <summary>
/// Why the monster shrine menu is open: choosing the starter monster, the first monster of a run, or rebirthing at a shrine.
/// </summary>
public enum EShrineState
{
    /// <summary>
    /// NormalShrineSelection is value 0, the default when no state is assigned.
    /// </summary>
    NormalShrineSelection,
    RunStartSelection,
    StarterSelection
}
