/*
 * Serializable per-node condition: a type plus a MinCount threshold, checked with >= by
 * DialogueNodeData.CheckConditions.
 */
using System;
using UnityEngine;

[Serializable]
public class DialogueNodeCondition
{
    public DialogueConditionType ConditionType;
    public int MinCount;

    public enum DialogueConditionType
    {
        Gold,
        SoulCount,
        WaterMonster,
        FireMonster,
        EarthMonster,
        WindMonster,
        CurrentInteractionConditionSuccessful,
        EquipmentCount,
        AetherCrystals,
        MonsterMinLevel
    }
}
