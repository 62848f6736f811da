/*
 * Lets the player's follower, not the player, trigger an interaction. Entry by a collider tagged
 * PlayerFollower starts the interaction at once when CanBeInteracted allows, with no button prompt
 * or monster-mode check. WasUsedUp is saved and restored.
 */
using UnityEngine;

public class FollowerInteractable : Interactable
{
    [SerializeField] private bool SearchStateOnly;

    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        WasUsedUp = loadedData.WasUsedUp;
    }

    public override void OnEnterInteractionZone(Collider2D other)
    {
        // With SearchStateOnly set, entries count only while the follower is searching.
        if (other.tag != "PlayerFollower" || (SearchStateOnly && !PlayerFollower.Instance.IsSearching)) { return; }

        PlayerIsInInteractionZone = true;

        if (CanBeInteracted())
        {
            StartBaseInteraction();
        }
    }

    public override void OnExitInteractionZone(Collider2D other)
    {
        if (other.tag != "PlayerFollower") { return; }

        PlayerIsInInteractionZone = false;
    }

    public override void SaveInteraction(GameData data)
    {
        SerializableInteractable interactableData = new SerializableInteractable() { WasUsedUp = WasUsedUp };

        data.Interactables.BasicInteractables.Add(interactableData);
    }
}
