/*
 * Builds the small icon for an enemy's planned action. Whether the target belongs to the player
 * picks damage or support styling for the outline, the arrows, the temporary outline color and the
 * icon offset. Unleash-tome actions get a glow, and temporary sprites on the action override the
 * extra icon layers. The aether cost symbols are rebuilt and centred on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyActionPreviewIcon : MonoBehaviour
{
    public SpriteRenderer Icon;
    public SpriteRenderer Outline;
    public GameObject ArrowContainer;
    public SpriteRenderer ArrowTop;
    public SpriteRenderer ArrowMiddle;
    public SpriteRenderer ArrowBottom;
    public Transform AetherSymbolParent;
    public SpriteRenderer AetherSymbolPrefab;
    public SpriteRenderer HighlightGlow;
    public float HighlightThickness = 5f;
    [Header("Aether Settings")]
    public float AetherPreviewDistanceY = 3;
    public float AetherPreviewDistanceXAxis = 8;
    public Color AetherSymbolColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    [Space]
    public SpriteRenderer TemporaryIcon;
    public SpriteRenderer TemporaryOutline;
    public Color OutlineColorDamage;
    public Color OutlineColorSupport;
    public Vector3 DamageIconOffset;
    public Vector3 SupportIconOffset;
    [Header("Sprites")]
    public Sprite DamageActionOutline;
    public Sprite DamageArrowTop;
    public Sprite DamageArrowMiddle;
    public Sprite DamageArrowBottom;
    public Sprite SupportActionOutline;
    public Sprite SupportArrowTop;
    public Sprite SupportArrowMiddle;
    public Sprite SupportArrowBottom;
    public Sprite NeutralArrowTop;
    public Sprite NeutralArrowMiddle;
    public Sprite NeutralArrowBottom;
    private List<SpriteRenderer> AetherSymbols = new List<SpriteRenderer>();

    public void PreviewAction(SkillInstance action, ITargetable target, bool canShow)
    {
        // True means the enemy acts against the player side, which uses the damage styling;
        // anything else uses support styling.
        bool belongsToPlayer = Utils.IsTargetableBelongingToPlayer(target);

        Outline.sprite = belongsToPlayer ? DamageActionOutline : SupportActionOutline;
        // Arrows are mirrored horizontally with a negative x scale when the target is not on the
        // player side.
        ArrowContainer.transform.localScale = new Vector3(belongsToPlayer ? 1 : -1, 1, 1);
        
        // Indices 0 to 2 map the top, middle and bottom arrows to combat positions.
        SetupArrow(ArrowTop, 0, DamageArrowTop, SupportArrowTop, NeutralArrowTop, target);
        SetupArrow(ArrowMiddle, 1, DamageArrowMiddle, SupportArrowMiddle, NeutralArrowMiddle, target);
        SetupArrow(ArrowBottom, 2, DamageArrowBottom, SupportArrowBottom, NeutralArrowBottom, target);

        Icon.sprite = action.Action.ActionIconSmall;

        // highlight
        if (action.Action.GetComponent<ActionUnleashTome>() != null)
        {
            // Only actions with an ActionUnleashTome component get the glow; other actions clear
            // any glow left from an earlier preview.
            Color color = ColorCodes.Instance.ColorUnleashTomeGlow;
            HighlightGlow.gameObject.SetActive(true);
            SpriteOutline.SetOutline(HighlightGlow.gameObject, HighlightThickness, color);
        }
        else
        {
            ClearHighlight();
        }



        // temporary
        TemporaryIcon.gameObject.SetActive(action.TemporaryIcon != null);
        TemporaryOutline.gameObject.SetActive(action.TemporaryOutline != null);

        // Active states are set first, so an absent temporary sprite hides its layer, and only
        // present sprites are assigned.
        if (action.TemporaryIcon != null)
            TemporaryIcon.sprite = action.TemporaryIcon;
        if (action.TemporaryOutline != null)
        {
            TemporaryOutline.sprite = action.TemporaryOutline;
            // The temporary outline is tinted like the damage or support styling above.
            SpriteColor.SetColor(TemporaryOutline.gameObject, belongsToPlayer ? OutlineColorDamage : OutlineColorSupport, this);
        }

        this.transform.localPosition = belongsToPlayer ? DamageIconOffset : SupportIconOffset;


        // aether symbols
        foreach (Transform go in AetherSymbolParent)
            Destroy(go.gameObject);

        // Destroy takes effect at the end of the frame, so the old symbols are still children when
        // the centring loop below walks AetherSymbolParent.
        List<Vector3> pos = new List<Vector3>();
        int symbolsSpawned = 0;
        int leftSideIndex = 0;
        int rightSideIndex = 0;
        // Loops over every aether type including wild and spawns one symbol per unit of cost; the
        // type index also selects the sprite.
        for (int i = 0; i < Aether.AetherMainTypesAndWild; ++i)
        {
            for (int j = 0; j < action.GetActionCost().Get(i); ++j)
            {
                SpriteRenderer _aetherSymbol = GameObject.Instantiate(AetherSymbolPrefab, AetherSymbolParent, false);
                SpriteColor.SetColor(_aetherSymbol.gameObject, AetherSymbolColor, null);
                // A symbol renders only if the caller allows it and the combat UI can currently
                // show.
                _aetherSymbol.GetComponent<SpriteRenderer>().enabled = canShow && CombatUIController.Instance.CanShow;

                // on odd rows (1, 3, ...) shift everything to make them going inwards 
                if (symbolsSpawned % 2 == 1 && symbolsSpawned > 1 || symbolsSpawned == 2)
                {
                    // The first two symbols fill the top row, then placement alternates between
                    // the lowered row and the top row. With an x distance of 8 and a y distance of
                    // 3, the top row sits at x 0, 4, 8 and the lower row at x 2, 6, 10, with y -3.
                    _aetherSymbol.transform.localPosition = (Vector3.right * (AetherPreviewDistanceXAxis * (rightSideIndex + 0.5f)) / 2 + Vector3.down * AetherPreviewDistanceY);
                    ++rightSideIndex;
                }
                else
                {
                    _aetherSymbol.transform.localPosition = (Vector3.right * AetherPreviewDistanceXAxis * leftSideIndex) / 2;
                    ++leftSideIndex;
                }

                // ElementIconsSmallFilled is indexed by aether type, so it needs at least
                // AetherMainTypesAndWild entries.
                _aetherSymbol.sprite = Prefabs.Instance.ElementIconsSmallFilled[i];
                pos.Add(_aetherSymbol.transform.position);
                ++symbolsSpawned;
            }
        }

        // center spawned aether symbols
        if(pos.Count > 0)
        {
            // The bounds start as a zero-size box at the parent, so the parent point is always
            // included. For example, symbols at x 0 to 8 and y 0 to -3 give a centre of (4, -1.5),
            // and every child then shifts by (-4, 1.5).
            var bounds = new Bounds(AetherSymbolParent.position, Vector3.zero);
            foreach (var p in pos)
                bounds.Encapsulate(p);

            var offsetToCenter = AetherSymbolParent.transform.position - bounds.center;
            foreach (Transform symbol in AetherSymbolParent)
                symbol.localPosition += offsetToCenter;

            for (int n = symbolsSpawned; n < AetherSymbols.Count; n++)
                AetherSymbols[n].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Public; PreviewAction also calls it for actions without the unleash-tome glow.
    /// </summary>
    public void ClearHighlight()
    {
        SpriteOutline.ClearOutline(HighlightGlow.gameObject);
        HighlightGlow.gameObject.SetActive(false);
    }

    /// <summary>
    /// A MonsterList target colors all three arrows. Otherwise the target is cast to Monster, and
    /// only the arrow matching its initial combat position is colored while the others get the
    /// neutral sprite.
    /// </summary>
    private void SetupArrow(SpriteRenderer arrow, int arrowIndex, Sprite spriteDamage, Sprite spriteSupport, Sprite spriteNeutral, ITargetable target)
    {
        bool belongsToPlayer = Utils.IsTargetableBelongingToPlayer(target);

        if (target is MonsterList || (target as Monster).InitialCombatPositionIndex == arrowIndex)
        {
            arrow.sprite = belongsToPlayer ? spriteDamage : spriteSupport;
        }
        else
        {
            arrow.sprite = spriteNeutral;
        }
    }
}
