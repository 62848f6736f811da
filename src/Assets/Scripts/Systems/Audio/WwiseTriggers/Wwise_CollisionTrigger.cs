/*
 * Forwards 2D trigger enter, stay and exit callbacks to inspector-wired UnityEvents, but only for
 * objects that IsActivator accepts by layer or by listed collider. Enter also writes a test log
 * line.
 */
using UnityEngine;
using UnityEngine.Events;

public class Wwise_CollisionTrigger : MonoBehaviour
{
    public UnityEvent onEnter;
    public UnityEvent onStay;
    public UnityEvent onExit;

    public Collider2D[] activators;
    public int[] activatorsByLayer;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (IsActivator(collision.gameObject))
        {
            onEnter.Invoke();
            TriggerTest();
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
        if (IsActivator(collision.gameObject))
        {
            onExit.Invoke();
        }
    }

    /// <summary>
    /// Layer entries are compared with GameObject.layer, which is a layer index rather than a mask;
    /// for example, 8 matches objects on layer 8. With both arrays empty, nothing activates.
    /// </summary>
    private bool IsActivator(GameObject other)
    {
        foreach (int i in activatorsByLayer)
        {
            if (i == other.layer)
                return true;
        }
        foreach (Collider2D i in activators)
        {
            if (i.gameObject == other)
                return true;
        }

        return false;
    }

    public void TriggerTest()
    {
        Debug.Log("WWISE COLLISION ENTER");
    }
}
