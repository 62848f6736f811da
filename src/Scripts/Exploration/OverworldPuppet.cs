/*
 * Drives a sprite puppet that either loops one animation or walks between waypoints, playing walk
 * or idle clips for the direction it faces. Waypoints are offsets from this object's position,
 * while puppetTransform is the part that moves and flips, so the path stays anchored while the
 * puppet walks. Each frame, Move picks the next waypoint once the puppet is within range and steps
 * toward it. UpdateMovementDirection then maps the heading to one of five directions plus a
 * horizontal flip. Path mode walks the list once or back and forth, and circle mode loops from the
 * last waypoint to the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OverworldPuppet : MonoBehaviour
{
	/// <summary>
	/// Offsets from transform.position. Start reads the first entry, so the list needs at least
	/// one.
	/// </summary>
	public List<Vector3> MovementPositions = new List<Vector3>();
	/// <summary>
	/// World units per second, scaled by Time.deltaTime in Move.
	/// </summary>
	public float Speed = 5f;

	public PuppetMode AnimationMode;
	private enum Direction
	{
		None,
		Up,
		UpDiagonal,
		Right,
		DownDiagonal,
		Down
	}
	public enum PuppetMode
	{
		AnimationOnly,
		MovementPath,
		MovementCircle
	}
	/// <summary>
	/// Arrival radius: once the puppet is within this distance of the current waypoint, the next
	/// one is chosen.
	/// </summary>
	private float nextDestinationDistance = 10f;
	/// <summary>
	/// ToggleMovement flips this to pause walking. While paused, the puppet plays idle clips but
	/// keeps turning toward its target.
	/// </summary>
	private bool canMove = true;

	[SerializeField] private SpriteAnim animator;
	[SerializeField] private Transform puppetTransform;

	[Header("Animation Only")]
	public AnimationClip SingleAnimation;

	[Header("Movement")]
	public AnimationClip MoveUpAnimation;
	public AnimationClip MoveUpDiagonalAnimation;
	public AnimationClip MoveRightAnimation;
	public AnimationClip MoveDownDiagonalAnimation;
	public AnimationClip MoveDownAnimation;
	[Space]
	public AnimationClip IdleUpAnimation;
	public AnimationClip IdleUpDiagonalAnimation;
	public AnimationClip IdleRightAnimation;
	public AnimationClip IdleDownDiagonalAnimation;
	public AnimationClip IdleDownAnimation;

	/// <summary>
	/// Path mode only. When set, the puppet walks the list back and forth instead of stopping at
	/// the last waypoint.
	/// </summary>
	public bool MoveBackPath;
	private bool path_walkingBack = false;
	/// <summary>
	/// Set when a one-way path reaches its last waypoint. Path mode then stops; circle mode clears
	/// it and starts over.
	/// </summary>
	private bool path_isAtDestination = false;
	
	private Vector3 nextDestination;
	private Direction currentDirection;

	private void Start()
	{
		nextDestination = MovementPositions[0];
	}

	private void Update()
	{
		switch (AnimationMode)
		{
			case PuppetMode.AnimationOnly:
				PlayAnimation(SingleAnimation);
				break;
			case PuppetMode.MovementPath:
				Move();
				break;
			case PuppetMode.MovementCircle:
				Move();
				break;
			default:
				break;
		}
	}

	public void ToggleMovement()
	{
		canMove = !canMove;
	}

	/// <summary>
	/// Replaces the path with a single waypoint at the anchor and re-enables movement.
	/// </summary>
	public void Reset()
	{
		path_isAtDestination = false;
		canMove = true;
		MovementPositions.Clear();
		MovementPositions.Add(Vector3.zero);
	}

	private void Move()
	{
		// A finished one-way path stays frozen here. Any other mode clears the flag and resumes in
		// the outward direction.
		if (path_isAtDestination)
		{
			if (AnimationMode == PuppetMode.MovementPath)
			{
				return;
			}
			else
			{
				path_isAtDestination = false;
				path_walkingBack = false;
			}
		}

		// Waypoints are compared in world space by adding the anchor position.
		if (Vector3.Distance(puppetTransform.position, transform.position + nextDestination) < nextDestinationDistance)
		{
			if (AnimationMode == PuppetMode.MovementPath)
			{
				nextDestination = GetNextDestinationPath(nextDestination);
			}
			else if (AnimationMode == PuppetMode.MovementCircle)
			{
				nextDestination = GetNextDestionationCircle(nextDestination);
			}
		}

		// Direction and clip are updated even while movement is paused.
		UpdateMovementDirection();

		// The path may have just ended inside GetNextDestinationPath, so the step is skipped and
		// the puppet stops within the arrival radius of the last waypoint.
		if (path_isAtDestination)
		{
			return;
		}

		if (canMove == true)
		{
			// The normalised direction keeps the speed the same however far away the waypoint is.
			puppetTransform.position += Time.deltaTime * Speed * ((transform.position + nextDestination) - puppetTransform.position).normalized;
		}
	}

	/// <summary>
	/// Buckets the angle between up and the heading, from 0 to 180 degrees on either side: up to 20
	/// is Up, up to 72 UpDiagonal, up to 108 Right, up to 162 DownDiagonal, and beyond that Down.
	/// Diagonals fall back to Up or Down when no diagonal walk clip is set. Leftward headings reuse
	/// the right-facing clips with a negative X scale. Example: heading (-1, 1) is 45 degrees, so
	/// UpDiagonal, mirrored.
	/// </summary>
	private void UpdateMovementDirection()
	{
		Vector2 dir = (transform.position + nextDestination) - puppetTransform.position;

		float angle = Vector2.Angle(Vector2.up, dir);

		if (angle <= 20)
		{
			currentDirection = Direction.Up;
		}
		else if (angle <= 72)
		{
			if (MoveUpDiagonalAnimation != null)
			{
				currentDirection = Direction.UpDiagonal;
			}
			else
			{
				currentDirection = Direction.Up;
			}
		}
		else if (angle <= 108)
		{
			currentDirection = Direction.Right;
		}
		else if (angle <= 162)
		{
			if (MoveDownDiagonalAnimation != null)
			{
				currentDirection = Direction.DownDiagonal;
			}
			else
			{
				currentDirection = Direction.Down;
			}
		}
		else
		{
			currentDirection = Direction.Down;
		}

		float scaleX = Mathf.Abs(puppetTransform.localScale.x);

		if (dir.x < 0)
		{
			scaleX *= -1;
		}

		// Idle clips play when the puppet is paused or when a one-way path has ended.
		bool isMoving = !path_isAtDestination && canMove == true;

		UpdateAnimationClip(isMoving, currentDirection, scaleX);
	}

	private void UpdateAnimationClip(bool isMoving, Direction direction, float scaleX)
	{
		puppetTransform.localScale = new Vector3(scaleX, puppetTransform.localScale.y, puppetTransform.localScale.z);

		AnimationClip newClip = null;

		if (isMoving)
		{
			switch (direction)
			{
				case Direction.Up:
					newClip = MoveUpAnimation;
					break;
				case Direction.UpDiagonal:
					newClip = MoveUpDiagonalAnimation != null ? MoveUpDiagonalAnimation : MoveUpAnimation;
					break;
				case Direction.Right:
					newClip = MoveRightAnimation;
					break;
				case Direction.DownDiagonal:
					newClip = MoveDownDiagonalAnimation != null ? MoveDownDiagonalAnimation : MoveDownAnimation;
					break;
				case Direction.Down:
					newClip = MoveDownAnimation;
					break;
				default:
					break;
			}
		}
		else
		{
			switch (direction)
			{
				case Direction.Up:
					newClip = IdleUpAnimation;
					break;
				case Direction.UpDiagonal:
					newClip = IdleUpDiagonalAnimation != null ? IdleUpDiagonalAnimation : IdleUpAnimation;
					break;
				case Direction.Right:
					newClip = IdleRightAnimation;
					break;
				case Direction.DownDiagonal:
					newClip = IdleDownDiagonalAnimation != null ? IdleDownDiagonalAnimation : IdleDownAnimation;
					break;
				case Direction.Down:
					newClip = IdleDownAnimation;
					break;
				default:
					break;
			}
		}

		PlayAnimation(newClip);
	}

	/// <summary>
	/// The clip restarts only when it changes, so calling this every frame doesn't reset the
	/// animation.
	/// </summary>
	private void PlayAnimation(AnimationClip clip)
	{
		if (animator.Clip != clip)
		{
			animator.Play(clip, 1f);
		}
	}

	/// <summary>
	/// Circle mode: advances to the next waypoint, wrapping from the last to the first. IndexOf
	/// matches by value, so the first of any duplicate positions is used.
	/// </summary>
	private Vector3 GetNextDestionationCircle(Vector3 currentDestination)
	{
		int index = MovementPositions.IndexOf(currentDestination);

		if (index == MovementPositions.Count - 1)
		{
			return MovementPositions[0];
		}

		return MovementPositions[index + 1];
	}

	/// <summary>
	/// With MoveBackPath the index bounces between the ends, giving 0, 1, 2, 1, 0, 1 for three
	/// waypoints. Without it, the last waypoint is returned again and path_isAtDestination is set.
	/// </summary>
	private Vector3 GetNextDestinationPath(Vector3 currentDestination)
	{
		int index = MovementPositions.IndexOf(currentDestination);

		if (MoveBackPath)
		{
			if (path_walkingBack)
			{
				if (index == 0)
				{
					path_walkingBack = false;
					return MovementPositions[index + 1];
				}
				return MovementPositions[index - 1];
			}
			else
			{
				if (index == MovementPositions.Count - 1)
				{
					path_walkingBack = true;
					return MovementPositions[index - 1];
				}
				return MovementPositions[index + 1];
			}
		}
		else
		{
			if (index == MovementPositions.Count - 1)
			{
				path_isAtDestination = true;
			}
			else
			{
				return MovementPositions[index+1];
			}

			return currentDestination;
		}
	}

	/// <summary>
	/// Editor view of the path: a 16-unit cube for each waypoint and lines between consecutive
	/// ones. The segment that closes the circle isn't drawn.
	/// </summary>
	private void OnDrawGizmos()
	{
		for (int i = 0; i < MovementPositions.Count; i++)
		{
			Vector3 position = MovementPositions[i];

			Gizmos.DrawCube(transform.position + position, Vector3.one * 16f);

			if (i != 0)
			{
				Gizmos.DrawLine(transform.position + MovementPositions[i - 1], transform.position + MovementPositions[i]);
			}
		}
	}
}
