/*
 * Shows a monster's progress toward its required worthiness as a bar and its worthiness level as a
 * Roman numeral. Init stores the monster before both updates read it.
 */
using UnityEngine;
using TMPro;

public class ExplorationMonsterOverviewWorthinessBar : MonoBehaviour
{

    [Space]
    [Header("Settings")]
    public float MaxWidth = 82f;
    public float Height = 6f;

    [Header("References - Self")]
    public SpriteRenderer WorthinessBarRenderer;
    public TextMeshPro WorthinessText;

    public Monster Monster
    {
        get;
        private set;
    }

    public void Init(Monster monster)
    {
        Monster = monster;
        UpdateWorthinessBar();
        UpdateWorthinessText();
    }

    private void UpdateWorthinessBar()
    {
        // The factor is current worthiness over the required total, and a total of zero or less
        // gives an empty bar. For example, 15 of 60 gives 0.25, which is 20.5 wide at the default
        // MaxWidth.
        float factor = Monster.Worthiness.CurrentRequiredWorthinessTotal <= 0 ? 0 : (float)Monster.Worthiness.CurrentWorthiness / (float)Mathf.Max(Monster.Worthiness.CurrentRequiredWorthinessTotal, 1);
        WorthinessBarRenderer.size = new Vector2(factor * MaxWidth, Height);
    }

    private void UpdateWorthinessText()
    {
        WorthinessText.text = this.GetRomanNumeral(Monster.Worthiness.WorthinessLevel);
    }

    private string GetRomanNumeral(int i)
    {
        switch (i)
        {
            case 1: return "I";
            case 2: return "II";
            case 3: return "III";
            case 4: return "IV";
            case 5: return "V";
            // Only levels 1 to 5 have their own numeral; any other level, including 0 or 6, is
            // shown as I.
            default: return "I";
        }
    }
}
