/*
 * Fills the shrine's stats panel for one monster and shift: worthiness as a Roman numeral, level,
 * base max health for that shift, and the detailed stats display.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class MonsterShrineMenuStatsDisplay : MonoBehaviour
{
    [Header("References - Self")]
    public TextMeshPro WorthinessText;
    public TextMeshPro LevelText;
    public TextMeshPro HealthText;

    public ExplorationMonsterOverviewStatsDisplay StatsDisplay;
    
    // Public Functions
    public void SetMonster(Monster monster, EMonsterShift shift)
    {
        WorthinessText.text = GetRomanNumeral(monster.Worthiness.WorthinessLevel);
        LevelText.text = monster.LevelManager.Level.ToString();
        // Shows ??? when MaxHealth is 0 or less; otherwise shows the base max health for the given
        // shift.
        HealthText.text = monster.MaxHealth > 0 ? monster.Stats.GetBaseMaxHealth(shift).ToString() : "???";
        StatsDisplay.Init(monster, shift);
    }


    // Private Functions:
    private string GetRomanNumeral(int i)
    {
        // Levels 1 to 5 map to numerals; any other value, including 0, falls back to I.
        switch (i)
        {
            case 1:
                return "I";
            case 2:
                return "II";
            case 3:
                return "III";
            case 4:
                return "IV";
            case 5:
                return "V";
        }

        return "I";
    }
}
