/*
 * Holds the current options data, which InitOptions replaces with a fresh object, and turns its
 * stored language and combat speed numbers into an ELanguage and a speed multiplier; the shared
 * instance comes from GameController.
 */
using UnityEngine;

public class OptionsManager : MonoBehaviour
{
    public static OptionsManager Instance => GameController.Instance.OptionsManager;

    [Header ("Game Options")]
    public OptionsSaveGameData OptionsData;

    public void InitOptions()
    {
        OptionsData = new OptionsSaveGameData ();
    }

    public ELanguage GetLanguage()
    {
        return (ELanguage) OptionsData.Language;
    }

    public float GetCombatSpeedMultiplicator()
    {
        // Each step adds 0.25, so setting 2 gives 1.5, and any value outside 0 to 4 gives 1.
        switch (OptionsData.CombatSpeed)
        {
            case 0: return 1f;
            case 1: return 1.25f;
            case 2: return 1.5f;
            case 3: return 1.75f;
            case 4: return 2f;
            default: return 1f;
        }
    }

    public float TutorialTimeLock = 0.65f;
    public float DialogueOptionTimeLock = 1.0f;

    [Space]
    [Header("Debug Settings")]
    public int MonsterAetherMultiplier = 1;
}
