/*
 * Data asset of a follower monster's exploration bonuses: a map-reveal flag and increases to
 * movement speed, void blitz range, loot range and minimap view radius, all defaulting to none.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FollowerMonsterAbility", menuName = "Scriptable Objects/FollowerMonsterAbility")]
public class FollowerMonsterAbility : ScriptableObject
{
    public bool RevealMapPercentage = false;
    public float NormalMovementSpeedIncrease = 0;
    public float FastModeMovementSpeedIncrease = 0;
    public float VoidBlitzRangeIncrease = 0;
    public float LootRangeIncrease = 0;
    public int MinimapViewfieldRadiusIncrease = 0;
}
