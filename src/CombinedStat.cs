/*
 * Keeps a number made from a base value plus an ordered list of modifiers, each tagged with the
 * monster and referenceable that produced it. The mutating methods finish by calling
 * RecalculateTotal. It folds the Add, Min and Max entries in list order first, then the Multiplier
 * and DiminishingMultiplier entries, and caches the total in Value and each entry's contribution
 * in its ModifiedDelta. Those cached deltas drive the later operations: RemoveValue spends Add
 * entries like shield layers, Subtract and AddUpToALimit copy them from another stat, and
 * GetPotentialValueIgnoringReduction sums the positive ones. OnCombatEnd, OnRoundStart and
 * OnActionEnd drop the entries whose reset type matches that event.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombinedStat
{
    public enum EModifyType
    {
        Add,
        Min,
        Max,
        Multiplier,
        DiminishingMultiplier
    }

    public struct StatSourcePair
    {
        public Monster SourceMonster;
        public Referenceable Source;
        public float Value;
        public EModifyType ModifyType;
        public float ModifiedDelta;
        public EVariableResetType VariableResetType;

        /// <summary>
        /// True for the two multiplicative types, so RecalculateTotal applies them in its second
        /// pass, after every additive and clamping entry.
        /// </summary>
        public bool CalculateLate
        {
            get
            {
                return ModifyType == EModifyType.Multiplier || ModifyType == EModifyType.DiminishingMultiplier;
            }
        }

        public StatSourcePair(Monster sourceMonster, Referenceable source, float value, EModifyType modifyType, EVariableResetType variableResetType = EVariableResetType.Never)
        {
            SourceMonster = sourceMonster;
            Source = source;
            Value = value;
            ModifyType = modifyType;
            ModifiedDelta = 0;
            VariableResetType = variableResetType;
        }

        /// <summary>
        /// A summon's contribution is credited to its caster; the cast assumes that IsSummon is
        /// only true on Summon instances.
        /// </summary>
        public Monster GetSourcemonsterForWorthiness()
        {
            if (SourceMonster.IsSummon)
            {
                return ((Summon)SourceMonster).SummonCaster;
            }
            else
            {
                return SourceMonster;
            }
        }

        /// <summary>
        /// Stores this entry's effect in ModifiedDelta and returns the new total. Min with total 10
        /// and Value 6 gives delta -4 and returns 6. Max with total 3 and Value 5 gives delta 2.
        /// Multiplier with total 10 and Value 1.5 gives delta 5 and returns 15.
        /// DiminishingMultiplier moves the total toward 1 by the fraction Value, so 0.4 with 0.5
        /// gives 0.7.
        /// </summary>
        public float Calculate(float total)
        {
            switch (ModifyType)
            {
                case EModifyType.Add:
                    ModifiedDelta = Value;
                    return total + Value;
                case EModifyType.Min:
                    ModifiedDelta = total > Value ? Value - total : 0;
                    return Mathf.Min(total, Value);
                case EModifyType.Max:
                    ModifiedDelta = total < Value ? Value - total : 0;
                    return Mathf.Max(total, Value);
                case EModifyType.Multiplier:
                    ModifiedDelta = total * Value - total;
                    return total + ModifiedDelta;
                case EModifyType.DiminishingMultiplier:
                    ModifiedDelta = (1 - total) * Value;
                    return total + ModifiedDelta;
            }
            // Unreachable for the five defined types; any other value leaves the total and
            // ModifiedDelta unchanged.
            return total;
        }
    }

    /// <summary>
    /// Clear writes this field directly, which skips the setter's recalculation so it can clear and
    /// recalculate once.
    /// </summary>
    private float baseValue;
    /// <summary>
    /// Order matters: Min and Max clamp whatever came before them, and RemoveValue, Subtract and
    /// GetInitialSource all read the entries front to back.
    /// </summary>
    public List<StatSourcePair> Stack { get; set; }

    /// <summary>
    /// Cached result of RecalculateTotal; a value written here directly is replaced at the next
    /// recalculation.
    /// </summary>
    public float Value { get; set; }

    public int ValueInt
    {
        get
        {
            // Truncates toward zero, so -2.7 becomes -2, while CeilToInt below turns 2.1 into 3.
            return (int)Value;
        }
    }
    public int CeilToInt
    {
        get
        {
            return Mathf.CeilToInt(Value);
        }
    }
    public float BaseValue
    {
        get
        {
            return baseValue;
        }
        set
        {
            baseValue = value;
            RecalculateTotal();
        }
    }

    /// <summary>
    /// Base 10 with entries [Multiplier 2, Add 5] gives (10 + 5) * 2 = 30, not 10 * 2 + 5 = 25,
    /// because the multiplier waits for the second pass.
    /// </summary>
    private void RecalculateTotal()
    {
        float result = BaseValue;
        // Calculate all additive / negative effects first
        for (int i = 0; i < Stack.Count; i++)
        {
            if (!Stack[i].CalculateLate)
            {
                // StatSourcePair is a struct, so the entry is copied, updated by Calculate, and
                // written back, or its new ModifiedDelta would be lost.
                var pair = Stack[i];
                result = pair.Calculate(result);
                Stack[i] = pair;
            }
        }

        // Calculate laters after so that multiplications stack properly on-top of additional damage
        for (int i = 0; i < Stack.Count; i++)
        {
            if (Stack[i].CalculateLate)
            {
                var pair = Stack[i];
                result = pair.Calculate(result);
                Stack[i] = pair;
            }
        }

        Value = result;
    }

    /// <summary>
    /// Adds only the positive cached deltas, so base 10 with Add 5 and a Min that cut 3 gives 15;
    /// the deltas are those of the last recalculation.
    /// </summary>
    public float GetPotentialValueIgnoringReduction()
    {
        float result = BaseValue;
        for (int i = 0; i < Stack.Count; i++)
        {
            if (Stack[i].ModifiedDelta > 0)
            {
                result += Stack[i].ModifiedDelta;
            }
        }
        return result;
    }
    public bool HasMonsterSource(Monster monster)
    {
        foreach (StatSourcePair sourcePair in Stack)
        {
            if (sourcePair.SourceMonster == monster)
            {
                return true;
            }
        }
        return false;
    }
    public bool HasSource(Referenceable source)
    {
        foreach (StatSourcePair sourcePair in Stack)
        {
            if (sourcePair.Source == source)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns the monster of the oldest entry, or null when there are no entries.
    /// </summary>
    public Monster GetInitialSource()
    {
        if (Stack.Count > 0)
        {
            return Stack[0].SourceMonster;
        }
        return null;
    }
    public int GetModifierCountFromSource(Referenceable source)
    {
        int result = 0;
        foreach (StatSourcePair sourcePair in Stack)
        {
            if (sourcePair.Source == source)
            {
                result++;
            }
        }
        return result;
    }

    public CombinedStat()
    {
        Stack = new();
    }
    /// <summary>
    /// Stack is created before BaseValue is set, because the setter runs RecalculateTotal, which
    /// reads Stack.
    /// </summary>
    public CombinedStat(float baseValue)
    {
        Stack = new();
        BaseValue = baseValue;
    }
    /// <summary>
    /// The base stays 0 and the amount becomes an Add entry, so it keeps a source and can later be
    /// removed, overwritten or reset.
    /// </summary>
    public CombinedStat(SkillInstance skill, float baseValue, EVariableResetType variableResetType = EVariableResetType.Never)
    {
        Stack = new();
        Add(skill, baseValue, EModifyType.Add, variableResetType);
    }
    public CombinedStat(Monster sourceMonster, Referenceable source, float baseValue, EVariableResetType variableResetType = EVariableResetType.Never)
    {
        Stack = new();
        Add(sourceMonster, source, baseValue, EModifyType.Add, variableResetType);
    }

    /// <summary>
    /// Scales only the base and the Add and Min values; Max and multiplier entries keep their
    /// values. Base 10 with Add 4 times 2 gives 20 + 8 = 28.
    /// </summary>
    public void MultiplyEverythingOnStack(float multiplier)
    {
        BaseValue *= multiplier;
        for (int i = 0; i < Stack.Count; i++)
        {
            StatSourcePair pair = Stack[i];
            if (pair.ModifyType == EModifyType.Add || pair.ModifyType == EModifyType.Min)
            {
                pair.Value *= multiplier;
                Stack[i] = pair;
            }
        }
        RecalculateTotal();
    }
    public void Add(SkillInstance instance, float modifier, EModifyType modifyType = EModifyType.Add, EVariableResetType variableResetType = EVariableResetType.Never)
    {
        Add(instance.Owner, (Referenceable)instance.Source, modifier, modifyType, variableResetType);
    }
    public void Overwrite(SkillInstance instance, float modifier, EModifyType modifyType = EModifyType.Add, EVariableResetType variableResetType = EVariableResetType.Never)
    {
        Overwrite(instance.Owner, (Referenceable)instance.Source, modifier, modifyType, variableResetType);
    }
    /// <summary>
    /// A zero-valued entry of any type except Min and Max is not stored and the total is not
    /// recalculated; zero Min and Max entries are kept because they still clamp.
    /// </summary>
    public void Add(Monster sourceMonster, Referenceable source, float modifier, EModifyType modifyType = EModifyType.Add, EVariableResetType variableResetType = EVariableResetType.Never)
    {
        if (modifier == 0 && modifyType != EModifyType.Max && modifyType != EModifyType.Min)
        {
            return;
        }
        Stack.Add(new(sourceMonster, source, modifier, modifyType, variableResetType));
        RecalculateTotal();
    }
    /// <summary>
    /// Replaces the first entry matching both monster and source in place, so it keeps its position
    /// in the list; otherwise it appends through Add, which drops zero values.
    /// </summary>
    public void Overwrite(Monster sourceMonster, Referenceable source, float modifier, EModifyType modifyType = EModifyType.Add, EVariableResetType variableResetType = EVariableResetType.Never)
    {
        bool foundExisting = false;
        for (int i = 0; i < Stack.Count; i++)
        {
            StatSourcePair pair = Stack[i];
            if (pair.SourceMonster == sourceMonster && pair.Source == source)
            {
                pair.Value = modifier;
                pair.ModifyType = modifyType;
                pair.VariableResetType = variableResetType;
                Stack[i] = pair;
                foundExisting = true;
                break;
            }
        }

        if (!foundExisting)
        {
            Add(sourceMonster, source, modifier, modifyType, variableResetType);
        }
        else
        {
            RecalculateTotal();
        }
    }

    public void Add(CombinedStat other)
    {
        Stack.AddRange(other.Stack);
        RecalculateTotal();
    }
    /// <summary>
    /// Adds copies of the other stat's Add deltas until the limit is reached. With Value 7, limit
    /// 10 and deltas 2 and 5, it adds 2, then min(1, 5) = 1, stops at 10 and returns 3. If Value
    /// already exceeds the limit, the first delta is negative and pulls Value down to the limit.
    /// </summary>
    public int AddUpToALimit(CombinedStat other, int limit)
    {
        int startingValue = ValueInt;
        foreach (StatSourcePair pair in other.Stack)
        {
            if (pair.ModifyType == EModifyType.Add)
            {
                float delta = Mathf.Min(limit - Value, pair.ModifiedDelta);

                Add(pair.SourceMonster, pair.Source, delta);
                if (Value >= limit)
                {
                    break;
                }
            }
        }
        return ValueInt - startingValue;
    }
    /// <summary>
    /// Spends Add entries front to back, like shield layers, crediting each entry's monster with
    /// what it absorbed. With Add entries 3 and 5, removing 4 deletes the first and credits 3, then
    /// cuts the second to 4 and credits 1.
    /// </summary>
    public void RemoveValue(Monster monster, float value)
    {
        for (int i = 0; i < Stack.Count; i++)
        {
            if (Stack[i].ModifyType == EModifyType.Add)
            {
                if (value >= Stack[i].ModifiedDelta)
                {
                    value -= Stack[i].ModifiedDelta;
                    Stack[i].SourceMonster.Worthiness.OnShieldPreventedDamage(monster, Stack[i].ModifiedDelta);
                    Stack.RemoveAt(i);
                    // Steps back so the entry that shifted into index i is examined next.
                    i--;

                    if (value == 0)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    var pair = Stack[i];
                    // For an Add entry, ModifiedDelta equals Value after recalculation, which is
                    // why the comparison above can use the delta while this line changes Value.
                    pair.Value -= value;
                    Stack[i].SourceMonster.Worthiness.OnShieldPreventedDamage(monster, value);
                    Stack[i] = pair;
                    break;
                }
            }
        }

        RecalculateTotal();
    }

    public void RemoveModifiersFromSourceMonster(Monster source)
    {
        for (int i = 0; i < Stack.Count; i++)
        {
            StatSourcePair pair = Stack[i];
            if (pair.SourceMonster == source)
            {
                Stack.Remove(pair);
                // The loop revisits the index after a removal so that it does not skip the entry
                // that moved into it.
                i--;
            }
        }
        RecalculateTotal();
    }

    public void RemoveModifiersFromSource(Referenceable source)
    {
        for (int i = 0; i < Stack.Count; i++)
        {
            StatSourcePair pair = Stack[i];
            if (pair.Source == source)
            {
                Stack.Remove(pair);
                i--;
            }
        }
        RecalculateTotal();
    }

    /// <summary>
    /// Cancels the other stat's cached contributions by appending their negatives as Add entries;
    /// maxSubtract limits how many of its first entries are used, and a negative value means all of
    /// them. With deltas 4 and 2 and maxSubtract 1, only -4 is added.
    /// </summary>
    public void Subtract(CombinedStat other, int maxSubtract = -1)
    {
        for (int i = 0; i < other.Stack.Count; i++)
        {
            if (maxSubtract >= 0 && i >= maxSubtract)
            {
                break;
            }
            Stack.Add(new(other.Stack[i].SourceMonster, other.Stack[i].Source, -other.Stack[i].ModifiedDelta, EModifyType.Add));
        }

        RecalculateTotal();
    }

    /// <summary>
    /// Value ends equal to the new base, because the list is empty when RecalculateTotal runs.
    /// </summary>
    public void Clear(float baseValue = 0)
    {
        Stack.Clear();
        this.baseValue = baseValue;
        RecalculateTotal();
    }

    /// <summary>
    /// The three event methods below are its only callers, and none passes Never, so entries with
    /// that reset type stay until they are removed another way.
    /// </summary>
    private void RemoveTimeLimitedVariables(EVariableResetType test)
    {
        for (int i = 0; i < Stack.Count; i++)
        {
            StatSourcePair pair = Stack[i];
            if (pair.VariableResetType == test)
            {
                Stack.Remove(pair);
                i--;
            }
        }
        RecalculateTotal();
    }

    public void OnCombatEnd()
    {
        RemoveTimeLimitedVariables(EVariableResetType.OnCombatEnd);
    }
    public void OnRoundStart()
    {
        RemoveTimeLimitedVariables(EVariableResetType.OnRoundStart);
    }
    public void OnActionEnd()
    {
        RemoveTimeLimitedVariables(EVariableResetType.OnActionEnd);
    }

    public static bool IsFloatStat(EStat stat)
    {
        // True only for these four stats.
        return stat == EStat.ActionReduction || stat == EStat.AoeCorruptionReduction || stat == EStat.DamageDealtReduction || stat == EStat.DebuffMitigation;
    }
}
