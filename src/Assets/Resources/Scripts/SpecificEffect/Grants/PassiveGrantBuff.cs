/*
 * Grants buff stacks to a triggered target. The buff is either a fixed GrantBuff, a coin flip
 * between GrantBuff and OtherGrantBuff, or several random buffs of one type. The instance
 * multiplier scales either the trigger chance or the stack count, never both. Targets can be
 * limited to those already holding a specific buff, aethermancers are excluded, and granted stacks
 * can be recorded as temporary on the resulting buff instance. AppliedBuff and AppliedBuffs report
 * what the effect may apply.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class PassiveGrantBuff : PassiveTriggeredEffect
{
    public int Stacks = 1;
    public float Chance = 1f;
    public bool MultiplyStacksWithMultiplier;
    public bool OnlyApplyToTargetsWithSpecificBuff;
    [DrawIf("OnlyApplyToTargetsWithSpecificBuff", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public GameObject BuffNeededToApplyToTarget;
    public bool UseRandomBuff;
    [DrawIf("UseRandomBuff", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public bool OrBuffOption;
    [FormerlySerializedAs("BuffType")]
    [DrawIf("UseRandomBuff", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public GameObject GrantBuff;
    [DrawIf("UseRandomBuff", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    [DrawIf("OrBuffOption", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public GameObject OtherGrantBuff;
    [DrawIf("UseRandomBuff", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public EBuffType BuffType;
    [DrawIf("UseRandomBuff", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public int AmountOfDifferentBuffs = 1;
    public bool IsTemporary;

    protected override float GetTriggerChance(SkillInstance instance)
    {
        if (Chance < 1.0f && CombatStateManager.Instance.IsPreview)
        {
            return 0.0f;
        }
        // Example: Chance 0.4 with multiplier 2 gives 0.8 when stacks are not multiplied; a result
        // above 1 is returned as is.
        return MultiplyStacksWithMultiplier == false ? Chance * instance.Multiplier : Chance;
    }

    protected override float TriggerPriority => TriggerPrioBuff;

    protected override bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param)
    {
        // Aethermancer targets never receive buffs from this effect.
        return target.IsAethermancer == false;
    }

    protected override int GetTriggerCount(PassiveInstance instance)
    {
        // When the effect is held by a buff and triggered by retaliation, it fires once per stack
        // of that buff.
        if (instance is BuffInstance && Trigger == ETriggerType.OnRetaliate)
            return instance.Stacks;
        return 1;
    }

    public override GameObject AppliedBuff
    {
        get
        {
            // Random buffs have no single known buff, so null is reported.
            if(UseRandomBuff)
                return null;
            // A grant that re-applies the buff that triggered it reports null.
            if(Trigger == ETriggerType.OnReceiveBuff && TriggerBuff == GrantBuff)
                return null;
            return GrantBuff;
        }
    }
    
    /// <summary>
    /// Cache filled on the first read of AppliedBuffs; it is not rebuilt if GrantBuff changes
    /// later.
    /// </summary>
    private List<GameObject> tempAppliedBuffs;

    public override List<GameObject> AppliedBuffs
    {
        get
        {
            if (GrantBuff != null)
            {
                var randomBuffScript = GrantBuff.GetComponent<RandomBuff>();
                if (randomBuffScript != null)
                {
                    // The RandomBuff component's candidate list is copied only once, on first
                    // access.
                    if (tempAppliedBuffs == null)
                    {
                        tempAppliedBuffs = new List<GameObject>();
                        foreach (var appliedBuff in randomBuffScript.RandomBuffList)
                        {
                            tempAppliedBuffs.Add(appliedBuff.gameObject);
                        }
                    }
                    return tempAppliedBuffs;
                }
            }

            // Null when GrantBuff is missing or is not a random-buff prefab.
            return null;
        }
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        if (target == null)
            return;

        // Random outcomes are skipped in previews instead of showing one possible result.
        if (OrBuffOption || UseRandomBuff)
        {
            if (IsPreview())
                return;
        }

        int stacks = GetStackCount(instance);
        
        // Truncates toward zero: 1 stack at multiplier 1.5 gives 1, and at multiplier 0.5 gives 0.
        stacks = MultiplyStacksWithMultiplier ? (int)(stacks * instance.Multiplier) : stacks;
        
        // The target must already hold at least one stack of the required buff.
        if(OnlyApplyToTargetsWithSpecificBuff && target.BuffManager.GetBuffStacks(BuffNeededToApplyToTarget.GetComponent<Buff>()) == 0)
            return;

        if (UseRandomBuff)
        {
            // Each random buff receives the full stack count.
            foreach (var buff in GameController.Instance.Prefabs.GetRandomBuffs(AmountOfDifferentBuffs, BuffType))
            {
                target.BuffManager.AddBuff(buff, instance.Owner, instance.Source, stacks);
            }
        }
        else
        {
            var grantBuff = GrantBuff.GetComponent<Buff>();
            // With OrBuffOption, OtherGrantBuff is picked half the time.
            if (OrBuffOption && UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f)
            {
                grantBuff = OtherGrantBuff.GetComponent<Buff>();
            }

            target.BuffManager.AddBuff(grantBuff, instance.Owner, instance.Source, stacks);

            if (IsTemporary)
            {
                // The temporary count is raised after AddBuff, so it adds to any temporary stacks
                // the instance already had.
                var buffInstance = target.BuffManager.GetBuff(grantBuff);
                if (buffInstance != null)
                {
                    buffInstance.TemporaryStacks += stacks;
                }
            }
        }
    }

    public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
    {
        if (parameterIndex == 2 && !MultiplyStacksWithMultiplier)
        {
            return instance.Multiplier;
        }

        if (parameterIndex == 1 && MultiplyStacksWithMultiplier)
        {
            return instance.Multiplier;
        }

        return 1;
    }

    /// <summary>
    /// The percentage is truncated, so 0.333 shows as 33%; the name always comes from GrantBuff.
    /// </summary>
    public override string GetDescription(PassiveInstance instance)
    {
        float chance = MultiplyStacksWithMultiplier == false ? Chance * instance.Multiplier : Chance;
        return Loca.TEXT_FORMAT("{0} Chance to gain {1} on hit.", ((int)(chance * 100)).ToString() + "%", GrantBuff.GetComponent<Buff>().GetName());
    }

    /// <summary>
    /// Lets subclasses supply a different base stack count, which is then scaled by the multiplier.
    /// </summary>
    protected virtual int GetStackCount(PassiveInstance instance)
    {
        return Stacks;
    }
}
