/*
 * Shows one orb per enabled option of an action sub-menu and animates each orb through spawning,
 * highlighting, returning to idle, and then either applying or fizzling out. ThreeWishesVFX maps
 * each option's action ID to an orb prefab, spawns the orbs at the selected monster and forwards
 * sub-menu events to them. ThreeWishesOrbVFX runs one animation coroutine at a time. A request
 * made while one is running is queued on onAnimationCompleted and starts when that animation ends.
 * Apply and FizzleOut end by destroying the orb, and the controller drops its references as soon
 * as it requests either.
 */
using Game.EventSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ThreeWishesOrbVFX : MonoBehaviour
{
    public ParticleSystem[] SpawnParticles;
    public ParticleSystem[] OrbParticles;
    public ParticleSystem[] HighlightParticles;
    public ParticleSystem[] ApplyParticles;

    public PositionTweenData SpawnMovement;
    public PositionTweenData SetHighlightedMovement;
    public PositionTweenData ReturnToIdleMovement;
    public PositionTweenData ApplyMovement;

    /// <summary>
    /// Cleared only by the spawn, highlight and return routines. FizzleOut and Apply end with
    /// Destroy instead, so requests queued behind them never start.
    /// </summary>
    private Coroutine activeAnimation;
    /// <summary>
    /// Holds queued starts. If several requests are queued, all of them start together when the
    /// current animation completes, and activeAnimation keeps the last one.
    /// </summary>
    private UnityEvent onAnimationCompleted = new();

    public void Spawn()
    {
        if (activeAnimation != null)
        {
            onAnimationCompleted.AddListener(() => activeAnimation = StartCoroutine(SpawnRoutine()));
            return;
        }

        activeAnimation = StartCoroutine(SpawnRoutine());
    }

    private IEnumerator SpawnRoutine()
    {
        foreach (ParticleSystem particle in SpawnParticles)
        {
            particle.Play();
        }

        foreach (ParticleSystem particle in OrbParticles)
        {
            particle.Play();
        }

        PositionTween.StartTween(gameObject, SpawnMovement);
        // Waiting for the tween's own duration ends this routine as the movement finishes.
        yield return new WaitForSeconds(SpawnMovement.duration);
        
        activeAnimation = null;
        // Invoking before removing lets the queued starts run once; removing them afterwards stops
        // them from running again after the next animation.
        onAnimationCompleted.Invoke();
        onAnimationCompleted.RemoveAllListeners();
    }

    public void FizzleOut()
    {
        if (activeAnimation != null)
        {
            onAnimationCompleted.AddListener(() => activeAnimation = StartCoroutine(FizzleOutRoutine()));
            return;
        }

        activeAnimation = StartCoroutine(FizzleOutRoutine());
    }

    private IEnumerator FizzleOutRoutine()
    {
        foreach (ParticleSystem particle in OrbParticles)
        {
            particle.Stop();
        }

        // Stop only halts emission, so this wait lets live particles fade before the object is
        // destroyed.
        yield return new WaitForSeconds(3.0f);

        Destroy(gameObject);
    }

    public void SetHighlighted()
    {
        if (activeAnimation != null)
        {
            onAnimationCompleted.AddListener(() => activeAnimation = StartCoroutine(SetHighlightedRoutine()));
            return;
        }

        activeAnimation = StartCoroutine(SetHighlightedRoutine());
    }

    private IEnumerator SetHighlightedRoutine()
    {
        foreach (ParticleSystem particle in HighlightParticles)
        {
            particle.Play();
        }

        PositionTween.StartTween(gameObject, SetHighlightedMovement);
        yield return new WaitForSeconds(SetHighlightedMovement.duration);

        activeAnimation = null;
        onAnimationCompleted.Invoke();
        onAnimationCompleted.RemoveAllListeners();
    }

    public void ReturnToIdle()
    {
        if (activeAnimation != null)
        {
            onAnimationCompleted.AddListener(() => activeAnimation = StartCoroutine(ReturnToIdleRoutine()));
            return;
        }

        activeAnimation = StartCoroutine(ReturnToIdleRoutine());
    }

    private IEnumerator ReturnToIdleRoutine()
    {
        foreach (ParticleSystem particle in HighlightParticles)
        {
            particle.Stop();
        }

        PositionTween.StartTween(gameObject, ReturnToIdleMovement);
        yield return new WaitForSeconds(ReturnToIdleMovement.duration);

        activeAnimation = null;
        onAnimationCompleted.Invoke();
        onAnimationCompleted.RemoveAllListeners();
    }

    public void Apply()
    {
        if (activeAnimation != null)
        {
            onAnimationCompleted.AddListener(() => activeAnimation = StartCoroutine(ApplyRoutine()));
            return;
        }

        activeAnimation = StartCoroutine(ApplyRoutine());
    }

    private IEnumerator ApplyRoutine()
    {
        PositionTween.StartTween(gameObject, ApplyMovement);
        // The orb finishes its movement before its particles switch from orb and highlight to
        // apply.
        yield return new WaitForSeconds(ApplyMovement.duration);

        foreach (ParticleSystem particle in OrbParticles)
        {
            particle.Stop();
        }

        foreach (ParticleSystem particle in HighlightParticles)
        {
            particle.Stop();
        }

        foreach (ParticleSystem particle in ApplyParticles)
        {
            particle.Play();
        }

        yield return new WaitForSeconds(3.0f);

        Destroy(gameObject);
    }
}

public class ThreeWishesVFX : ActionSubselectionVFX
{
    public ThreeWishesOrbVFX ForceOrbPrefab;
    public ThreeWishesOrbVFX DodgeOrbPrefab;
    public ThreeWishesOrbVFX AetherOrbPrefab;

    /// <summary>
    /// Keyed by menu option and rebuilt each time the sub-menu opens; it is null until the first
    /// open.
    /// </summary>
    private Dictionary<MenuListItem, ThreeWishesOrbVFX> activeOrbs;
    private ThreeWishesOrbVFX selectedOrb;

    /// <summary>
    /// Compared with the Action ID of each option's SkillInstance to pick the orb prefab.
    /// </summary>
    public int ForceID = 1477;
    public int DodgeID = 1476;
    public int AetherID = 1475;

    public override void OnSubselectionCancelled()
    {
        // activeOrbs is still null if OnSubselectionOpened has not run.
        foreach (ThreeWishesOrbVFX orb in activeOrbs.Values)
        {
            orb.FizzleOut();
        }

        activeOrbs.Clear();
    }

    public override void OnSubselectionOpened(List<MenuListItem> options, Monster selectedMonster)
    {
        activeOrbs = new Dictionary<MenuListItem, ThreeWishesOrbVFX>();

        foreach (MenuListItem option in options)
        {
            // Disabled options get no orb, so later lookups for them find nothing.
            if (option.IsDisabled)
            {
                continue;
            }

            ThreeWishesOrbVFX prefab = null;
            // Displayable must be a SkillInstance, otherwise this cast throws.
            int actionID = ((SkillInstance)option.Displayable).Action.ID;

            if (actionID == ForceID)
            {
                prefab = ForceOrbPrefab;
            }
            else if (actionID == DodgeID)
            {
                prefab = DodgeOrbPrefab;
            }
            else if (actionID == AetherID)
            {
                prefab = AetherOrbPrefab;
            }

            // An ID that matches none of the three, or a matching prefab left unassigned, logs an
            // error and skips that option.
            if (prefab == null)
            {
                Debug.LogError($"No orb prefab found for action ID {actionID} in ThreeWishesVFX.");
                continue;
            }

            ThreeWishesOrbVFX spawned = Instantiate(prefab, selectedMonster.transform.position, Quaternion.identity);
            spawned.Spawn();
            activeOrbs[option] = spawned;
        }
    }

    public override void OnSubselectionTargetingCancelled()
    {
        // Requires an earlier OnSubselectionTargetingStarted that found an orb; otherwise
        // selectedOrb is null here.
        selectedOrb.ReturnToIdle();
        selectedOrb = null;
    }

    public override void OnSubselectionTargetingStarted(MenuListItem selectedItem)
    {
        // Unknown or disabled items leave orb null, and then selectedOrb keeps its previous value.
        activeOrbs.TryGetValue(selectedItem, out ThreeWishesOrbVFX orb);

        if (orb != null)
        {
            orb.SetHighlighted();
            selectedOrb = orb;
        }
    }

    public override void OnSubselectionTargetSelected()
    {
        // The applied orb is removed from the dictionary before the others fizzle, so it is not
        // told to fizzle as well.
        selectedOrb.Apply();

        if (activeOrbs.ContainsValue(selectedOrb))
        {
            // The dictionary is keyed by menu item, so the orb's key is found by searching the
            // values.
            activeOrbs.Remove(activeOrbs.Where(kvp => kvp.Value == selectedOrb).FirstOrDefault().Key);
        }

        foreach (ThreeWishesOrbVFX orb in activeOrbs.Values)
        {
            orb.FizzleOut();
        }

        // Only the references are dropped; each orb destroys itself when its own routine ends.
        activeOrbs.Clear();
    }
}
