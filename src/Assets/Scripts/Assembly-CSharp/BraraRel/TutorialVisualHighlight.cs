/*
 * Shows a masked highlight with a shaded background while a matching tutorial popup is open, then
 * fades it out when the popup moves on. Update polls the popup controller each frame through
 * ShouldDisplayHighlight and moves through three states: hidden, shown once Delay has passed, and
 * fading out for FadeoutDuration. Timing uses unscaled time, so it still advances when
 * Time.timeScale is zero. The static CurrentVisibleHighlights list is shared by every instance and
 * keeps two poise-reset highlights from showing at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class TutorialVisualHighlight : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances: an entry is added when a highlight starts showing and removed on
    /// fade-out, disable or destroy.
    /// </summary>
    public static List<TutorialVisualHighlight> CurrentVisibleHighlights = new List<TutorialVisualHighlight>();

    public ETutorial TutorialType;
    /// <summary>
    /// -1 shows the highlight on every page of the tutorial, and zero or more limits it to that
    /// CurrentTutorialIndex.
    /// </summary>
    public int LimitToIndex = -1;

    [FormerlySerializedAs("Root")]
    public GameObject MaskContainer;
    public GameObject BackgroundContainer;

    public List<SpriteRenderer> Borders;
    public GameObject HighlightMask;

    public Vector2 Dimensions = new Vector2(16.0f, 16.0f);
    public Vector2 ShadeLayerCutout = new Vector2(24.0f, 24.0f);
    public float ZOffset = -5.0f;
    public float Delay = 1.0f;
    public float FadeoutDuration = 0.3f;

    public GameObject LinkedParent;

    private bool isVisible;
    private bool isFadingOut;

    private float timeVisible;
    private float timeFadeout;

    public void Start()
    {
        MaskContainer.SetActive(false);
        BackgroundContainer.SetActive(false);


        foreach (SpriteRenderer border in Borders)
        {
            // Every border is sized to Dimensions and placed at the local origin, one unit forward
            // on z.
            border.size = Dimensions;
            border.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
        }
    }

    private void UpdateShadeLayer()
    {

        // Setting the world position first puts the shade at the world origin in x and y; the next
        // line keeps the resulting local x and y and replaces only z with ZOffset.
        BackgroundContainer.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
        BackgroundContainer.transform.localPosition = new Vector3(BackgroundContainer.transform.localPosition.x, BackgroundContainer.transform.localPosition.y, ZOffset);
        // The Vector2 converts to a Vector3 with z zero, so the default cutout gives a scale of
        // (24, 24, 0).
        HighlightMask.transform.localScale = ShadeLayerCutout;
    }

    public void Update()
    {
        if (UIController.Instance == null || TutorialPopupController.Instance == null)
        {
            return;
        }

        if (ShouldDisplayHighlight())
        {
            if (isVisible == false)
            {
                // First frame of showing: the delay clock restarts and the highlight registers in
                // the shared list, which other poise-reset highlights read.
                timeVisible = 0.0f;
                isVisible = true;
                CurrentVisibleHighlights.Add(this);

                if (TutorialType == ETutorial.CaptureTutorial)
                {
                    CombatMenu combatMenu = LinkedParent.GetComponent<CombatMenu>();
                    // Capture highlights follow the combat menu's capture action, offset by (0, 1,
                    // -5) from its local position.
                    transform.localPosition = combatMenu.GetCaptureAction().transform.localPosition + new Vector3(0.0f, 1.0f, -5.0f);
                }
            }

            timeVisible += Time.unscaledDeltaTime;
            // With Delay 1.0, the mask and shade appear on the first frame where the summed
            // unscaled time goes past one second.
            if (MaskContainer.activeSelf == false && timeVisible > Delay)
            {
                MaskContainer.SetActive(true);
                BackgroundContainer.SetActive(true);
                UpdateShadeLayer();
            }
        }
        else
        {
            if (isVisible == true)
            {
                // Runs once on leaving the visible state: the highlight stops counting as visible,
                // the looping border tweens are ended and the fade-out tweens are triggered.
                isFadingOut = true;
                isVisible = false;
                timeFadeout = 0.0f;
                RemoveFromCurrentVisible();
                foreach (SpriteRenderer border in Borders)
                {
                    ScaleTween scaleTween = border.GetComponent<ScaleTween>();

                    if (scaleTween != null)
                    {
                        scaleTween.CurrentTween.repeat = false;
                    }

                    ColorTween colorTween = border.GetComponent<ColorTween>();
                    if (colorTween != null)
                    {
                        colorTween.CurrentTween.repeat = false;
                    }
                }
                Utils.TriggerTweens(MaskContainer, ETweenTrigger.Fadeout);
                Utils.TriggerTweens(BackgroundContainer, ETweenTrigger.Fadeout);
            }
            else
            {
                if (isFadingOut == true)
                {
                    timeFadeout += Time.unscaledDeltaTime;
                    if (timeFadeout >= FadeoutDuration)
                    {
                        MaskContainer.SetActive(false);
                        BackgroundContainer.SetActive(false);
                    }
                }
            }
        }

    }

    void RemoveFromCurrentVisible()
    {
        
        if (CurrentVisibleHighlights.Contains(this))
        {
            CurrentVisibleHighlights.Remove(this);
        }
    }

    private void OnDestroy()
    {
        RemoveFromCurrentVisible();
    }

    private void OnDisable()
    {
        RemoveFromCurrentVisible();
    }

    private bool ShouldDisplayHighlight()
    {
        if (TutorialPopupController.Instance.IsOpen == false)
        {
            return false;
        }

        if (TutorialPopupController.Instance.CurrentTutorialType != TutorialType)
        {
            return false;
        }

        if (LimitToIndex >= 0 && TutorialPopupController.Instance.CurrentTutorialIndex != LimitToIndex)
        {
            return false;
        }
        if (TutorialType == ETutorial.PoiseResetTutorial)
        {
            // Poise-reset highlights need a LinkedParent with an EnemyMonsterHUD whose monster AI
            // is about to reset poise.
            if (LinkedParent.GetComponent<EnemyMonsterHUD>().Monster.AI.IsGoingToResetPoise == false)
            {
                return false;
            }

            // Any other poise-reset highlight already in the shared list blocks this one, so the
            // first to register keeps showing and the others wait; the check skips this instance
            // itself.
            foreach (TutorialVisualHighlight visibleHighlight in CurrentVisibleHighlights)
            {
                if (visibleHighlight != this)
                {
                    if (visibleHighlight.TutorialType == ETutorial.PoiseResetTutorial)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public void OnTutorialClosed()
    {
        // Hides the containers at once but leaves isVisible and the shared list unchanged.
        MaskContainer.SetActive(false);
        BackgroundContainer.SetActive(false);
    }
}
