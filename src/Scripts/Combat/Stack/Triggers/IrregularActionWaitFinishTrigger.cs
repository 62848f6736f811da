/*
 * Waits at priority 10 until the monster, and its summon if one was given, have both left their
 * action cycle.
 */
using UnityEngine;

public class IrregularActionWaitFinishTrigger : CombatStackTrigger
{
    Monster summon;

    public IrregularActionWaitFinishTrigger(Monster monster, Monster summon = null)
    {
        this.summon = summon;
        Monster = monster;
        Priority = 10;
    }

    public override bool IsFinished()
    {
        return !Monster.State.IsInActionCycle && (summon == null || !summon.State.IsInActionCycle);

    }
}
