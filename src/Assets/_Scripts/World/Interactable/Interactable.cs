/*
 * Base behaviour for 2D props the player interacts with by walking into their trigger zone. On
 * Awake, outside the tutorial, it registers itself with the level generator's map and prop
 * generator according to its concrete type. Trigger enter and exit track whether the player is in
 * range. On entry it either starts the interaction at once or offers it to the player interaction
 * controller, and on exit it withdraws that offer. Starting fires OnStartInteraction and then the
 * overridable StartInteraction; EndInteraction fires OnFinishInteraction and removes this object's
 * game state layer. Derived classes supply their own save and load.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Unity adds a Collider2D with this component, and the OnTrigger callbacks below rely on it.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public abstract class Interactable : MonoBehaviour
{
    #region Configuration
    /// <summary>
    /// When true, entering the zone starts the interaction directly instead of offering a button.
    /// </summary>
    public bool StartAutomatically;
    #endregion

    #region References - Self
    [Header("References - Self")]
    public CameraTarget CameraTarget;
    #endregion

    #region Unity Events
    [Header("Unity Events")]
    [Space]
    public UnityEvent OnStartInteraction;
    public UnityEvent OnFinishInteraction;
    public UnityEvent OnFocusInteraction;
    public UnityEvent OnDeFocusInteraction;
    #endregion

    #region Settings
    [Header("Settings")]
    [SerializeField] public Vector3 InteractableCenterPoint = new Vector3(0, 0);
    public float InteractionDistanceWhenNotLooking = 40f;

    /// <summary>
    /// Set by SetInteractable and combined with the height rule in CanBeInteracted.
    /// </summary>
    internal bool canBeInteracted = true;

    /// <summary>
    /// When true, CanBeInteracted skips the height comparison between this object and the player.
    /// </summary>
    public bool CanBeInteractedWithThroughHeights;
    #endregion

    #region Getter & Setter
    public bool PlayerIsInInteractionZone { get; set; }
    /// <summary>
    /// The derived class sets this value, and GetInteractableDotProductAdditionvalue returns it
    /// while WasUsedUp is false.
    /// </summary>
    public virtual float TargetingPriorityIncrease { get { return 0; } }
    public virtual float UsedInteractableTargetingPriorityIncrease { get { return 0; } }

    public bool ShowButton = true;

    [Header("Debug")]
    public bool IsFocused;
    /// <summary>
    /// If already true at Awake, the camera target is removed. It also switches the priority to
    /// UsedInteractableTargetingPriorityIncrease.
    /// </summary>
    public bool WasUsedUp;

    public bool AllowInteractionInMonsterMode;
    #endregion

    internal virtual void Awake()
    {
        // Registration only happens when a level generator with a map exists and neither the scene
        // nor the current area is the tutorial. The type checks run in order, and only the first
        // match registers.
        if (LevelGenerator.Instance != null && 
            LevelGenerator.Instance.Map != null && 
            SceneLoader.Instance.CurrentSceneType != ESceneType.Tutorial
            && ExplorationController.Instance.CurrentArea != EArea.Tutorial)
        {
            if (this is AetherSpringInteractable)
            {
                LevelGenerator.Instance.Map.AetherSpringInteractables.Add(this);
                LevelGenerator.Instance.PropGenerator.AetherSprings.Add(this.gameObject);
            }
            else if (this is MonsterShrineTrigger)
            {
                LevelGenerator.Instance.Map.MonsterShrine = this;
                LevelGenerator.Instance.PropGenerator.MonsterShrine.Add(this.gameObject);
            }
            else if (this is MerchantInteractable)
            {
                LevelGenerator.Instance.Map.MerchantInteractable = this;
                LevelGenerator.Instance.PropGenerator.Merchant = this.gameObject;
            }
            else if (this is ChestInteractible)
            {
                LevelGenerator.Instance.Map.ChestInteractables.Add(this);
                LevelGenerator.Instance.PropGenerator.LootDrops.Add(this as ChestInteractible);
            }
            else if (this is MonsterGroupTrigger)
            {
                LevelGenerator.Instance.Map.MonsterGroupInteractables.Add(this);
            }
            else if (this is DialogueInteractable)
            {
                var dialogueInteractable = this as DialogueInteractable;

                // Dialogue interactables of any other type are not registered anywhere.
                switch (dialogueInteractable.InteractableType)
                {
                    case InteractableType.MinorEvent:
                        LevelGenerator.Instance.Map.BasicInteractables.Add(dialogueInteractable);
                        break;
                    case InteractableType.SmallEvent:
                        LevelGenerator.Instance.Map.SmallEventInteractables.Add(dialogueInteractable);
                        break;
                    case InteractableType.NPC:
                        LevelGenerator.Instance.Map.DialogueInteractables.Add(dialogueInteractable);
                        break;
                    default:
                        break;
                }
            }
            else if (this is SecretRoomInteractable)
            {
                LevelGenerator.Instance.Map.SecretRoomInteractables.Add(this as SecretRoomInteractable);
                // Secret rooms and breakables force monster-mode interaction on, whatever the
                // inspector value was.
                AllowInteractionInMonsterMode = true;
            }
            else if (this is BreakableInteraction)
            {
                LevelGenerator.Instance.Map.BasicInteractables.Add(this);
                LevelGenerator.Instance.PropGenerator.GeneratedBreakableObjects.Add(this as BreakableInteraction);
                AllowInteractionInMonsterMode = true;
            }

            else
            {
                LevelGenerator.Instance.Map.BasicInteractables.Add(this);
            }
        }

        // Runs whether or not the object was registered above.
        if (WasUsedUp) RemoveAsCameraTarget();
    }

    #region Public Methods
    public void StartBaseInteraction()
    {
        // Because the function is virtual the derived class can override it, which we don't want to here
        // As a failsafe, if somewhere a interactable script forgets to call the StartInteraction, we multicast here
        // the OnStartInteraction 
        OnStartInteraction.Invoke();
        // An override of StartInteraction that skips the base call keeps the camera target active.
        StartInteraction();
    }

    protected virtual void StartInteraction()
    {
        RemoveAsCameraTarget();
    }

    public virtual void EndInteraction()
    {
        OnFinishInteraction.Invoke();
        // This object is passed as the key of the state layer to remove.
        GameStateManager.Instance.RemoveStateLayer(this);
    }

    public virtual bool CanBeInteracted()
    {
        // A z above 0 counts as raised. For example, z = 2 with the player on a height passes, but
        // z = 0 with the player on a height fails unless CanBeInteractedWithThroughHeights is set.
        return canBeInteracted && ((transform.position.z > 0) == PlayerMovementController.Instance.IsOnHeight || CanBeInteractedWithThroughHeights);
    }

    public Vector3 GetInteractablePosition()
    {
        return transform.position + InteractableCenterPoint;
    }

    public float GetInteractableDotProductAdditionvalue()
    {
        return WasUsedUp ? UsedInteractableTargetingPriorityIncrease : TargetingPriorityIncrease;
    }

    public virtual void SetInteractable(bool interactable)
    {
        canBeInteracted = interactable;
    }

    public virtual string InteractionText()
    {
        return Loca.TEXT("Interact");
    }

    /// <summary>
    /// Fires exactly one of the two events on every call, even if the focus state did not change.
    /// </summary>
    public virtual void SetFocused(bool isFocused)
    {
        IsFocused = isFocused;
        if (IsFocused)
        {
            OnFocusInteraction.Invoke();
        }
        else
        {
            OnDeFocusInteraction.Invoke();
        }
    }

    public void RemoveAsCameraTarget()
    {
        if (CameraTarget == null) { return; }

        // Stops the camera from following the target and then hides it. A null CameraTarget makes
        // this a no-op.
        CameraController.Instance.RemoveFollowTarget(CameraTarget.transform);
        CameraTarget.gameObject.SetActive(false);
    }
    #endregion

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        OnEnterInteractionZone(collision);
    }

    protected void OnTriggerExit2D(Collider2D collision)
    {
        OnExitInteractionZone(collision);
    }

    public virtual void OnEnterInteractionZone(Collider2D other)
    {
        // Ignores colliders not tagged Player. In monster mode, only objects with
        // AllowInteractionInMonsterMode react.
        if (other.tag != "Player" || (PlayerController.Instance.IsInMonsterMode && !AllowInteractionInMonsterMode)) { return; }

        PlayerIsInInteractionZone = true;

        // An auto-started interaction is never added to the player's list of available
        // interactables.
        if (StartAutomatically)
        {
            if (CanBeInteracted())
            {
                StartBaseInteraction();
            }
        }
        else if (ShowButton)
        {
            // An ExitInteractable is only offered when none is already offered and the player is
            // within its area.
            if (!(this is ExitInteractable) || (!PlayerInteractionController.Instance.InteractablesContainExitInteractable() && PlayerMovementController.Instance.IsPlayerInAreaOf(transform.position, true)))
            {
                PlayerInteractionController.Instance.AddAvailableInteractible(this);
            }
        }
    }

    public virtual void OnExitInteractionZone(Collider2D other)
    {
        // Unlike entry, this has no monster-mode check, so an offer made earlier is still
        // withdrawn.
        if (other.tag != "Player") { return; }

        PlayerIsInInteractionZone = false;

        if (ShowButton)
        {
            PlayerInteractionController.Instance.RemoveAvailableInteractable(this);
        }
    }

    /// <summary>
    /// Each subclass restores its own state from saved data and writes its state into GameData.
    /// </summary>
    public abstract void LoadInteraction(SerializableInteractable loadedData);
    public abstract void SaveInteraction(GameData data);
}
