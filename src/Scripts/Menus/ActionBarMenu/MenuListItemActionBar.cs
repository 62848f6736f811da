/*
 * Draws one action bar slot for a skill or consumable. It picks a large, small or cut-small icon,
 * colors its borders for a selected or unselected and usable or unusable state, and lays out one
 * small aether symbol per unit of the action's cost. SetDisplayable loads the sprites and the
 * highlight, then calls UpdateIcon, which picks a state and applies it through SetState.
 * UpdateCostIconPositions rebuilds the cost symbols under AetherSymbolParent; both new content and
 * selection changes queue it through Timer with a zero delay. Whether the slot's skill belongs to
 * CombatController's current monster decides whether it shows full detail or the cut-down monster
 * look.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class MenuListItemActionBar : MenuListItem {
    [Header("References - Self")]
    public SpriteRenderer BorderSelected;
    public SpriteRenderer BorderSelectedAvailable;
    public SpriteRenderer BorderSelectedUnavailable;
    [Space]
    public SpriteRenderer BorderUnselected;
    public SpriteRenderer BorderUnselectedBackground;
    [Space]
    public SpriteRenderer OutlineBase;
    [Space]
    public Transform AetherSymbolParent;
    public SpriteRenderer AetherSymbolPrefab;
    [Space]
    public SpriteRenderer TemporaryIcon;
    public SpriteRenderer TemporaryOutline;
    /// <summary>
    /// Local offsets for the temporary icon and outline, chosen by UpdateIcon to match the large,
    /// small or cut-small main icon.
    /// </summary>
    public Vector3 TemporaryOffsetL;
    public Vector3 TemporaryOffsetS;
    public Vector3 TemporaryOffsetCS;

    [Space]
    public float AetherPreviewDistanceY = 3f;
    /// <summary>
    /// Horizontal step between cost symbols, which the layout halves: with 8, each top-row symbol
    /// sits 4 units right of the one before.
    /// </summary>
    public float AetherPreviewDistanceXAxis = 8f;
    [Header("Aether Settings")]
    public Color ColorWhenUnavailable;

    public float AdditionalDistanceYAxisWhenSelected = 0.5f;
    public float AdditionalDistanceXAxisWhenSelected = 1f;

    public Vector3 Offset = new Vector3(0f, 5f, 0f);

    [FormerlySerializedAs("ColorBorderSelectedLAvailable")]
    public Color ColorBorderSelectedAvailable;
    [FormerlySerializedAs("ColorBorderSelectedLAvailableBackground")]
    public Color ColorBorderSelectedAvailableBackground;
    [FormerlySerializedAs("ColorBorderSelectedSUnavailable")]
    public Color ColorBorderSelectedUnavailable;
    [FormerlySerializedAs("ColorBorderSelectedSUnavailableBackground")]
    public Color ColorBorderSelectedUnavailableBackground;
    [FormerlySerializedAs("ColorBorderSelectedAvailable")]
    public Color ColorBorderUnselectedAvailable;
    [FormerlySerializedAs("ColorBorderSelectedAvailableBackground")]
    public Color ColorBorderUnselectedAvailableBackground;
    [FormerlySerializedAs("ColorBorderSelectedLUnavailable")]
    public Color ColorBorderUnselectedUnavailable;
    public Color ColorBorderUnselectedUnavailableBackground;
    public Color ColorBorderTemporaryUnactive;

    [Header("Other Settings")]
	public float HighlightThickness = 5f;

    [Header("Animations")]
    public AnimationClip OnSelectionFilledAether;
    public AnimationClip OnSelectionEmptyAether;

    [Header("Fallback Sprites")]
    public Sprite IconBigFallback;
    public Sprite IconSmallFallback;
    public Sprite IconCutSmallFallback;
    public Sprite OutlineSpriteSelected;
    public Sprite OutlineSpriteUnselected;
    public Sprite OutlineSpriteSmall;

    public Vector3 BasePosition { get; private set; }

    public bool DisableElementIcons { get; set; }
    /// <summary>
    /// Lets UpdateIcon show the usable or unusable border state even when the skill's owner is not
    /// the current combat monster.
    /// </summary>
    public bool IsActionPreview { get; set; }

    /// <summary>
    /// The setter queues the cost-symbol rebuild with zero delay through Timer, because the symbol
    /// layout and the selection clips depend on the new value.
    /// </summary>
    public override bool IsSelected {
        get { return isSelected; }
        set {
            base.IsSelected = value;
            Timer.StartTimer(gameObject, 0f, UpdateCostIconPositions);
        }
    }

    /// <summary>
    /// Resolved in SetDisplayable, each replaced by its fallback when the skill has none;
    /// UpdateIcon switches Icon between them.
    /// </summary>
    private Sprite ActionIconL;
    private Sprite ActionIconS;
    private Sprite ActionIconCS;

    private List<SpriteRenderer> AetherSymbols;

    protected override void Awake() {
        IsSelectable = true;
        AetherSymbols = new List<SpriteRenderer>();
        OutlineBase.gameObject.SetActive(false);
    }

    /// <summary>
    /// A null displayable hides the slot, makes it unselectable and returns. Anything that is not a
    /// SkillInstance gets the fallback sprites, hidden temporary markers and a warning, and returns
    /// before UpdateIcon runs.
    /// </summary>
    public override void SetDisplayable(IMenuListDisplayable displayable) {
        Displayable = displayable;

        if (displayable == null) {
            gameObject.SetActive(false);
            IsSelectable = false;
            return;
        } else {
            gameObject.SetActive(true);
            IsSelectable = true;
            displayable.Display(this);
        }

        SkillInstance sk = displayable as SkillInstance;

        if (sk == null) {
            ActionIconL = IconBigFallback;
            ActionIconS = IconSmallFallback;
            ActionIconCS = IconCutSmallFallback;
            TemporaryIcon.gameObject.SetActive(false);
            TemporaryOutline.gameObject.SetActive(false);
            Debug.LogWarning("Can't display Action");
            return;
        }

        // Each size falls back on its own, so a skill can pair its own large icon with a fallback
        // small one.
        ActionIconL = sk.GetBigIcon();
        if (ActionIconL == null) {
            ActionIconL = IconBigFallback;
        }
        ActionIconS = sk.GetSmallIcon();
        if (ActionIconS == null) {
            ActionIconS = IconSmallFallback;
        }
        ActionIconCS = sk.GetCutSmallIcon();
        if (ActionIconCS == null) {
            ActionIconCS = IconCutSmallFallback;
        }

        // Temporary markers show only when the skill supplies a sprite; otherwise the renderer is
        // just hidden and keeps its old sprite.
        TemporaryIcon.gameObject.SetActive(sk.TemporaryIcon != null);
        if (sk.TemporaryIcon != null) {
            TemporaryIcon.sprite = sk.TemporaryIcon;
        }

        TemporaryOutline.gameObject.SetActive(sk.TemporaryOutline != null);
        if (sk.TemporaryOutline != null) {
            TemporaryOutline.sprite = sk.TemporaryOutline;
        }

        UpdateIcon();

        // Tome actions, marked by an ActionUnleashTome component or the living-tome flag, get the
        // glow; any other skill clears a glow left from earlier content.
        if (sk.Action.GetComponent<ActionUnleashTome>() != null || sk.IsLivingTome) {
            ShowHighlight(ColorCodes.Instance.ColorUnleashTomeGlow);
        } else {
            ClearHighlight();
        }

        Timer.StartTimer(gameObject, 0f, UpdateCostIconPositions);
    }

    public override void SetDisabled(bool disabled) {
        base.SetDisabled(disabled);
        UpdateIcon();
    }

    /// <summary>
    /// World rect of ItemSize centered on the transform, with z dropped: ItemSize (10,10) at (20,5)
    /// spans (15,0) to (25,10).
    /// </summary>
    public override Rect GetBounds() {
        return new Rect((Vector2)transform.position - ItemSize / 2f, ItemSize);
    }

    public void SetBasePosition(Vector3 localPosition) {
        gameObject.transform.localPosition = localPosition;
        BasePosition = localPosition;
    }

    /// <summary>
    /// Icon and temporary markers start large when selected and small otherwise; the skill branch
    /// below may replace them with the cut-small look. Only the acting monster's own skills get the
    /// larger outline sprites.
    /// </summary>
    public void UpdateIcon() {
        Icon.sprite = isSelected ? ActionIconL : ActionIconS;

        SkillInstance sk = Displayable as SkillInstance;

        if (sk != null && CombatController.Instance.CurrentMonster == sk.Owner) {
            OutlineBase.sprite = isSelected ? OutlineSpriteSelected : OutlineSpriteUnselected;
        } else {
            OutlineBase.sprite = OutlineSpriteSmall;
        }

        TemporaryIcon.transform.localPosition = isSelected ? TemporaryOffsetL : TemporaryOffsetS;
        TemporaryOutline.transform.localPosition = isSelected ? TemporaryOffsetL : TemporaryOffsetS;

        ConsumableInstance ci = Displayable as ConsumableInstance;
        // Consumables count as usable only while an aethermancer acts, with charges left, its turn
        // unfinished and the action usable; a non-aethermancer acting gives the monster state.
        if (ci != null) {
            if (CombatController.Instance.CurrentMonster != null && CombatController.Instance.CurrentMonster.IsAethermancer) {
                ActionBarIconStates newState;
                if (ci.Charges > 0 && !CombatController.Instance.Aethermancer.Turn.FinishedTurn && ci.Action.CanUseAction(sk, false)) {
                    newState = isSelected ? ActionBarIconStates.SelectedAvailable : ActionBarIconStates.UnselectedAvailable;
                } else {
                    newState = isSelected ? ActionBarIconStates.SelectedUnavailable : ActionBarIconStates.UnselectedUnavailable;
                }
                SetState(newState);
            } else {
                SetState(ActionBarIconStates.UnselectedMonster);
            }
        } else if (sk != null) {
            BaseAction action = sk.Action;
            if (action != null) {
                // The acting monster's skills, or any skill in preview mode, get the four border
                // states; other monsters' skills switch to the cut-small sprite and offsets and
                // the monster state.
                if (CombatController.Instance.CurrentMonster == sk.Owner || IsActionPreview) {
                    ActionBarIconStates newState;
                    if (action.CanUseAction(sk, false)) {
                        newState = isSelected ? ActionBarIconStates.SelectedAvailable : ActionBarIconStates.UnselectedAvailable;
                    } else {
                        newState = isSelected ? ActionBarIconStates.SelectedUnavailable : ActionBarIconStates.UnselectedUnavailable;
                    }

                    SetState(newState);
                } else {
                    Icon.sprite = ActionIconCS;

                    TemporaryIcon.transform.localPosition = TemporaryOffsetCS;
                    TemporaryOutline.transform.localPosition = TemporaryOffsetCS;

                    SetState(ActionBarIconStates.UnselectedMonster);
                }
            }
        }
        
        Icon.enabled = CombatMenu.Instance.CanShow;
    }

    /// <summary>
    /// Outline and glow share one color; ClearHighlight removes both and hides OutlineBase again.
    /// </summary>
    public void ShowHighlight(Color highlightColor) {
        OutlineBase.gameObject.SetActive(true);
        SpriteOutline.SetOutline(OutlineBase.gameObject, HighlightThickness, highlightColor, true);
        SpriteGlow.SetGlow(Icon.gameObject, true, highlightColor);
    }

    public void ClearHighlight() {
        SpriteOutline.ClearOutline(OutlineBase.gameObject);
        SpriteGlow.ClearGlow(Icon.gameObject);
        OutlineBase.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys the existing symbols, then creates one per unit of each aether type in the cost,
    /// wild included. Symbol counts 0, 1, 4, 6, 8... go on the top row and 2, 3, 5, 7... on a lower
    /// row shifted half a step right. With a step of 8 and four symbols, the top row sits at x 0
    /// and 4 and the bottom row at x 2 and 6.
    /// </summary>
    private void UpdateCostIconPositions() {
        if (DisableElementIcons) {
            return;
        }

        foreach (Transform transform in AetherSymbolParent) {
            Destroy(transform.gameObject);
        }

        SkillInstance sk = Displayable as SkillInstance;
        if (sk != null && sk.Action != null) {
            List<Vector3> positions = new List<Vector3>();

            int count = 0;

            int topCount = 0;
            int bottomCount = 0;
            
            // availableCopy holds the player aether counted as usable for this cost after wild
            // aether is consumed; each filled symbol takes one unit from it, so a cost of two of
            // one type with only one available shows one filled and one empty symbol.
            Aether costCopy = sk.GetActionCost();
            Aether availableCopy = CombatController.Instance.PlayerAether.AetherAvailableForActionAfterWildAetherConsumption(costCopy);

            // canPay asks the owner's aether whether the whole cost can be cast and tints every
            // symbol alike, apart from its filled or empty sprite.
            bool canPay = CombatController.Instance.GetAether(sk.Owner).CanCast(sk.Owner, sk.GetActionCost(), false, null, null, true);

            for (int i = 0; i < Aether.AetherMainTypesAndWild; i++) {
                for (int j = 0; j < sk.GetActionCost().Get(i); j++) {
                    SpriteRenderer picture = Instantiate(AetherSymbolPrefab, AetherSymbolParent, false);
                    // Symbols and their child sprites follow CombatUIController.CanShow, so
                    // symbols built while the combat UI is hidden stay invisible.
                    picture.enabled = CombatUIController.Instance.CanShow;
                    picture.color = canPay ? Color.white : ColorWhenUnavailable;

                    foreach (Transform childTransform in picture.transform) {
                        SpriteRenderer sprite = childTransform.gameObject.GetComponent<SpriteRenderer>();
                        if (sprite == null) {
                            continue;
                        }

                        sprite.enabled = CombatUIController.Instance.CanShow;
                    }

                    if ((count % 2 != 1 || count <= 1) && count != 2) {
                        picture.transform.localPosition = Vector3.right * (AetherPreviewDistanceXAxis * topCount) / 2f;
                        topCount++;
                    } else {
                        picture.transform.localPosition = Vector3.right * (AetherPreviewDistanceXAxis * (bottomCount + 0.5f)) / 2f + Vector3.down * (AetherPreviewDistanceY + (IsSelected ? AdditionalDistanceYAxisWhenSelected : 0f));
                        bottomCount++;
                    }
                
                    if (availableCopy.Get(i) > 0) {
                        picture.sprite = Prefabs.Instance.ElementIconsSmallFilled[i];
                        availableCopy.Modify((EElement)i, -1, false);
                        if (IsSelected) {
                            picture.GetComponentInChildren<SpriteAnim>().Play(OnSelectionFilledAether, 1f);
                        }
                    } else {
                        picture.sprite = Prefabs.Instance.ElementIconsSmallEmpty[i];
                        if (IsSelected) {
                            picture.GetComponentInChildren<SpriteAnim>().Play(OnSelectionEmptyAether, 1f);
                        }
                    }

                    positions.Add(picture.transform.position);
                    count++;
                }
            }

            // Centers the group on AetherSymbolParent: the bounds start at the parent, take in
            // every symbol, and the gap to their center is added to each child. Symbols at x 0 and
            // 4 have center 2, so they move to -2 and 2.
            if (positions.Count > 0) {
                Bounds aetherBounds = new Bounds(AetherSymbolParent.transform.position, Vector3.zero);
            
                foreach(Vector3 pos in positions) {
                    aetherBounds.Encapsulate(pos);
                }

                Vector3 offset = AetherSymbolParent.transform.position - aetherBounds.center;
                foreach (Transform aetherPos in AetherSymbolParent) {
                    aetherPos.localPosition += offset;
                }

                for (int i = count; i < AetherSymbols.Count; i++) {
                    AetherSymbols[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Selected states show BorderSelected plus the matching available or unavailable background.
    /// Unselected states show BorderUnselected, with its background only when available.
    /// UnselectedMonster hides every border and the cost symbols, and gives the temporary outline
    /// the inactive color.
    /// </summary>
    private void SetState(ActionBarIconStates actionBarIconState) {
        BorderSelected.gameObject.SetActive(actionBarIconState == ActionBarIconStates.SelectedAvailable || actionBarIconState == ActionBarIconStates.SelectedUnavailable);
        BorderSelected.color = actionBarIconState == ActionBarIconStates.SelectedAvailable ? ColorBorderSelectedAvailable : ColorBorderSelectedUnavailable;

        BorderSelectedAvailable.gameObject.SetActive(actionBarIconState == ActionBarIconStates.SelectedAvailable);
        BorderSelectedAvailable.color = ColorBorderSelectedAvailableBackground;

        BorderSelectedUnavailable.gameObject.SetActive(actionBarIconState == ActionBarIconStates.SelectedUnavailable);
        BorderSelectedUnavailable.color = ColorBorderSelectedUnavailableBackground;

        BorderUnselected.gameObject.SetActive(actionBarIconState == ActionBarIconStates.UnselectedUnavailable || actionBarIconState == ActionBarIconStates.UnselectedAvailable);
        BorderUnselected.color = actionBarIconState == ActionBarIconStates.UnselectedAvailable ? ColorBorderUnselectedAvailable : ColorBorderUnselectedUnavailable;

        BorderUnselectedBackground.gameObject.SetActive(actionBarIconState == ActionBarIconStates.UnselectedAvailable);
        BorderUnselectedBackground.color = actionBarIconState == ActionBarIconStates.UnselectedAvailable ? ColorBorderUnselectedAvailableBackground : ColorBorderUnselectedUnavailableBackground;

        AetherSymbolParent.gameObject.SetActive(actionBarIconState != ActionBarIconStates.UnselectedMonster);

        if (actionBarIconState == ActionBarIconStates.SelectedAvailable || actionBarIconState == ActionBarIconStates.SelectedUnavailable) {
            TemporaryOutline.color = actionBarIconState == ActionBarIconStates.SelectedAvailable ? ColorBorderSelectedAvailable : ColorBorderSelectedUnavailable;
        } else if (actionBarIconState == ActionBarIconStates.UnselectedAvailable || actionBarIconState == ActionBarIconStates.UnselectedUnavailable) {
            TemporaryOutline.color = actionBarIconState == ActionBarIconStates.UnselectedAvailable ? ColorBorderUnselectedAvailable : ColorBorderUnselectedUnavailable;
        } else {
            TemporaryOutline.color = ColorBorderTemporaryUnactive;
        }
    }
}
