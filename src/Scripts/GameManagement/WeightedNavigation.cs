/*
 * Steers an object by scoring a fixed ring of unit directions on each UpdateWeights call, then
 * reading the best one. A direction's interest is its highest dot product with the directions to
 * the pull spots. A wall zeroes any direction whose probe point ahead lands within radius of a
 * registered collider. Nearby bodies found by an overlap circle subtract weight from directions
 * that point at them. GetDirection returns the highest positive direction or zero, and
 * GetDirectionFollower blends that with its previous result. Initialize sets radius, layers and
 * colliders, which the weighting depends on.
 */
using System.Collections.Generic;
using UnityEngine;

// Context steering: every direction gets an interest weight towards the pull sources,
// directions that run into a wall collider or into another body are weighted down.
public class WeightedNavigation : MonoBehaviour
{
    [Header("Settings")]
    public int DirectionCount = 16;
    public float LookAheadDistance = 24f;
    public float NeighbourAvoidanceWeight = 0.5f;
    [Range(0f, 1f)]
    public float FollowerSmoothing = 0.5f;

    /// <summary>
    /// Body radius, used as the wall probe's tolerance and, added to LookAheadDistance, as the
    /// reach of both the probe and the neighbour search.
    /// </summary>
    private float radius;
    private LayerMask movementTargetLayers;
    private LayerMask movementTargetLayersOnHeights;
    private List<Collider2D> colliders = new List<Collider2D>();

    /// <summary>
    /// Both arrays always have DirectionCount entries; CreateDirections rebuilds them whenever that
    /// count changes.
    /// </summary>
    private Vector3[] directions;
    private float[] weights;
    private Vector3 followerDirection;

    private void Awake()
    {
        CreateDirections();
    }

    public void Initialize(float radius, LayerMask movementTargetLayers, LayerMask movementTargetLayersOnHeights, List<Collider2D> colliders)
    {
        this.radius = radius;
        this.movementTargetLayers = movementTargetLayers;
        this.movementTargetLayersOnHeights = movementTargetLayersOnHeights;
        UseColliders(colliders);
        CreateDirections();
    }

    public void UseColliders(List<Collider2D> colliders)
    {
        this.colliders = colliders != null ? colliders : new List<Collider2D>();
    }

    public void UpdateWeights(List<GameObject> pullSources, bool isOnHeight)
    {
        List<Vector3> positions = new List<Vector3>();
        List<GameObject> ignoredBodies = new List<GameObject>();
        foreach (GameObject source in pullSources)
        {
            if (source == null)
            {
                continue;
            }
            positions.Add(source.transform.position);
            ignoredBodies.Add(source);
        }
        UpdateWeights(positions, isOnHeight, ignoredBodies);
    }

    public void UpdateWeights(List<Vector3> pullSpots, bool isOnHeight)
    {
        UpdateWeights(pullSpots, isOnHeight, new List<GameObject>());
    }

    private void UpdateWeights(List<Vector3> pullSpots, bool isOnHeight, List<GameObject> ignoredBodies)
    {
        // Rebuilds the ring if DirectionCount was changed in the inspector since the last call.
        CreateDirections();
        Vector2 position = transform.position;

        // Interest: how well a direction leads to the nearest pull spot
        for (int i = 0; i < directions.Length; i++)
        {
            weights[i] = 0f;
        }
        foreach (Vector3 spot in pullSpots)
        {
            Vector2 toSpot = (Vector2)spot - position;
            // A spot at exactly this position has no direction and is skipped; with no usable
            // spots all weights stay 0.
            if (toSpot.sqrMagnitude <= 0f)
            {
                continue;
            }
            toSpot.Normalize();
            for (int i = 0; i < directions.Length; i++)
            {
                // Each direction keeps its best alignment over all spots. With 16 directions and
                // one spot straight up, up scores 1, its neighbours 22.5° away score about 0.92,
                // sideways ones 0, and backward ones negative.
                weights[i] = Mathf.Max(weights[i], Vector2.Dot(directions[i], toSpot));
            }
        }

        // Danger: walls in the way
        for (int i = 0; i < directions.Length; i++)
        {
            // Directions without interest skip the wall test, since they cannot win anyway.
            if (weights[i] <= 0f)
            {
                continue;
            }
            if (IsBlocked(position, directions[i]))
            {
                weights[i] = 0f;
            }
        }

        // Danger: other bodies on the same height level close by
        ContactFilter2D contactFilter = new ContactFilter2D();
        contactFilter.SetLayerMask(isOnHeight ? movementTargetLayersOnHeights : movementTargetLayers);
        List<Collider2D> neighbours = new List<Collider2D>();
        // Searches radius plus LookAheadDistance; for example, radius 4 with the default 24 gives
        // 28.
        Physics2D.OverlapCircle(position, radius + LookAheadDistance, contactFilter, neighbours);
        foreach (Collider2D neighbour in neighbours)
        {
            // Skips this object, its own children and any pull source, including colliders on the
            // source's children.
            if (neighbour == null || neighbour.gameObject == gameObject || neighbour.transform.IsChildOf(transform) || IsIgnored(neighbour, ignoredBodies))
            {
                continue;
            }
            Vector2 toNeighbour = (Vector2)neighbour.transform.position - position;
            if (toNeighbour.sqrMagnitude <= 0f)
            {
                continue;
            }
            toNeighbour.Normalize();
            for (int i = 0; i < directions.Length; i++)
            {
                float towards = Vector2.Dot(directions[i], toNeighbour);
                if (towards > 0f)
                {
                    // Only directions pointing towards a neighbour lose weight, scaled by
                    // alignment. At weight 0.5, the direction straight at a neighbour drops by
                    // 0.5, and several neighbours add up, possibly below zero.
                    weights[i] -= towards * NeighbourAvoidanceWeight;
                }
            }
        }
    }

    public Vector3 GetDirection()
    {
        if (weights == null)
        {
            return Vector3.zero;
        }

        int best = -1;
        for (int i = 0; i < weights.Length; i++)
        {
            // Only strictly positive weights qualify, and on a tie the lower index wins; if none
            // are positive the result is zero.
            if (weights[i] > 0f && (best < 0 || weights[i] > weights[best]))
            {
                best = i;
            }
        }
        return best < 0 ? Vector3.zero : directions[best];
    }

    public Vector3 GetDirectionFollower()
    {
        Vector3 direction = GetDirection();
        if (direction == Vector3.zero)
        {
            followerDirection = Vector3.zero;
            return followerDirection;
        }

        // Lerp keeps FollowerSmoothing of the previous direction. At 0.5 with a 90° turn, the
        // result points halfway between the two and is normalized back to unit length. The first
        // call after a zero result takes the new direction directly.
        followerDirection = followerDirection == Vector3.zero ? direction : Vector3.Lerp(direction, followerDirection, FollowerSmoothing).normalized;
        return followerDirection;
    }

    // Returns the angles (clockwise from up, in degrees) that lie 'angle' degrees to each side of the direction
    public int[] GetNeighbourVectors(Vector3 direction, int angle)
    {
        // Vector3.Angle only spans 0 to 180, so negative x mirrors it into a full clockwise angle.
        // Example: (-1,0) gives 90, becomes 270, and with angle 30 the result is {240, 300}.
        float directionAngle = Vector3.Angle(Vector3.up, direction);
        if (direction.x < 0)
        {
            directionAngle = 360 - directionAngle;
        }

        return new int[]
        {
            Mathf.RoundToInt(Mathf.Repeat(directionAngle - angle, 360f)),
            Mathf.RoundToInt(Mathf.Repeat(directionAngle + angle, 360f))
        };
    }

    private bool IsBlocked(Vector2 position, Vector2 direction)
    {
        // The probe sits radius plus LookAheadDistance ahead. The direction is blocked if any
        // usable collider's closest point is within radius of the probe.
        Vector2 probe = position + direction * (radius + LookAheadDistance);
        foreach (Collider2D collider in colliders)
        {
            if (collider == null || !collider.enabled || collider.shapeCount == 0)
            {
                continue;
            }
            if (Vector2.Distance(collider.ClosestPoint(probe), probe) <= radius)
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsIgnored(Collider2D collider, List<GameObject> ignoredBodies)
    {
        foreach (GameObject body in ignoredBodies)
        {
            if (collider.gameObject == body || collider.transform.IsChildOf(body.transform))
            {
                return true;
            }
        }
        return false;
    }

    private void CreateDirections()
    {
        // With an unchanged count the arrays are kept, so weights persist between calls.
        if (directions != null && directions.Length == DirectionCount)
        {
            return;
        }

        directions = new Vector3[DirectionCount];
        weights = new float[DirectionCount];
        for (int i = 0; i < DirectionCount; i++)
        {
            // Index i sits at i·360/DirectionCount degrees clockwise from up, with x as sin and y
            // as cos; with 16 directions, index 4 is (1,0).
            float angle = i * 2f * Mathf.PI / DirectionCount;
            directions[i] = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0f);
        }
    }
}
