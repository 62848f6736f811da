/*
 * Carries out the witch's dialogue outcomes. These are swapping a monster's perk, rerolling a
 * skill or trait through the post-combat menu, giving experience to a random active monster on
 * refusal, and tutorial rewards. Choices are read from the interaction's previous selections by
 * position. Each outcome finishes through EndEvent, either directly or as the callback of a menu
 * or popup. The refusal experience is picked from the biome tier whenever dialogue variables are
 * assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class WitchDialogueEventManager : NPCDialogueEventManager
{
    [Header("Settings")]
    [SerializeField] private int tutorialEventEXP = 1;

    public int T1RefuseExpAmount;
    public int T2RefuseExpAmount;
    public int T3RefuseExpAmount;

    [Header("Calculated at runtime")]
    public int CalculatedRefuseExpAmount;

    public void Awake()
    {
        // Outside the tutorial and story teaser areas, this game object is registered with the
        // prop generator as an NPC event.
        if (ExplorationController.Instance.CurrentArea != EArea.Tutorial && ExplorationController.Instance.CurrentArea != EArea.StoryTeaser)
        {
            PropGenerator.Instance.AddNPCEvent(gameObject);
        }
    }

    public override void AssignDialogueVariables()
    {
        base.AssignDialogueVariables();
        AssignRefuseExpAmount();
    }

    public void ReplacePerk()
    {
        List<int> perkIndex = CurrentInteraction.PreviousSelectionIndex;
        // The old perk's position comes from the third-to-last selection index. The monster and
        // the new perk are the last two selections, so the dialogue must end with the monster
        // choice followed by the perk choice.
        int index = perkIndex[perkIndex.Count - 3];
        PerkInstance oldPerk = (PerkInstance) CurrentInteraction.PreviousSelection[index];
        Monster newTaker = (Monster) CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 2];
        PerkInstance newPerk = (PerkInstance) CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        newTaker.Stats.RemovePerk(oldPerk);
        newTaker.Stats.AddPerk(newPerk.Perk, newPerk.Multiplier);

        EndEvent();
    }

    public void RerollAction()
    {
        // Pushes the InMenu state layer first. It then unlearns the selected skill and passes it
        // to the menu in PickSpell mode, with EndEvent as the callback.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu);
        Monster absorber = (Monster) CurrentInteraction.PreviousSelection[0];
        SkillInstance skillToAbsorb = (SkillInstance) CurrentInteraction.PreviousSelection[1];
        absorber.SkillManager.UnlearnSkill(skillToAbsorb);
        UIController.Instance.PostCombatMenu.Open(absorber, EndEvent, SkillPicker.ELevelUpType.PickSpell, skillToAbsorb);
    }

    public void RerollTrait()
    {
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu);
        Monster absorber = (Monster) CurrentInteraction.PreviousSelection[0];
        PassiveInstance passiveToAbsorb = (PassiveInstance) CurrentInteraction.PreviousSelection[1];
        absorber.SkillManager.UnlearnSkill(passiveToAbsorb);
        UIController.Instance.PostCombatMenu.Open(absorber, EndEvent, SkillPicker.ELevelUpType.PickTrait, passiveToAbsorb);
    }

    public void RefuseEvent()
    {
        List<Monster> activeMonsters = MonsterManager.Instance.Active;
        Monster randomAbsorber = Utils.DetermineRandom(activeMonsters);

        // The amount comes from the current interaction's CalculatedRefuseExpAmount, not from this
        // component's.
        UIController.Instance.PostCombatMenu.Open(randomAbsorber, ((WitchDialogueEventManager)CurrentInteraction).CalculatedRefuseExpAmount, 0, EndEvent);
    }

    public void GrantTutorialEXP()
    {
        UIController.Instance.PostCombatMenu.Open(tutorialEventEXP, 0, EndEvent);
        CurrentInteraction.GetComponent<DialogueInteractable>().StartAutomatically = false;
    }

    public void GrantBlankMemento()
    {
        InventoryManager.Instance.AddBlankMemento();

        PopupController.Instance.Open(
            Loca.TEXT("Reward"),
            Loca.TEXT_FORMAT("You gained {0} Blank Memento!", 1),
            EndEvent);

        CurrentInteraction.GetComponent<DialogueInteractable>().StartAutomatically = false;
    }

    void AssignRefuseExpAmount()
    {
        // Tiers 1 to 3 select the T1 to T3 amounts. Any other tier, such as 4, leaves
        // CalculatedRefuseExpAmount at its earlier or serialized value.
        switch (LevelGenerator.Instance.Map.LevelBiome.Tier)
        {
            case 1:
                CalculatedRefuseExpAmount = T1RefuseExpAmount;
                break;
            case 2:
                CalculatedRefuseExpAmount = T2RefuseExpAmount;
                break;
            case 3:
                CalculatedRefuseExpAmount = T3RefuseExpAmount;
                break;
        }
    }
}
