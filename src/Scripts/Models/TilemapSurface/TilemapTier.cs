/*
 * Asset holding, for one numeric tier, common, rare and epic drop chances for regular encounters,
 * champions, overworld drops, shifting stones, merchants and knights. It also holds the rarity of
 * map bubble purpose loot. The values are stored as entered, and no check here ties a triple to
 * any total.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/TilemapTier")]
public class TilemapTier : ScriptableObject
{
    public int Tier;

    [Header("Regular encounter drop chances")]
    public float RegularEncounterCommonDropChance;
    public float RegularEncounterRareDropChance;
    public float RegularEncounterEpicDropChance;

    [Header("Champion encounter drop chances")]
    public float ChampionCommonDropChance;
    public float ChampionRareDropChance;
    public float ChampionEpicDropChance;

    [Header("Overworld drop chances")]
    public float OverworldCommonDropChance;
    public float OverworldRareDropChance;
    public float OverworldEpicDropChance;

    [Header("Shifting Stone drop chances")]
    public float ShiftingStoneCommonDropChance;
    public float ShiftingStoneRareDropChance;
    public float ShiftingStoneEpicDropChance;

    [Header("Merchant rarity chances")]
    public float MerchantCommonDropChance;
    public float MerchantRareDropChance;
    public float MerchantEpicDropChance;

    [Header("Knight rarity chances")] 
    public float KnightCommonDropChance;
    public float KnightRareDropChance;
    public float KnightEpicDropChance;

    [Header("Map Bubble purpose rarity")] 
    public ERarity MapBubblePurposeLootDropRarity;
}
