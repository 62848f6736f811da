/*
 * Renders one keyword tooltip: it builds rich text from the keyword's coloured name and its
 * description, measures the text, and resizes the background, border and shade to fit. Open leaves
 * Height set so that a list can stack tooltips.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class KeywordTooltip : MonoBehaviour
{
    public TextMeshPro Description;
    public SpriteRenderer Background;
    public SpriteRenderer Border;
    public SpriteRenderer Shade;
    
    public TMP_FontAsset Font;

    public int BackgroundToTextBuffer = 10;
    public int BackgroundToTextBufferShrinked = 6;

    public int ShadeOffsetFromTop = -6;

    public int BaseFontSize = 85;
    public int NameFontSize = 100;
    
    public int Height { get; set; }

    public void Open(Keyword keyword, List<Keyword> allKeywords, int sizeReduction)
    {
        gameObject.SetActive(true);
        var description = keyword.GetDescription();
        // sizeReduction lowers the description and name font sizes by the same amount.
        description = "<size=" + (BaseFontSize - sizeReduction) + ">" + ColorCodes.ReplaceTextHighlights(description) + "</size>";
        var name = ColorCodes.FormatTextColor($"<size={NameFontSize - sizeReduction}>" +
            $"<font=\"AlegreyaSC-Bold SDF\">{keyword.GetName()}</font></size>", keyword.Color);

        Description.text = " " + name + " " + description;

        // Makes TextMeshPro regenerate now, so textBounds reflects the new text before it is
        // measured.
        Description.ForceMeshUpdate();
        int buffer = sizeReduction > 0 ? BackgroundToTextBufferShrinked : BackgroundToTextBuffer;
        // Height is the rounded text height plus the buffer above and below; for example, 48 with
        // a buffer of 10 gives 68.
        Height = Utils.RoundToEven(Description.textBounds.size.y) + buffer * 2;

        Background.size = new Vector2(Background.size.x, Height);
        Border.size = new Vector2(Border.size.x, Height);
        
        // Pins the shade to the background's top edge, shifted by ShadeOffsetFromTop.
        Shade.transform.localPosition =
            new Vector3(Shade.transform.localPosition.x,
                Background.size.y / 2 - Shade.size.y / 2 + ShadeOffsetFromTop, Shade.transform.localPosition.z);
    }
}
