/*
 * Shows a TextMeshPro label with a sprite icon placed to its left or right, or left wherever it is
 * for Fixed. SetContent updates the label's mesh before placing the icon, so the position uses the
 * new text width. GetBounds joins the icon and label extents into one box for layout groups.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LabelWithIcon : MonoBehaviour
{
    public enum IconPositionOption
    {
        Left,
        Right,
        Fixed,
    }

    [Header("References - Self")]
    public TextMeshPro Label;
    public SpriteRenderer Icon;
    [Header("Settings")]
    public IconPositionOption IconPosition;
    public Vector3 IconOffset;

    public void SetContent(string text, Sprite icon)
    {
        Label.text = text;
        Icon.sprite = icon;
        // Forcing the mesh update here refreshes Label.bounds. Without it, the icon would be
        // placed from the old text's size.
        Label.ForceMeshUpdate();

        UpdateIconPosition();
    }

    private void UpdateIconPosition()
    {
        switch (IconPosition)
        {
            case IconPositionOption.Left:
                // The icon sits half the label's width plus one full icon width from the label
                // centre. With centre (0,0), extents.x 10 and icon width 4, this gives (-14,0)
                // before IconOffset is added.
                Vector3 offset = Label.bounds.center + Vector3.left
                                    * (Label.bounds.extents.x + Icon.bounds.size.x);
                offset += IconOffset;
                Icon.transform.localPosition = offset;
                break;

            case IconPositionOption.Right:
                offset = Label.bounds.center + Vector3.right
                                     * (Label.bounds.extents.x + Icon.bounds.size.x);
                offset += IconOffset;
                Icon.transform.localPosition = offset;
                break;
        }
    }

    public Bounds GetBounds()
    {
        // The label bounds are moved by the label's world position before being combined with the
        // icon's renderer bounds. The resulting box takes its z from this object and has zero
        // depth.
        float minX = Mathf.Min(Icon.bounds.min.x, Label.bounds.min.x + Label.transform.position.x);
        float minY = Mathf.Min(Icon.bounds.min.y, Label.bounds.min.y + Label.transform.position.y);
        float maxX = Mathf.Max(Icon.bounds.max.x, Label.bounds.max.x + Label.transform.position.x);
        float maxY = Mathf.Max(Icon.bounds.max.y, Label.bounds.max.y + Label.transform.position.y);

        Vector3 center = new Vector3(minX + (maxX - minX) / 2f, minY + (maxY - minY) / 2, transform.position.z);
        Vector3 size = new Vector3(maxX - minX, maxY - minY, 0f);

        return new Bounds(center, size);
    }
}
