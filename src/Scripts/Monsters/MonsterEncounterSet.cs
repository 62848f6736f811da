/*
 * Plain asset holding enemy and casual levels and the list of monster encounters that a map
 * section uses.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Monster Encounter Set", menuName = "Scriptable Objects/MonsterEncounterSet")]
public class MonsterEncounterSet : ScriptableObject
{
    public int EnemyLevel = 1;
    public int CasualLevel = 1;
    public List<MonsterEncounter> MonsterEncounters = new List<MonsterEncounter>();
}
