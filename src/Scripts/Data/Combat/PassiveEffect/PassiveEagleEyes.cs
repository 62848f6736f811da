/*
 * Lets the owner learn actions it sees others finish, as temporary skills. An action qualifies
 * when it is a spell or attack that is not free and not an irregular action, its caster is not a
 * summon, the owner does not know it by either lookup, and the game is not in a preview. Learned
 * skills get the temporary icons, and AI owners refresh their temporary action list afterwards.
 */
using UnityEngine;
using UnityEngine.UI;


public class PassiveEagleEyes : PassiveEffect
{
    public int AdditionalSpells = 2;

    public Sprite TemporaryIconSprite;
    public Sprite TemporaryIconOutline;


    public override void OnActionFinished(PassiveInstance instance, BaseAction action)
    {
        // Resolves the action's ID to its world referenceable, which both the known-skill checks
        // and LearnSkill use.
        BaseAction actionReferenceable = WorldData.Instance.GetReferenceable(action.ID, false) as BaseAction;
        if (action.Caster.IsSummon || instance.Owner.SkillManager.GetAction(actionReferenceable) != null || instance.Owner.SkillManager.GetAction(actionReferenceable, true) != null)
        {
            return;
        }

        if (CombatStateManager.Instance.IsPreview)
        {
            return;
        }

        if (action.IsActionType(EActionType.SpellOrAttack) && !action.IsFreeAction() && !action.Caster.State.IsIrregularAction)
        {
            // The cap is the literal 2: once there are two or more temporary skills, the first one
            // found in Actions order is unlearned before the new one is learned.
            if (GetTemporaryActionCount(instance.Owner) >= 2)
            {
                foreach (SkillInstance skill in instance.Owner.SkillManager.Actions)
                {
                    if (skill.IsTemporary)
                    {
                        instance.Owner.SkillManager.UnlearnSkill(skill);
                        break;
                    }
                }
            }

            SkillInstance action_new = instance.Owner.SkillManager.LearnSkill(actionReferenceable);
            action_new.IsTemporary = true;
            action_new.TemporaryIcon = TemporaryIconSprite;
            action_new.TemporaryOutline = TemporaryIconOutline;

            if (!instance.Owner.BelongsToPlayer)
            {
                instance.Owner.AI.UpdateTemporaryActions();
            }
        }
    }

    private int GetTemporaryActionCount(Monster monster)
    {
        int temporaryCount = 0;
        foreach (SkillInstance action in monster.SkillManager.Actions)
        {
            if (action.IsTemporary)
            {
                temporaryCount++;
            }
        }

        return temporaryCount;
    }
}
