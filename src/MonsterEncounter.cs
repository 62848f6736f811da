/*
 * Serializable description of a fight. It holds enemy prefabs with a parallel list of shifts,
 * combat modifiers, optional music, a level, and a callback fired when the combat ends.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MonsterEncounter
{
    public EEncounterType EncounterType;
    /// <summary>
    /// Enemies and Shifts are parallel by index. AddEnemy keeps them in step, and GetMonsterShift
    /// copes with a Shifts list that is shorter.
    /// </summary>
    public List<GameObject> Enemies = new List<GameObject>();
    public List<EMonsterShift> Shifts = new List<EMonsterShift>();
    public List<CombatModifier> CombatModifiers = new List<CombatModifier>();
    public AudioClip AudioOverride;

    public int Level { get; set; }
    public CombatFinishedFunction OnCombatFinished { get; set; }

    /// <summary>
    /// Only Champion counts as a boss; Deity and FinalBoss are reported by IsDeityEncounter
    /// instead.
    /// </summary>
    public bool IsBossEncounter
    {
        get
        {
            return EncounterType == EEncounterType.Champion;
        }
    }

    public bool IsDeityEncounter
    {
        get
        {
            return EncounterType == EEncounterType.Deity || EncounterType == EEncounterType.FinalBoss;
        }
    }

    public int MonsterCount
    {
        get
        {
            // Counts non-null slots only; for example, three slots with one null give 2.
            int count = 0;
            foreach (GameObject encounter in Enemies)
            {
                if (encounter != null)
                {
                    count++;
                }
            }
            return count;
        }
    }

    public void AddEnemy(GameObject enemyPrefab, EMonsterShift shift = EMonsterShift.Normal)
    {
        Enemies.Add(enemyPrefab);
        Shifts.Add(shift);
    }

    public EMonsterShift GetMonsterShift(int monsterIndex)
    {
        // An index past the end of Shifts falls back to Normal.
        if (monsterIndex < Shifts.Count)
        {
            return Shifts[monsterIndex];
        }
        return EMonsterShift.Normal;
    }

    public void CombatFinished(bool victory)
    {
        // Does nothing when no callback is set.
        OnCombatFinished?.Invoke(victory);
    }

    public delegate void CombatFinishedFunction(bool victory);

    public enum EEncounterType
    {
        Regular,
        Ambush,
        Champion,
        Deity,
        FinalBoss,
        HiddenMonsters
    }
}
