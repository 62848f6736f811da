/*
 * Shows one element in a target preview. The icon and name always come from the element, while the
 * connecting line appears only when the element is marked effective. In that case its sprite is
 * picked from the row's orientation and the hover-start tweens are triggered. Disabling the object
 * ends any running tweens on the icon and the text.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TargetPreviewElement : MonoBehaviour
{
    public SpriteRenderer Icon;
    public SpriteRenderer ElementLine;
    public TextMeshPro Text;
    /// <summary>
    /// Indexed by orientation in SetElement, so it needs at least three sprites.
    /// </summary>
    public List<Sprite> ElementLineSprites;

    public Vector3 Position;

    private void OnDisable()
    {
        Icon.gameObject.EndTween();
        Text.gameObject.EndTween();
    }

    public enum EOrientation
    {
        Top, Center, Bottom
    }

    public void SetElement(EElement element, EOrientation orientation, bool useCenterElementLine, bool isEffective)
    {
        Icon.sprite = Prefabs.Instance.ElementIcons[(int)element];
        Text.text = element.GetElementName();
        ElementLine.gameObject.SetActive(isEffective);

        if (isEffective)
        {
            gameObject.TriggerTweens(ETweenTrigger.OnHoverStart, false, true);
            switch (orientation)
            {
                case EOrientation.Top:
                    // Index 1 is used for Center and whenever useCenterElementLine is set;
                    // otherwise Top takes index 0 and Bottom (the default branch) takes index 2.
                    ElementLine.sprite = useCenterElementLine ? ElementLineSprites[1] : ElementLineSprites[0];
                    break;
                case EOrientation.Center:
                    ElementLine.sprite = ElementLineSprites[1];
                    break;
                default:
                    ElementLine.sprite = useCenterElementLine ? ElementLineSprites[1] : ElementLineSprites[2];
                    break;
            }
        }
    }
}
