/*
 * Watches a number shown in a TextMeshPro, taken from TextObject or else from this object. It
 * fires NumberValueChanged tweens on EventTarget, or else on this object, when the parsed value
 * changes, or under OnlyGoingUp only when it rises.
 */
using TMPro;
using UnityEngine;

public class NumberValueChangedTrigger : MonoBehaviour
{
    public enum EChangeType
    {
        AnyChange,
        OnlyGoingUp
    }
    public EChangeType ChangeType;

    public GameObject EventTarget;
    public GameObject TextObject;

    private float currentValue;
    TextMeshPro text;

    private void Start()
    {
        text = TextObject == null ? GetComponent<TextMeshPro>() : TextObject.GetComponent<TextMeshPro>();
        if (text != null)
        {
            float.TryParse(text.text, out currentValue);
        }
    }

    void Update()
    {
        // Re-parses the text every frame. Text that fails to parse skips the comparison and keeps
        // the last value, so a change from 5 to blank and back to 5 fires nothing.
        if (text != null && float.TryParse(text.text, out float parsedValue))
        {
            if ((ChangeType == EChangeType.AnyChange && parsedValue != currentValue) ||
                (ChangeType == EChangeType.OnlyGoingUp && parsedValue > currentValue))
            {
                Utils.TriggerTweens(EventTarget != null ? EventTarget : gameObject, ETweenTrigger.NumberValueChanged, false, true);
            }
            currentValue = parsedValue;
        }
    }
}
