/*
 * Shows one monster type as a name and an icon, and reports their combined world-space area to a
 * layout group through ILayoutElement.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class MonsterTypeDisplay : MonoBehaviour, ILayoutElement
{
    public TextMeshPro Types;

    public SpriteRenderer TypeIcon;
    public UnityEvent OnLayoutChanged;

    public Rect GetBounds()
    {
        Bounds typeIconBounds = TypeIcon.bounds;

        Types.ForceMeshUpdate();
        Bounds typeTextBounds = Types.textBounds;

        // Text bounds are local, so the text's world position is added before taking the union
        // with the icon's world bounds.
        float minX = Mathf.Min(typeIconBounds.min.x, Types.transform.position.x + typeTextBounds.min.x);
        float minY = Mathf.Min(typeIconBounds.min.y, Types.transform.position.y + typeTextBounds.min.y);

        float widht = Mathf.Max(typeIconBounds.max.x, Types.transform.position.x + typeTextBounds.max.x) - minX;
        float height = Mathf.Max(typeIconBounds.max.y, Types.transform.position.y + typeTextBounds.max.y) - minY;

        return new Rect(minX, minY, widht, height);
    }

    public void Init(MonsterType type)
    {
        Types.text = type.GetName();
        if (type.TypeIcon != null)
        {
            TypeIcon.sprite = type.TypeIcon;
        }

        // A type without an icon keeps the previous sprite and hides the whole display, even if
        // its caller has just activated it.
        gameObject.SetActive(type.TypeIcon != null);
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
