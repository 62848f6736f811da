/*
 * Fills one credits entry and reports its height, showing either the title line or the header
 * line.
 */
using UnityEngine;
using TMPro;

public class ScrollingCreditsText : MonoBehaviour
{
    public TextMeshPro Title;
    public TextMeshPro Header;
    public TextMeshPro Text;

    public float Padding = 50;
    public float PaddingHeader = 100;

    public int TotalHeight { get; set; }

    public void SetText(string title, string text, bool isHeader)
    {
        Title.text = title;
        Header.text = title;
        Text.text = text;

        Title.gameObject.SetActive(isHeader == false);
        Header.gameObject.SetActive(isHeader == true);

        // Rebuilding the mesh now makes textBounds reflect the new text.
        Text.ForceMeshUpdate();

        // Headers take PaddingHeader; other entries take the text height plus Padding, so 37.4 +
        // 50 gives 87.
        TotalHeight = Mathf.RoundToInt((isHeader == true ? PaddingHeader : Text.textBounds.size.y + Padding));
    }
}
