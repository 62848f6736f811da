/*
 * Draws a monster's health, shield and corruption as sliced-sprite bars in two layouts, small and
 * big, the big one used while selected. It also draws damage, heal and shield previews and a text
 * summary. Init binds the monster, shows the small layout, draws the bars and records the selected
 * font size; as a field HUD it also reparents under the monster. PreviewAction turns the monster's
 * preview stats into deltas stored in fields, and ClearPreview zeroes them. UpdateBars is the
 * single drawing step: it reads those fields and isSelected to size every layer and place every
 * marker line.
 */
using UnityEngine;
using UnityEngine.U2D;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class PlayerMonsterHealthBar : UIDisableBaseClass
{
    //------------------------------------Self Settings----------------------------------------------------//

    [Header("Settings")]
    public Vector3 Offset = new Vector3(0, -5, 0);
    public Vector3 ContaineOffsetWhenSelected = new Vector3(15, 0, 0);

    /// <summary>
    /// Full widths passed to Utils.SetFillForSlicedSprite together with a fraction; they are also
    /// multiplied by fractions to get the local x of the marker lines.
    /// </summary>
    public int BaseMaxWidth = 45;
    public int ShieldMaxWidth = 49;
    public int CorruptionMaxWidth = 49;
    public int BigHealthMaxWidth = 67;
    public int BigShieldMaxWidth = 71;
    public int BigCorruptionMaxWidth = 71;

    //------------------------------------Health Information------------------------------------------------//

    [Header("References - Self")]
    public TextMeshPro HealthInformation;
    public TextMeshPro HPText;
    public CombatTargetPreview TargetPreview;

    [Header("References - Small Healthbar")]
    public GameObject SmallHealthbarRoot;

    [Space]
    public SpriteRenderer Health;

    [Space]
    public SpriteRenderer HealthDamage;

    [Space]
    public SpriteRenderer HealPreview;

    [Space]
    public SpriteRenderer Corruption;

    [Space]
    public SpriteRenderer Shield;
    public SpriteRenderer ShieldBackground;

    [Space]
    public SpriteRenderer ShieldDamage;

    [Space]
    public GameObject ShieldHealPreviewSmallGameObject;
    public SpriteRenderer ShieldHealPreviewSmall;

    [Header("References - Big Healthbar")]
    public GameObject BigHealthbarRoot;
    public SpriteRenderer BigBackground;

    [Space]
    public SpriteRenderer BigHealth;
    public SpriteRenderer BigHealthLine;

    [Space]
    public SpriteRenderer BigHealthDamage;
    public SpriteRenderer BigHealthDamageLine;

    [Space]
    public SpriteRenderer HealPreviewBig;
    public SpriteRenderer HealPreviewBigLine;

    [Space]
    public SpriteRenderer BigShield;
    public SpriteRenderer BigBarrierLine;

    [Space]
    public SpriteRenderer BigShieldDamage;
    public SpriteRenderer BigBarrierDamageLine;

    [Space]
    public GameObject ShieldHealPreviewBigGameObject;
    public SpriteRenderer ShieldHealPreviewBig;
    public SpriteRenderer ShieldHealPreviewBigLineLeft;
    public SpriteRenderer ShieldHealPreviewBigLineRight;

    [Space]
    public SpriteRenderer BigCorruption;
    public SpriteRenderer BigCorruptionLine;

    //-----------------------------------------Runtime------------------------------------------------------//

    [SerializeField] float FontSizeUnselected = 0;

    //-----------------------------------------Data------------------------------------------------------//

    public Monster Monster { get; private set; }
    /// <summary>
    /// Chooses big or small renderers and widths in UpdateBars; it changes only through
    /// SetSelected.
    /// </summary>
    bool isSelected;

    /// <summary>
    /// Set from outside; a field HUD is hidden in Start and in ClearPreview, and is parented to the
    /// monster in Init.
    /// </summary>
    public bool IsFieldHud { get; set; }

    /// <summary>
    /// Integer gaps between current and preview stats, each clamped at zero, so at most one of
    /// damage or heal is non-zero for health and for shield; they feed the health text.
    /// </summary>
    int previewHealthDamageInt = 0;
    int previewShieldDamageInt = 0;
    int previewHealInt = 0;
    int previewShieldInt = 0;
    int previewMaxHealthIncreaseDif = 0;

    /// <summary>
    /// The same gaps as fractions of max health or max shield; they drive bar widths and the
    /// visibility of preview layers.
    /// </summary>
    float previewHealthDamage = 0f;
    float previewShieldDamage = 0f;
    float previewHealing = 0f;
    float previewShielding = 0f;

    private float fontSizeSelected = 0;

    //-----------------------------------------Monobehaviour Functions------------------------------------------------------//

    private void Start()
    {
        // A field HUD starts hidden and is shown by PreviewAction.
        if (IsFieldHud)
        {
            gameObject.SetActive(false);
        }
    }

    //-----------------------------------------Getter / Setter------------------------------------------------------//

    public void Init(Monster monster)
    {
        Monster = monster;
        if (TargetPreview != null)
        {
            TargetPreview.Monster = monster;
        }

        // For summons only the references are set: no bars are drawn, no font size is recorded and
        // nothing is reparented.
        if (Monster.IsSummon)
        {
            return;
        }

        // Starts in the small layout; isSelected itself is not changed here.
        UpdateBarType(false);
        UpdateBars();

        // The text's authored size becomes the selected size; SetSelected then toggles between it
        // and FontSizeUnselected.
        fontSizeSelected = HealthInformation.fontSize;

        if (IsFieldHud)
        {
            // Parented under the monster so the bar follows it in the world.
            transform.SetParent(monster.transform);
            SetupPosition();
            // Moves the bar and its children to the Default layer and sets up UISorting for
            // world-space drawing.
            Utils.SetLayerForGameObjectAndChilds(this.gameObject, LayerMask.NameToLayer("Default"));
            UISorting uiSorting = GetComponent<UISorting>();
            uiSorting.sortingLayerIndex = 2;
            uiSorting.isWorldSpaceUI = true;
        }
    }

    private void SetupPosition()
    {
        if (IsFieldHud)
        {
            Vector3 offset = Offset;
            // Places the bar below the monster: with the default Offset and a bounds height of 20,
            // y = -5 - 10 = -15, with z fixed at -40.
            offset.y -= Monster.GetBounds().size.y / 2.0f;
            offset.z = -40;
            transform.localPosition = offset;
        }
    }
    /// <summary>
    /// Slides this bar left until its target preview box ends at least 2 units before each
    /// overlapping enemy preview box; e.g. a player box max of 100 and an enemy box min of 101 give
    /// 102 &gt; 101, a shift of 1.
    /// </summary>
    public void AdjustSpaceToEnemyHealthbars()
    {
        foreach (Monster enemy in CombatController.Instance.Enemies)
        {
            if (enemy.EnemyMonsterHUD.EnemyMonsterHealthBar.TargetPreview.isActiveAndEnabled && TargetPreview.isActiveAndEnabled)
            {
                float boxOffset = 2f;
                float maxPlayerTargetPreview = TargetPreview.Background.bounds.max.x;
                float minEnemyTargetPreview = enemy.EnemyMonsterHUD.EnemyMonsterHealthBar.TargetPreview.Background.bounds.min.x;
                if (maxPlayerTargetPreview + boxOffset > minEnemyTargetPreview)
                {
                    var localPosition = transform.localPosition;
                    localPosition.x -= maxPlayerTargetPreview + boxOffset - minEnemyTargetPreview;
                    transform.localPosition = localPosition;
                }
            }
        }
    }

    public void PreviewAction(bool isSelected)
    {
        // While the combat UI can't be shown, nothing is previewed and the bar is not activated.
        if (!CombatUIController.Instance.CanShow)
        {
            return;
        }

        gameObject.SetActive(true);
        // Example: current health 30 and preview health 22 give damage 8 and heal 0; preview 35
        // gives damage 0 and heal 5. The casts truncate any fractional part.
        previewHealthDamageInt = (int)Mathf.Max(0.0f, Monster.Stats.CurrentHealth - Monster.Stats.PreviewHealth.Value);
        previewShieldDamageInt = (int)Mathf.Max(0.0f, Monster.Stats.Shield.Value - Monster.Stats.PreviewShield.Value);
        previewHealInt = (int)Mathf.Max(0.0f, Monster.Stats.PreviewHealth.Value - Monster.Stats.CurrentHealth);
        previewShieldInt = (int)Mathf.Max(0.0f, Monster.Stats.PreviewShield.Value - Monster.Stats.Shield.Value);
        // Positive only when the preview lowers the max health increase.
        previewMaxHealthIncreaseDif = Mathf.Max(0, Monster.Stats.MaxHealthIncrease - Monster.Stats.PreviewMaxHealhIncrease);

        // Example: 8 damage against max health 40 gives 0.2.
        previewHealthDamage = System.Math.Max((float)previewHealthDamageInt / Monster.MaxHealth, 0.0f);
        previewShieldDamage = System.Math.Max((float)previewShieldDamageInt / Monster.Stats.MaxShield, 0.0f);
        previewHealing = (float)previewHealInt / Monster.MaxHealth;
        previewShielding = (float)previewShieldInt / Monster.Stats.MaxShield;

        if (TargetPreview != null)
        {
            TargetPreview.PreviewAction(isSelected);
        }

        UpdateBars();

        // Re-applies the below-monster offset; this has an effect only for a field HUD.
        SetupPosition();
    }

    public void ClearPreview(bool updateBars)
    {
        previewHealthDamageInt = 0;
        previewShieldDamageInt = 0;
        previewHealInt = 0;
        previewShieldInt = 0;
        previewHealthDamage = 0.0f;
        previewShieldDamage = 0.0f;
        previewHealing = 0.0f;
        previewShielding = 0.0f;

        // Only the field HUD is hidden again; the player-side bar stays visible.
        if (IsFieldHud)
        {
            gameObject.SetActive(false);
        }

        // With updateBars false the bars keep showing the old preview until the next redraw.
        if (updateBars)
        {
            UpdateBars();
        }
    }

    /// <summary>
    /// Exactly one of the two roots is active.
    /// </summary>
    private void UpdateBarType(bool selected)
    {
        SmallHealthbarRoot.gameObject.SetActive(!selected);
        BigHealthbarRoot.gameObject.SetActive(selected);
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
        UpdateBars();
    }

    private void UpdateBars()
    {
        // Corruption is measured against max health, e.g. 10 corruption with max health 40 gives
        // 0.25, while shield uses its own ShieldPercent.
        float currentHealthPercent = (float)Monster.CurrentHealth / (float)Monster.MaxHealth;
        float currentShieldPercent = Monster.Stats.ShieldPercent;
        float currentCorruptionPercent = (float)Monster.Stats.CurrentCorruption / Monster.MaxHealth;

        // Three stacked layers: the main bar shows health after damage, the damage layer shows
        // current health, and the heal layer shows health after damage plus healing. Example:
        // 30/40 health with 8 damage gives 0.55 and 0.75; with 5 healing and no damage the heal
        // layer reaches 0.875.
        Utils.SetFillForSlicedSprite(isSelected ? BigHealth : Health, isSelected ? BigHealthMaxWidth : BaseMaxWidth, currentHealthPercent - previewHealthDamage);
        Utils.SetFillForSlicedSprite(isSelected ? BigHealthDamage : HealthDamage, isSelected ? BigHealthMaxWidth : BaseMaxWidth, currentHealthPercent);
        Utils.SetFillForSlicedSprite(isSelected ? HealPreviewBig : HealPreview, isSelected ? BigHealthMaxWidth : BaseMaxWidth, previewHealing + currentHealthPercent - previewHealthDamage);

        ShieldBackground.gameObject.SetActive(currentShieldPercent > 0 || previewShieldInt > 0); // hides the shield background when there is no shield to show
        // Shield follows the same pattern: remaining shield, current shield, then current shield
        // plus the shield gain.
        Utils.SetFillForSlicedSprite(isSelected ? BigShield : Shield, isSelected ? BigShieldMaxWidth : ShieldMaxWidth, currentShieldPercent - previewShieldDamage);
        Utils.SetFillForSlicedSprite(isSelected ? BigShieldDamage : ShieldDamage, isSelected ? BigShieldMaxWidth : ShieldMaxWidth, currentShieldPercent);
        Utils.SetFillForSlicedSprite(isSelected ? ShieldHealPreviewBig : ShieldHealPreviewSmall, isSelected ? BigShieldMaxWidth : ShieldMaxWidth, previewShielding + currentShieldPercent);

        // Each shield-gain container is moved to the end of the current shield and its sprite is
        // moved back by the same amount; e.g. shield 0.5 with width 71 puts the container at x 35
        // and the sprite at -35.
        ShieldHealPreviewBigGameObject.transform.localPosition = new Vector3((int)(BigShieldMaxWidth * currentShieldPercent), ShieldHealPreviewBigGameObject.transform.localPosition.y, ShieldHealPreviewBigGameObject.transform.localPosition.z);
        ShieldHealPreviewSmallGameObject.transform.localPosition = new Vector3((int)(ShieldMaxWidth * currentShieldPercent), ShieldHealPreviewSmallGameObject.transform.localPosition.y, ShieldHealPreviewSmallGameObject.transform.localPosition.z);
        ShieldHealPreviewBig.transform.localPosition = -ShieldHealPreviewBigGameObject.transform.localPosition;
        ShieldHealPreviewSmall.transform.localPosition = -ShieldHealPreviewSmallGameObject.transform.localPosition;

        Utils.SetFillForSlicedSprite(isSelected ? BigCorruption : Corruption, isSelected ? BigCorruptionMaxWidth : CorruptionMaxWidth, currentCorruptionPercent);

        // Preview layers of both layouts are hidden whenever their fraction is zero, whichever
        // layout is active.
        HealthDamage.gameObject.SetActive(previewHealthDamage > 0);
        BigHealthDamage.gameObject.SetActive(previewHealthDamage > 0);
        HealPreview.gameObject.SetActive(previewHealing > 0);
        HealPreviewBig.gameObject.SetActive(previewHealing > 0);

        ShieldDamage.gameObject.SetActive(previewShieldDamage > 0);
        BigShieldDamage.gameObject.SetActive(previewShieldDamage > 0);

        BigHealthDamageLine.gameObject.SetActive(previewHealthDamage > 0);
        // Damage marker at the end of current health, e.g. 0.75 × 67 gives x 50.
        BigHealthDamageLine.transform.localPosition = new Vector3((int)(BigHealthMaxWidth * currentHealthPercent), BigHealthDamageLine.transform.localPosition.y, BigHealthDamageLine.transform.localPosition.z);
        HealPreviewBigLine.gameObject.SetActive(previewHealing > 0);
        HealPreviewBigLine.transform.localPosition = new Vector3((int)(BigHealthMaxWidth * (previewHealing + currentHealthPercent - previewHealthDamage)), HealPreviewBigLine.transform.localPosition.y, HealPreviewBigLine.transform.localPosition.z);
        ShieldHealPreviewBigLineLeft.gameObject.SetActive(previewShielding > 0);
        ShieldHealPreviewBigLineRight.gameObject.SetActive(previewShielding > 0);
        BigBarrierDamageLine.gameObject.SetActive(previewShieldDamage > 0);
        BigBarrierDamageLine.transform.localPosition = new Vector3((int)(BigShieldMaxWidth * currentShieldPercent), BigBarrierDamageLine.transform.localPosition.y, BigBarrierDamageLine.transform.localPosition.z);
        // The left edge of the shield gain sits one unit past the current shield end, and the
        // right edge sits at the end of the gained shield.
        ShieldHealPreviewBigLineLeft.transform.localPosition = new Vector3((int)(BigShieldMaxWidth * currentShieldPercent + 1), ShieldHealPreviewBigLineLeft.transform.localPosition.y, ShieldHealPreviewBigLineLeft.transform.localPosition.z);
        ShieldHealPreviewBigLineRight.transform.localPosition = new Vector3((int)(BigShieldMaxWidth * (previewShielding + currentShieldPercent)), ShieldHealPreviewBigLineRight.transform.localPosition.y, ShieldHealPreviewBigLineRight.transform.localPosition.z);

        // The health edge line is hidden when the bar is full after damage; Max keeps it from
        // going below x 0 when damage exceeds health.
        BigHealthLine.gameObject.SetActive((currentHealthPercent - previewHealthDamage < 1.0f));
        BigHealthLine.gameObject.transform.localPosition = new Vector3((int)(BigHealthMaxWidth * Mathf.Max((currentHealthPercent - previewHealthDamage), 0)), BigHealthLine.gameObject.transform.localPosition.y, BigHealthLine.gameObject.transform.localPosition.z);

        BigBarrierLine.gameObject.SetActive((currentShieldPercent > 0));
        BigBarrierLine.gameObject.transform.localPosition = new Vector3((int)(BigShieldMaxWidth * Mathf.Max(currentShieldPercent - previewShieldDamage, 0)), BigBarrierLine.gameObject.transform.localPosition.y, BigBarrierLine.gameObject.transform.localPosition.z);

        BigCorruptionLine.gameObject.SetActive((currentCorruptionPercent > 0));
        BigCorruptionLine.gameObject.transform.localPosition = new Vector3((int)(BigCorruptionMaxWidth * currentCorruptionPercent), BigCorruptionLine.gameObject.transform.localPosition.y, BigCorruptionLine.gameObject.transform.localPosition.z);

        // The health and shield changes are written as negative numbers for damage and positive
        // numbers for gains.
        HealthInformation.text = ColorCodes.GetHealthText(Monster.CurrentHealth, Monster.MaxHealth, Monster.Shield, previewHealthDamageInt > 0 ? -previewHealthDamageInt : previewHealInt, previewShieldDamageInt > 0 ? -previewShieldDamageInt : previewShieldInt, previewMaxHealthIncreaseDif > 0 ? -previewMaxHealthIncreaseDif : previewMaxHealthIncreaseDif);
    }

    /// <summary>
    /// Needs Init first, because UpdateBars reads Monster; it sets the font size, shows the HP
    /// label, swaps the roots and redraws.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;

        HealthInformation.fontSize = isSelected ? fontSizeSelected : FontSizeUnselected;
        HPText.gameObject.SetActive(isSelected);
        UpdateBarType(isSelected);
        UpdateBars();
    }
}
