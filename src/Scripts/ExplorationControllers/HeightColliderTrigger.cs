/*
 * Forwards 2D trigger enter and exit events to the assigned HeightColliderSwitch as top or bottom
 * events, according to triggerPosition. Undefined forwards nothing.
 */
using UnityEngine;

public class HeightColliderTrigger : MonoBehaviour
{
    public HeightColliderSwitch SwitchTestScript;

    public enum TriggerPosition
    {
        Undefined,
        Top,
        Bottom
    }

    public TriggerPosition triggerPosition;

    /// <summary>
    /// Any collider entering counts; the event is not filtered by tag or layer here.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (triggerPosition == TriggerPosition.Top)
        {
            SwitchTestScript.EnteredColliderTop();
        }
        else if (triggerPosition == TriggerPosition.Bottom)
        {
            SwitchTestScript.EnteredColliderBottom();
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (triggerPosition == TriggerPosition.Top)
        {
            SwitchTestScript.ExitColliderTop();
        }
        else if (triggerPosition == TriggerPosition.Bottom)
        {
            SwitchTestScript.ExitColliderBottom();
        }
    }
}
