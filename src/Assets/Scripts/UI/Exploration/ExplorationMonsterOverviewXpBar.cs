/*
 * Shows a monster's experience progress as a bar and its level as localized text, reading the
 * monster that Init stores.
 */
using UnityEngine;
using TMPro;

public class ExplorationMonsterOverviewXpBar : MonoBehaviour
{

    [Space]
    [Header("Settings")]
    public float MaxWidth = 82f;
    public float Height = 6f;

    [Header("References - Self")]
    public SpriteRenderer XpBar;
    public TextMeshPro LevelText;

    public Monster Monster
    {
        get;
        private set;
    }

    public void Init(Monster monster)
    {
        Monster = monster;
        UpdateXpBar();
        UpdateLevelText();
    }

    private void UpdateXpBar()
    {
        // When no experience is needed, the bar keeps its previous size instead of dividing by
        // zero.
        if (Monster.LevelManager.ExpNeededTotal == 0)
            return;

        // For example, 50 of 200 experience gives 0.25, so the bar is 20.5 wide at the default
        // MaxWidth of 82.
        float factor = (float)Monster.LevelManager.CurrentExp / (float)Monster.LevelManager.ExpNeededTotal;
        XpBar.size = new Vector2(factor * MaxWidth, Height);
    }

    private void UpdateLevelText()
    {
        LevelText.text = Loca.TEXT_FORMAT("Lv{0}", Monster.Level.ToString());
    }
}
