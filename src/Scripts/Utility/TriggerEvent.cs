/*
 * Raises UnityEvents when 2D colliders enter, stay in or leave this object's trigger. Only the
 * GameObjects listed in activators count, or any collider when that array is empty. An exit counts
 * only once the other object's pivot is outside the circle of an attached CircleCollider2D.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerEvent : MonoBehaviour
{
    public UnityEvent onEnter;
    public UnityEvent onStay;
    public UnityEvent onExit;
    public Collider2D[] activators;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (IsActivator(collision.gameObject))
        {
            onEnter.Invoke();
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (IsActivator(collision.gameObject))
        {
            onStay.Invoke();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (IsActivator(collision.gameObject) && IsValidExit(collision.gameObject))
        {
            onExit.Invoke();
        }
    }

    /// <summary>
    /// Compares GameObjects, so any collider on a listed activator's object matches; null entries
    /// are skipped.
    /// </summary>
    bool IsActivator(GameObject other)
    {
        if (activators.Length == 0)
        {
            return true;
        }

        foreach (var activator in activators)
        {
            if (activator != null && activator.gameObject == other)
            {
                return true;
            }
        }

        return false;
    }

    bool IsValidExit(GameObject other)
    {
        Vector2 triggerPosition = new Vector2(transform.position.x, transform.position.y);
        CircleCollider2D circleCollider = GetComponent<CircleCollider2D>();
        if (circleCollider == null)
        {
            return true;
        }

        float distance = Vector2.Distance(circleCollider.transform.TransformPoint(circleCollider.offset), new Vector2(other.transform.position.x, other.transform.position.y));

        // The world radius is the collider radius times the larger absolute lossy-scale axis:
        // radius 1 with scale (2, -3) gives 3.
        return distance > circleCollider.radius * Mathf.Max(Mathf.Abs(circleCollider.transform.lossyScale.x), Mathf.Abs(circleCollider.transform.lossyScale.y));
    }

    public void TriggerTest()
    {
        Debug.Log("Triggered");
    }
}
