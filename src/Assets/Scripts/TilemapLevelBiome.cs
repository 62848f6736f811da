/*
 * Holds the inspector-edited settings for one biome of a level as a Unity ScriptableObject asset:
 * map bubbles, water, post processing, lighting, fog, wind, monsters, terrains, tiles and small
 * events. Besides holding data, it rolls content for generation. DetermineMonsterEncounters fills
 * a map bubble's encounter slots from the bubble's encounter set and writes level and shift data
 * onto each chosen encounter. DetermineSmallEventOptions draws weighted small events, respecting
 * per-event limits, and hands the leftover pool to LevelGenerator. The draws use
 * UnityEngine.Random and the Utils helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "New TilemapLevelBiome", menuName = "Scriptable Objects/TilemapLevelBiome")]
public class TilemapLevelBiome : ScriptableObject
{
    public string Name;
    public int LevelID;

    [Space]
    [Header("Map Bubbles")]
    public int ZoneCount;
    public List<MapBubble> MapBubbles;

    [Header("Water")]
    public WaterShaderSettings GroundTilemapWater;
    public WaterShaderSettings FenceTilemapWater;

    [Header("Post Processing")]
    public VolumeProfile PostProcessingProfile;
    /// <summary>
    /// FormerlySerializedAs lets data saved under the names VignetteSettings and GodRaySettings
    /// still load into the exploration variants.
    /// </summary>
    [FormerlySerializedAs("VignetteSettings")]
    public CustomVignetteSettings VignetteSettingsExploration;
    public CustomVignetteSettings VignetteSettingsCombat;
    [FormerlySerializedAs("GodRaySettings")]
    public GodRaySettings GodRaySettingsExploration;
    public GodRaySettings GodRaySettingsCombat;

    [Header("Lighting and Shaders")]
    public Color SunColor = Color.white;
    public float SunIntensity = 1f;
    public bool PlayerLightEnabled = true;
    public Color PlayerLightColor = Color.white;
    public float PlayerLightIntensity = 1f;
    [Tooltip("X is inner radius, Y is outer radius")]
    public Vector2 PlayerLightRadius = new Vector2(144, 240);
    public float PlayerLightFalloff = 0.7f;
    public Color TerrainShadowColor = new Color(0, 0, 0, 0.682353f);

    [Header("Fog")]
    public Color PlayerFogColor = Color.white;
    public Vector2 PlayerFogHeight = new Vector2(0f, 1.65f);
    public float PlayerFogThickness = 1f;
    public float PlayerFogScale = 0.0078125f;
    [Tooltip("X is inner radius, Y is outer radius")]
    public Vector2 PlayerFogClearRadius = new Vector2(64, 240);
    public Vector2 PlayerFogSpeed = new Vector2(0.2f, 0.1f);
    public Color TerrainFogColor = Color.white;
    public Vector2 TerrainFogHeight = new Vector2(0f, 1.65f);
    public float TerrainFogThickness = 0.6f;
    public float TerrainFogScale = 0.0078125f;
    [Tooltip("X is inner radius, Y is outer radius")]
    public Vector2 TerrainFogClearRadius = new Vector2(0, 32);
    public Vector2 TerrainFogSpeed = new Vector2(0.2f, -0.1f);

    [Header("Wind")]
    public float WindWaveWidth = 2f;
    public float WindWaveHeight = 8f;
    public float WindWaveSteepness = 2f;
    public Vector2 WindWaveSpeed = new Vector2(16f, 8f);
    public float WindWaveRotation = 0.628f;
    public float WindMediumWaveStrength = 3f;
    public float WindBigWaveStrength = 1f;
    public float WindNoiseScale = 0.0025f;
    public Vector2 WindNoiseSpeed = new Vector2(-16f, 2f);
    public float WindNoiseStrength = 8f;
    public float WindOutputNoiseScale = 0.01f;
    public Vector2 WindOutputNoiseSpeed = new Vector2(32f, -8f);
    public Vector2 WindStrength = new Vector2(1f, -1f);

    [Header("Monsters")]
    public List<MonsterEncounter> MonsterEncounters;
    public List<GameObject> ChampionMonsters;
    public List<float> ChampionRarity;

    [Header("Terrains")]
    public List<TilemapTerrain> Terrains;
    public TilemapSubbiome InaccessibleDefaultSubbiome;

    [Header("Tiles")]
    public TileBase WaterTile;
    public TileBase FenceTile;
    public TileBase BehindWallTile;

    public int Tier = 1;
    public bool CurvedPath;
    public bool UseCustomHeightTerrain;
    public TilemapTerrain CustomHeightTerrainA;
    public TilemapTerrain CustomHeightTerrainB;

    [Header("Background")]
    public GameObject PlayerBackground;

    /// <summary>
    /// The Range attribute clamps ColliderSmoothingFactor to 0–1 only in the inspector; values set
    /// from code are not clamped.
    /// </summary>
    [Header("Colliders")]
    [Range(0f, 1f)]
    public float ColliderSmoothingFactor = 0.4f;

    [Header("SmallEventProps")]
    public List<GameObject> SmallEventProps;
    public List<SmallEventOption> SmallEventOptions;

    /// <summary>
    /// Marked Serializable so the SmallEventOptions list can be edited in the inspector and saved
    /// with the asset.
    /// </summary>
    [System.Serializable]
    public class SmallEventOption
    {
        public GameObject Prop;
        /// <summary>
        /// Used as the number of copies the option gets in the draw pool, so a weight of 0 or less
        /// leaves the option out.
        /// </summary>
        public int Weight;
        /// <summary>
        /// Compared against the count kept for the prop's SmallEventID, and only when the prop
        /// carries a SmallEventDialogueEventManager.
        /// </summary>
        public int Limit;
        public bool OnlyPlacedAsPremadeRoom;
    }

    /// <summary>
    /// The slot count is EncounterCount, plus one for a champion and one for a deity. The champion
    /// takes the last slot and the deity the slot before it, or the last slot when there is no
    /// champion. Earlier slots become a hidden, ambush or regular encounter. For example,
    /// EncounterCount 3 with both a champion and a deity gives five slots: 0 to 2 are open, 3 is
    /// the deity and 4 the champion.
    /// </summary>
    public List<MonsterEncounter> DetermineMonsterEncounters(MapBubble mapBubble)
    {
        int amountOfEncounters = mapBubble.EncounterCount;
        if (mapBubble.HasChampion)
        {
            amountOfEncounters++;
        }
        if (mapBubble.HasDeity)
        {
            amountOfEncounters++;
        }
        bool addChampion = mapBubble.HasChampion;
        int ambushEncounters = HasEncountersOfType(mapBubble.MonsterEncounterSet.MonsterEncounters, MonsterEncounter.EEncounterType.Ambush) ? Utils.DetermineRandomWeighted(0.25f, 0.75f) : 0; // Max 1 ambush encounter per bubble
        int addedAmbushEncounters = 0;

        // A hidden encounter needs both the unlock for the current area and an entry of that type
        // in the set. skipHiddenEncounter is also set once one has been placed, so a bubble gets
        // at most one.
        bool isHiddenEncountersAvailable = SaveFileManager.instance.AreHiddenMonstersUnlocked(ExplorationController.Instance.CurrentArea);
        bool skipHiddenEncounter = !HasEncountersOfType(mapBubble.MonsterEncounterSet.MonsterEncounters, MonsterEncounter.EEncounterType.HiddenMonsters);
        List<MonsterEncounter> encounters = new List<MonsterEncounter>();
        for (int i = 0; i < amountOfEncounters; i++)
        {
            MonsterEncounter encounter;
            // Slot 0 never becomes an ambush.
            bool addAmbush = addedAmbushEncounters < ambushEncounters && i > 0;
            // The ambushes still owed are spread over the open slots that remain. In the five-slot
            // example with one ambush owed, slot 1 sees 5 - 1 - 1 - 1 = 2 open slots, a chance of
            // 0.5. Slot 2 sees 1, a chance of 1. So an owed ambush is placed by the last open slot
            // unless a hidden encounter takes that slot.
            int remainingEncounters = amountOfEncounters - (addChampion ? 1 : 0) - i;
            remainingEncounters = remainingEncounters - (mapBubble.HasDeity ? 1 : 0);
            float ambushChance = remainingEncounters > 0 ? (float)(ambushEncounters - addedAmbushEncounters) / remainingEncounters : 0f;

            if (i == amountOfEncounters - 1 && addChampion)
            {
                encounter = GetRandomEncounterByType(mapBubble.MonsterEncounterSet.MonsterEncounters, MonsterEncounter.EEncounterType.Champion, encounters);
            }
            else if (i == amountOfEncounters - (addChampion ? 2 : 1) && mapBubble.HasDeity)
            {
                encounter = GetRandomEncounterByType(mapBubble.MonsterEncounterSet.MonsterEncounters, MonsterEncounter.EEncounterType.Deity, encounters);
            }
            else if (!skipHiddenEncounter && isHiddenEncountersAvailable && Random.Range(0f, 1f) <= GameplaySettings.Instance.HiddenEncounterChance)
            {
                encounter = GetRandomEncounterByType(mapBubble.MonsterEncounterSet.MonsterEncounters, MonsterEncounter.EEncounterType.HiddenMonsters, encounters);
                skipHiddenEncounter = true;
            }
            else if (addAmbush && Random.Range(0f, 1f) <= ambushChance)
            {
                encounter = GetRandomEncounterByType(mapBubble.MonsterEncounterSet.MonsterEncounters, MonsterEncounter.EEncounterType.Ambush, encounters);
                addedAmbushEncounters++;
            }
            else
            {
                encounter = GetRandomEncounterByType(mapBubble.MonsterEncounterSet.MonsterEncounters, MonsterEncounter.EEncounterType.Regular, encounters);
            }

            // If no candidate of the wanted type remains, the slot is dropped, so the returned
            // list can be shorter than the slot count.
            if (encounter != null)
            {
                // Level takes CasualLevel when the reduce-enemy-level accessibility setting is on
                // and EnemyLevel otherwise. Shifts is cleared first so it is rebuilt for this
                // roll.
                encounter.Level = GameSettingsController.Instance.AccessibilityReduceEnemyLevel ? mapBubble.MonsterEncounterSet.CasualLevel : mapBubble.MonsterEncounterSet.EnemyLevel;
                encounter.Shifts.Clear();
                // Adds one Shifts entry per non-null enemy. An entry is Shifted only when the
                // player holds that monster's memento and a fresh roll falls below the chance for
                // the encounter type. Null enemies add no entry, so Shifts lines up with Enemies
                // index for index only when none are null.
                foreach (GameObject enemy in encounter.Enemies)
                {
                    if (enemy == null)
                    {
                        continue;
                    }

                    float shiftRoll = Random.Range(0f, 1f);
                    if (SaveFileManager.instance.HasMementoOfMonster(enemy.GetComponent<Monster>()) && shiftRoll < GameplaySettings.Instance.GetShiftedMonsterChance(encounter.EncounterType))
                    {
                        encounter.Shifts.Add(EMonsterShift.Shifted);
                    }
                    else
                    {
                        encounter.Shifts.Add(EMonsterShift.Normal);
                    }
                }
                encounters.Add(encounter);
            }
        }
        return encounters;
    }

    /// <summary>
    /// Draws from a copy of SmallEventProps and removes each pick, so the props returned are
    /// distinct and the asset's own list is not changed.
    /// </summary>
    public List<GameObject> DetermineSmallEventProps(int amountOfSmallEvents = 1)
    {
        List<GameObject> options = new List<GameObject>(SmallEventProps);
        List<GameObject> determinedProps = new List<GameObject>();

        for (int i = 0; i < amountOfSmallEvents; i++)
        {
            GameObject option = Utils.DetermineRandom<GameObject>(options);
            determinedProps.Add(option);
            options.Remove(option);
        }

        return determinedProps;
    }

    /// <summary>
    /// First builds a weighted pool that leaves out excluded options and options that have reached
    /// their limit, then draws amountOfSmallEvents entries from it. For example, option A with
    /// weight 3 and option B with weight 1 give the pool [A, A, A, B], so A is favoured.
    /// </summary>
    public List<SmallEventOption> DetermineSmallEventOptions(Dictionary<int, int> smallEventCounter, int amountOfSmallEvents = 1, List<SmallEventOption> optionsToExclude = null)
    {
        List<SmallEventOption> options = new List<SmallEventOption>();
        List<SmallEventOption> determinedOptions = new List<SmallEventOption>();

        for (int i = 0; i < SmallEventOptions.Count; i++)
        {
            SmallEventOption option = SmallEventOptions[i];

            if (optionsToExclude != null && optionsToExclude.Contains(option))
            {
                continue;
            }

            SmallEventDialogueEventManager smallEventManager = option.Prop.GetComponentInChildren<SmallEventDialogueEventManager>();
            if (smallEventManager != null)
            {
                // An ID that is missing from the counter is treated as never used.
                if (!smallEventCounter.ContainsKey(smallEventManager.SmallEventID) || smallEventCounter[smallEventManager.SmallEventID] < option.Limit)
                {
                    for (int j = 0; j < option.Weight; j++)
                    {
                        options.Add(option); // Higher weight: added multiple times
                    }
                }
            }
            else
            {
                for (int j = 0; j < option.Weight; j++)
                {
                    options.Add(option); // Higher weight: added multiple times
                }
            }
        }

        for (int i = 0; i < amountOfSmallEvents; i++)
        {
            // Random.value spans 0 to 1 inclusive, so the rounded index stays inside the pool.
            // With the pool [A, A, A, B], a value of 0.7 gives round(2.1) = 2, which is an A. An
            // empty pool makes this indexing throw.
            SmallEventOption option = options[Mathf.RoundToInt(Random.value * (options.Count - 1))];
            determinedOptions.Add(option);
            // Removing by Prop drops every copy of the pick, along with any other option that
            // shares the same prop, so one call never returns the same prop twice.
            options.RemoveAll(x => { return x.Prop == option.Prop; });
        }

        // The leftover pool, weight duplicates included, is copied into
        // LevelGenerator.Instance.ValidSmallEventOptions.
        LevelGenerator.Instance.ValidSmallEventOptions = new List<SmallEventOption>(options);

        return determinedOptions;
    }

    /// <summary>
    /// Linear search for the first terrain whose FlatTerrain is the given tile; returns null when
    /// none match.
    /// </summary>
    public TilemapTerrain DetermineTerrain(TileBase tile)
    {
        for (int i = 0; i < Terrains.Count; i++)
        {
            TilemapTerrain terrain = Terrains[i];
            if (terrain.FlatTerrain == tile)
            {
                return terrain;
            }
        }
        return null;
    }

    /// <summary>
    /// Rejects ambush monsters outright. Any other monster is allowed only while fewer than two
    /// copies are already in the list, which caps each monster at two.
    /// </summary>
    private bool CanDetermineMonster(GameObject monster, List<GameObject> otherDeterminedMonsters)
    {
        if (monster.GetComponent<OverworldMonsterBehaviour>().IsAmbushMonster)
        {
            return false;
        }

        int sameMonsterCount = 0;
        foreach (GameObject otherMonster in otherDeterminedMonsters)
        {
            if (otherMonster == monster)
            {
                sameMonsterCount++;
            }
        }
        return sameMonsterCount < 2;
    }

    /// <summary>
    /// Returns the first monster flagged as an ambush monster, or null when there is none.
    /// </summary>
    private GameObject GetAmbushMonster(List<GameObject> monsters)
    {
        foreach (GameObject monster in monsters)
        {
            if (monster.GetComponent<OverworldMonsterBehaviour>().IsAmbushMonster)
            {
                return monster;
            }
        }
        return null;
    }

    /// <summary>
    /// Passes EncounterCondition to Utils.DetermineRandom as a filter, so the only candidates are
    /// encounters of the requested type that have not already been chosen for this bubble.
    /// </summary>
    private MonsterEncounter GetRandomEncounterByType(List<MonsterEncounter> potentialEncounters, MonsterEncounter.EEncounterType type, List<MonsterEncounter> currentEncounters)
    {
        return Utils.DetermineRandom<MonsterEncounter>(potentialEncounters, (encounter) => EncounterCondition(type, encounter, currentEncounters));
    }

    private bool EncounterCondition(MonsterEncounter.EEncounterType type, MonsterEncounter encounter, List<MonsterEncounter> currentEncounters)
    {
        // Encounter doesn't match type criteria
        if (encounter.EncounterType != type)
        {
            return false;
        }

        // Encounter is already added
        if (currentEncounters.Contains(encounter))
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Returns true as soon as one encounter of the given type is found; an empty list gives false.
    /// </summary>
    private bool HasEncountersOfType(List<MonsterEncounter> encounters, MonsterEncounter.EEncounterType encounterType)
    {
        for (int i = 0; i < encounters.Count; i++)
        {
            if (encounters[i].EncounterType == encounterType)
            {
                return true;
            }
        }
        return false;
    }

    public string GetName()
    {
        return Loca.Localize(Name);
    }
}
