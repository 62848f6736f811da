/*
 * A one-shot interactable whose only state is the used-up flag. The first interaction runs the
 * base behaviour and marks it used, after which CanBeInteracted stays false. The flag is saved to,
 * and restored from, the basic interactables list.
 */
using UnityEngine;

public class BaseInteractable : Interactable
{
    public bool CanBeInteractedWithOnlyWhenDashing;
    public override bool CanBeInteracted()
    {
        // With the dash-only flag set, the player must be dashing. The height rule matches the
        // other interactables.
        return !WasUsedUp && (PlayerMovementController.Instance.IsDashing || !CanBeInteractedWithOnlyWhenDashing) && ((transform.position.z > 0) == PlayerMovementController.Instance.IsOnHeight || CanBeInteractedWithThroughHeights);
    }

    protected override void StartInteraction()
    {
        if (WasUsedUp)
            return;
            base.StartInteraction();
            WasUsedUp = true;

    }
    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        if (loadedData.WasUsedUp)
        {
            WasUsedUp = true;
        }
    }

    public override void SaveInteraction(GameData data)
    {
        SerializableInteractable savedData = new SerializableInteractable { WasUsedUp = WasUsedUp };
        data.Interactables.BasicInteractables.Add(savedData);
    }
}
