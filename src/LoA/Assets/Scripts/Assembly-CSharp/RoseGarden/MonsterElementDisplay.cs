/*
 * Shows one element as a name plus three sprites chosen by element, and reports their combined
 * world-space area to a layout group through ILayoutElement. Listeners on OnLayoutChanged are
 * added and removed through the two listener methods, which ignore null callbacks.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class MonsterElementDisplay : MonoBehaviour, ILayoutElement
{
    public TextMeshPro Element;

    public SpriteRenderer ElementSprite;
    public SpriteRenderer ElementBackground;
    public SpriteRenderer ElementBackgroundBorder;
    public UnityEvent OnLayoutChanged;

    public Rect GetBounds()
    {
        Bounds elementSpriteBounds = ElementSprite.bounds;
        Bounds elementBackgroundBounds = ElementBackground.bounds;
        Bounds elementBackGroundBorderBounds = ElementBackgroundBorder.bounds;

        // The mesh is rebuilt first so textBounds matches the current text when it is measured.
        Element.ForceMeshUpdate();
        Bounds elementTextBounds = Element.textBounds;

        // textBounds is local to the text, so only the text's world position is added, with no
        // rotation or scale. Example: a sprite min x of -1 and text at x 0.5 with local min -2
        // give minX -1.5.
        float minX = Mathf.Min(elementSpriteBounds.min.x, elementBackGroundBorderBounds.min.x, elementBackgroundBounds.min.x, Element.transform.position.x + elementTextBounds.min.x);
        float minY = Mathf.Min(elementSpriteBounds.min.y, elementBackGroundBorderBounds.min.y, elementBackgroundBounds.min.y, Element.transform.position.y + elementTextBounds.min.y);

        float width = Mathf.Max(elementSpriteBounds.max.x, elementBackGroundBorderBounds.max.x, elementBackgroundBounds.max.x, Element.transform.position.x + elementTextBounds.max.x) - minX;
        float height = Mathf.Max(elementSpriteBounds.max.y, elementBackGroundBorderBounds.max.y, elementBackgroundBounds.max.y, Element.transform.position.y + elementTextBounds.max.y) - minY;

        return new Rect(minX, minY, width, height);
    }

    public void Init(EElement element)
    {
        Element.text = Loca.GetElementName(element);

        // The element's enum value indexes all three prefab arrays, so each array needs an entry
        // for every element used.
        ElementSprite.sprite = GameController.Instance.Prefabs.ElementBackgroundBig[(int)element];
        ElementBackground.sprite = GameController.Instance.Prefabs.ElementBorder3[(int)element];
        ElementBackgroundBorder.sprite = GameController.Instance.Prefabs.ElementDetails[(int)element];
    }

    public void AddLayoutListener(UnityAction callback)
    {
        if (callback == null)
            return;
        OnLayoutChanged.AddListener(callback);
    }

    public void RemoveLayoutListener(UnityAction callback)
    {
        if (callback == null)
            return;
        OnLayoutChanged.RemoveListener(callback);
    }
}
