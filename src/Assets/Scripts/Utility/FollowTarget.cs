/*
 * Keeps this object at the target's position plus Offset every frame. When the target is gone and
 * DestroyWithTarget is set, it destroys this object after DestructionDelay seconds. A Transform
 * that Unity has destroyed compares equal to null, and that is what starts the removal.
 */
using System.Collections;
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
    [Header("Settings")]
    public Vector3 Offset;
    public bool DestroyWithTarget;
    [DrawIf("DestroyWithTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float DestructionDelay;

    [Header("References")]
    public Transform Target;

    /// <summary>
    /// Set once the destruction coroutine starts, so later frames with a null target don't start
    /// another one; nothing resets it.
    /// </summary>
    private bool isScheduledForDestruction = false;

    void Update()
    {
        UpdatePosition();

        if (!isScheduledForDestruction)
        {
            UpdateDestruction();
        }
    }

    public void SetTarget(Transform newTarget)
    {
        Target = newTarget;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (Target == null)
        {
            return;
        }

        transform.position = Target.position + Offset;
    }

    private void UpdateDestruction()
    {
        if (Target != null || !DestroyWithTarget)
        {
            return;
        }

        isScheduledForDestruction = true;
        StartCoroutine(HandleDelayedDestruction());
    }

    private IEnumerator HandleDelayedDestruction()
    {
        yield return new WaitForSeconds(DestructionDelay);
        Destroy(gameObject);
    }
}
