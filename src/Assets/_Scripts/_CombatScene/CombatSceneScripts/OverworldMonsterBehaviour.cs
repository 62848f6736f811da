/*
 * Holds the inspector-set data for how a monster behaves in the overworld: idle and roaming
 * ranges, ambush settings, and an optional object spawned beneath it with an offset. The class has
 * no methods of its own.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
public class OverworldMonsterBehaviour : MonoBehaviour
{
    
    public EOverWorldBehaviour OverWorldBehaviour;
    
    /// <summary>
    /// The defaults are 1 to 2 for idle time and speed, and 3 to 6 for distance.
    /// </summary>
    public FloatRange IdleTime = new FloatRange(1f, 2f);
    public FloatRange MovementSpeed = new FloatRange(1f, 2f);
    public FloatRange MovementDistance = new FloatRange(3f, 6f);
    public float NoIdleChance = 0.25f;
    
    [Header("Ambush")]
    public bool IsAmbushMonster;
    public bool OnlyGenerateOneAmbushMonsterPerEncounter;
    public bool ShouldDisableCollider;
    public float TimePointWhenYouCanStartParrying;
    /// <summary>
    /// The inspector shows this field only when IsAmbushMonster is checked.
    /// </summary>
    [DrawIf("IsAmbushMonster", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float AmbushMonsterTriggerMultiplier = 5;
    public bool ShouldTheObjectDisappearAfterCombat = true;
    public float AdditionalAmbushTime;
    [DrawIf("TeleportsDuringAmbush", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float AmbushTeleportHeightIncrease;
    [DrawIf("TeleportsDuringAmbush", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float CameraZoomBackDuration;
    
    [Header("MonsterSpecific")]
    public GameObject ObjectToSpawnBeneathMonster;
    public Vector3 ObjectToSpawnBeneathMonsterOffset;
    public FollowerMonsterAbility FollowerAbility;
}
