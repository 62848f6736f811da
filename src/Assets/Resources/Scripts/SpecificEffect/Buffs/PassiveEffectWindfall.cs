/*
 * When the owner gains a buff of type Buff, each gained stack gets its own DoubleDeBuffChance roll
 * to add one more stack; preview calculations skip this. For example, 3 stacks at 0.3 add between
 * 0 and 3 extra stacks.
 */
using UnityEngine;

public class PassiveEffectWindfall : PassiveEffect
{
    public float DoubleDeBuffChance = 0.3f;

    public override void OnGainBuff(PassiveInstance instance, Buff buff, int stacks, Monster source)
    {
        if (IsPreview())
            return;

        if (buff.BuffType == EBuffType.Buff)
        {
            for (var i = 0; i < stacks; i++)
            {
                if (UnityEngine.Random.Range(0.0f, 1.0f) < DoubleDeBuffChance)
                {
                    instance.Target.BuffManager.AddBuff(buff, instance.Owner, instance.Source, 1);
                }
            }
        }
    }
}
