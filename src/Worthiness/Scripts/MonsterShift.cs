/*
 * Holds inspector-set data for a monster shift: gameplay overrides, paired source and replacement
 * sprites, a portrait and a VFX object, with no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;


public class MonsterShift : MonoBehaviour
{
    [Header("Gameplay Changes")]
    public List<GameObject> MonsterTypesOverride;
    public List<EElement> ElementsOverride;
    public GameObject SignatureTraitOverride;
    public List<GameObject> StartActionsOverride;
    public GameObject ResetPoiseActionOverride;
    public List<PerkInfos> PerksOverride;
    
    public bool ChangeMainType = false;
    [DrawIf("ChangeMainType", true)]
    public EMonsterMainType MainTypeOverride;
    
    public bool ChangeHealth = false;
    [DrawIf("ChangeHealth", true)]
    public int HealthOverride;
    [Header("Sprite Replacement")]
    public Sprite BattleSpriteSource;
    public Sprite BattleSpriteReplace;
    public Sprite OverworldSpriteSource;
    public Sprite OverworldSpriteReplace;
    public Sprite ProjectileSpriteSource;
    public Sprite ProjectileSpriteReplace;

    public Sprite PortraitSprite;

    [Header("Other")]
    public GameObject ShiftVFX;
}
