/*
 * A breakable object that can be broken only once. Breaking it hides the intact object, enables
 * the destruction particle and sound objects, and, depending on ItemSpawnChance, invokes the
 * item-drop event. While the player is inside its zone, it registers itself in the player
 * controller's breakable list. Its used state is saved as a basic interactable.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

public class BreakableInteraction : Interactable
{
    public enum EBreakMode
    {
        HasToDash,
        HasToInteract,
        Any
    }

    /// <summary>
    /// CanBeInteracted checks only HasToDash; HasToInteract and Any behave alike there.
    /// </summary>
    public EBreakMode BreakMode;

    [FormerlySerializedAs("itemSpawnChance")] 
    [SerializeField] private float ItemSpawnChance;
    [FormerlySerializedAs("destructionParticle")] 
    [SerializeField] private GameObject DestructionParticle;
    [FormerlySerializedAs("breakableObject")] 
    [SerializeField] private GameObject BreakableObject;
    [FormerlySerializedAs("wwiseSFX")] 
    [SerializeField] private GameObject WwiseSFX;
    [SerializeField] private UnityEvent ItemDropperCall;

    public void OnEnable()
    {
        // On re-enable, a broken object keeps its intact object and effect objects hidden.
        if (WasUsedUp)
        {
            BreakableObject?.SetActive(false);
            DestructionParticle?.SetActive(false);
            WwiseSFX?.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps the chance between 0 and 1 when it is edited in the inspector.
    /// </summary>
    private void OnValidate()
    {
        if (ItemSpawnChance > 1)
            ItemSpawnChance = 1;
        else if (ItemSpawnChance < 0)
            ItemSpawnChance = 0;
    }

    public override bool CanBeInteracted()
    {
        return !WasUsedUp && (PlayerMovementController.Instance.IsDashing || BreakMode != EBreakMode.HasToDash) && ((transform.position.z > 0) == PlayerMovementController.Instance.IsOnHeight || CanBeInteractedWithThroughHeights);
    }

    protected override void StartInteraction()
    {
        if (!WasUsedUp)
        {
            base.StartInteraction();
            WasUsedUp = true;
        
            BreakableObject?.SetActive(false);
            DestructionParticle?.SetActive(true);
            WwiseSFX?.SetActive(true);

            // No drop happens when the roll exceeds the chance. With a chance of 0.3, a roll of
            // 0.5 returns early while 0.2 drops. A chance of 1 always drops.
            if (UnityEngine.Random.value > ItemSpawnChance)
                return;
        
            ItemDropperCall.Invoke();

        }
    }


    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        if (loadedData.WasUsedUp)
        {
            WasUsedUp = true;
            // Restoring hides only the intact object; the effect objects are left to OnEnable.
            BreakableObject?.SetActive(false);
        }
    }

    public override void SaveInteraction(GameData data)
    {
        SerializableInteractable savedData = new SerializableInteractable { WasUsedUp = WasUsedUp };
        data.Interactables.BasicInteractables.Add(savedData);
    }

    public override void OnEnterInteractionZone(Collider2D other)
    {
        // Only the player tag is checked on entry, while exit removes the object regardless of
        // tag, guarded by Contains.
        if (other.tag != "Player")
            return;
        // The Contains check keeps repeated entries from adding duplicates.
        if (!PlayerMovementController.Instance.InsideBreakableInteractions.Contains(this))
            PlayerMovementController.Instance.InsideBreakableInteractions.Add(this);
        base.OnEnterInteractionZone(other);
    }

    public override void OnExitInteractionZone(Collider2D other)
    {
        if(PlayerMovementController.Instance.InsideBreakableInteractions.Contains(this))
            PlayerMovementController.Instance.InsideBreakableInteractions.Remove(this);
        base.OnExitInteractionZone(other);
    }

    /// <summary>
    /// Returns true whenever the chance is above zero, even though a given roll may still fail.
    /// </summary>
    public bool CanDropItem() => ItemSpawnChance > 0;
}
