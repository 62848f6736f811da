/*
 * Combines color tints from several independent sources on a SpriteRenderer and a TextMeshPro text
 * on the same object. Each source keeps its own tint in a dictionary. Every change recomputes the
 * displayed color as the original color multiplied by all stored tints, so removing one source
 * restores the combined result of the others.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SpriteColor : MonoBehaviour
{
    /// <summary>
    /// Tint stored per source object; the tints multiply together into the final color.
    /// </summary>
    private Dictionary<Object, Color> colorOverrides = new Dictionary<Object, Color>();

    private SpriteRenderer sprite;
    private TextMeshPro text;

    public Color OriginalColor { get; set; }
    public Color CurrentColor { get; private set; }

    private bool initialized;

    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (!initialized)
        {
            initialized = true;
            sprite = GetComponent<SpriteRenderer>();
            text = GetComponent<TextMeshPro>();

            if(sprite != null)
            {
                OriginalColor = sprite.color;
            }
            // If both components are present, the text color becomes the original color, because
            // it is assigned last.
            if (text != null)
            {
                OriginalColor = text.color;
            }
        }
    }

    /// <summary>
    /// Example: original white with stored tints (1, 0.5, 0.5, 1) and (0.5, 1, 1, 1) yields (0.5,
    /// 0.5, 0.5, 1). A null source applies its color for this call only, without storing it.
    /// </summary>
    public void SetColor(Color color, Object source = null)
    {
        Initialize();

        if (source != null)
        {
            if (colorOverrides.ContainsKey(source))
            {
                colorOverrides[source] = color;
            }
            else
            {
                colorOverrides.Add(source, color);
            }
        }

        CurrentColor = OriginalColor;

        foreach (KeyValuePair<Object, Color> pair in colorOverrides)
        {
            CurrentColor *= pair.Value;
        }

        if (source == null)
        {
            CurrentColor *= color;
        }


        if (sprite != null)
        {
            sprite.color = CurrentColor;
        }
        if (text != null)
        {
            text.color = CurrentColor;
        }
    }

    public Color GetColorForSource(Object source)
    {
        if (colorOverrides.ContainsKey(source))
        {
            return colorOverrides[source];
        }
        else
        {
            return Color.white;
        }
    }

    /// <summary>
    /// Calling SetColor with white, which leaves the result unchanged when multiplied, recomputes
    /// the color from the remaining sources.
    /// </summary>
    public void RemoveColor(Object source)
    {
        colorOverrides.Remove(source);

        SetColor(Color.white);
    }

    public static void SetColor(GameObject gameObject, Color color, Object source = null)
    {
        SpriteColor spriteColor = gameObject.GetComponent<SpriteColor>();

        if (spriteColor == null)
        {
            spriteColor = gameObject.AddComponent<SpriteColor>();
        }

        spriteColor.SetColor(color, source);
    }

    public static void RemoveColor(GameObject gameObject, Object source)
    {
        SpriteColor spriteColor = gameObject.GetComponent<SpriteColor>();
        if (spriteColor == null)
        {
            return;
        }

        spriteColor.RemoveColor(source);
    }
}
