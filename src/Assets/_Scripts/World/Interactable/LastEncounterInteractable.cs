/*
 * A one-time portal. The first use while the player is not teleporting marks it used and adds a
 * minimap portal marker, and loading a used state restores both.
 */
using UnityEngine;

public class LastEncounterInteractable : Interactable
{
    [SerializeField] private string lastEncounterMessage;

    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        if (loadedData.WasUsedUp)
        {
            WasUsedUp = true;
            Minimap.Instance.AddPortalInteractable(transform.position, gameObject);
        }
    }

    public override void SaveInteraction(GameData data)
    {
        SerializableInteractable interactableData = new SerializableInteractable() { WasUsedUp = WasUsedUp };

        data.Interactables.BasicInteractables.Add(interactableData);
    }

    protected override void StartInteraction()
    {
        // Returns before base.StartInteraction, so a used or mid-teleport entry fires no start
        // event and keeps its camera target.
        if (WasUsedUp || PlayerMovementController.Instance.IsTeleporting) { return; }

        base.StartInteraction();

        WasUsedUp = true;

        Minimap.Instance.AddPortalInteractable(transform.position, gameObject);
    }
}
