/*
 * Draws one input prompt: a button sprite and, for keyboard, the key name. SetVisuals sizes the
 * sprite either to its native size or to a sliced box around the text. It then raises
 * OnLayoutChanged so listeners registered through AddLayoutListener can lay out again.
 * GetButtonText returns null for gamepads, which selects the sprite-only path.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class SingleButtonView : MonoBehaviour, ILayoutElement
{
    public SpriteRenderer Button;
    public TextMeshPro KeyName;
    public UnityEvent OnLayoutChanged;

    public void SetVisuals(string text, Sprite button)
    {
        Button.sprite = button;

        if(string.IsNullOrEmpty(text))
        {
            KeyName.gameObject.SetActive(false);
            // Simple draw mode with the sprite's rect size keeps the icon at its native size.
            Button.drawMode = SpriteDrawMode.Simple;
            Button.size = button.rect.size;
            Button.transform.localScale = Vector3.one;
        }
        else
        {
            KeyName.gameObject.SetActive(true);
            KeyName.text = text;
            // The label mesh is rebuilt first so that textBounds holds the new text's width.
            KeyName.ForceMeshUpdate();
            // The box is the text width plus 8 by a fixed height of 12; for example, a 20-wide
            // label gives a 28 by 12 box.
            Button.size = new(KeyName.textBounds.size.x + 8, 12);
            Button.drawMode = SpriteDrawMode.Sliced;
            Button.transform.localScale = Vector3.one;
        }

        OnLayoutChanged?.Invoke();
    }

    public Rect GetBounds()
    {
        return new Rect(Button.bounds.min, Button.bounds.size);
    }

    public static string GetButtonText(InputBinding binding)
    {
        if(InputTracker.Instance.RecentDevice is not EInputDeviceType.Keyboard)
        {
            return null;
        }

        return Loca.GetKeyName(binding);
    }

    public void AddLayoutListener(UnityAction callback)
    {
        // Null callbacks are ignored.
        if(callback is null)
        {
            return;
        }
        OnLayoutChanged.AddListener(callback);
    }

    public void RemoveLayoutListener(UnityAction callback)
    {
        if(callback is null)
        {
            // Null callbacks are ignored.
            return;
        }
        OnLayoutChanged.RemoveListener(callback);
    }
}
