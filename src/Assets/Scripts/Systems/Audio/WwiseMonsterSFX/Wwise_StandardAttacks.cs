using UnityEngine;

/// <summary>
/// Base for a monster's animation-event SFX: knows its monster and posts Wwise events on its own object.
/// </summary>
public class Wwise_StandardAttacks : MonoBehaviour
{
    protected Monster monster;

    protected virtual void Awake()
    {
        monster = GetComponentInParent<Monster>();
    }

    protected void PostWwiseEvent(AK.Wwise.Event wwiseEvent)
    {
        if (wwiseEvent != null)
        {
            if (wwiseEvent.IsValid())
                wwiseEvent.Post(gameObject);
        }
        else
            Debug.Log($"{gameObject} can not post {wwiseEvent}. It is probably not assigned");
    }
}
