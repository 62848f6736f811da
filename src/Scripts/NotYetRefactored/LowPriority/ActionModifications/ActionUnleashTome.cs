/*
 * Fills a sub-action choice from the owner's skill picker instead of a fixed list. The first
 * request rolls actionChoiceCount temporary, Living Tome actions, each under an Aether cost 2+
 * condition, and caches them on the owner's instance of this action. Starting any sub-action
 * unlearns the tome action itself. The AI path keeps the base random pick from SubSkillList and
 * marks it as Living Tome.
 */
using System.Collections.Generic;

public class ActionUnleashTome : ActionSubselection {
  private List<SkillPicker.ECostCondition> costConditions = new List<SkillPicker.ECostCondition>();
  public int actionChoiceCount = 3;

  public override List<SkillInstance> GetSubSkills(Monster owner) {
    SkillInstance skillInstance = owner.SkillManager.GetAction(action, true);
    if (skillInstance.SubSkills == null) {
      skillInstance.SubSkills = new List<SkillInstance>();
    }
    // Filled once with three identical conditions that every roll below uses.
    if (costConditions.Count == 0) {
      costConditions.Add(SkillPicker.ECostCondition.AetherCost2Plus);
      costConditions.Add(SkillPicker.ECostCondition.AetherCost2Plus);
      costConditions.Add(SkillPicker.ECostCondition.AetherCost2Plus);
    }
    // Rolls only while the cached list is empty; the list being filled is passed to each roll.
    if (skillInstance.SubSkills.Count == 0) {
      owner.SkillManager.SkillPicker.DetermineWeightedActions(true);
      for (int i = 0; i < actionChoiceCount; i++) {
        SkillInstance item = owner.SkillManager.SkillPicker.RollAction(skillInstance.SubSkills,
          null, costConditions, null, null, null, false, false);
        skillInstance.SubSkills.Add(item);
        item.IsTemporary = true;
        item.IsLivingTome = true;
      }
    }
    return skillInstance.SubSkills;
  }

  public override SkillInstance GetAISubaction() {
    SkillInstance aISubaction = base.GetAISubaction();
    aISubaction.IsLivingTome = true;
    return aISubaction;
  }

  public override void SubActionStarted(SkillInstance subAction) {
    // Replaces the base behaviour, so no once-only variable is recorded; the tome action is
    // removed from the owner instead.
    subAction.Owner.SkillManager.UnlearnSkill(subAction.Owner.SkillManager.GetAction(action, true));
  }
}
