/*
 * Shows one element's poise counter: the current amount, a damage or break animation as poise
 * drops, and a preview of a future value over a faded base sprite. Init sets the count and hides
 * the preview. GetHit lowers the count and, once it reaches zero, marks the ball broken so later
 * hits are ignored. PreviewPoise toggles between the preview overlay and the normal amount, and
 * decides whether the colour-blind text is shown.
 */
using UnityEngine;
using TMPro;

public class PoiseBallMonsterHUD : MonoBehaviour
{
    public Color PreviewColorBroken = new Color(0.7f, 0.2f, 0.1f);
    public Color PreviewFadeColor = new Color(1f, 1f, 1f, 0.25f);

    //-----------------------------------References------------------------------------------//
    [Header("References - Self")]
    public SpriteRenderer Sprite;
    public SpriteAnim Animator;
    public TextMeshPro Amount;
    public TextMeshPro PreviewAmount;
    public SpriteRenderer PreviewSprite;
    public SpriteRenderer PreviewEffectiveSprite;

    public TextMeshPro ColorBlindText;


    [Header("References - Assets")]
    public AnimationClip DamageAnimation;
    public AnimationClip BreakAnimation;
    public Sprite VisualDefault;
    public Sprite VisualBroken;

    //-----------------------------------Data------------------------------------------------//
    public int CurrentPoise { get; private set; }
    /// <summary>
    /// True while the break clip plays; callers skip preview and hit updates then.
    /// </summary>
    public bool IsBreaking => Animator.IsPlaying(BreakAnimation);
    /// <summary>
    /// Set once poise reaches zero; Init does not clear it.
    /// </summary>
    bool isBroken;

    //-----------------------------------Monobehaviour-------------------------------------//
    void Awake()
    {
        CurrentPoise = 0;
        isBroken = false;
    }

    public void GetHit(bool animate = true, int amount = 1)
    {
        // A zero amount and any hit after breaking are ignored.
        if (isBroken || amount == 0)
        {
            return;
        }

        // Min caps the loss at the current poise: a hit of 5 on 2 poise leaves 0, not -3.
        CurrentPoise -= System.Math.Min(amount, CurrentPoise);
        Animator.Play(CurrentPoise <= 0 ? BreakAnimation : DamageAnimation);

        if (CurrentPoise <= 0)
        {
            isBroken = true;
        }
        
        // The amount text is blanked once poise reaches zero.
        Amount.text = CurrentPoise > 0 ? CurrentPoise.ToString() : "";
    }

    public void Init(int currentPoise)
    {
        CurrentPoise = currentPoise;
        Amount.text = CurrentPoise.ToString();

        PreviewSprite.gameObject.SetActive(false);
        PreviewAmount.gameObject.SetActive(false);

        ColorBlindText.gameObject.SetActive(GameSettingsController.Instance.AccessibilityColorblindAether);
    }

    public void PreviewPoise(bool visible, int previewedPoise, bool  isActionEffective, bool isTargetSelection)
    {
        // The colour-blind text is hidden during target selection even when the setting is on.
        ColorBlindText.gameObject.SetActive(!isTargetSelection && GameSettingsController.Instance.AccessibilityColorblindAether);
        // The overlay is shown only when the preview is lower than the current poise; otherwise
        // the normal amount and the unfaded sprite return.
        if (visible && previewedPoise < CurrentPoise)
        {
            PreviewSprite.gameObject.SetActive(true);
            PreviewAmount.gameObject.SetActive(true);
            PreviewEffectiveSprite.gameObject.SetActive(isActionEffective);

            // A preview of zero uses the broken visual and the broken colour.
            PreviewSprite.sprite = previewedPoise == 0 ? VisualBroken : VisualDefault;
            PreviewAmount.text = previewedPoise.ToString();
            Amount.gameObject.SetActive(false);

            SpriteColor.SetColor(PreviewAmount.gameObject, previewedPoise == 0 ? PreviewColorBroken : Color.white, this);
            // Fades the base sprite so the preview stands out.
            SpriteColor.SetColor(Sprite.gameObject, PreviewFadeColor, this);
        }
        else
        {
            PreviewSprite.gameObject.SetActive(false);
            PreviewAmount.gameObject.SetActive(false);
            SpriteColor.RemoveColor(Sprite.gameObject, this);
            Amount.gameObject.SetActive(true);
        }
    }
}
