/*
 * Shows worthiness progress and level for player monsters only, and hides itself for every other
 * monster.
 */
using TMPro;
using UnityEngine;

public class ExplorationMonsterInfoWorthinessBar : MonoBehaviour
{
    #region Inspector
    [Header("References - Self")]
    public SpriteRenderer WorthinessBarRenderer;
    public TextMeshPro WorthinessText;
    public TextMeshPro PercentText;

    [Header("Settings")]
    [Space]
    public float MaxWidth = 82;
    public float Height = 6;
    #endregion


    #region Properties
    public Monster Monster { get; private set; }
    #endregion


    #region Runtime
    public void Init(Monster monster)
    {
        Monster = monster;

        if (monster.BelongsToPlayer)
        {
            gameObject.SetActive(true);
            UpdateWorthinessBar();
            UpdateWorthinessText();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void UpdateWorthinessBar()
    {
        // The fill is current worthiness over required worthiness, or 0 when nothing is required.
        // For example, 30 of 120 gives 0.25, a bar 20.5 wide at MaxWidth 82, and 25% in the game's
        // culture format.
        float percent = Monster.Worthiness.CurrentRequiredWorthinessTotal <= 0 ? 0 : (float)Monster.Worthiness.CurrentWorthiness / Mathf.Max(Monster.Worthiness.CurrentRequiredWorthinessTotal, 1);
        WorthinessBarRenderer.size = new Vector2(percent * MaxWidth, Height);
        PercentText.text = percent.ToString("P0", Utils.GetCultureInfo());
    }

    void UpdateWorthinessText()
    {
        WorthinessText.text = Loca.TEXT("Worthiness") + " " + GetRomanNumeral(Monster.Worthiness.WorthinessLevel);
    }

    /// <summary>
    /// Levels 1 to 5 map to Roman numerals; any other value shows I.
    /// </summary>
    string GetRomanNumeral(int i)
    {
        switch (i)
        {
            case (1):
                return "I";
            case (2):
                return "II";
            case (3):
                return "III";
            case (4):
                return "IV";
            case (5):
                return "V";
            default:
                return "I";
        }
    }
    #endregion
}
