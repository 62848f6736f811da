/*
 * Holds the stack at priority -1 until the Chernobog's animator leaves the combat transformation
 * animation.
 */
using UnityEngine;

public class ChernobogTransformActionWaitFinishTrigger : CombatStackTrigger
{
    public ChernobogTransformActionWaitFinishTrigger(Monster monster)
    {
        Monster = monster;
        Priority = -1;
    }

    public override bool IsFinished()
    {
        return ((Chernobog)Monster).Animator.CurrentAnimation != MonsterAnimator.EAnim.CombatTransformation;
    }
}
