/*
 * Colours one label and perk text per worthiness level by whether the monster has reached that
 * level, and sizes a bar by its progress toward the required worthiness; the class is marked
 * obsolete.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class WorthinessLevelDisplay
{ 
    public TextMeshPro Label;
    public TextMeshPro PerkDescription;
}

[Obsolete("This class should no longer be used")]
public class MonsterShrineMenuWorthinessDisplay : MonoBehaviour
{
    [Header("References - Self")]
    public SpriteRenderer WorthinessBar;

    public WorthinessLevelDisplay[] WorthinessLevelDisplays;

    [Header("Settings")]
    public float BarWidth = 200;
    public float BarHeight = 7;
    public Color UnlockedColor;
    public Color LockedColor;

    // Public Functions
    public void SetMonster(Monster monster)
    {
        for (int i = 0; i < WorthinessLevelDisplays.Length; i++)
        {
            // Display i counts as unlocked once WorthinessLevel exceeds i; e.g. level 2 unlocks
            // displays 0 and 1.
            bool unlocked = monster.Worthiness.WorthinessLevel > i;

            WorthinessLevelDisplays[i].Label.color = unlocked ? UnlockedColor : LockedColor;
            WorthinessLevelDisplays[i].PerkDescription.color = unlocked ? UnlockedColor : LockedColor;

            // Perk i fills display i; missing or null perks show a dash.
            if (i < monster.Stats.Perks.Count && monster.Stats.Perks[i] != null)
            {
                WorthinessLevelDisplays[i].PerkDescription.text = monster.Stats.Perks[i].GetShortDescription();
            }
            else
            {
                WorthinessLevelDisplays[i].PerkDescription.text = Loca.TEXT("-");
            }
        }


        // bar
        float progress = (monster.Worthiness.CurrentRequiredWorthinessTotal <= 0) ? 0 : monster.Worthiness.CurrentWorthiness / Mathf.Max(monster.Worthiness.CurrentRequiredWorthinessTotal, 1);

        // Progress is 0 when the required total is 0 or less, and the Max keeps the divisor at
        // least 1; a progress of 0.5 with the default BarWidth of 200 gives a bar 100 wide and 7
        // high.
        WorthinessBar.size = new Vector2(progress * (float)BarWidth, (float)BarHeight);
    }
}
