/*
 * Shows one element's aether slot. FillAether marks the slot filled and plays colour,
 * overlay-colour and scale tweens on the aether sprite, and ClearAether hides the sprite. Show
 * fades in the background and the element label, showing the label only with the colourblind
 * setting on, and replays the show tween on the aether only when the slot is filled.
 */
using TMPro;
using UnityEngine;

public class LivingTomeAether : MonoBehaviour
{
    public SpriteRenderer Aether;
    public SpriteRenderer Background;
    public ColorTweenData ShowBackgroundTween;
    public ColorTweenData ShowTween;
    public ColorTweenData FillTween;
    public ColorTweenData FillTweenOverlayColor;
    public ScaleTweenData FillScaleTween;
    
    public TextMeshPro ColorBlindText;

    public EElement Element;
    public bool IsFilled { get; set; }

    void Awake()
    {
        // The aether stays hidden until FillAether.
        Aether.gameObject.SetActive(false);
    }

    public void FillAether()
    {
        IsFilled = true;
        Aether.gameObject.SetActive(true);
        FillTween.UpdateStartColor = true;
        FillTweenOverlayColor.UpdateStartColor = true;
        ColorTween.StartTween(Aether.gameObject, FillTween, false);
        ColorTween.StartTween(Aether.gameObject, FillTweenOverlayColor, false, isOverlayColor: true);
        ScaleTween.StartTween(Aether.gameObject, FillScaleTween);
    }

    public void ClearAether()
    {
        IsFilled = false;
        Aether.gameObject.SetActive(false);
    }

    public void Show()
    {
        ColorTween.StartTween(Background.gameObject, ShowBackgroundTween, false);
        // The label reuses the background's tween, so both fade in together.
        ColorTween.StartTween(ColorBlindText.gameObject, ShowBackgroundTween, false);
        ColorBlindText.gameObject.SetActive(GameSettingsController.Instance.AccessibilityColorblindAether);
        ColorBlindText.text = ColorCodes.ElementString(Element);
        if (IsFilled)
        {
            ColorTween.StartTween(Aether.gameObject, ShowTween, false);
        }
    }
}
