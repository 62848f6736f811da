/*
 * Chooses which nearby interactable the player is focused on, and drives the target-direction
 * arrow and the auto-dash marker. Other code registers candidates through AddAvailableInteractible
 * and RemoveAvailableInteractable. UpdateFocussedInteractable scores each candidate against the
 * player's last movement direction and falls back to the nearest one in range. It flips SetFocused
 * on the old and new choice and refreshes the button prompt. Each frame, while exploring or
 * dashing, focus is refreshed first, then the auto-dash marker, then the arrow, which reads
 * whether that marker is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class PlayerInteractionController : MonoBehaviour
{
    [Header("References - Self")]
    [FormerlySerializedAs("TargetingIndicator")]
    public GameObject TargetDirectionIndicator;
    public AutoDashTargetIndicator AutoDashTargetIndicator;

    public static PlayerInteractionController Instance { get; private set; }
    /// <summary>
    /// Keeps the first instance as the singleton; a later duplicate destroys its own GameObject and
    /// returns before it can replace Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private List<Interactable> interactables = new List<Interactable>();
    private Interactable focussedInteractable;
    public Interactable GetFocusedInteractable { get { return focussedInteractable; } }

    // Update is called once per frame
    void Update()
    {
        // Outside exploring or dashing nothing here runs, so focus and both indicators keep
        // whatever state they last had.
        if (GameStateManager.Instance.IsExploring || PlayerMovementController.Instance.IsDashing)
        {
            //look for interactables
            UpdateFocussedInteractable();
            UpdateAutoDashIndicator();
            // Must follow UpdateAutoDashIndicator, because the arrow's visibility depends on
            // whether the marker was just activated.
            UpdateTargetingIndicator();
        }
    }

    /// <summary>
    /// Duplicates are ignored, so registering the same interactable twice neither adds it again nor
    /// triggers another focus pass.
    /// </summary>
    public void AddAvailableInteractible(Interactable interactable)
    {
        if (!interactables.Contains(interactable))
        {
            interactables.Add(interactable);
            UpdateFocussedInteractable();
        }
    }
    public void RemoveAvailableInteractable(Interactable interactable)
    {
        if (interactables.Contains(interactable))
        {
            // Unfocuses before removal so a removed interactable is not left highlighted; the
            // re-pick below then picks from the remaining candidates.
            interactable.SetFocused(false);
            interactables.Remove(interactable);
            UpdateFocussedInteractable();
        }

    }

    /// <summary>
    /// Unfocuses every candidate and empties the list without choosing a new focus.
    /// </summary>
    public void ClearInteractables()
    {
        foreach (Interactable i in interactables)
        {
            i.SetFocused(false);
        }
        interactables.Clear();
    }

    public void StartInteraction()
    {
        // Refreshes focus first so the interaction goes to the best candidate at this moment, not
        // the one from the last frame.
        UpdateFocussedInteractable();
        if (focussedInteractable == null)
        {
            return;
        }
        focussedInteractable.StartBaseInteraction();
        // The prompt is refreshed afterwards because starting the interaction may change what is
        // available.
        UIController.Instance.PlayerButtonPrompt.UpdateInteractableAvailable();
    }


    private void UpdateFocussedInteractable()
    {
        //look for interactables
        Interactable selectedInteractable = null;
        Interactable oldSelectedInteractable = focussedInteractable;
        // Starting at 0 means the first pass only accepts a candidate whose alignment plus bonus
        // is above zero. For example, moving right (1,0), a target at offset (1,1) scores about
        // 0.707 and is taken, while one at (0,2) scores 0 and is not.
        float targetAlignment = 0f;
        Transform playerPosition = PlayerMovementController.Instance.transform;

        foreach (Interactable interactable in interactables)
        {
            if (interactable.CanBeInteracted())
            {
                Vector2 directionTowardInteractable = interactable.GetInteractablePosition() - playerPosition.position;
                // map this vector to pick out the closest one
                float dotProduct = Vector2.Dot(directionTowardInteractable.normalized, PlayerMovementController.Instance.LastMovedDirection.normalized);
                // A per-interactable bonus added to the dot product, letting some candidates win
                // even when the player is not facing them.
                float dotProductAddition = interactable.GetInteractableDotProductAdditionvalue();
                dotProduct += dotProductAddition;
                if (dotProduct > targetAlignment)
                {
                    selectedInteractable = interactable;
                    targetAlignment = dotProduct;
                }
            }
        }

        // if none were found, then select something really close
        if (selectedInteractable == null)
        {
            // The fallback pass picks the nearest candidate that is closer than its own
            // InteractionDistanceWhenNotLooking.
            float closestInteractable = float.MaxValue;

            foreach (Interactable interactable in interactables)
            {
                if (interactable.CanBeInteracted())
                {
                    Vector2 directionTowardInteractable = interactable.GetInteractablePosition() - playerPosition.position;
                    // map this vector to pick out the closest one
                    if (directionTowardInteractable.magnitude < closestInteractable && directionTowardInteractable.magnitude < interactable.InteractionDistanceWhenNotLooking)
                    {
                        closestInteractable = directionTowardInteractable.magnitude;
                        selectedInteractable = interactable;
                    }
                }
            }
        }

        // Set the new interactable as focussed if it has been switched
        if (selectedInteractable != oldSelectedInteractable)
        {
            if (focussedInteractable != null)
            {
                focussedInteractable.SetFocused(false);
            }
            focussedInteractable = selectedInteractable;
            if (focussedInteractable != null)
            {
                focussedInteractable.SetFocused(true);
            }

        }

        // Always update the UI (possible interactable could have disappeared)
        UIController.Instance.PlayerButtonPrompt.UpdateInteractableAvailable();
    }

    public bool IsInteractableInVicinity(bool includeGrapplingHooks)
    {
        // CanBeInteracted is checked again because the focused interactable may have become
        // unusable since focus was last updated.
        if (focussedInteractable != null)
        {
            //Don't count grappling hooks as a "vicinity interactable" since they would trigger a dash if you look its way
            if (includeGrapplingHooks || !(focussedInteractable is GrapplingHook))
            {
                if (focussedInteractable.CanBeInteracted())
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void UpdateTargetingIndicator()
    {
        // The arrow shows for a focused grappling hook or for an active auto-dash marker, and the
        // hook takes priority as the arrow's target.
        bool showTargetIndicator = focussedInteractable is GrapplingHook || AutoDashTargetIndicator.gameObject.activeInHierarchy;
        TargetDirectionIndicator.SetActive(showTargetIndicator);

        if (!showTargetIndicator)
        {
            return;
        }

        //calculate angle towards target
        Vector3 dirFromPlayerToTarget = ((focussedInteractable is GrapplingHook) ? focussedInteractable.transform.position : AutoDashTargetIndicator.transform.position) - transform.position;
        dirFromPlayerToTarget.z = 0;

        // calculate the angle in projected space, and add 90 degrees because of how the arrow sprite is oriented
        float angleTowardsTarget = Mathf.Atan2(dirFromPlayerToTarget.y, dirFromPlayerToTarget.x) * Mathf.Rad2Deg + 90;

        // Keeps the current x and y rotation and replaces only z.
        Vector3 eulerAngles = TargetDirectionIndicator.transform.rotation.eulerAngles;
        eulerAngles.z = angleTowardsTarget;
        TargetDirectionIndicator.transform.localRotation = Quaternion.Euler(eulerAngles);
    }

    private void UpdateAutoDashIndicator()
    {
        // The marker is hidden and its animation stopped both while dashing and whenever auto-dash
        // is not possible.
        if (!PlayerMovementController.Instance.CanAutoDash || PlayerMovementController.Instance.IsDashing)
        {
            AutoDashTargetIndicator.StopPlayingAnimation();
            AutoDashTargetIndicator.gameObject.SetActive(false);
            return;
        }
        AutoDashTargetIndicator.gameObject.SetActive(true);
        AutoDashTargetIndicator.StartPlayingAnimation(PlayerMovementController.Instance.PlayerAnimator.CurrentDirection, PlayerMovementController.Instance.LastMovedDirection.x < 0f);
        Vector3 position = PlayerMovementController.Instance.AutoDashEndPosition;
        // Depth is forced to a fixed value instead of using AutoDashEndPosition's z.
        position.z = 64f;
        AutoDashTargetIndicator.transform.position = position;
    }

    /// <summary>
    /// Only sets focus and starts the hook animation while exploring; a null argument does nothing.
    /// </summary>
    public void HookToGrapplingHook(GrapplingHook hookToHookTo = null)
    {
        if (hookToHookTo == null)
        {
            return;
        }
        // if we manually select a hook, we should always aim for that hook
        focussedInteractable = hookToHookTo;

        if (GameStateManager.Instance.IsExploring && focussedInteractable)
        {
            PlayerMovementController.Instance.StartGrapplingHookAnimation();
        }
    }

    /// <summary>
    /// Sets focus directly and refreshes the prompt without calling SetFocused on either
    /// interactable.
    /// </summary>
    public void FocusInteractable(Interactable interactable)
    {
        focussedInteractable = interactable;
        UIController.Instance.PlayerButtonPrompt.UpdateInteractableAvailable();
    }

    public bool InteractablesContainExitInteractable()
    {
        for (int i = 0; i < interactables.Count; i++)
        {
            if (interactables[i] is ExitInteractable)
            {
                return true;
            }
        }
        return false;
    }

}
