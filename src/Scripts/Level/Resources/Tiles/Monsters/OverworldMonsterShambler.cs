/*
 * A wandering monster that can teleport along two paths. When it spots the player, it jumps ahead
 * of them along their movement direction, but only if that tile is accessible, ground, and not
 * visibly blocked. When it picks a new wander destination, it sometimes teleports there instead of
 * walking. A coroutine plays a direction-specific clip, then moves the transform. While
 * currentlyTeleporting is set, the base Update and animation updates are skipped. AssignMonster
 * must run first to cache the animator that holds the teleport clips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverworldMonsterShambler : OverworldMonster
{

    public float TeleportChanceWhenChoosingNewDestination = 0.3f; //0.3 = 30%
    public float TeleportDistanceToPlayerWhenSpotted = 80f;
    public float MinimumDurationBetweenTeleports = 0.5f;

    private MonsterAnimatorShambler monsterAnimatorShambler;
    /// <summary>
    /// Seconds since the last teleport started; it only grows while not teleporting, and it gates
    /// random teleports against MinimumDurationBetweenTeleports.
    /// </summary>
    private float currentDurationBetweenTeleports;
    private bool currentlyTeleporting;

	public void OnEnable()
	{
        currentDurationBetweenTeleports = 0;
        currentlyTeleporting = false;
	}

	public override void AssignMonster(GameObject monster, EMonsterShift shift, List<Collider2D> colliders, bool isPlacedOnHeight, MonsterEncounter encounter, MonsterGroup group)
	{
        monsterAnimatorShambler = monster.GetComponent<MonsterAnimatorShambler>();

		base.AssignMonster(monster, shift, colliders, isPlacedOnHeight, encounter, group);
	}

	protected override void Update()
	{
		if(currentlyTeleporting) 
            return;

        currentDurationBetweenTeleports += Time.deltaTime;

        base.Update();
	}

	public override void PlayerSpotted()
	{
		// Player at (10, 20) moving (1, 0) with distance 80 lands at (90, 20), keeping the
		// player's z.
		Vector3 landingPositionWorld = PlayerMovementController.Instance.transform.position 
            + new Vector3(PlayerMovementController.Instance.MovementDirection.x * TeleportDistanceToPlayerWhenSpotted, PlayerMovementController.Instance.MovementDirection.y * TeleportDistanceToPlayerWhenSpotted, 0);

        // This teleport ignores the chance and cooldown checks, and base.PlayerSpotted runs
        // whether or not it happens.
        if(CheckIfPositionIsViable(landingPositionWorld))
        {
            StartTeleport(landingPositionWorld);
        }

        base.PlayerSpotted();
	}

    private bool CheckIfPositionIsViable(Vector3 landingPositionWorld)
    {
        Vector3Int landingPosition = LevelGenerator.Instance.ScalePointToData(landingPositionWorld, true);
        PositionData landingData = LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(landingPosition);

        if(landingData.IsAccessible(false) && landingData.IsGround() && !landingData.IsVisiblyBlocked)
        {
            return true;
        }

        return false;
    }

	protected override Vector3 ChooseNewDestination()
    {
        Vector3 newPosition = base.ChooseNewDestination();
        // Offsets the destination by half a map scale on x and y; with a scale of 16 this adds (8,
        // 8, 0).
        newPosition += new Vector3(0.5f * LevelGenerator.Instance.Map.scale, 0.5f * LevelGenerator.Instance.Map.scale, 0f);

        // A monster placed on height gets z set to twice the scale, for example 32 when the scale
        // is 16.
        if(IsOnHeight)
            newPosition = new Vector3(newPosition.x, newPosition.y, (2*LevelGenerator.Instance.Map.scale));

        // A random teleport needs four things: no teleport already running, an active object for
        // StartCoroutine, a roll below the chance (0.3 is about 30%), and more than the minimum
        // seconds since the last teleport. The same point is returned either way.
        if (!currentlyTeleporting && gameObject.activeInHierarchy && UnityEngine.Random.Range(0f, 1f) < TeleportChanceWhenChoosingNewDestination && MinimumDurationBetweenTeleports < currentDurationBetweenTeleports)
        {
            StartTeleport(newPosition);
        }

        return newPosition;
    }

    private void StartTeleport(Vector3 destination)
    {
        SetIdle(false, true);

        // The flag is set before the coroutine starts so base movement and animation stop during
        // the clip, and the cooldown restarts.
        currentlyTeleporting = true;
        currentDurationBetweenTeleports = 0;

        StartCoroutine(Teleport(destination));
    }

	protected override void UpdateAnimation(bool isMoving)
	{
		if(currentlyTeleporting)
            return;

        base.UpdateAnimation(isMoving);
	}

	private IEnumerator Teleport(Vector3 destination)
    {
        AnimationClip teleportAnimation = GetTeleportClip(currentAnimationDirection);

        Animator.Play(teleportAnimation, 1.0f);
        
        yield return new WaitForSeconds(teleportAnimation.length);

        // The position jumps in one step after the clip finishes, and the flag clears only
        // afterwards, so Update resumes from the new spot.
        transform.position = destination;

        currentlyTeleporting = false;

        SetIdle(true, true);
    }

    private AnimationClip GetTeleportClip(EDirection direction)
    {
        AnimationClip animation = null;

        switch (direction)
        {
            case EDirection.Top:
                animation = monsterAnimatorShambler.TeleportTop;
                break;
            case EDirection.Horizontal:
                animation = monsterAnimatorShambler.TeleportHorizontal;
                break;
            case EDirection.Down:
                animation = monsterAnimatorShambler.TeleportDown;
                break;
            default:
                break;
        }

        return animation;
    }
}
