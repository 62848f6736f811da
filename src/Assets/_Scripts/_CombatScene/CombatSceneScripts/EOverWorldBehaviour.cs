/// <summary>
/// The four overworld behaviours: Summoner, Ambush, Shambler and Djinn.
/// </summary>
public enum EOverWorldBehaviour
{
    Summoner,
    Ambush,
    Shambler,
    Djinn
}
