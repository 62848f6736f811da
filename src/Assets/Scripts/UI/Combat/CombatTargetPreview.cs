/*
 * Shows a preview panel beside a monster for the action being previewed in combat. PreviewAction
 * first rebuilds the number text from the monster's preview numbers. It then picks a big view for
 * the selected target (action icon, plus element icons on enemies), a compact numbers-only view,
 * or hides the panel. UpdateSizePositions then sizes the background and lines around the measured
 * text. The panel grows rightward for player monsters and leftward for enemies, and Close hides it
 * again along with an enemy's living tome.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatTargetPreview : MonoBehaviour
{
    [Header("References - Self")]
    public MenuListItemActionBar Icon;
    public TMPro.TextMeshPro EffectText;
    public TMPro.TextMeshPro EffectSubtext;
    public Monster Monster { get; set; }

    public float MinimumContentSize = 50f;
    public Vector3 MassActionPosition;
    public TargetPreviewElement TopElement;
    public TargetPreviewElement BottomElement;
    public Transform EffectIconContainer;
    public SpriteRenderer Background;
    public SpriteRenderer BackgroundLineTop;
    public SpriteRenderer BackgroundLineBottom;
    [Header("Width/Positioning settings")]
    public float ElementsTotalWidth;
    public float BackgroundAdditionalWidth;
    public float BackgroundLinesAdditionalWidth;
    public Vector3 BackgroundBaseOffset;
    public float IconTotalWidth;
    public float BigViewHeight;
    public float CompactViewHeight;
    [Header("Other settings")]
    public Color SubtextIconColor;
    public Color IncomingDamageColor;
    /// <summary>
    /// Numbers already written during the current UpdateText pass; HasShownNumber checks against
    /// them, and PreviewAction clears them before each rebuild.
    /// </summary>
    private List<ShowNumberData> previewNumbers = new List<ShowNumberData>();
    /// <summary>
    /// Layout positions captured once from the scene, so compact view can move the subtext and big
    /// view can put it back.
    /// </summary>
    private Vector3 originalTextPos, originalSubtextPos;
    private bool isSelected;
    private bool isInitialized;
    private bool isCompactView;
    /// <summary>
    /// Lazy and one-time; both preview entry points call it before touching text positions.
    /// </summary>
    private void Initialize()
    {
        if (!isInitialized)
        {
            originalTextPos = EffectText.transform.localPosition;
            originalSubtextPos = EffectSubtext.transform.localPosition;
            isInitialized = true;
        }
    }
    /// <summary>
    /// Text must be filled before UpdateSizePositions, which measures the rendered text bounds to
    /// size the background; it still runs when the panel was just deactivated.
    /// </summary>
    public void PreviewAction(bool isSelected)
    {
        previewNumbers.Clear();

        Initialize();

        this.isSelected = isSelected;
        UpdateText();
        if (isSelected)
        {
            SetupBigView();

            // The living tome is shown only for enemy targets, matching Close, which hides it only
            // for them.
            if(!Monster.BelongsToPlayer)
            {
                Monster.LivingTome?.Show();
            }
        }
        else if (Monster.Numbers.HasAnyPreviewNumbers())
        {
            SetupCompactView();
        }
        else
        {
            gameObject.SetActive(false);
        }
        
        UpdateSizePositions();
    }

    private void SetupBigView()
    {
        // Reads the shared previewed action from CombatStateManager instead of taking it as a
        // parameter.
        var action = CombatStateManager.Instance.PreviewActionInstance;
        isCompactView = false;
        gameObject.SetActive(true);
        Icon.gameObject.SetActive(true);
        Icon.IsSelected = true;
        Icon.IsActionPreview = true;
        Icon.SetDisplayable(action);
        Icon.DisableElementIcons = true;

        EffectSubtext.transform.localPosition = originalSubtextPos;

        // Element icons are set up only on enemy targets, and made visible only when the previewed
        // action is a damaging one.
        if (!Monster.BelongsToPlayer)
            SetupElements(action, Monster, !Monster.BelongsToPlayer && CombatStateManager.Instance.PreviewAction.IsActionSubType(EActionSubType.DamagingAction));
    }
    private void SetupCompactView()
    {
        isCompactView = true;
        gameObject.SetActive(true);
        // In compact view isSelected is false, so every number goes to the subtext and EffectText
        // stays empty; the subtext keeps its x and z but moves to y 0.
        EffectSubtext.transform.localPosition = new Vector3(originalSubtextPos.x, 0, originalSubtextPos.z);
        Icon.gameObject.SetActive(false);
        
        // Passing false always hides both element icons in compact view.
        SetupElements(CombatStateManager.Instance.PreviewActionInstance, Monster, false);
    }

    /// <summary>
    /// Builds the content width from parts. For example, with visible elements at
    /// ElementsTotalWidth 10, text 30 and an active icon at IconTotalWidth 12, the total is 52, and
    /// MinimumContentSize 50 leaves it at 52. With the icon hidden, its width moves into iconWidth
    /// and only pushes the enemy-side icon container further left.
    /// </summary>
    private void UpdateSizePositions()
    {        
        float totalWidth = 0;
        float totalEffectTextWidth = GetMaxEffectTextWidth();
        float iconWidth = 0;
        if (TopElement != null && BottomElement != null)
        {
            if (TopElement.gameObject.activeSelf || BottomElement.gameObject.activeSelf)
                totalWidth += ElementsTotalWidth;
        }
        totalWidth += totalEffectTextWidth;
        if (Icon.gameObject.activeSelf)
            totalWidth += IconTotalWidth;
        else
            iconWidth += IconTotalWidth;

        // The minimum width applies only to the big view, so compact panels can be narrower.
        if (!isCompactView)
            totalWidth = Mathf.Max(totalWidth, MinimumContentSize);

        // sub elements offset
        EffectIconContainer.localPosition = new Vector3(Monster.BelongsToPlayer ? totalWidth : -totalWidth - iconWidth, 0, 0);

        // The background is centred half its width away from BackgroundBaseOffset, so it extends
        // right for player monsters and left for enemies.
        float width = totalWidth + BackgroundAdditionalWidth;
        float height = isCompactView ? CompactViewHeight : BigViewHeight;
        Background.size = new Vector2(width, height);

        // position offset
        if (Monster.BelongsToPlayer)
        {
            Background.transform.localPosition = -BackgroundBaseOffset + new Vector3(width / 2, 0, 0);
        }
        else
        {
            Background.transform.localPosition = BackgroundBaseOffset + new Vector3(-width / 2, 0, 0);
        }
        
        // Both lines are one unit high and slightly wider than the background; the bottom one sits
        // an extra unit lower than a mirror of the top one.
        BackgroundLineTop.size = BackgroundLineBottom.size = new Vector2(width + BackgroundLinesAdditionalWidth, 1);
        BackgroundLineTop.transform.localPosition = new Vector3(0, height / 2, 0);
        BackgroundLineBottom.transform.localPosition = new Vector3(0, -height / 2 - 1, 0);
    }

    /// <summary>
    /// Only damage, heal and shield numbers are shown. A number goes into EffectText when this
    /// target is selected and the number comes from the previewed action; every other number goes
    /// into the subtext.
    /// </summary>
    private void UpdateText()
    {
        EffectSubtext.text = string.Empty;
        EffectText.text = string.Empty;

        foreach (var previewNumber in Monster.Numbers.PreviewNumbers)
        {
            // only show damage/heal/shield numbers
            if (previewNumber.NumberType == EDamageNumberType.Damage
                || previewNumber.NumberType == EDamageNumberType.Heal
                || previewNumber.NumberType == EDamageNumberType.Shield)
            {
                // skip duplicate numbers of the same type for the same source
                if (HasShownNumber(previewNumber))
                    continue;

                // Identical numbers are merged, and this count becomes the "3x" prefix in
                // GetShowNumberText.
                var count = Monster.Numbers.GetSamePreviewNumbersCount(previewNumber);
                previewNumbers.Add(previewNumber);

                bool isSubtextNumber = !isSelected || previewNumber.Source != CombatStateManager.Instance.PreviewAction;

                var textMesh = isSubtextNumber ? EffectSubtext : EffectText;

                string formattingString = string.Empty;

                // Incoming damage on a player monster in the subtext gets an attention sprite in
                // front instead of the two-space separator used between entries.
                if (isSubtextNumber && previewNumber.NumberType == EDamageNumberType.Damage && Monster.BelongsToPlayer)
                {
                    formattingString = "<sprite=\"AttentionArtboard\" index=0>";
                }
                else if (textMesh.text != string.Empty)
                {
                    formattingString = Loca.Space + Loca.Space;
                }

                formattingString += GetShowNumberText(count, previewNumber, isSubtextNumber);

                // Each entry is colored on its own, so one line can mix colors.
                textMesh.text += ColorCodes.FormatTextColor(formattingString , GetColorForNumberType(previewNumber, isSubtextNumber));
            }
        }
    }

    /// <summary>
    /// For example, count 3 and number 12 give "3x12" followed by the type sprite tag; a count of 1
    /// or less drops the prefix.
    /// </summary>
    private string GetShowNumberText(int count, ShowNumberData previewNumber, bool isSubtext)
    {
        if (count > 1)
            return count.ToString() + "x" + previewNumber.Number.ToString() + GetPreviewNumberTypeString(previewNumber, isSubtext);

        return previewNumber.Number.ToString() + GetPreviewNumberTypeString(previewNumber, isSubtext);
    }

    /// <summary>
    /// Main text is always white; subtext uses IncomingDamageColor for damage against a player
    /// monster and SubtextIconColor otherwise.
    /// </summary>
    private Color GetColorForNumberType(ShowNumberData showNumberData, bool isSubtext)
    {
        if(isSubtext)
        {
            if (showNumberData.NumberType == EDamageNumberType.Damage && Monster.BelongsToPlayer)
                return IncomingDamageColor;

            return SubtextIconColor;
        }

        return Color.white;
    }

    /// <summary>
    /// ForceMeshUpdate makes the bounds match text set earlier in this same call; the wider of the
    /// two lines is rounded to a whole unit.
    /// </summary>
    private int GetMaxEffectTextWidth()
    {
        EffectText.ForceMeshUpdate();
        EffectSubtext.ForceMeshUpdate();
        return Mathf.RoundToInt((float)Math.Max(EffectText.bounds.size.x, EffectSubtext.bounds.size.x));
    }

    /// <summary>
    /// Builds a TextMeshPro sprite tag tinted with the same color as its number; a type other than
    /// the three shown leaves the sprite name empty.
    /// </summary>
    private string GetPreviewNumberTypeString(ShowNumberData previewNumber, bool isSubtext)
    {
        var color = GetColorForNumberType(previewNumber, isSubtext);

        string spriteName = string.Empty;

        if (previewNumber.NumberType == EDamageNumberType.Damage)
            spriteName = "Icon-HD_Damage";
        else if (previewNumber.NumberType == EDamageNumberType.Heal)
            spriteName = "Icon-HD_Heal";
        else if (previewNumber.NumberType == EDamageNumberType.Shield)
            spriteName = "Icon-HD_Shield";

        return "<sprite=\"" + spriteName + "\" index=0" + " color=#" + ColorCodes.RGBToHex(color) + ">";
    }
    /// <summary>
    /// Two numbers count as duplicates when type and value match and both or neither come from the
    /// previewed action, so equal numbers from different other sources collapse into one entry.
    /// </summary>
    private bool HasShownNumber(ShowNumberData otherNumber)
    {
        foreach (var previewNumber in previewNumbers)
        {
            if (previewNumber.NumberType == otherNumber.NumberType
                && previewNumber.Number == otherNumber.Number
                && (previewNumber.Source == CombatStateManager.Instance.PreviewAction) == (otherNumber.Source == CombatStateManager.Instance.PreviewAction))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Fills at most two element slots: the first action element goes to the top slot and the
    /// second to the bottom. Missing elements hide their slot, and elements past the second are not
    /// shown. The third SetElement argument tells whether the target has more than one stagger
    /// define.
    /// </summary>
    private void SetupElements(SkillInstance action, Monster target, bool isVisible)
    {
        var elementsList = action.GetActionElements();
        if (isVisible)
        {
            for (int i = 0; i < 2; ++i)
            {
                var element = i == 0 ? TopElement : BottomElement;
                if (i >= elementsList.Count)
                {
                    element.gameObject.SetActive(false);
                    continue;
                }
                element.gameObject.SetActive(true);

                TargetPreviewElement.EOrientation orientation = i == 0 ? TargetPreviewElement.EOrientation.Top : TargetPreviewElement.EOrientation.Bottom;

                element.SetElement(elementsList[i], orientation, target.SkillManager.StaggerDefines.Count > 1, IsElementEffectiveAgainstTarget(action, elementsList[i], target));
            }
        }
        else
        {
            TopElement?.gameObject.SetActive(false);
            BottomElement?.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// An element counts as effective only if the target is weak to it and was not already
    /// staggered this turn.
    /// </summary>
    private bool IsElementEffectiveAgainstTarget(SkillInstance action, EElement element, Monster target)
    {
        SkillManager targetManager = target.SkillManager;
        var elements = new List<EElement>();
        elements.Add(element);
        if (targetManager.IsWeakToElements(elements) && !target.Turn.WasStaggered)
            return true;

        return false;
    }

    /// <summary>
    /// Hides the panel; for enemy targets it also hides the living tome shown in PreviewAction.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);

        if(!Monster.BelongsToPlayer)
        {
            Monster.LivingTome?.Hide();
        }
    }
}
