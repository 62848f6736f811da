/// <summary>
/// Kinds of interactable in the world: minor and small events, NPCs and campfires.
/// </summary>
public enum InteractableType
{
    MinorEvent,
    SmallEvent,
    NPC,
    Campfire
}
