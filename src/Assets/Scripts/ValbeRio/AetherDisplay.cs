/*
 * Shows one element's aether count on the combat HUD as a number, a small or big icon, one of four
 * tiered borders and highlight clips. The count lives in currentAmount. SetAetherAmount, AddAether
 * and RemoveAether change it and then redraw everything through UpdateAetherDisplay and
 * UpdateIcon, while FixAetherDisplay only rewrites the two count texts. PreviewAether and
 * StopPreview swap which text objects are visible, and PurgeVisualCooldown is a timer that Update
 * counts down for callers that space out purge effects.
 */
using AK.Wwise;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AetherDisplay : MonoBehaviour {
    [Header("References - Self")]
    public SpriteRenderer ElementIconSmall;
    public SpriteRenderer ElementIconBig;
    public SpriteRenderer Border1;
    public SpriteRenderer Border2;
    public SpriteRenderer Border3;
    public SpriteRenderer Border4;
    public SpriteAnim Highlighter;
    public SpriteAnim Animator;
    public TextMeshPro CurrentAetherText;
    public TextMeshPro PreviewAetherText;
    public TextMeshPro CurrentAetherTextOnPreview;
    public TextMeshPro ColorBlindText;
    [Header("TextColors")]
    public Color NoAetherColor = new Color(137, 120, 140);
    public Color HasAetherColor = new Color(205, 169, 161);

    [Header("Elements Icon")]
    public Color ElementIconInactivteColor = new Color(200, 200, 200);


    /// <summary>
    /// Ascending thresholds on the count: below ForSmallToBig the small icon and Border1 show, then
    /// Border2 up to ForBigWithBorder, Border3 up to ForBigWithGoldenBorder, and Border4 from there
    /// on; the same tiers pick the receive and consume clips.
    /// </summary>
    [Header("AetherAmountNeeded")]
    public int ForSmallToBig = 2;
    public int ForBigWithBorder = 5;
    public int ForBigWithGoldenBorder = 8;

    [Header("Animations")]
    public AnimationClip AetherHUDFXBig;
    public AnimationClip AetherHUDFXSmall;
    public AnimationClip ElementReceiveAnimation1;
    public AnimationClip ElementReceiveAnimation2;
    public AnimationClip ElementReceiveAnimation3;
    public AnimationClip ElementReceiveAnimation4;
    public AnimationClip ElementConsumeAnimation1;
    public AnimationClip ElementConsumeAnimation2;
    public AnimationClip ElementConsumeAnimation3;
    public AnimationClip ElementConsumeAnimation4;

    [Header("PreviewSettings")]
    public Color PreviewTextColorPositive;
    public Color PreviewTextColorNegative;
    /// <summary>
    /// Seconds left, reduced each frame in Update and clamped at 0; AetherHUD sets it to 1 when a
    /// purge ball spawns.
    /// </summary>
    public float PurgeVisualCooldown { get; set; }
    private int currentAmount;
    private int currentEmblems;

    private void Awake()
    {
        // Starts in non-preview mode, with the plain count text on and both preview texts off.
        SetAetherTextState();
    }

    public void SetAetherAmount(int amount) {
        currentAmount = amount;
        UpdateAetherDisplay();
    }
    public void AddAether() {
        currentAmount++;
        UpdateAetherDisplay();
    }

    public void RemoveAether() {
        // There is no lower bound, so the count can go negative, and UpdateAetherDisplay then
        // treats it like zero.
        currentAmount--;
        UpdateAetherDisplay();
    }

    public void UpdateAetherDisplay() {//does not animate nothing but just updates the display
        ColorBlindText.gameObject.SetActive(GameSettingsController.Instance.AccessibilityColorblindAether);
        CurrentAetherText.text = currentAmount.ToString();
        CurrentAetherTextOnPreview.text = currentAmount.ToString();

        // Zero or less greys out the texts and the small-tier sprites, which are the ones
        // UpdateIcon leaves active at that count.
        if (currentAmount <= 0) {
            SpriteColor.SetColor(CurrentAetherText.gameObject, NoAetherColor, this);
            SpriteColor.SetColor(CurrentAetherTextOnPreview.gameObject, NoAetherColor, this);

            SpriteColor.SetColor(ElementIconSmall.gameObject, ElementIconInactivteColor, this);
            SpriteColor.SetColor(Border1.gameObject, ElementIconInactivteColor, this);
        } else {
            SpriteColor.SetColor(CurrentAetherText.gameObject, HasAetherColor, this);
            SpriteColor.SetColor(CurrentAetherTextOnPreview.gameObject, HasAetherColor, this);

            SpriteColor.SetColor(ElementIconSmall.gameObject, Color.white, this);
            SpriteColor.SetColor(Border1.gameObject, Color.white, this);
        }
        UpdateIcon();
    }

    private void UpdateIcon() {
        // Stopping first restarts the idle clip whenever the count changes, and at zero or less
        // the animator's sprite is cleared so no glow is left over.
        Animator.Stop();
        if (currentAmount > 0) {
            //load right animation because of small and big aether icon
            Animator.Play((currentAmount < ForSmallToBig) ? AetherHUDFXSmall : AetherHUDFXBig, 1);
        } else {
            Animator.gameObject.GetComponent<SpriteRenderer>().sprite = null;
        }

        // With the default thresholds 2, 5 and 8, a count of 1 shows the small icon with Border1,
        // 3 the big icon with Border2, 6 Border3, and 9 Border4; exactly one border is active as
        // long as the thresholds ascend.
        ElementIconSmall.gameObject.SetActive(currentAmount < ForSmallToBig);
        ElementIconBig.gameObject.SetActive(currentAmount >= ForSmallToBig);

        Border1.gameObject.SetActive(currentAmount < ForSmallToBig);
        Border2.gameObject.SetActive(currentAmount >= ForSmallToBig && currentAmount < ForBigWithBorder);
        Border3.gameObject.SetActive(currentAmount >= ForBigWithBorder && currentAmount < ForBigWithGoldenBorder);
        Border4.gameObject.SetActive(currentAmount >= ForBigWithGoldenBorder);
    }

    /// <summary>
    /// Colours, icons and borders stay as they were until the next UpdateAetherDisplay.
    /// </summary>
    public void FixAetherDisplay(int newAmount) {
        currentAmount = newAmount;
        CurrentAetherText.text = currentAmount.ToString();
        CurrentAetherTextOnPreview.text = currentAmount.ToString();

    }

    public void AnimateGeneration() { 

        AnimationClip clip = GetGenerationAnimation();

        Highlighter.Play(clip, 1);
    }

    /// <summary>
    /// Reads the count at call time, and AetherHUD increments first, so a receive animates the tier
    /// just reached.
    /// </summary>
    private AnimationClip GetGenerationAnimation()
    {
        if (currentAmount < ForSmallToBig)
            return ElementReceiveAnimation1;
        else if (currentAmount < ForBigWithBorder)
            return ElementReceiveAnimation2;
        else if (currentAmount < ForBigWithGoldenBorder)
            return ElementReceiveAnimation3;
        else
            return ElementReceiveAnimation4;
    }

    public void AnimateConsumption()
    {

        AnimationClip clip = GetConsumptionAnimation();

        Highlighter.Play(clip, 1);
    }

    /// <summary>
    /// Uses the same tiers as GetGenerationAnimation; AetherHUD plays this before decrementing, so
    /// the clip matches the tier being left.
    /// </summary>
    private AnimationClip GetConsumptionAnimation()
    {
        if (currentAmount < ForSmallToBig)
            return ElementConsumeAnimation1;
        else if (currentAmount < ForBigWithBorder)
            return ElementConsumeAnimation2;
        else if (currentAmount < ForBigWithGoldenBorder)
            return ElementConsumeAnimation3;
        else
            return ElementConsumeAnimation4;
    }

    /// <summary>
    /// value is the previewed total and delta its difference from the current count. Only a
    /// positive delta gets the positive colour, while zero and negative both get the negative one.
    /// This also activates the display's GameObject.
    /// </summary>
    public void PreviewAether(int value, int delta) {
        PreviewAetherText.text = value.ToString();
        PreviewAetherText.color = (delta > 0) ? PreviewTextColorPositive : PreviewTextColorNegative;
        SetAetherTextState(true);
        gameObject.SetActive(true);
    }
    public void StopPreview() {
        SetAetherTextState(false);
    }
    /// <summary>
    /// Preview mode hides the plain count and shows the previewed number together with the
    /// on-preview copy of the current count.
    /// </summary>
    private void SetAetherTextState(bool preview=false) {
        CurrentAetherText.gameObject.SetActive(!preview);
        PreviewAetherText.gameObject.SetActive(preview);
        CurrentAetherTextOnPreview.gameObject.SetActive(preview);
    }

    private void Update() {
        if (PurgeVisualCooldown > 0) {
            PurgeVisualCooldown = Mathf.Max(0, PurgeVisualCooldown-Time.deltaTime);
        }
    }
}
