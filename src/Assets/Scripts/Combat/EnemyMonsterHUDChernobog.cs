/*
 * A HUD variant for a Chernobog monster. When the monster previews several actions, each temporary
 * skill has its preview moved next to the arm that corrupted the matching action on an opposing
 * monster, using a per-arm offset. If no arm is found, the preview's position is reset. With one
 * action or none, it uses the base behaviour.
 */
using TMPro;
using UnityEngine;

public class EnemyMonsterHUDChernobog : EnemyMonsterHUD
{
    public Vector3 FrontArmOffset;
    public Vector3 BackArmOffset;

    protected override void PreviewActions()
    {
        if (Monster.AI.PreviewActionCount > 1)
        {
            for (int i = 0; i < Monster.AI.PreviewActionCount; ++i)
            {
                EnemyActionPreview actionPreview = GetPreviewByIndex(i);
                SkillInstance skill = Monster.AI.PickedActionList[i].Action;
                ITargetable target = Monster.AI.PickedActionList[i].Target;
                // Only temporary skills are repositioned; other previews keep whatever position
                // they already have.
                if (skill.IsTemporary)
                {
                    Chernobog chernobog = (Chernobog)Monster;
                    ChernobogArm associatedArm = CheckForAssociatedArm(skill.Action.ID);
                    if (associatedArm != null)
                    {
                        // The position is the arm's local position plus FrontArmOffset or
                        // BackArmOffset, chosen by IsFrontArm.
                        actionPreview.ForcePosition(associatedArm.transform.localPosition + (associatedArm.IsFrontArm ? FrontArmOffset : BackArmOffset));
                    }
                    else
                    {
                        actionPreview.ResetPosition();
                    }
                }
                actionPreview.PreviewAIPickedAction(skill, target);
            }
        }
        else
        {
            base.PreviewActions();
        }
    }

    /// <summary>
    /// Searches every opposing monster's actions for one with the same action ID and a Corrupted
    /// value above 0. It returns the front arm if that arm is a corruption source, else the back
    /// arm, and the first match wins. It returns null if nothing matches. The cast requires Monster
    /// to be a Chernobog and throws otherwise.
    /// </summary>
    private ChernobogArm CheckForAssociatedArm(int ActionID)
    {
        Chernobog chernobog = (Chernobog)Monster;
        foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(Monster))
        {
            foreach (SkillInstance captureAction in monster.SkillManager.Actions)
            {
                if (captureAction.Action.ID == ActionID && captureAction.Corrupted.Value > 0)
                {
                    if (captureAction.Corrupted.HasSource(chernobog.FrontArm))
                    {
                        return chernobog.FrontArm;
                    }
                    else if (captureAction.Corrupted.HasSource(chernobog.BackArm))
                    {
                        return chernobog.BackArm;
                    }
                }
            }
        }
        return null;
    }
}
