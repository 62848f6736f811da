/*
 * Draws a monster's health and shield as sliced-sprite bars in a small and a big variant, with
 * damage-preview overlays, a red trailing bar, HP text, buffs and poise. Init stores the monster,
 * makes Deities always use the big bar and draws once; for summons it returns right after storing
 * the monster. PreviewAction works out the predicted damage and healing from the stats' preview
 * values, switches to the big bar when selected and redraws, and ClearPreview zeroes those values.
 * UpdateBars is the one drawing routine every path ends in, and it reads the preview fields those
 * methods set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EnemyMonsterHealthBar : UIDisableBaseClass
{
    [Header("Settings")]
    public Vector3 Offset = new Vector3(0, -5, 0);
    /// <summary>
    /// Full-bar widths passed to SetFillForSlicedSprite, also used to place the big bar's marker
    /// lines at x = width × fraction.
    /// </summary>
    public int MaxWidthHealth = 45;
    public int MaxWidthShield = 48;
    public int MaxWidthBigHealth = 67;
    public int MaxWidthBigShield = 72;
    // If true, always use the big health bar. Used for Deities, whose HP are relevant even outside of combat.
    public bool AlwaysUseBigHealthBar { get; private set; }

    [Header("References - Self")]
    public TextMeshPro HPText;
    public BuffContainer BuffView;
    public PoiseViewMonsterHUD PoiseView;
    public GameObject HealthBarRoot;
    public CombatTargetPreview TargetPreview;
    [Header("References - Small Healthbar")]
    public GameObject SmallHealthBarRoot;
    public SpriteRenderer Shield;
    public SpriteRenderer ShieldBackground;
    public SpriteRenderer ShieldDamagePreview;
    public SpriteRenderer Health;
    public SpriteRenderer HealthDamagePreview;
    public SpriteRenderer RedHealth;
    [Header("References - Small Healthbar")]
    public GameObject BigHealthBarRoot;
    public SpriteRenderer BigShield;
    public SpriteRenderer BigShieldBackground;
    public SpriteRenderer BigShieldDamagePreview;
    public SpriteRenderer BigHealth;
    public SpriteRenderer BigHealthDamagePreview;
    [Space]
    public SpriteRenderer BigHealthLine;
    public SpriteRenderer BigHealthDamagePreviewLine;
    public SpriteRenderer BigBarrierLineTop;
    public SpriteRenderer BigBarrierLineBottom;
    public SpriteRenderer BigBarrierDamagePreviewLineTop;
    public SpriteRenderer BigBarrierDamagePreviewLineBottom;
    public Color DeathStartColor;
    public Color DeathEndColor;

    private List<SpriteRenderer> bars = new List<SpriteRenderer>();

    public Monster Monster { get; private set; }
    private bool isSelected;
    public bool IsSelected
    {
        // Reads true for Deities even after ClearPreview sets the stored flag to false, so they
        // keep the big bar.
        get => isSelected || AlwaysUseBigHealthBar;
        set => isSelected = value;
    }

    /// <summary>
    /// Whole-point gaps between current and preview stats. The damage fields are positive when the
    /// preview is lower, and the heal fields when it is higher.
    /// </summary>
    private int previewHealthDamageInt;
    private int previewShieldDamageInt;
    private int previewMaxHealthIncreaseDamageInt;
    /// <summary>
    /// Fractions of max health or max shield that the preview removes, subtracted from the filled
    /// bars in UpdateBars.
    /// </summary>
    private float previewHealthDamage;
    private float previewCritDamage;
    private float previewCritChance;
    private float previewShieldDamage;
    /// <summary>
    /// Health fraction captured when a preview starts and drawn on the small red bar.
    /// </summary>
    private float redHealthPercent;
    /// <summary>
    /// Health fraction from the last draw; a lower value on the next draw restarts the red fade.
    /// </summary>
    private float previousHealthPercent;
    /// <summary>
    /// Predicted health damage in points, checked against health plus shield to choose the lethal
    /// colours.
    /// </summary>
    private float incomingDamage;
    private int previewHealInt;
    private int previewShieldInt;
    private int previewMaxHealthIncreaseInt;
    /// <summary>
    /// The preview tween colours from the scene, restored whenever the preview is not lethal.
    /// </summary>
    private Color startColor;
    private Color endColor;

    private void Awake()
    {
        HealthDamagePreview.gameObject.SetActive(false);
        // These are captured before any UpdateBars call, because UpdateBars overwrites the tween
        // colours with the death colours on lethal previews.
        startColor = HealthDamagePreview.GetComponent<ColorTween>().TweenData.startColor;
        endColor = HealthDamagePreview.GetComponent<ColorTween>().TweenData.endColor;
        TargetPreview.gameObject.SetActive(false);
    }

    public void Init(Monster monster)
    {
        Monster = monster;
        TargetPreview.Monster = monster;
        if (Monster.IsSummon)
        {
            return;
        }

        AlwaysUseBigHealthBar = monster.MonsterKind == EMonsterKind.Deity;
        HealthBarRoot.SetActive(false);
        BigHealthBarRoot.SetActive(false);
        IsSelected = false;
        previousHealthPercent = 0.0f;
        redHealthPercent = 0.0f;
        RedHealth.GetComponent<ColorTween>().enabled = false;
        // Alpha 0 starts the red bar invisible until its tween runs.
        RedHealth.color = new Color(209, 80, 255, 0);
        UpdatePosition();
        UpdateBars();
        BuffView?.Init(Monster);
        PoiseView?.Init(monster);
    }

    public void PreviewAction(bool isSelected, bool isTargetSelection)
    {
        HealthDamagePreview.gameObject.SetActive(true);
        IsSelected = isSelected;
        // Example: CurrentHealth 40 and PreviewHealth 25 give a health damage of 15 and a heal of
        // 0. In each damage and heal pair, at most one value is above zero.
        previewHealthDamageInt = (int)Mathf.Max(0, Monster.Stats.CurrentHealth - Monster.Stats.PreviewHealth.Value);
        previewShieldDamageInt = (int)Mathf.Max(0, Monster.Stats.Shield.Value - Monster.Stats.PreviewShield.Value);
        previewMaxHealthIncreaseDamageInt = Mathf.Max(0, Monster.Stats.MaxHealthIncrease - Monster.Stats.PreviewMaxHealhIncrease);
        previewHealInt = (int)Mathf.Max(0, Monster.Stats.PreviewHealth.Value - Monster.Stats.CurrentHealth);
        previewShieldInt = (int)Mathf.Max(0, Monster.Stats.PreviewShield.Value - Monster.Stats.Shield.Value);
        previewMaxHealthIncreaseInt = Mathf.Max(0, Monster.Stats.PreviewMaxHealhIncrease - Monster.Stats.MaxHealthIncrease);
        // Continuing the example with MaxHealth 60: 15 / 60 = 0.25 of the bar is shown as
        // predicted loss.
        previewHealthDamage = Math.Max(previewHealthDamageInt / (float)Monster.MaxHealth, 0);
        previewShieldDamage = Math.Max(previewShieldDamageInt / (float)Monster.Stats.MaxShield, 0);
        redHealthPercent = Monster.CurrentHealth / (float)Monster.MaxHealth;
        incomingDamage = previewHealthDamageInt;
        // The visible bar type must follow IsSelected before redrawing, so the bar UpdateBars
        // fills is the one on screen.
        UpdateBarType();
        UpdateBars();
        // Summons skip the target preview and the poise preview.
        if (!Monster.IsSummon)
        {
            if (isTargetSelection)
            {
                TargetPreview.PreviewAction(isSelected);
            }
            PoiseView.UpdatePreview(true, isSelected, isTargetSelection);
        }
    }
    private void UpdateBarType()
    {
        SmallHealthBarRoot.gameObject.SetActive(!IsSelected);
        BigHealthBarRoot.gameObject.SetActive(IsSelected);
        PoiseView.UpdatePoiseDisplay(IsSelected);
    }

    public void ClearPreview()
    {
        IsSelected = false;
        previewHealthDamageInt = 0;
        previewShieldDamageInt = 0;
        previewHealthDamage = 0;
        previewCritDamage = 0;
        previewCritChance = 0;
        previewShieldDamage = 0;
        previewHealInt = 0;
        previewShieldInt = 0;

        UpdateBarType();
        UpdateBars();
        if (!Monster.IsSummon)
        {
            PoiseView.UpdatePreview(false, false, false);
        }
        // Also clears the interrupt markers on the monster's HUD, so ending a preview from the
        // health bar resets both.
        Monster.EnemyMonsterHUD.ClearPreviewActionInterrupt();
        TargetPreview.Close();
    }

    public void UpdateHealthBar()
    {
        if (Monster == null)
        {
            return;
        }
        if (Monster.IsSummon)
        {
            return;
        }

        // Poise display is refreshed only while the health bar root is active; UpdateBarType below
        // refreshes it again regardless.
        if (HealthBarRoot.activeSelf)
        {
            PoiseView.UpdatePoiseDisplay(IsSelected);
        }
        UpdateBarType();
        UpdateBars();
        BuffView.UpdatePositions();
    }

    /// <summary>
    /// Continuing the example (40/60 health, 0.25 predicted damage): percent is 0.667 and the main
    /// health bar is filled to 0.417. The damage-preview bar behind it is filled to 0.667, so the
    /// gap shows the predicted loss. On the big bar, BigHealthLine sits at x = (int)(67 × 0.417) =
    /// 27 and the damage-preview line at (int)(67 × 0.667) = 44.
    /// </summary>
    private void UpdateBars()
    {
        float percent = Monster.CurrentHealth / (float)Monster.MaxHealth;
        float shieldPercent = Monster.Stats.ShieldPercent;
        //Set Current Health Bar
        Utils.SetFillForSlicedSprite(IsSelected ? BigHealth : Health, IsSelected ? MaxWidthBigHealth : MaxWidthHealth, Mathf.Max(percent - previewHealthDamage, 0), true);
        // The shield backgrounds of both sizes are toggled together, whichever bar is visible.
        ShieldBackground.gameObject.SetActive(shieldPercent > 0f);
        BigShieldBackground.gameObject.SetActive(shieldPercent > 0f);
        Utils.SetFillForSlicedSprite(IsSelected ? BigShield : Shield, IsSelected ? MaxWidthBigShield : MaxWidthShield, Mathf.Max(shieldPercent - previewShieldDamage, 0), true);
        Utils.SetFillForSlicedSprite(IsSelected ? BigHealthDamagePreview : HealthDamagePreview, IsSelected ? MaxWidthBigHealth : MaxWidthHealth, percent, true);
        Utils.SetFillForSlicedSprite(IsSelected ? BigShieldDamagePreview : ShieldDamagePreview, IsSelected ? MaxWidthBigShield : MaxWidthShield, shieldPercent, true);
        // The red trailing bar uses only the small-bar width.
        Utils.SetFillForSlicedSprite(RedHealth, MaxWidthHealth, redHealthPercent, true);
        BigHealthLine.gameObject.SetActive(previewHealthDamage > 0);
        BigHealthLine.gameObject.transform.localPosition = new Vector3((int)(MaxWidthBigHealth * Mathf.Max(percent - previewHealthDamage, 0)), BigHealthLine.gameObject.transform.localPosition.y, BigHealthLine.gameObject.transform.localPosition.z);
        BigHealthDamagePreviewLine.gameObject.SetActive(previewHealthDamage > 0);
        BigHealthDamagePreviewLine.gameObject.transform.localPosition = new Vector3((int)(MaxWidthBigHealth * percent), BigHealthDamagePreviewLine.gameObject.transform.localPosition.y, BigHealthDamagePreviewLine.gameObject.transform.localPosition.z);

        BigBarrierLineTop.gameObject.SetActive(shieldPercent > 0f);
        BigBarrierLineTop.gameObject.transform.localPosition = new Vector3((int)(MaxWidthBigShield * Mathf.Max(shieldPercent - previewShieldDamage, 0)), BigBarrierLineTop.gameObject.transform.localPosition.y, BigBarrierLineTop.gameObject.transform.localPosition.z);
        BigBarrierLineBottom.gameObject.SetActive(shieldPercent > 0f);
        BigBarrierLineBottom.gameObject.transform.localPosition = new Vector3((int)(MaxWidthBigShield * Mathf.Max(shieldPercent - previewShieldDamage, 0)), BigBarrierLineBottom.gameObject.transform.localPosition.y, BigBarrierLineBottom.gameObject.transform.localPosition.z);
        BigBarrierDamagePreviewLineTop.gameObject.SetActive(previewShieldDamage > 0);
        BigBarrierDamagePreviewLineTop.gameObject.transform.localPosition = new Vector3((int)(MaxWidthBigShield * shieldPercent), BigBarrierDamagePreviewLineTop.gameObject.transform.localPosition.y, BigBarrierDamagePreviewLineTop.gameObject.transform.localPosition.z);
        BigBarrierDamagePreviewLineBottom.gameObject.SetActive(previewShieldDamage > 0);
        BigBarrierDamagePreviewLineBottom.gameObject.transform.localPosition = new Vector3((int)(MaxWidthBigShield * shieldPercent), BigBarrierDamagePreviewLineBottom.gameObject.transform.localPosition.y, BigBarrierDamagePreviewLineBottom.gameObject.transform.localPosition.z);
        
        // Deltas are negated so the text shows losses; heals are not passed here.
        HPText.text = ColorCodes.GetHealthText(Monster.CurrentHealth, Monster.MaxHealth, Monster.Shield, -previewHealthDamageInt, -previewShieldDamageInt, -previewMaxHealthIncreaseDamageInt);

        // Lethal when predicted health damage covers health plus shield. In the example, 15 is
        // less than 40 plus 0 shield, so the normal colours are kept.
        if (incomingDamage >= Monster.CurrentHealth + Monster.Shield)
        {
            HealthDamagePreview.GetComponent<ColorTween>().TweenData.startColor = DeathStartColor;
            HealthDamagePreview.GetComponent<ColorTween>().TweenData.endColor = DeathEndColor;
            BigHealthDamagePreview.GetComponent<ColorTween>().TweenData.startColor = DeathStartColor;
            BigHealthDamagePreview.GetComponent<ColorTween>().TweenData.endColor = DeathEndColor;
            BigHealthDamagePreviewLine.GetComponent<ColorTween>().TweenData.startColor = DeathStartColor;
            BigHealthDamagePreviewLine.GetComponent<ColorTween>().TweenData.endColor = DeathEndColor;
        }
        else
        {
            HealthDamagePreview.GetComponent<ColorTween>().TweenData.startColor = startColor;
            HealthDamagePreview.GetComponent<ColorTween>().TweenData.endColor = endColor;
            BigHealthDamagePreview.GetComponent<ColorTween>().TweenData.startColor = startColor;
            BigHealthDamagePreview.GetComponent<ColorTween>().TweenData.endColor = endColor;
            BigHealthDamagePreviewLine.GetComponent<ColorTween>().TweenData.startColor = startColor;
            BigHealthDamagePreviewLine.GetComponent<ColorTween>().TweenData.endColor = endColor;
        }

        // On the first draw after Init, previousHealthPercent is 0, so no fade starts.
        if (previousHealthPercent > percent)
        {
            BeginFade();
        }
        previousHealthPercent = percent;
    }

    private void UpdatePosition()
    {
        Vector3 position = Offset;
        position.y -= Monster.GetBounds().size.y / 2;
        transform.localPosition = position;
    }

    private void BeginFade()
    {
        // Clearing the accumulated time makes the fade replay from its start rather than resume.
        RedHealth.GetComponent<ColorTween>().DTimeAcc = 0;
        RedHealth.GetComponent<ColorTween>().RestartTween();
    }
}
