/*
 * Per-monster state of a passive trait, with each activation bracketed by StartIteration and
 * EndIteration. The constructor scans the trait's effects: a PassiveSyncRandom makes one random
 * roll shared across the iteration, and an effect refusing the trigger stack keeps the instance
 * off CombatController's PassivesTriggerStack. EndIteration restores the Target saved at start, so
 * effects may retarget within an iteration. Stacks begins at 1.
 */
using UnityEngine;

public class PassiveInstance : SkillInstance
{
    public PassiveEffect PassiveEffect { get; set; }
    public Monster Target { get; set; }
    public virtual int Stacks { get; set; }
    public virtual int CalculatedStacks => Stacks;
    public virtual System.Collections.Generic.List<PassiveEffect> PassiveEffectList => Trait.PassiveEffectList;
    public bool IsGettingAddedToTriggerStack { get; set; }
    public int TriggerNumber { get; set; }
    
    private bool HasSyncRandom;
    private Monster syncTarget;
    private float syncRandom;
    private Monster resetTarget;

    public PassiveInstance(Referenceable source, Monster owner) : base(source, owner)
    {
        IsGettingAddedToTriggerStack = true;
        if (Trait != null)
        {
            foreach (var effect in PassiveEffectList)
            {
                if (effect is PassiveSyncRandom)
                {
                    HasSyncRandom = true;
                }

                if (!effect.IsAddedToTriggerStack())
                {
                    // A single refusing effect excludes the whole instance from the trigger stack.
                    IsGettingAddedToTriggerStack = false;
                }
            }
        }

        Stacks = 1;
    }

    public void StartIteration()
    {
        if (IsGettingAddedToTriggerStack)
        {
            CombatController.Instance.PassivesTriggerStack.Add(this);
        }
        resetTarget = Target;
        if (HasSyncRandom)
        {
            // Rolled once here so every GetSyncRandom call in this iteration returns the same
            // value.
            syncRandom = Random.Range(0f, 1f);
        }
    }

    public void EndIteration()
    {
        if (IsGettingAddedToTriggerStack)
        {
            CombatController.Instance.PassivesTriggerStack.Remove(this);
        }

        Target = resetTarget;

    }

    /// <summary>
    /// One sync target is kept for the instance, whatever skill is passed.
    /// </summary>
    public void SetSyncTarget(SkillInstance skill, Monster target)
    {
        syncTarget = target;
    }

    public Monster GetSyncTarget(SkillInstance skill)
    {
        return syncTarget;
    }

    public float GetSyncRandom(SkillInstance skill)
    {
        if (HasSyncRandom)
        {
            return syncRandom;
        }

        return Random.Range(0, 1f);
    }
}
