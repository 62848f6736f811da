/*
 * Lets a passive refuse each incoming debuff with probability ResistChance, while previews always
 * accept the buff.
 */
using System;
using UnityEngine;

public class PassiveTenactiy : PassiveEffect
{
    public float ResistChance = 0.15f;

    public override bool CanApplyBuff(PassiveInstance instance, Buff buff)
    {
        if (IsPreview())
            return true;

        if (buff.BuffType == EBuffType.Debuff && UnityEngine.Random.Range(0f, 1f) < ResistChance)
        {
            // A successful resist consumes one stack of the buff this instance comes from, so the
            // cast requires the instance to be a BuffInstance.
            instance.Target.BuffManager.RemoveBuff(((BuffInstance)instance).Buff, 1, true);
            return false;
        }

        return true;
    }
}
