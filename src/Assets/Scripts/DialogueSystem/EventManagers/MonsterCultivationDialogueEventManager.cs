/*
 * Biases the selected monster's future skill picks toward the chosen type, then grants a fixed
 * amount of experience through the post-combat menu, which calls EndEvent as its callback.
 */
using UnityEngine;

public class MonsterCultivationDialogueEventManager : SmallEventDialogueEventManager
{
    [SerializeField] private int expAmount;
    [SerializeField] private float favouredTypeMultiplier;

    public void StartMonsterCultivationEvent()
    {
        Monster monster = (Monster)CurrentInteraction.GetSelection(0);
        MonsterType chosenMonsterType = (MonsterType)CurrentInteraction.GetSelection(1);

        monster.SkillManager.SkillPicker.AddLevelUpInfluence(chosenMonsterType.gameObject, favouredTypeMultiplier, 0);

        UIController.Instance.PostCombatMenu.Open(monster, expAmount, 0, EndEvent);
    }

}
