/*
 * Runs outside previews after the owner finishes an action that costs aether. If that action was a
 * temporary skill, the skill is unlearned. Otherwise one existing temporary skill is dropped and a
 * temporary copy of the finished action is learned, marked with this passive's icons. Non-player
 * owners then refresh their AI's list of temporary actions.
 */
using UnityEngine;

public class PassiveBreachTheVoid : PassiveEffect
{
    public Sprite TemporaryIconSprite;
    public Sprite TemporaryIconOutline;

    public override void OnActionFinished(PassiveInstance instance, BaseAction action)
    {
        SkillInstance actionInstance = instance.Owner.State.ActionInstance;

        if (CombatStateManager.Instance.IsPreview) return;

        if (actionInstance != null && actionInstance.Action.Cost.TotalCurrentAether > 0)
        {
            if (actionInstance.IsTemporary)
            {
                instance.Owner.SkillManager.UnlearnSkill(actionInstance);

                if (!instance.Owner.BelongsToPlayer)
                {
                    instance.Owner.AI.UpdateTemporaryActions();
                }
            }
            else
            {
                BaseAction newAction;

                // Because of the break, at most one temporary skill is removed, so the owner keeps
                // no more than one extra copy made here.
                foreach (SkillInstance skill in instance.Owner.SkillManager.Actions)
                {
                    if (skill.IsTemporary)
                    {
                        instance.Owner.SkillManager.UnlearnSkill(skill);
                        break;
                    }
                }

                // The copy is looked up by the finished action's ID from world data rather than
                // taken from the performed instance.
                newAction = WorldData.Instance.GetReferenceable(action.ID, false) as BaseAction;

                SkillInstance cloneaction = instance.Owner.SkillManager.LearnSkill(newAction);
                cloneaction.IsTemporary = true;
                cloneaction.TemporaryIcon = TemporaryIconSprite;
                cloneaction.TemporaryOutline = TemporaryIconOutline;
                cloneaction.IsBreachTheVoid = true;

                if (!instance.Owner.BelongsToPlayer)
                {
                    instance.Owner.AI.UpdateTemporaryActions();
                }
            }
        }
    }
}
