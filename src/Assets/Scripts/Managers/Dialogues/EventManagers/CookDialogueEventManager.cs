/*
 * Handles the outcomes of the cook NPC event. When dialogue variables are assigned, it picks the
 * EXP range for the current biome tier and rolls the EXP reward. The choice handlers then read the
 * monster and extra data the dialogue recorded in PreviousSelection, apply a perk, EXP or
 * worthiness together with +7 corruption, and end the event. Refusing instead lowers every active
 * monster's corruption by up to 5.
 */
using UnityEngine;

#region CLAUDE_CONTEXT
// Assembly: Assembly-CSharp | Namespace: global | File: Assets/Scripts/Managers/Dialogues/EventManagers/CookDialogueEventManager.cs
// Declared types: class CookDialogueEventManager : NPCDialogueEventManager
#endregion
public class CookDialogueEventManager : NPCDialogueEventManager
{
    [Header("Settings")]
    [SerializeField] private int worthinessGainedValue;
    /// <summary>
    /// Per-tier EXP bounds, which AssignRandomEXPEventVariables copies into
    /// CalculatedRandomExpAmountMin and CalculatedRandomExpAmountMax.
    /// </summary>
    public int T1RandomExpAmountMin;
    public int T1RandomExpAmountMax;
    public int T2RandomExpAmountMin;
    public int T2RandomExpAmountMax;
    public int T3RandomExpAmountMin;
    public int T3RandomExpAmountMax;

    [Header("Calculated at runtime")]
    public int CalculatedRandomExpAmountMin;
    public int CalculatedRandomExpAmountMax;
    public int CalculatedRandomExpAmountResult;

    public void Awake()
    {
        // Registers this GameObject with PropGenerator on Awake, so PropGenerator.Instance must
        // already exist.
        PropGenerator.Instance.AddNPCEvent(this.gameObject);
    }

    public override void AssignDialogueVariables()
    {
        // Calls the base method first - if not overridden, assigns defaults
        base.AssignDialogueVariables();

        // Cook specific variables
        AssignRandomEXPEventVariables();
    }

    public void AddExtraPerk()
    {
        // Expects the last two recorded selections to be the monster and then its chosen perk.
        // SetPreviousSelection appends each option followed by the node's AdditionalChoiceData, so
        // the order of nodes decides these positions.
        Monster monster = (Monster)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 2];
        PerkInstance selectedPerk = (PerkInstance)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        monster.Stats.AddPerk(selectedPerk.Perk, selectedPerk.Multiplier);

        // mostly because he smelled really good
        monster.ModifyCorruption(7, ECorruptionSource.Any, false);

        EndEvent();
    }

    public void GrantRandomEXP()
    {
        // Unlike the other handlers, this one uses the first recorded selection.
        Monster monster = (Monster)CurrentInteraction.PreviousSelection[0];

        // mostly because he smelled really good
        monster.ModifyCorruption(7, ECorruptionSource.Any, false);

        // The EXP amount is the one rolled on CurrentInteraction, and worthiness is 0. EndEvent is
        // handed to the menu as its callback instead of being called here.
        UIController.Instance.PostCombatMenu.Open(monster, ((CookDialogueEventManager)CurrentInteraction).CalculatedRandomExpAmountResult, 0, EndEvent);
    }

    public void GrantWorthiness()
    {
        Monster monster = (Monster)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        // mostly because he smelled really good
        monster.ModifyCorruption(7, ECorruptionSource.Any, false);

        // worthinessGainedValue is read from this, not from CurrentInteraction.
        UIController.Instance.PostCombatMenu.Open(monster, 0, worthinessGainedValue, EndEvent);
    }

    public void RefuseEvent()
    {
        for (int i = 0; i < MonsterManager.Instance.Active.Count; i++)
        {
            Monster monster = MonsterManager.Instance.Active[i];
            int corruption = monster.Stats.CurrentCorruption;
            // The clamp caps the loss. Corruption 3 loses 3, corruption 12 loses 5, and zero or
            // negative corruption loses nothing.
            monster.ModifyCorruption(-1 * Mathf.Clamp(corruption, 0, 5), ECorruptionSource.Any, false);
        }

        EndEvent();
    }

    public void AssignRandomEXPEventVariables()
    {
        // Tiers other than 1 to 3 leave the previous Calculated min and max untouched.
        switch (LevelGenerator.Instance.Map.LevelBiome.Tier)
        {
            case 1:
                CalculatedRandomExpAmountMin = T1RandomExpAmountMin;
                CalculatedRandomExpAmountMax = T1RandomExpAmountMax;
                break;
            case 2:
                CalculatedRandomExpAmountMin = T2RandomExpAmountMin;
                CalculatedRandomExpAmountMax = T2RandomExpAmountMax;
                break;
            case 3:
                CalculatedRandomExpAmountMin = T3RandomExpAmountMin;
                CalculatedRandomExpAmountMax = T3RandomExpAmountMax;
                break;
        }

        LevelGenerator.Instance.StabilizeGeneration(78);
        // Random.value lies in [0,1], so the result lies in [min,max]. For example, min 10, max 20
        // and Random.value 0.46 give 10 + round(4.6) = 15.
        CalculatedRandomExpAmountResult = CalculatedRandomExpAmountMin + Mathf.RoundToInt(Random.value * (CalculatedRandomExpAmountMax - CalculatedRandomExpAmountMin));
    }
}
