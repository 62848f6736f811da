/*
 * Shows a monster's corruption as a bar and its remaining health as text. Init stores the monster
 * before both update methods read it.
 */
using UnityEngine;
using TMPro;

public class ExplorationMonsterOverviewHealthBar : MonoBehaviour
{

    [Space]
    [Header("Settings")]
    public float MaxWidth = 82f;
    public float Height = 6f;

    [Header("References - Self")]
    public SpriteRenderer StressBarRenderer;
    public TextMeshPro HealthText;
    public TextMeshPro CorruptionText;

    public Monster Monster
    {
        get;
        private set;
    }

    public void Init(Monster monster)
    {
        Monster = monster;
        UpdateCorruptionBar();
        UpdateHealthText();
    }

    private void UpdateCorruptionBar()
    {
        // Guards the division below; when max health is not positive, the bar keeps whatever size
        // it had before.
        if (Monster.MaxHealth <= 0)
            return;
        // For example, 10 corruption out of 40 max health gives 0.25, so the bar is 20.5 wide at
        // the default MaxWidth of 82.
        float factor = (float)Monster.Stats.CurrentCorruption / (float)Monster.MaxHealth;
        StressBarRenderer.size = new Vector2(factor * MaxWidth, Height);
    }

    private void UpdateHealthText()
    {
        if (Monster.MaxHealth > 0)
        {
            // Remaining health is max health minus corruption, so 40 max health and 10 corruption
            // shows 30/40.
            HealthText.text = $"{Monster.MaxHealth - Monster.Stats.CurrentCorruption}/{Monster.MaxHealth}";
            // CorruptionText is optional; like the bar, it is left unchanged when max health is
            // not positive.
            if (CorruptionText != null)
            {
                CorruptionText.text = Monster.Stats.CurrentCorruption.ToString();
            }
        }
        else
        {
            HealthText.text = $"??/??";
        }
    }
}
