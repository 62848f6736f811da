/*
 * Fills one tooltip panel from a skill, consumable, equipment, boon, perk or buff instance, or
 * from a plain title, description and icon, and then resizes or repositions the panel to fit. Open
 * chooses the text, icon, type line and keyword list by the instance's kind, and draws the aether
 * cost either as sprite icons or as colorblind text rows. It ends with AdjustSize, which must run
 * after the description is set because it measures that text. Enhanced skills are shown by briefly
 * pointing the instance at the enhanced version and restoring it afterwards.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SkillTooltip : UIDisableBaseClass
{
    [Header("References - Self")]
    public TextMeshPro Title;
    public TextMeshPro Type;
    public TextMeshPro MonsterType;
    public TextMeshPro DescriptionText;
    public TextMeshPro SkillWeight;
    public TextMeshPro ColorBlindElementsText;
    public Transform AetherSymbolParent;
    public SpriteRenderer ActionIcon;
    public GameObject TweenObject;
    public SpriteRenderer Background;
    public SpriteRenderer BackgroundBorder;
    public SpriteRenderer BackgroundShade;
    [Space]
    [Header("References - Assets")]
    public SpriteRenderer AetherSymbolPrefab;
    public SpriteRenderer PlusSymbol;

    [Header("Settings")]
    public bool IncludeAdditionalCosts;
    public bool VerticallyCenterAetherCost;
    public int AetherCostDistanceVertical = 9;
    public int AetherCostDistanceHorizontal = 12;
    public bool LeftAlignedAetherCost = true;
    public bool SizeAdjustible;
    [DrawIf("SizeAdjustible", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public int BackgroundToTextBuffer = 34;
    [DrawIf("SizeAdjustible", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public int ShadeOffsetFromTop = -6;
    [DrawIf("SizeAdjustible", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public int TitleOffsetFromTop = -8;
    [DrawIf("SizeAdjustible", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public int DescriptionOffsetFromTop = -18;

    [Header("Equipment Adjustments")]
    public bool AdjustSizeForEquipments;
    [DrawIf("AdjustSizeForEquipments", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 EquipmentBaseOffset;
    [DrawIf("AdjustSizeForEquipments", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 EquipmentIconOffset;
    [DrawIf("AdjustSizeForEquipments", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 EquipmentDescriptionOffset;
    [DrawIf("AdjustSizeForEquipments", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector2 EquipmentDescriptionSizeIncrease;
    [DrawIf("AdjustSizeForEquipments", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 EquipmentTitleOffset;
    [DrawIf("AdjustSizeForEquipments", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector2 EquipmentSizeIncrease;
    
    /// <summary>
    /// Captured once by Initialize. Each Open starts from this position, so per-skill icon offsets
    /// do not add up across calls.
    /// </summary>
    private Vector3 originalTitlePosition;
    private bool initialized;
    /// <summary>
    /// Hold the colorblind text for the two rows of cost symbols; AddAetherSymbols resets them and
    /// AddAetherIcons fills them.
    /// </summary>
    private string elementStringTopRow;
    private string elementStringBottomRow;
    /// <summary>
    /// Set on the first AdjustSize call made with AdjustSizeForEquipments on. The original* fields
    /// below keep the layout from that moment, and every later call rebuilds from them, so
    /// equipment offsets are applied at most once.
    /// </summary>
    private bool initializedOriginalOffsets;
    private Vector3 originalBaseOffset;
    private Vector3 originalIconOffset;
    private Vector3 originalDescriptionOffset;
    private Vector2 originalDescriptionSize;
    private Vector3 originalTitleOffset;
    private Vector3 originalTypeOffset;
    private Vector2 originalBackgroundDimensions;
    private Vector2 originalBorderDimensions;

    public bool IsOpen { get; set; }
    /// <summary>
    /// Keywords found while colorizing the description; ShowEmpty sets this to an empty list.
    /// </summary>
    public List<Keyword> Keywords { get; set; }

    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Called from both Awake and Open, because Open can run on an inactive tooltip whose Awake
        // has not run yet. The flag makes the capture happen only once.
        if (!initialized)
        {
            initialized = true;
            originalTitlePosition = Title.transform.localPosition;
        }
    }

    private void Start()
    {
        // Open sets IsOpen and activates the object, possibly before Start runs, so only a tooltip
        // that has not been opened is hidden here.
        if (!IsOpen)
            gameObject.SetActive(false);
    }

    public void Open(SkillInstance instance)
    {
        Initialize();
        // Hidden by default. AddAetherSymbols turns it back on for actions when the colorblind
        // setting is on.
        ColorBlindElementsText?.gameObject.SetActive(false);
        if (instance == null)
        {
            // A null instance leaves the panel showing "-" with no icon, text or cost, and does
            // not change IsOpen or activation.
            ShowEmpty();
            return;
        }

        SkillWeight?.gameObject.SetActive(false);
        IsOpen = true;

        // Saved so that the swap to the enhanced version below can be undone at the end of Open;
        // every branch in between reads the swapped values.
        var originalInstanceSource = instance.Source;
        var originalInstanceMultiplier = instance.Multiplier;
        SetMonsterTypeText(string.Empty);
        if (instance.IsEnhanced && instance.Skill.EnhancedVersion != null)
        {
            // While Source points at the enhanced skill and Multiplier is 1, the name, description
            // and cost below come from the enhanced version.
            instance.Source = instance.Skill.EnhancedVersion.GetComponent<BaseSkill>();
            instance.Multiplier = 1;
        }

        gameObject.SetActive(true);
        Title.transform.localPosition = originalTitlePosition;
        // A null Skill sends control to the equipment, boon, perk and buff branches. An instance
        // that is none of these keeps the previous title and text.
        if (instance.Skill != null)
        {
            var skill = instance.Skill;
            Title.text = ColorCodes.FormatSkillType(skill.GetName(), instance);
            // Traits show their normal icon and other skills show the large action icon; a
            // consumable overrides this just below.
            ActionIcon.sprite = skill is Trait ? skill.Icon : skill.ActionIconBig;
            var description = skill.GetDescription(instance);
            Keywords = KeywordManager.Instance.FindAndColorizeKeywords(ref description, null);
            DescriptionText.text = description;
            // Shifts the title right by the skill's IconTitleOffset, measured from the stored
            // original position.
            Title.transform.localPosition = originalTitlePosition + new Vector3(skill.IconTitleOffset, 0, 0);
            if (instance is ConsumableInstance consumable)
            {
                Title.text += consumable.UpgradeInfos();
                ActionIcon.sprite = consumable.GetIcon();
                // Capture consumables show how many Blank Mementos are held; all other consumables
                // show their charges, for example "Charges: 1/3".
                if (consumable.Consumable is ConsumableCaptureAction)
                    DescriptionText.text += Loca.NewLine + Loca.TEXT_FORMAT("Consumes 1 Blank Memento (currently held: {0})", InventoryManager.Instance.BlankMemento);
                else
                    DescriptionText.text += Loca.NewLine + Loca.TEXT_FORMAT("Charges: {0}/{1}", ColorCodes.InfoText(consumable.Charges), ColorCodes.InfoText(consumable.GetMaxCharges()));
            }

            if (skill is BaseAction)
            {
                var action = skill as BaseAction;
                // Old symbols are removed before the new ones are drawn, so repeated opens do not
                // stack icons.
                ClearAetherSymbols();
                AddAetherSymbols(instance.GetActionCost(), instance.Owner, action);
                // For actions owned by an aethermancer, the type line reads "Artifact", or is left
                // blank when the action carries an ActionCaptureMemento. For other owners it reads
                // Support Action for free non-damaging actions, Dedicated Support Action for
                // non-free ones, and Attack otherwise.
                if (instance.Owner.IsAethermancer)
                {
                    if (action.GetComponent<ActionCaptureMemento>() == null)
                        Type.text = Loca.TEXT("Artifact");
                    else
                        Type.text = string.Empty;
                }
                else
                {
                    if (action.IsActionSubType(EActionSubType.NonDamagingAction))
                        Type.text = action.IsFreeAction() ? Loca.TEXT("Support Action") : Loca.TEXT("Dedicated Support Action");
                    else
                        Type.text = Loca.TEXT("Attack");
                }
            }
            else
            {
                ClearAetherSymbols();
                // Compares the owner's signature trait object with this skill's game object to
                // choose the label.
                Type.text = instance.Owner.SkillManager.SignatureTrait == skill.gameObject ? Loca.TEXT("Signature Trait") : Loca.TEXT("Trait");
            }

            var monsterType = string.Empty;
            // Only types marked IsDisplayedInTooltip are joined. A maverick skill joins them with
            // "+" and other skills use "/", so two types A and B give "A+B" or "A/B".
            foreach (var type in skill.Types)
            {
                var typeComponent = type.GetComponent<MonsterType>();
                if (typeComponent != null && typeComponent.IsDisplayedInTooltip)
                {
                    if (monsterType != string.Empty)
                        monsterType += skill.MaverickSkill ? "+" : "/";
                    monsterType += typeComponent.GetName();
                }
            }
            SetMonsterTypeText(monsterType);
        }
        else
        {
            var equipmentInstace = instance as EquipmentInstance;
            if (equipmentInstace != null)
            {
                Title.text = equipmentInstace.GetName();
                ActionIcon.sprite = equipmentInstace.GetIcon();
                var description = equipmentInstace.Equipment.GetDescription(equipmentInstace);
                Keywords = KeywordManager.Instance.FindAndColorizeKeywords(ref description, null);
                DescriptionText.text = description;
                Type.text = Loca.TEXT("Equipment");
                ClearAetherSymbols();
            }
            else
            {
                var boonInstace = instance as BoonInstance;
                if (boonInstace != null)
                {
                    Title.text = boonInstace.GetName();
                    ActionIcon.sprite = boonInstace.GetIcon();
                    var description = boonInstace.Boon.GetDescription(boonInstace);
                    Keywords = KeywordManager.Instance.FindAndColorizeKeywords(ref description, null);
                    DescriptionText.text = description;
                    Type.text = string.Empty;
                    ClearAetherSymbols();
                }
                else
                {
                    var perkInstace = instance as PerkInstance;
                    if (perkInstace != null)
                    {
                        Title.text = perkInstace.GetShortDescription();
                        ActionIcon.sprite = perkInstace.GetIcon();
                        var description = perkInstace.Perk.GetDescription(perkInstace, true);

                        // A merged perk replaces both the title and the description built just
                        // above.
                        if (instance is MergedPerkInstance)
                        {
                            Title.text = (instance as MergedPerkInstance).GetShortDescription();
                            description = (instance as MergedPerkInstance).GetDescription();
                        }

                        Keywords = KeywordManager.Instance.FindAndColorizeKeywords(ref description, null);
                        DescriptionText.text = description;
                        Type.text = string.Empty;
                        ClearAetherSymbols();
                    }
                    else
                    {
                        var buffInstance = instance as BuffInstance;
                        if (buffInstance != null)
                        {
                            Title.text = buffInstance.GetName();
                            ActionIcon.sprite = buffInstance.GetIcon();
                            var description = buffInstance.Buff.GetDescription(buffInstance);
                            Keywords = KeywordManager.Instance.FindAndColorizeKeywords(ref description, null);
                            DescriptionText.text = description; 
                            Type.text = string.Empty;
                            ClearAetherSymbols();
                        }
                    }
                }
            }
        }

        // Restored before AdjustSize and before returning, so the instance leaves Open with its
        // own source and multiplier.
        instance.Source = originalInstanceSource;
        instance.Multiplier = originalInstanceMultiplier;

        if (TweenObject != null)
            Utils.TriggerTweens(TweenObject, ETweenTrigger.OpenMenu);

        // Runs after all the text is set, because the resizing measures the final description.
        AdjustSize(instance);

        // Without an icon, the title moves to the description's x position. This runs after
        // AdjustSize, so the title keeps the y position that AdjustSize gave it.
        if (ActionIcon.sprite == null)
            Title.transform.localPosition = new Vector3(DescriptionText.transform.localPosition.x, Title.transform.localPosition.y, Title.transform.localPosition.z);
    }

    /// <summary>
    /// Shows free-form content with no type line, monster type or cost, and takes keywords from the
    /// given description. AdjustSize receives null here, so the equipment layout is never applied.
    /// </summary>
    public void Open(string title, string description, Sprite icon)
    {
        IsOpen = true;

        gameObject.SetActive(true);
        Title.transform.localPosition = originalTitlePosition;
        Title.text = title;
        ActionIcon.sprite = icon;
        Keywords = KeywordManager.Instance.FindAndColorizeKeywords(ref description, null);
        DescriptionText.text = description;
        Type.text = string.Empty;
        SetMonsterTypeText(string.Empty);
        ClearAetherSymbols();
        Utils.TriggerTweens(TweenObject, ETweenTrigger.OpenMenu);

        AdjustSize(null);
    }

    private void SetMonsterTypeText(string text)
    {
        if (MonsterType != null)
            MonsterType.text = text;
    }

    private void AdjustSize(SkillInstance instance)
    {
        if (SizeAdjustible)
        {
            // TextMeshPro refreshes textBounds only after the mesh is rebuilt, so this call makes
            // the measured height match the text set during this Open.
            DescriptionText.ForceMeshUpdate();
            // Example: a rounded description height of 40 plus the default buffer of 34 gives 74,
            // and half of that is 37. The title, icon and cost then sit at y 29, the shade at 31
            // and the description at 19, all measured from the panel's center.
            var newHeight = Utils.RoundToEven(DescriptionText.textBounds.size.y) + BackgroundToTextBuffer;

            Background.size = new Vector2(Background.size.x, newHeight);
            BackgroundBorder.size = new Vector2(BackgroundBorder.size.x, newHeight);
            BackgroundShade.transform.localPosition = new Vector3(BackgroundShade.transform.localPosition.x, Background.size.y / 2 + ShadeOffsetFromTop, BackgroundShade.transform.localPosition.z);
            ActionIcon.transform.localPosition = new Vector3(ActionIcon.transform.localPosition.x, Background.size.y / 2 + TitleOffsetFromTop, ActionIcon.transform.localPosition.z);
            Title.transform.localPosition = new Vector3(Title.transform.localPosition.x, Background.size.y / 2 + TitleOffsetFromTop, Title.transform.localPosition.z);
            AetherSymbolParent.transform.localPosition = new Vector3(AetherSymbolParent.transform.localPosition.x, Background.size.y / 2 + TitleOffsetFromTop, AetherSymbolParent.transform.localPosition.z);
            DescriptionText.transform.localPosition = new Vector3(DescriptionText.transform.localPosition.x, Background.size.y / 2 + DescriptionOffsetFromTop, DescriptionText.transform.localPosition.z);
        }
        else
        {
            // Used only when SizeAdjustible is off, so the two resizing modes never both apply.
            if (AdjustSizeForEquipments)
            {
                if (!initializedOriginalOffsets)
                {
                    initializedOriginalOffsets = true;
                    originalBaseOffset = transform.localPosition;
                    originalIconOffset = ActionIcon.transform.localPosition;
                    originalDescriptionOffset = DescriptionText.transform.localPosition;
                    originalDescriptionSize = DescriptionText.rectTransform.sizeDelta;
                    originalTitleOffset = Title.transform.localPosition;
                    originalTypeOffset = Type.transform.localPosition;
                    originalBackgroundDimensions = Background.size;
                    originalBorderDimensions = BackgroundBorder.size;
                }

                // Equipment gets the stored layout plus each Equipment* offset. Any other
                // instance, including null, restores the stored layout, which undoes an earlier
                // equipment open.
                if (instance != null && instance is EquipmentInstance)
                {
                    transform.localPosition = originalBaseOffset + EquipmentBaseOffset;
                    ActionIcon.transform.localPosition = originalIconOffset + EquipmentIconOffset;
                    DescriptionText.transform.localPosition = originalDescriptionOffset + EquipmentDescriptionOffset;
                    DescriptionText.rectTransform.sizeDelta = originalDescriptionSize + EquipmentDescriptionSizeIncrease;
                    Title.transform.localPosition = originalTitleOffset + EquipmentTitleOffset;
                    // The type line moves by the title offset, which keeps it aligned with the
                    // title.
                    Type.transform.localPosition = originalTypeOffset + EquipmentTitleOffset;

                    Background.size = originalBackgroundDimensions + EquipmentSizeIncrease;
                    BackgroundBorder.size = originalBorderDimensions + EquipmentSizeIncrease;
                }
                else
                {
                    transform.localPosition = originalBaseOffset;
                    ActionIcon.transform.localPosition = originalIconOffset;
                    DescriptionText.transform.localPosition = originalDescriptionOffset;
                    DescriptionText.rectTransform.sizeDelta = originalDescriptionSize;
                    Title.transform.localPosition = originalTitleOffset;
                    Type.transform.localPosition = originalTypeOffset;

                    Background.size = originalBackgroundDimensions;
                    BackgroundBorder.size = originalBorderDimensions;
                }
            }
        }
    }

    /// <summary>
    /// Clears the panel contents but leaves IsOpen, activation and size unchanged.
    /// </summary>
    protected void ShowEmpty()
    {
        ActionIcon.sprite = null;
        Title.text = "-";
        Type.text = string.Empty;
        SetMonsterTypeText(string.Empty);
        DescriptionText.text = string.Empty;
        ClearAetherSymbols();
        Keywords = new List<Keyword>();
    }

    /// <summary>
    /// Joins every type of the skill with a spaced slash, without the IsDisplayedInTooltip filter
    /// that Open uses. Each type must carry a MonsterType component.
    /// </summary>
    protected string GetTypesString(BaseSkill skill)
    {
        var types = string.Empty;
        foreach (var type in skill.Types)
        {
            if (types != string.Empty)
                types += Loca.Space + "/" + Loca.Space;
            types += type.GetComponent<MonsterType>().GetName();
        }

        return types;
    }

    private void ClearAetherSymbols()
    {
        // Destroy removes the children at the end of the frame, not immediately.
        foreach (Transform element in AetherSymbolParent)
            Destroy(element.gameObject);
    }

    /// <summary>
    /// Draws the base cost first. When IncludeAdditionalCosts is set and a caster is given, it asks
    /// each item in the caster's SkillManager for extra costs on this action and draws those with
    /// the same running symbol counter, so they continue the two-row layout. At the end the
    /// colorblind text rows are joined by a newline.
    /// </summary>
    public void AddAetherSymbols(Aether aether, Monster caster, BaseAction action)
    {
        int currentSymbol = 0;
        if (ColorBlindElementsText != null)
        {
            ColorBlindElementsText.gameObject.SetActive(GameSettingsController.Instance.AccessibilityColorblindAether);
            ColorBlindElementsText.text = string.Empty;
        }

        elementStringTopRow = string.Empty;
        elementStringBottomRow = string.Empty;
        AddAetherIcons(aether, ref currentSymbol);
        if (caster != null && IncludeAdditionalCosts)
        {
            foreach (var item in caster.SkillManager)
            {
                var additionalCosts = item.PassiveEffect.AdditionalAetherCosts(action);
                if (additionalCosts != null)
                {
                    // Remaining aether is the caster's current combat pool minus the base cost,
                    // and the extra cost is checked against that amount.
                    var remainingPoints = new Aether();
                    remainingPoints.Add(CombatController.Instance.GetAether(caster).Aether);
                    remainingPoints.Subtract(aether, true);

                    // Extra cost icons are drawn only when CheckAdditionalCosts returns true. That
                    // check also changes additionalCosts before they are drawn.
                    if (CheckAdditionalCosts(remainingPoints, additionalCosts, caster))
                        AddAetherIcons(additionalCosts, ref currentSymbol, true);
                }
            }
        }

        if (ColorBlindElementsText != null)
        {
            ColorBlindElementsText.text = elementStringTopRow;
            if (elementStringBottomRow != string.Empty)
                ColorBlindElementsText.text += "\n" + elementStringBottomRow;
        }
    }

    /// <summary>
    /// For each aether type where the remaining amount falls short of the extra cost, calls Modify
    /// on additionalCosts with the shortfall negated on that element and positive on Wild, and then
    /// compares the Wild amounts. Example: 1 remaining of an element against a cost of 2 is a
    /// shortfall of 1, so 1 moves to the Wild cost; with no remaining Wild, the check returns
    /// false. additionalCosts is changed in place, so the drawn icons include the Wild part.
    /// </summary>
    private bool CheckAdditionalCosts(Aether aether, Aether additionalCosts, Monster caster)
    {
        for (int i = 0; i < Aether.AetherTypes; i++)
        {
            var diff = aether.Get(i) - additionalCosts.Get(i);
            if (diff < 0)
            {
                additionalCosts.Modify((EElement)i, diff, false);
                additionalCosts.Modify(EElement.Wild, -diff, false);
            }
        }

        if (aether.Wild < additionalCosts.Wild)
            return false; 

        return true;
    }

    /// <summary>
    /// Adds one symbol per unit of each aether type, in type order, continuing the shared counter.
    /// Symbols 0 and 1 fill the top row and 2 and 3 the bottom row; after that, even counts go on
    /// top and odd counts on the bottom, at index count/2. With the default distances, top symbols
    /// sit at x 0, 6 and 12, and bottom symbols at x 3, 9 and 15 with y -9, a half-step stagger.
    /// Turning LeftAlignedAetherCost off mirrors the x positions.
    /// </summary>
    private void AddAetherIcons(Aether aether, ref int currentSymbol, bool usePlusSymbol = false)
    {
        var alignmentVector = LeftAlignedAetherCost ? Vector3.right : Vector3.left;
        Bounds aetherSymbolBounds = new Bounds(AetherSymbolParent.position, Vector3.zero);
        for (int i = 0; i < Aether.AetherMainTypesAndWild; i++)
        {
            for (int j = 0; j < aether.Get(i); j++)
            {
                bool isTopRow;
                int placementIndex;
                switch (currentSymbol)
                {
                    case 0:
                        isTopRow = true;
                        placementIndex = 0;
                        break;
                    case 1:
                        isTopRow = true;
                        placementIndex = 1;
                        break;
                    case 2:
                        isTopRow = false;
                        placementIndex = 0;
                        break;
                    case 3:
                        isTopRow = false;
                        placementIndex = 1;
                        break;
                    default:
                        isTopRow = currentSymbol % 2 == 0;
                        placementIndex = currentSymbol / 2;
                        break;
                }

                // In colorblind mode no sprites are created. Each unit instead adds its element's
                // name to its row's text, separated by "/".
                if (GameSettingsController.Instance.AccessibilityColorblindAether)
                {
                    var existingTextRow = isTopRow ? elementStringTopRow : elementStringBottomRow;
                    if (existingTextRow != string.Empty)
                        existingTextRow += "/";
                    existingTextRow += ColorCodes.ElementString((EElement)i);
                    if (isTopRow)
                        elementStringTopRow = existingTextRow;
                    else
                        elementStringBottomRow = existingTextRow;
                }
                else
                {
                    var symbol = Instantiate(AetherSymbolPrefab, AetherSymbolParent, false);
                    // Each new symbol follows the current visibility of this UI and of the combat
                    // UI.
                    symbol.GetComponent<SpriteRenderer>().enabled = CanShow && CombatUIController.Instance.CanShow;
                    if (isTopRow)
                        symbol.transform.localPosition = alignmentVector * AetherCostDistanceHorizontal * placementIndex / 2;
                    else
                        symbol.transform.localPosition = (alignmentVector * (AetherCostDistanceHorizontal * (placementIndex + 0.5f)) / 2) + Vector3.down * AetherCostDistanceVertical;
                    symbol.sprite = Prefabs.Instance.ElementIcons[i];
                    aetherSymbolBounds.Encapsulate(symbol.transform.position);
                }

                currentSymbol++;
            }
        }

        // When fewer than two symbols have been counted so far, every child moves down by half the
        // vertical distance rounded up (5 for the default of 9), which centers the single row.
        if (VerticallyCenterAetherCost && currentSymbol < 2)
        {
            foreach (Transform symbol in AetherSymbolParent)
                symbol.Translate(Vector3.down * Mathf.CeilToInt(AetherCostDistanceVertical / 2f));
        }
    }

    public void Close()
    {
        IsOpen = false;
        gameObject.SetActive(false);
    }
}
