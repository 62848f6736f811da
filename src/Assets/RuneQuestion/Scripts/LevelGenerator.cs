/*
 * Builds the explorable level for a zone. It turns a seed, a level biome and a chosen map bubble
 * into a GeneratedMap, fills the tilemaps, places props and colliders, moves the player to the
 * spawn and applies the biome's lighting, fog, wind and post-processing. GenerateRandomizedMap and
 * GenerateNextMapBubble lead into the public GenerateMap, which settles the bubble order and the
 * next bubble. The private GenerateMap then runs the stages in a fixed order: layout, noise, area
 * fill with purposes and prefabs, outer walls, position filtering, chunking, heights, tiling,
 * props, next-bubble choice, colliders and visibility. Before most stages StabilizeGeneration
 * reseeds UnityEngine.Random from Seed plus a fixed offset, so those stages draw the same values
 * for the same seed no matter how many values earlier stages used. Through ISaveFile it writes the
 * seed, bubble order, small-event counts and interactables into GameData, and reloads
 * interactables for exploration, rest-site and tutorial scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using System.Numerics;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Scene-wide generator reached through the static Instance. Map, the bubble order lists, the
/// small-event table and the seed strings are the state that each generation rewrites.
/// </summary>
public class LevelGenerator : MonoBehaviour, ISaveFile
{
    [Space]
    public string Seed = "0";
    /// <summary>
    /// Passed both to the GeneratedMap constructor and to GenerateBasicLayout as the area count for
    /// the layout.
    /// </summary>
    public int NumberOfAreas = 15;
    /// <summary>
    /// Side length, in data cells, of one area's square. FillArea multiplies an area's grid
    /// position by it, so area (2,1) with 25 covers data x 50 to 74 and y 25 to 49.
    /// </summary>
    public int AreaSize = 25;

    /// <summary>
    /// Replaced on every GenerateMap and GeneratePremadeMap call. The ScalePoint methods fall back
    /// to plain conversions while it is null.
    /// </summary>
    public GeneratedMap Map;
    /// <summary>
    /// GetCurrentTierSettings looks entries up by Tier with First(), which throws when no entry
    /// matches, so every tier in use needs an entry.
    /// </summary>
    public List<TilemapTier> TierSettings = new List<TilemapTier>();

    [Space]
    public TilemapLevelBiome PP;
    public TilemapLevelBiome FF;
    public TilemapLevelBiome GD;
    public TilemapLevelBiome Void;

    [Header("Height Tiles")]
    public TileBase PlateauWall;
    public TileBase PlateauBase;
    public TileBase PlateauStairs;

    [Header("Prefab Tiles")]
    public TileBase NonwalkableTile;
    public TileBase WalkableTile;
    public TileBase PotentialTile;
    /// <summary>
    /// In FillArea a PrefabZoneN cell stays walkable only when the rolled zone count for the area
    /// is at least N.
    /// </summary>
    public TileBase PrefabZone1;
    public TileBase PrefabZone2;
    public TileBase PrefabZone3;
    public TileBase PrefabZone4;
    public TileBase PrefabZone5;
    public TileBase PrefabZoneTransition;
    public TileBase EncounterGroundTile;
    public TileBase EncounterHeightTile;
    public TileBase HeightTile;
    public TileBase GrapplingHookTile;
    public TileBase MandatoryLootTile;
    public TileBase OptionalLootTile;
    public TileBase DefaultBlockedTile;
    /// <summary>
    /// In GeneratePremadeMap each distinct asset from this list that is found on the custom map
    /// forms one height cluster.
    /// </summary>
    public List<TileBase> ClusterTiles;

    [Space]
    public Tilemap GroundTilemap;
    public Tilemap GroundShadowTilemap;
    public Tilemap HeightEdgeTilemap;
    public Tilemap HeightTerrainTilemap;
    public Tilemap OuterWallEdgecaseTilemap;
    public Tilemap HeightFenceTilemap;
    public Tilemap OuterWallMaskTilemap;
    public Tilemap OuterWallTilemap;
    public Tilemap OuterWallTerrainTilemap;
    public Tilemap StairTilemap;
    public GameObject PrefabParentGO;


    [Header("Custom Map")]
    public Tilemap CustomMapTilemap;
    public TilemapLevelBiome CustomLevelBiome;

    [Space]
    public Tilemap Walls4Tilemap;
    public Tilemap Walls3Tilemap;
    public Tilemap Walls2Tilemap;
    public Tilemap Walls1Tilemap;

    [Header("Shader Tilemaps")]
    public List<Tilemap> TilemapMasks;

    [Space]
    public TilemapLevelBiome LevelBiome;

    public List<MapBubble> NextMabBubbles = new List<MapBubble>();

    /// <summary>
    /// Running seed text that StabilizeGeneration advances after each reseed. It drifts away from
    /// Seed as stages run.
    /// </summary>
    private string internalSeed;
    /// <summary>
    /// Each entry pairs an action name with its numeric argument as text, for example "Branch" and
    /// "3".
    /// </summary>
    private List<string[]> layoutActions = new List<string[]>();
    /// <summary>
    /// Maps each small-event area to the option chosen for it. Rebuilt on every generation, and
    /// only areas not forced into a premade room get an entry.
    /// </summary>
    private Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption> smallEvents = new Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption>();
    public List<TilemapLevelBiome.SmallEventOption> ValidSmallEventOptions = new List<TilemapLevelBiome.SmallEventOption>();

    /// <summary>
    /// One list per bubble section index, holding the bubbles allowed in that stage. It stays null
    /// until built or loaded, and the public GenerateMap treats null as the start of a fresh run.
    /// </summary>
    private List<List<MapBubble>> mapBubbleOrder;

    /// <summary>
    /// Bubble to generate next. currentMapBubble takes this value when GenerateMap starts.
    /// </summary>
    private MapBubble nextMapBubble;
    private MapBubble currentMapBubble;
    public static LevelGenerator Instance { get; private set; }
    /// <summary>
    /// Looked up with GetComponent on every access rather than cached.
    /// </summary>
    public PropGenerator PropGenerator => GetComponent<PropGenerator>();

    public ChunkGenerator ChunkGenerator;

    [Space]
    public bool ShowGizmos;
    public bool ShowAreaInfo;

    /// <summary>
    /// Seed source for maps not restored from a save. It is incremented after every generation, so
    /// consecutive maps in a session get consecutive seeds.
    /// </summary>
    public int counterSeed;

    public void Awake()
    {
        // Set in Awake so that other components' Start methods can already reach the generator.
        Instance = this;
    }

    public void Start()
    {
        // Records the active scene as the exploration scene, then subscribes the minimap before
        // this generator to the save file manager.
        SceneLoader.Instance.CurrentExplorationScene = SceneManager.GetActiveScene();
        Minimap.Instance.SubscribeToSaveFileManager();
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        // Leaves the save file manager's subscriber list when the object is destroyed.
        UnSubscribeFromSaveFileManager();
    }

    #region SavingLoading
    /// <summary>
    /// Nothing is read at core level; returning true reports success to the save manager.
    /// </summary>
    public bool LoadDataCore(GameData data)
    {
        return true;
    }

    /// <summary>
    /// Nothing is read at run level either; the bubble-level load does the work.
    /// </summary>
    public bool LoadDataRun(GameData data)
    {
        return true;
    }

    /// <summary>
    /// Reloads interactable state for the current scene type. Scene types other than rest site,
    /// exploration and tutorial load nothing, and they still return true.
    /// </summary>
    public bool LoadDataBubble(GameData data)
    {
        try
        {
            if(SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite)
            {
                // A rest site runs no generation, so on first load Map is built empty and given
                // the rest site's own interactable lists before their state is applied.
                if (Map == null) 
                {
                    Map = new GeneratedMap();

                    Map.BasicInteractables = RestSiteScript.Instance.BasicInteractables;
                    Map.SmallEventInteractables = RestSiteScript.Instance.SmallEventInteractables;
                    Map.AetherSpringInteractables = RestSiteScript.Instance.AetherSpringInteractables;
                    Map.ChestInteractables = RestSiteScript.Instance.ChestInteractables;
                    Map.DialogueInteractables = RestSiteScript.Instance.DialogueInteractables;
                    Map.MonsterGroupInteractables = RestSiteScript.Instance.MonsterGroupInteractables;
                    Map.MerchantInteractable = RestSiteScript.Instance.MerchantInteractable;
                    Map.MonsterShrine = RestSiteScript.Instance.MonsterShrine;
                }

                Map.LoadInteractables(data.Interactables);
            }
            else if(SceneLoader.Instance.CurrentSceneType == ESceneType.Exploration)
            {
                // Exploration expects Map to be generated already, so that the saved interactables
                // have matching objects to load into.
                Map.LoadInteractables(data.Interactables);

                // Void maps skip prop visibility setup, matching the handling at the end of
                // GenerateMap.
                if(Map.LevelBiome != Void)
                {
                    PropVisibilityManager.Instance.SetUpPropVisibilityManager();
                }
            }
            else if(SceneLoader.Instance.CurrentSceneType == ESceneType.Tutorial)
            {
                // The tutorial always takes its interactables from the intro script, even when a
                // Map already exists.
                Map.BasicInteractables = TutorialIntroScript.Instance.BasicInteractables;
                Map.SmallEventInteractables = TutorialIntroScript.Instance.SmallEventInteractables;
                Map.AetherSpringInteractables = TutorialIntroScript.Instance.AetherSpringInteractables;
                Map.ChestInteractables = TutorialIntroScript.Instance.ChestInteractables;
                Map.DialogueInteractables = TutorialIntroScript.Instance.DialogueInteractables;
                Map.MonsterGroupInteractables = TutorialIntroScript.Instance.MonsterGroupInteractables;
                Map.MonsterShrine = TutorialIntroScript.Instance.MonsterShrine;
                ExplorationController.Instance.CurrentArea = EArea.Tutorial;
                // Encounters are generated before LoadInteractables so that the saved monster
                // group state has groups to apply to.
                TutorialExplorationManager.Instance.GenerateMonsterEncounters();

                Map.LoadInteractables(data.Interactables);
            }

        } catch(Exception e)
        {
            // Any exception during loading is logged and turned into a false return instead of
            // being passed on.
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading Bubble Data in the Level Generator!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes the seed, area, biome history, bubble order, small-event counts and all interactables
    /// into the save data.
    /// </summary>
    public void SaveData(GameData data)
    {
        // Parsing fails with an exception if Seed is not integer text.
        data.Seed = int.Parse(Seed);
        data.CurrentArea = (int)ExplorationController.Instance.CurrentArea;

        // A map without a level biome records zero zones for this biome in the history.
        int maxZones = 0;
        if (Map != null && Map.LevelBiome != null)
        {
            maxZones = Map.LevelBiome.ZoneCount;
        }
        data.BiomeHistory.AddBiome(ExplorationController.Instance.CurrentArea, maxZones);

        // Without a bubble, tier -1 and an empty order are stored, and the bubble-specific data
        // below is left out.
        if (Map == null || Map.MapBubble == null)
        {
            data.MapBubbleTier = -1;
            data.MapBubbleOrderStages = new List<SerializableMapBubbleOrderStage>();
        }
        else if(Map.MapBubble != null)
        {
            // A zone is added to the history only when the bubble ID differs from the last saved
            // one. Saving twice in the same zone therefore adds it once, and rest sites never add
            // a zone.
            if (data.CurrentBubbleID != Map.MapBubble.MapBubbleID && SceneLoader.Instance.CurrentSceneType != ESceneType.RestSite)
            {
                data.BiomeHistory.AddZone(Map.MapBubble);
            }
            //SmallEvents
            data.SmallEventCounter = new SerializableDictionary<int, int>();
            var smallEventCounter = PropGenerator.GetSmallEventCounter();

            foreach (var x in smallEventCounter.Keys)
            {
                data.SmallEventCounter.Add(x, smallEventCounter[x]);
            }

            //Bubble ID
            data.CurrentBubbleID = Map.MapBubble.MapBubbleID;
            data.MapBubbleTier = Map.MapBubbleTier;

            //MapBubbleTier Order
            data.MapBubbleOrderStages = new List<SerializableMapBubbleOrderStage>();
            // Each stage is written as the IDs of its bubbles in list order; GenerateRandomizedMap
            // turns these back into bubbles. mapBubbleOrder must be set here whenever Map has a
            // bubble.
            for (int i = 0; i < mapBubbleOrder.Count; i++)
            {
                var orderStage = new SerializableMapBubbleOrderStage();
                orderStage.BubbleIDs = new List<int>();

                mapBubbleOrder[i].ForEach(x =>
                {
                    orderStage.BubbleIDs.Add(x.MapBubbleID);
                });
                data.MapBubbleOrderStages.Add(orderStage);
            }
        }

        // On the first tutorial save, when the history holds one biome with no zones, a Witch zone
        // is added and that biome is capped at 4 zones.
        if(SceneLoader.Instance.CurrentSceneType == ESceneType.Tutorial && data.BiomeHistory.Entries.Count == 1 && data.BiomeHistory.Entries[0].ZoneHistory.Count == 0)
        {
            data.BiomeHistory.AddZone(EPortalCustomization.Witch);
            data.BiomeHistory.Entries[0].MaxZones = 4;
        }

        data.IsInRestSite = SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite;

        // A fresh container replaces any interactables stored by an earlier save.
        data.Interactables = new SerializableInteractablesList();

        if (Map != null)
        {
            // -1 means no unanswered question, and in that case the stored ID is left unchanged.
            var lurkerInt = ExplorationController.Instance.GetUnansweredLurkerQuestion();
            if (lurkerInt != -1)
            {
                data.UnansweredLurkerQuestionID = lurkerInt;
            }

            // The shrine and merchant lists are created only when the map has that interactable.
            if (Map.MonsterShrine != null)
            {
                data.Interactables.MonsterShrineInteractable = new List<SerializableMonsterShrineInteractable>();

                SaveInteractable(Map.MonsterShrine, data);
            }

            if (Map.MerchantInteractable != null)
            {
                data.Interactables.MerchantInteractable = new List<SerializableMerchantInteractable>();

                SaveInteractable(Map.MerchantInteractable, data);
            }

            // Every other category gets a new empty list right before its interactables are saved,
            // even when the map has none of them.
            data.Interactables.DialogueInteractables = new List<SerializableDialogueInteractable>();
            foreach (var interactable in Map.DialogueInteractables)
            {
                SaveInteractable(interactable, data);
            }

            data.Interactables.MonsterGroupInteractables = new List<SerializableMonsterGroupInteractable>();
            foreach (var interactable in Map.MonsterGroupInteractables)
            {
                SaveInteractable(interactable, data);
            }

            data.Interactables.AetherSpringInteractables = new List<SerializableAetherSpringInteractable>();
            foreach (var interactable in Map.AetherSpringInteractables)
            {
                SaveInteractable(interactable, data);
            }


            data.Interactables.SmallEventInteractables = new List<SerializableDialogueInteractable>();
            foreach (var interactable in Map.SmallEventInteractables)
            {
                SaveInteractable(interactable, data);
            }

            data.Interactables.ChestInteractables = new List<SerializableChestInteractable>();
            foreach (var interactable in Map.ChestInteractables)
            {
                SaveInteractable(interactable, data);
            }

            data.Interactables.BasicInteractables = new List<SerializableInteractable>();
            foreach (var interactable in Map.BasicInteractables)
            {
                SaveInteractable(interactable, data);
            }
            data.Interactables.SecretRoomInteractables = new List<SerializableInteractable>();
            foreach (var interactable in Map.SecretRoomInteractables)
            {
                SaveInteractable(interactable, data);
            }
        }
    }

    /// <summary>
    /// Each interactable writes its own state into the save data.
    /// </summary>
    private void SaveInteractable(Interactable interactable, GameData data)
    {
        interactable.SaveInteraction(data);
    }

    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }
    #endregion

    #region GenerationUtilities
    /// <summary>
    /// Converts a data cell position to world space using the map's scale. Without a map the
    /// position passes through unchanged.
    /// </summary>
    public Vector3 ScalePointToWorld(Vector3 dataPosition)
    {
        if (Map == null)
        {
            return dataPosition;
        }
        return Map.DataPositionToWorldPosition(dataPosition);
    }

    /// <summary>
    /// Vector3Int overload; without a map it only widens the integer components to floats.
    /// </summary>
    public Vector3 ScalePointToWorld(Vector3Int dataPosition)
    {
        if (Map == null)
        {
            return new Vector3(dataPosition.x, dataPosition.y, dataPosition.z);
        }
        return Map.DataPositionToWorldPosition((Vector3) dataPosition);
    }

    /// <summary>
    /// Without a map each component is cast to int, which truncates toward zero, so (1.7, -1.5, 0)
    /// becomes (1, -1, 0).
    /// </summary>
    public Vector3Int ScalePointToData(Vector3 worldPosition, bool accountForWorldOffset = false)
    {
        if (Map == null)
        {
            return new Vector3Int((int) worldPosition.x, (int) worldPosition.y, (int) worldPosition.z);
        }
        return Map.WorldPositionToDataPosition(worldPosition, accountForWorldOffset);
    }
    #endregion

    /// <summary>
    /// Entry point when entering an area. It restores the bubble order and current bubble from the
    /// save when one exists for this area, draws layout parts, and then generates.
    /// </summary>
    public void GenerateRandomizedMap(bool stabilizeGeneration, EArea area, MapBubble overwriteMapBubble = null)
    {
        // The area is set first because the save queries and GenerateMap read
        // ExplorationController's current area.
        ExplorationController.Instance.CurrentArea = area;
        int bubbleID = 0;
        TilemapLevelBiome levelBiome = SceneLoader.Instance.GetTilemap(area);

        if (SaveFileManager.instance.HasDataOfCurrentArea(false, true))
        {
            // The bubble order is rebuilt from saved IDs, which also stops the public GenerateMap
            // from choosing a fresh first-stage bubble.
            this.mapBubbleOrder = new List<List<MapBubble>>();

            var order = SaveFileManager.instance.GetBubbleOrder();

            if (overwriteMapBubble == null)
            {
                // A saved ID that no longer exists falls back to a random bubble of the saved
                // tier's section in GetMapBubbleViaID.
                bubbleID = SaveFileManager.instance.GetBubbleID();
                this.nextMapBubble = GetMapBubbleViaID(bubbleID, levelBiome);
            }
            else
            {
                this.nextMapBubble = overwriteMapBubble;
                bubbleID = overwriteMapBubble.MapBubbleID;
            }

            // An ID with no match and no similar bubble yields null and is dropped, so a restored
            // stage can be shorter than the saved one.
            for (int i = 0; i < order.Count; i++)
            {
                var bubbleIDs = order[i];

                var mapBubbles = new List<MapBubble>();

                for (int j = 0; j < bubbleIDs.Count; j++)
                {
                    var currentBubbleID = bubbleIDs[j];

                    MapBubble mapBubble = GetMapBubbleViaID(currentBubbleID, levelBiome);
                    if (mapBubble != null)
                    {
                        mapBubbles.Add(mapBubble);
                    }
                }

                mapBubbleOrder.Add(mapBubbles);
            }
        }
        else if (overwriteMapBubble != null)
        {
            this.nextMapBubble = overwriteMapBubble;
            bubbleID = nextMapBubble.MapBubbleID;
        }

        // At this point CurrentZone holds the bubble ID; GenerateMap replaces it with the bubble's
        // section index.
        ExplorationController.Instance.CurrentZone = bubbleID;

        // Layout parts are drawn from whatever state UnityEngine.Random has before GenerateMap
        // reseeds.
        this.AssignRandomLayoutParts();
        if (overwriteMapBubble == null)
        {
            GenerateMap(stabilizeGeneration, levelBiome);
        }
        else
        {
            // With an override, isStartingFromMainMenu is false, so the seed comes from
            // counterSeed rather than the save, and the override bubble is not replaced by a
            // random first-stage pick.
            GenerateMap(stabilizeGeneration, levelBiome, false, true);
        }
    }

    /// <summary>
    /// Groups the biome's bubbles into stages by section index. With ZoneCount 3, stages 0, 1 and 2
    /// are built, and bubbles whose section is 3 or more fall into no stage.
    /// </summary>
    public void GenerateMapBubbleOrder(TilemapLevelBiome levelBiome)
    {
        mapBubbleOrder = new List<List<MapBubble>>();
        for (int i = 0; i < levelBiome.ZoneCount; i++)
        {
            List<MapBubble> stageBubbles = levelBiome.MapBubbles.Where(x => (int)x.BubbleSection == i).ToList();
            mapBubbleOrder.Add(stageBubbles);
        }
    }

    /// <summary>
    /// Runs the zone transition as a coroutine so that the loading screen fades can be awaited.
    /// </summary>
    public void GenerateNextMapBubble(MapBubble overwriteMapBubble = null, TilemapLevelBiome overwriteLevelBiome = null, bool skipTransition = false)
    {
        StartCoroutine(HandleNextBubbleGeneration(overwriteMapBubble, overwriteLevelBiome, skipTransition));
    }

    /// <summary>
    /// Fades the screen in, finishes the current map, generates the next bubble, saves, runs the
    /// new-bubble checks and fades out, in that order.
    /// </summary>
    private IEnumerator HandleNextBubbleGeneration(MapBubble overwriteMapBubble = null, TilemapLevelBiome overwriteLevelBiome = null, bool skipTransition = false)
    {
        if (!skipTransition)
        {
            yield return SceneLoader.Instance.FadeInLoadingScreen(ELoadingScreenTransitionType.Default);
        }

        // The finished map is reported before Map is replaced.
        ExplorationController.Instance.MapFinished();

        // Without an override the first bubble of the next section's stage is taken, so that stage
        // must exist and be non-empty.
        nextMapBubble = overwriteMapBubble != null ? overwriteMapBubble : mapBubbleOrder[(int)Map.MapBubble.BubbleSection + 1][0];

        if(overwriteLevelBiome != null)
        {
            // A new biome means a new bubble order is not picked here, so disableMapBubbleChange
            // keeps nextMapBubble from being overwritten.
            GenerateMap(true, overwriteLevelBiome, true, true);
        }
        else
        {
            GenerateMap(true, Map.LevelBiome, true);
        }

        // The save runs after generation so it records the new bubble, its order and its fresh
        // interactables.
        SaveFileManager.instance.SaveGame(logToConsole: false);
        NewBubbleChecks();

        yield return SceneLoader.Instance.FadeOutLoadingScreen(ELoadingScreenTransitionType.Default);
    }

    /// <summary>
    /// Settles which bubble to generate and delegates to the private overload. It returns how long
    /// generation took.
    /// </summary>
    public TimeSpan GenerateMap(bool stabilizeGeneration, TilemapLevelBiome levelBiome, bool isStartingFromMainMenu = true, bool disableMapBubbleChange = false)
    {
        // A null order means a fresh run: the RNG is seeded with Seed plus 0, the order is built
        // and a first-stage bubble is picked at random.
        if (mapBubbleOrder == null)
        {
            StabilizeGeneration(0);

            GenerateMapBubbleOrder(levelBiome);

            // The index is rounded from Random.value times (count - 1). With 3 bubbles, values
            // below 0.25 give 0, values from 0.25 to 0.75 give 1 and values above 0.75 give 2.
            var randomIndex = Mathf.RoundToInt(UnityEngine.Random.value * (mapBubbleOrder[0].Count - 1));

            if (!disableMapBubbleChange)
            {
                nextMapBubble = mapBubbleOrder[0][randomIndex];
            }
        }

        this.currentMapBubble = nextMapBubble;
        // CurrentZone becomes the section index of the bubble, or -1 when there is none.
        ExplorationController.Instance.CurrentZone = this.currentMapBubble != null ? (int)this.currentMapBubble.BubbleSection : -1;

        return GenerateMap(stabilizeGeneration, levelBiome, this.nextMapBubble, isStartingFromMainMenu);
    }

    /// <summary>
    /// Runs the full generation pipeline for one bubble. Each stage depends on position data
    /// written by the stages before it.
    /// </summary>
    private TimeSpan GenerateMap(bool stabilizeGeneration, TilemapLevelBiome levelBiome, MapBubble mapBubble, bool isStartingFromMainMenu = true)
    {
        // Prop visibility handling stays off while the map is rebuilt; it is set up again near the
        // end for non-Void biomes.
        PropVisibilityManager.Instance.Disable();

        DateTime start = DateTime.Now;

        this.LevelBiome = levelBiome;
        GameController.Instance.CurrentLevel = this;

        //Small Event
        smallEvents = new Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption>();
        ValidSmallEventOptions = new List<TilemapLevelBiome.SmallEventOption>();

        foreach (var shaderTilemap in TilemapMasks)
        {
            shaderTilemap.ClearAllTiles();
        }

        // Unity's overloaded bool check skips both null and already destroyed objects.
        if (Map != null && Map.PlayerBackground)
        {
            Destroy(Map.PlayerBackground);
        }

        // A restore from the main menu with save data reuses the saved seed. Every other
        // generation uses counterSeed.
        Seed = counterSeed.ToString();
        if (isStartingFromMainMenu && SaveFileManager.instance.HasDataOfCurrentArea(true, true))
        {
            Seed = SaveFileManager.instance.GetSeed().ToString();
        }
        else
        {
            Seed = counterSeed.ToString();
            // Counts an area visit only on a fresh entry into its first section, not on reloads.
            if(SaveFileManager.instance.HasDataOfCurrentArea(true, true) == false && currentMapBubble.BubbleSection == MapBubble.MapBubbleSection.First)
            {
                StatisticsManager.Instance.IncreaseStatistic(EStatistic.AreaVisitedCount, levelBiome.LevelID, 1);
            }
        }
        // Incremented even when the seed came from the save, so the next generation in the session
        // moves on.
        counterSeed++;
        Debug.Log("Generate Map - Seed: " + Seed);
        Debug.Log("Generate Map - Area: " + ExplorationController.Instance.CurrentArea.ToString());
        Debug.Log("Generate Map - CurrentBubble: " + ExplorationController.Instance.CurrentZone.ToString());
        Debug.Log("Generate Map - CurrentBubble Name: " + mapBubble.name);

        // internalSeed restarts from Seed so that the offsets used by StabilizeGeneration are
        // relative to this map's seed.
        internalSeed = Seed;

        this.StabilizeGeneration(0);

        if (Map != null)
        {
            // The old map is reset before the new one is built over the same tilemaps.
            Map.Reset(true, true);
        }

        #region MapGeneration
        // The constructor and the layout calls run on the RNG state seeded with offset 0.
        Map = new GeneratedMap(int.Parse(Seed), levelBiome, mapBubble, this.NumberOfAreas, stabilizeGeneration);

        Map.GenerateBasicLayout(NumberOfAreas, AreaSize, levelBiome.InaccessibleDefaultSubbiome);
        Map.InitiateAdditionalLayoutGeneration();

        // The saved small-event counter is handed over before GenerateAreaFill, whose small-event
        // selection reads it.
        if (SaveFileManager.instance.HasDataOfCurrentArea(true, true))
        {
            this.PropGenerator.AssignSmallEventCounter(SaveFileManager.instance.GetSmallEventCounter());
        }

        //Set tilemap size based on settings
        GetComponentInChildren<Grid>().cellSize = new Vector3(Map.scale, Map.scale, 0);

        //Set prefab parent
        Map.PrefabParentGO = PropGenerator.PrefabParentGO;

        //Setup generator for use
        Map.AssignTilemaps(GroundTilemap, GroundShadowTilemap, HeightEdgeTilemap, HeightTerrainTilemap, OuterWallMaskTilemap, OuterWallTilemap, OuterWallTerrainTilemap, OuterWallEdgecaseTilemap, HeightFenceTilemap, StairTilemap, Walls1Tilemap, Walls2Tilemap, Walls3Tilemap, Walls4Tilemap);
        // Reset again after the tilemaps are assigned, so the new map starts from empty tilemaps.
        Map.Reset(true, true);

        //Make generation fully procedural
        SetNoiseValues(Map, 0.05f, 0.5f, 0.05f, 0.5f);

        // Area fill must come first: it creates the position data that the outer wall, filtering
        // and chunking stages read.
        GenerateAreaFill(this.Map);
        // Outer wall data surrounds the filled areas, so the edge filtering that follows sees the
        // walls beyond the map.
        this.GenerateOuterWallPositionData(Map);

        this.FilterPositionData(Map); 
        this.ApplyChunking(Map);
        #endregion

        #region HeightGeneration
        // Heights get their own seed offset (8), so their draws do not depend on how much
        // randomness the chunking stage used.
        this.StabilizeGeneration(8);

        // When the area data already marks heights, stairs and grappling hooks are placed from it;
        // otherwise the cluster-based height generation runs.
        if (Map.HasHeightsViaPositionData())
        {
            gameObject.GetComponent<StairPlacer>().GenerateStair(Map);
            gameObject.GetComponent<StairPlacer>().GenerateManualGrapplingHooks(Map);
        }
        else
        {
            //Old Cluster Generation
            Map.GenerateClusterData();
        }
        #endregion

        #region TileDataGeneration
        // Tiles and the path are painted before props are placed, and props before the next
        // bubbles are chosen and colliders are built.
        gameObject.GetComponent<PositionDataTiler>().GenerateTiles(Map);
        gameObject.GetComponent<PositionDataTiler>().PlacePath();

        PropGenerator.PlaceAllPrefabs();
        #endregion

        // The next-bubble choice reseeds with offset 10 and hands the candidates to the prop
        // generator, after the props are placed.
        this.DetermineNextMapBubbles();

        // Internal terrain is created before colliders, so the colliders follow the final terrain.
        gameObject.GetComponent<PositionDataTiler>().CreateInternalTerrain();
        gameObject.GetComponent<ColliderGenerator>().GenerateColliders();

        //Visually blocked positions
        DetermineVisiblyBlockedPositions();

        //Start Player
        GameController.Instance.ExplorationLighting.SetBaseSettings(new SunLightSettings(LevelBiome.SunColor, LevelBiome.SunIntensity));
        // Light, fog, shadow, water, vignette, god ray, wind and post-processing settings are all
        // taken from the new LevelBiome.
        PlayerLightController.Instance?.SetLightSettings(LevelBiome);

        FogController.Instance?.SetBaseSettingsPlayer(new FogSettings(LevelBiome.PlayerFogColor, LevelBiome.PlayerFogHeight, LevelBiome.PlayerFogThickness, LevelBiome.PlayerFogScale, LevelBiome.PlayerFogClearRadius, LevelBiome.PlayerFogSpeed));
        FogController.Instance?.SetBaseSettingsTerrain(new FogSettings(LevelBiome.TerrainFogColor, LevelBiome.TerrainFogHeight, LevelBiome.TerrainFogThickness, LevelBiome.TerrainFogScale, LevelBiome.TerrainFogClearRadius, LevelBiome.TerrainFogSpeed));
        
        GroundShadowTilemap.color = LevelBiome.TerrainShadowColor;

        LevelBiome.GroundTilemapWater.ApplyTo(GroundTilemap.GetComponent<TilemapRenderer>().sharedMaterial);
        LevelBiome.FenceTilemapWater.ApplyTo(OuterWallEdgecaseTilemap.GetComponent<TilemapRenderer>().sharedMaterial);
        LevelBiome.FenceTilemapWater.ApplyTo(HeightFenceTilemap.GetComponent<TilemapRenderer>().sharedMaterial);

        LevelBiome.VignetteSettingsExploration.ApplyTo(PostProcessingController.Instance.CustomVignetteMaterial);
        LevelBiome.GodRaySettingsExploration.ApplyTo(PostProcessingController.Instance.GodRayMaterial);

        ConstantWindController.Instance.SetWindSettings(LevelBiome);

        PostProcessingController.Instance?.SetBaseProfile(LevelBiome.PostProcessingProfile);

        // Player placement runs as a coroutine because it waits on the camera move.
        StartCoroutine(MovePlayerToStartPosition());

        Map.RefreshAllTilemaps();

        if (LevelBiome != Void)
        {
            // Only non-Void biomes use prop visibility handling.
            PropVisibilityManager.Instance.SetUpPropVisibilityManager();
        }
        else
        {
            PropVisibilityManager.Instance.Disable();
        }

        Minimap.Instance.GenerateMinimap();

        if (!isStartingFromMainMenu)
        {
            // Equipment is rerolled only for maps entered during play, and only while an
            // EquipmentDrop boon is active.
            if(ExplorationController.Instance.ActiveBoons.Where(x => x.Effect == Boon.BoonEffect.EquipmentDrop).Count() > 0)
            {
                this.PropGenerator.RerollEquipment();
            }
        }
        ExplorationHUD.Instance.UpdateLootCollectionInfo();

        GeneratePlayerBackground();

        // In the Void everything is hidden except the parent object of the cutscene dialogue
        // manager.
        if (this.LevelBiome == Void)
        {
            SetMapVisible(false, new List<GameObject>() {
                ChernobogCutsceneDialogueEventManager.Instance.transform.parent.gameObject 
            });
        }
        
        Debug.Log(DateTime.Now - start);
        // Elapsed wall-clock time of the whole pipeline, measured from start.
        return DateTime.Now - start;
    }

    /// <summary>
    /// From the section with index 3 upward (3 + 1 &gt;= 4), the corruption reminder tutorial is
    /// scheduled on a timer with an argument of 2.
    /// </summary>
    private void NewBubbleChecks()
    {
        if ((int)Map.MapBubble.BubbleSection + 1 >= 4)
        {
            Timer.StartTimer(DynamicTutorialManager.Instance.gameObject, 2, TriggerDynamicTutorialCorruptionReminder);
        }
    }

    private void TriggerDynamicTutorialCorruptionReminder()
    {
        DynamicTutorialManager.Instance.ShowTutorial(ETutorial.CorruptionReminder);
    }

    /// <summary>
    /// Returns the first biome bubble with this ID. Otherwise it returns a random bubble from the
    /// saved tier's section, or null when that section is empty.
    /// </summary>
    private MapBubble GetMapBubbleViaID(int mapBubbleID, TilemapLevelBiome levelBiome)
    {
        List<MapBubble> mapBubbles = levelBiome.MapBubbles.Where(x => x.MapBubbleID == mapBubbleID).ToList();
        if (mapBubbles.Count == 0)
        {
            // Load a similar bubble
            int tierID = SaveFileManager.instance.GetBubbleTier();
            List<MapBubble> similarMapBubbles = levelBiome.MapBubbles.Where(x => (int)x.BubbleSection == tierID).ToList();

            Debug.Log("Trying to load a map bubble with an ID that isn't in the game anymore");

            if (similarMapBubbles.Count() == 0)
            {
                Debug.LogError("Can't load any similar bubble -- This should never happen");
                return null;
            }

            // The same rounded Random.value index as elsewhere, drawn from the RNG's current
            // state.
            return similarMapBubbles[Mathf.RoundToInt(UnityEngine.Random.value * (similarMapBubbles.Count - 1))];
        }
        else
        {
            return mapBubbles[0];
        }
    }

    #region AreaGeneration
    /// <summary>
    /// Replaces the layout actions with a fixed pair of branches of 3 and 2.
    /// </summary>
    public void AssignTestActions()
    {
        List<string[]> items = new List<string[]>();

        items.Add(new string[2] { "Branch", "3" });
        items.Add(new string[2] { "Branch", "2" });

        layoutActions = items;
    }
    
    /// <summary>
    /// Overload that casts a GenerationGroup to its integer offset.
    /// </summary>
    public void StabilizeGeneration(GenerationGroup of) => StabilizeGeneration((int)of);
    /// <summary>
    /// Reseeds UnityEngine.Random. With an offset of 0 or more, the seed is Seed plus the offset;
    /// with a negative value, internalSeed plus 1 is used. internalSeed is then advanced by one.
    /// Example: Seed "7", value 3 seeds with 10 and leaves "11". A following call with -1 seeds
    /// with 12 and leaves "13".
    /// </summary>
    public void StabilizeGeneration(int value = -1)
    {
        if (value >= 0)
        {
            internalSeed = (int.Parse(Seed) + value).ToString();
            UnityEngine.Random.InitState(int.Parse(internalSeed));
        }
        else
        {
            internalSeed = (int.Parse(internalSeed) + 1).ToString();
        }
        UnityEngine.Random.InitState(int.Parse(internalSeed));
        internalSeed = (int.Parse(internalSeed) + 1).ToString();
    }

    /// <summary>
    /// Builds a map from the hand-painted CustomMapTilemap instead of procedural layout. All cells
    /// belong to one path area, and only colliders and the minimap are regenerated.
    /// </summary>
    public void GeneratePremadeMap(int overwriteSeed = -1)
    {
        Map = new GeneratedMap();
        Map.IsPremadeMap = true;
        Minimap.Instance.ResetDecorIcons();

        // One "P" area at the origin holds every position of the custom map.
        TilemapArea start = new TilemapArea(Map, "P", Vector3Int.zero);

        if (CustomLevelBiome != null)
        {
            Map.LevelBiome = CustomLevelBiome;

            PlayerLightController.Instance?.SetLightSettings(CustomLevelBiome);

            // The start area uses the first subbiome of the custom biome's first bubble.
            start.Subbiome = Map.LevelBiome.MapBubbles[0].AllBiomes[0];
        }

        //Determine Clusters
        Dictionary<TileBase, List<Vector3Int>> clusters = new Dictionary<TileBase, List<Vector3Int>>();

        // Only a positive seed overrides Seed; otherwise internalSeed restarts from 0.
        if (overwriteSeed > 0)
        {
            Seed = overwriteSeed.ToString();
            internalSeed = Seed;
            Map.Seed = overwriteSeed;
        }
        else
        {
            internalSeed = 0.ToString();
        }

        // With seed 5 this seeds the RNG with 6 and leaves internalSeed at "7".
        this.StabilizeGeneration(-1);

        if (SceneLoader.Instance.CurrentSceneType == ESceneType.Tutorial)
        {
            Map.BasicInteractables = TutorialIntroScript.Instance.BasicInteractables;
            Map.SmallEventInteractables = TutorialIntroScript.Instance.SmallEventInteractables;
            Map.AetherSpringInteractables = TutorialIntroScript.Instance.AetherSpringInteractables;
            Map.ChestInteractables = TutorialIntroScript.Instance.ChestInteractables;
            Map.DialogueInteractables = TutorialIntroScript.Instance.DialogueInteractables;
            Map.MonsterGroupInteractables = TutorialIntroScript.Instance.MonsterGroupInteractables;
            Map.MonsterShrine = TutorialIntroScript.Instance.MonsterShrine;
        }


        Map.AssignTilemaps(GroundTilemap, GroundShadowTilemap, HeightEdgeTilemap, HeightTerrainTilemap, OuterWallMaskTilemap, OuterWallTilemap, OuterWallTerrainTilemap, OuterWallEdgecaseTilemap, HeightFenceTilemap, StairTilemap, Walls1Tilemap, Walls2Tilemap, Walls3Tilemap, Walls4Tilemap);
        Map.AllAreas.Add(start);

        // Cells whose tile matches none of the cases below get no position data at all.
        for (int x = CustomMapTilemap.cellBounds.xMin; x < CustomMapTilemap.cellBounds.xMax; x++)
        {
            for (int y = CustomMapTilemap.cellBounds.yMin; y < CustomMapTilemap.cellBounds.yMax; y++)
            {
                Vector3Int position = new Vector3Int(x, y);
                TileBase tile = CustomMapTilemap.GetTile(position);

                if (tile == WalkableTile)
                {
                    PositionData positionData = new PositionData(position, Map, start);
                    // Terrain is chosen from whatever ground tile is painted at the same cell;
                    // without a match, the default from TurnIntoAccessibleTerrain is kept.
                    TilemapTerrain terrain = CustomLevelBiome.DetermineTerrain(GroundTilemap.GetTile(position));
                    if (terrain != null)
                    {
                        positionData.AdjustedTerrain = terrain;
                    }
                    positionData.TurnIntoAccessibleTerrain();
                    Map.AddPositionData(position, positionData);

                    start.AllAreaPositions.Add(position);
                    start.TilePositions.Add(position);
                }
                else if (tile == NonwalkableTile)
                {
                    PositionData positionData = new PositionData(position, Map, start);
                    positionData.TurnIntoInaccessibleTerrain();
                    Map.AddPositionData(position, positionData);

                    start.AllAreaPositions.Add(position);
                }
                else if (ClusterTiles.Contains(tile))
                {
                    // Cells are grouped by tile asset, so every cell painted with the same cluster
                    // tile joins one cluster.
                    if (clusters.ContainsKey(tile))
                    {
                        clusters[tile].Add(position);
                    }
                    else
                    {
                        clusters.Add(tile, new List<Vector3Int> { position });
                    }

                    PositionData positionData = new PositionData(position, Map, start);
                    positionData.TurnIntoHeight();
                    Map.AddPositionData(position, positionData);

                    start.AllAreaPositions.Add(position);
                }
            }
        }

        foreach (var cluster in clusters.Keys)
        {
            TilemapCluster c = new TilemapCluster(clusters[cluster]);
            // All custom clusters are one level high.
            c.Level = 1;
            Map.AllClusters.Add(c);
        }

        for (int j = 0; j < Map.AllClusters.Count; j++)
        {
            TilemapCluster cluster = Map.AllClusters[j];

            //Turn All Cluster H Into F
            List<Vector3Int> items = cluster.Positions.Where(x => cluster.Positions.Contains(x + Vector3Int.up) == false).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                if (Map.TryGetPositionDataViaDataPosition(items[i] + Vector3Int.up, out var dataUp))
                {
                    // The walkable cell above a cluster top is marked visibly blocked, and the one
                    // above that is marked only when the first was walkable too.
                    if (dataUp.IsAccessible())
                    {
                        dataUp.IsVisiblyBlocked = true;
                        if (Map.TryGetPositionDataViaDataPosition(items[i] + 2 * Vector3Int.up, out var dataUpUp))
                        {
                            if (dataUpUp.IsAccessible())
                            {
                                dataUpUp.IsVisiblyBlocked = true;
                            }
                        }
                    }
                }
            }
        }
        // Colliders and the minimap are rebuilt once the position data is complete.
        GetComponent<ColliderGenerator>().GenerateColliders();

        Minimap.Instance.GenerateMinimap();
    }

    /// <summary>
    /// Returns the LevelID of the biome for the area, or -1 for areas outside the four listed.
    /// </summary>
    public int GetAreaID(EArea eArea)
    {
        switch (eArea)
        {
            case EArea.PilgrimagePath:
                return PP.LevelID;
            case EArea.ForbiddenFortress:
                return FF.LevelID;
            case EArea.GardenDistrict:
                return GD.LevelID;
            case EArea.Void:
                return Void.LevelID;
        }
        return -1;
    }
    #endregion

    #region IntelligentSelection
    /// <summary>
    /// When the map has no level biome, the tier comes from the biome SceneLoader gives for the
    /// current area. First() throws if no TierSettings entry has that tier.
    /// </summary>
    public TilemapTier GetCurrentTierSettings()
    {
        if(Map.LevelBiome == null)
        {
            int previousTier = SceneLoader.Instance.GetTilemap(ExplorationController.Instance.CurrentArea).Tier;
            return TierSettings.Where(x => x.Tier == previousTier).First();
        }
        return TierSettings.Where(x => x.Tier == Map.LevelBiome.Tier).First();
    }

    

    

    /// <summary>
    /// Returns the biome field for the area, or logs an error and returns null for any other area.
    /// </summary>
    public TilemapLevelBiome GetLevelBiome(EArea area)
    {
        switch (area)
        {
            case EArea.PilgrimagePath:
                return this.PP;
            case EArea.ForbiddenFortress:
                return this.FF;
            case EArea.GardenDistrict:
                return this.GD;
            case EArea.Void:
                return this.Void;
        }

        Debug.LogError("Trying to access undefined level biome");
        return null;
    }

    /// <summary>
    /// Gives the prop generator the bubbles of the next section. With ZoneCount 4 and current
    /// section 3, 3 + 1 &gt; 3 holds, so the last section gets an empty list.
    /// </summary>
    private void DetermineNextMapBubbles()
    {
        if ((int)Map.MapBubble.BubbleSection + 1 > Map.LevelBiome.ZoneCount - 1)
        {
            this.PropGenerator.AssignMapBubbles(new List<MapBubble>());
            return;
        }

        // A restored order can have fewer stages than the biome has zones. Bubbles of the next
        // section whose Customization differs from the current bubble's are then used instead.
        if ((int)Map.MapBubble.BubbleSection + 1 > mapBubbleOrder.Count - 1)
        {
            Debug.LogError("ISSUE LOADING: Order Stages; using replacements, zone purpose might have already been used during this biome");
            var replacements = GetReplacementMapBubbles();

            if (replacements.Count > 0)
            {
                // Offset 10 keeps the draws for next-bubble placement tied to the seed.
                StabilizeGeneration(10);
                this.PropGenerator.AssignMapBubbles(replacements);
            }
            else
            {
                this.PropGenerator.AssignMapBubbles(new List<MapBubble>());
            }
            return;
        }

        // A copy of the stage list is passed, so mapBubbleOrder keeps its own list.
        List<MapBubble> mapBubbles = new List<MapBubble>(mapBubbleOrder[(int) Map.MapBubble.BubbleSection + 1]);
        
        StabilizeGeneration(10);
        this.PropGenerator.AssignMapBubbles(mapBubbles);
    }

    /// <summary>
    /// Picks bubbles of the next section whose Customization differs from the current bubble's.
    /// </summary>
    private List<MapBubble> GetReplacementMapBubbles()
    {
        return Map.LevelBiome.MapBubbles.Where(x => ((int)x.BubbleSection == (int)Map.MapBubble.BubbleSection + 1) && (x.Customization != Map.MapBubble.Customization)).ToList();
    }

    /// <summary>
    /// With even odds, picks either two branches of 3 and 2, or a branch of 3 plus an outer loop.
    /// </summary>
    private void AssignRandomLayoutParts()
    {
        List<string[]> items = new List<string[]>();

        if (UnityEngine.Random.value < 0.5f)
        {
            items.Add(new string[2] { "Branch", "3" });
            items.Add(new string[2] { "Branch", "2" });
        }
        else
        {
            items.Add(new string[2] { "Branch", "3" });
            items.Add(new string[2] { "OuterLoop", "0" });
        }

        layoutActions = items;
    }
    #endregion

    #region GridGeneration
    /// <summary>
    /// Finds the world spawn point, places and activates the player, snaps the camera there, then
    /// resumes following and enters the exploration state.
    /// </summary>
    private IEnumerator MovePlayerToStartPosition()
    {
        GameObject player = PlayerMovementController.Instance.gameObject;
        Vector3 pos;

        if (Map.EntryArea.IsPremadeArea)
        {
            PremadeArea premade = Map.EntryArea.AreaPrefab.GetComponent<PremadeArea>();
            if (premade.HasCustomSpawnPosition)
            {
                // World position is scale times AreaSize times the area position, plus scale times
                // the custom spawn. With scale 2, AreaSize 25, area (1,0) and spawn (5,7), that
                // gives (60,14).
                pos = Map.scale * AreaSize * Map.EntryArea.position + (float) Map.scale * premade.CustomSpawnPosition;
            }
            else
            {
                var pathPoints = premade.GetPathPoints("", "");
                if (pathPoints.Count == 0)
                {
                    // Without spawn or path points the player is placed at cell (12,12) of the
                    // entry area and the prefab is reported.
                    pos = Map.EntryArea.position * Map.scale * AreaSize + new Vector3Int(12, 12, 0) * Map.scale;
                    Debug.LogError("Error occured in area prefab: " + premade.gameObject.name + " - Neither spawnposition nor path positions set in prefab, player was set to middle of entry area.");
                } else
                {
                    // A premade entry spawns on the last path point its prefab returns.
                    pos = Map.scale * AreaSize * Map.EntryArea.position + Map.scale * pathPoints[pathPoints.Count - 1];
                }
            }
        } else
        {
            // A procedural map spawns on the first point of its first path list.
            pos = Map.DataPositionToWorldPosition(Map.PathPoints[0][0]);

            var playerSpawnPosition = Map.GetPositionDataViaDataPosition(Map.PathPoints[0][0]);
            if (playerSpawnPosition.IsVisiblyBlocked)
            {
                var directions = new List<Vector3Int>()
                {
                    Vector3Int.up,
                    Vector3Int.left,
                    Vector3Int.down,
                    Vector3Int.right,
                };

                // If that cell is visibly blocked, distances 0 to 2 are tried in the order up,
                // left, down, right. The first cell found that is not blocked moves the spawn by
                // the distance times 32 along that direction.
                for (int i = 0; i < 3; i++)
                {
                    bool found = false;
                    for (int j = 0; j < directions.Count; j++)
                    {
                        if(Map.TryGetPositionDataViaDataPosition(playerSpawnPosition.Position + i * directions[j], out var found2))
                        {
                            if(found2.IsVisiblyBlocked == false)
                            {
                                found = true;
                                pos += (i * 32 * directions[j]);
                                break;
                            }
                        }
                    }

                    if (found)
                    {
                        break;
                    }
                }
            }
        }

        // Position is set before activation so that the player does not appear at its old
        // position.
        player.transform.position = pos;
        player.SetActive(true);

        StartCoroutine(PlayerMovementController.Instance.Spawn(PlayerFollower.Instance.ActivateFollower));

        // Move camera to spawn and back
        CameraController.Instance.StopFollowingTarget();
        yield return CameraController.Instance.MoveToPosition(player.transform.position, 0f);
        yield return null;
        CameraController.Instance.StartFollowingTarget();

        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InExploration);
    }

    private bool GetAlternativeSpawnPosition(Vector3Int originalSpawnPosition, int distanceToCheck, out Vector3 spawnPosition)
    {
        List<Vector3Int> directions = new List<Vector3Int>()
        {
            Vector3Int.down,
            Vector3Int.left,
            Vector3Int.up,
            Vector3Int.right,
            Vector3Int.down + Vector3Int.left,
            Vector3Int.down + Vector3Int.right,
            Vector3Int.up + Vector3Int.left,
            Vector3Int.up + Vector3Int.right
        };

        for (int j = 1; j <= 3; j++)
        {
            for (int i = 0; i < directions.Count; i++)
            {
                var pos = originalSpawnPosition + j * directions[i];
                if (Map.TryGetPositionDataViaDataPosition(pos, out var position))
                {
                    if (position.IsAccessible() && !position.IsBlockedForPrefab() && !position.IsVisiblyBlocked)
                    {
                        position.IsHeight();
                        spawnPosition = Map.DataPositionToWorldPosition(pos) + Map.scale * 2 * Vector3.up;
                        return true;
                    }
                }
            }
        }

        spawnPosition = originalSpawnPosition;
        return false;
    }

    private void InitiateAdditionalLayoutGeneration()
    {
        this.Map.LayoutDetails = new List<string[]>(layoutActions);

        for (int i = 0; i < layoutActions.Count; i++)
        {
            var item = layoutActions[i];
            switch (item[0])
            {
                case "Branch":
                    Map.AddBranch(Int32.Parse(item[1]));
                    break;
                case "InnerLoop":
                    Map.AddInnerLoop();
                    break;
                case "OuterLoop":
                    Map.AddOuterLoop();
                    break;
            }
        }
    }

    #region FillArea
    //Called once at the very beginning to create all biomes used
    private void GenerateAreaFill(GeneratedMap map)
    {
        //Assigne Biomes
        this.StabilizeGeneration(2);
        // Subbiomes are chosen for every area with seed offset 2, before prefabs are selected.
        foreach (TilemapArea area in map.AllAreas)
        {
            area.Subbiome = ChooseBiome(area);
        }

        // Prefab selection reseeds internally and generates heights, so the reseed to offset 3
        // below gives FillArea a fixed starting state.
        SelectLayoutPrefabs();

        //Assign Size of Biomes & Position of Biome content
        this.StabilizeGeneration(3);
        // Main path areas are filled first and in order, because FillArea appends their path
        // points to the last path list, from entry toward exit.
        for (int i = 0; i < map.MainPath.Count; i++)
        {
            FillArea(map.MainPath[i], map);
        }

        for (int i = 0; i < map.NonMainPathAreas.Count; i++)
        {
            for (int j = 0; j < map.NonMainPathAreas[i].Count; j++)
            {
                FillArea(map.NonMainPathAreas[i][j], map);
            }
        }
    }
    #endregion

    #region ChunkingStage
    // Called to add biome elements to pregenerated biomes
    private void ApplyChunking(GeneratedMap map)
    {
        // Chunks are created with seed offset 4. Only the chunks that FilterWaterChunks keeps go
        // on to biome assignment with offset 5.
        this.StabilizeGeneration(4);
        HashSet<HashSet<Vector3Int>> allChunks = ChunkGenerator.CreateChunks(map);
        HashSet<HashSet<Vector3Int>> waterChunks = FilterWaterChunks(allChunks);
            
        this.StabilizeGeneration(5);
        // Bubbles with ExclusiveIAWallGeneration skip biome assignment and placement for chunks
        // entirely.
        if (map.MapBubble.ExclusiveIAWallGeneration == false)
        {
            ChunkGenerator.AssignBiomes(ref waterChunks, out var assignedChunks, map);
            RemoveInvalidWalls(ref waterChunks, ref assignedChunks);
            foreach (HashSet<Vector3Int> chunk in assignedChunks.Keys)
            {
                PlaceBiome(chunk, assignedChunks[chunk]);
            }
        }
    }

    /// <summary>
    /// Erodes the wall set over five passes. A wall cell beside an assigned-chunk cell becomes
    /// inaccessible water when its vertical run is under 5, and joins the walk set so the next pass
    /// can reach the cells behind it.
    /// </summary>
    private void RemoveInvalidWalls(ref HashSet<HashSet<Vector3Int>> availableBiomeChunks, ref Dictionary<HashSet<Vector3Int>, TilemapSubbiome> assignedChunks)
    {
        // The union of all cells in the chunks passed in after biome assignment.
        HashSet<Vector3Int> inaccessibleWall = new HashSet<Vector3Int>();
        foreach (var chunk in availableBiomeChunks)
        {
            inaccessibleWall.UnionWith(chunk);
        }

        List<Vector3Int> walkWall = new List<Vector3Int>();
        foreach (var chunk in assignedChunks.Keys)
        {
            walkWall.AddRange(chunk);
        }

        for (int iterations = 0; iterations < 5; iterations++)
        {
            HashSet<Vector3Int> border = new HashSet<Vector3Int>();

            // A border cell is a wall cell with an orthogonal neighbour that is outside the wall
            // set and inside an assigned chunk.
            foreach (Vector3Int pos in inaccessibleWall)
            {
                Vector3Int[] directions = new Vector3Int[] { pos + Vector3Int.up, pos + Vector3Int.right, pos + Vector3Int.down, pos + Vector3Int.left };
                foreach (var dir in directions)
                {
                    if (inaccessibleWall.Contains(dir) == false && walkWall.Contains(dir))
                    {
                        border.Add(pos);

                        break;
                    }
                }
            }
            
            HashSet<Vector3Int> newWalls = GetInvalidWallPositions(border, inaccessibleWall);
            foreach (var item in newWalls)
            {
                border.Remove(item);
                inaccessibleWall.Remove(item);
                walkWall.Add(item);
                Map.GetPositionDataViaDataPosition(item).TurnIntoInaccessibleWater();
            }
        }
    }

    /// <summary>
    /// Returns the border cells whose vertical wall run is under 5. The run counts the cell itself
    /// plus up to 4 cells above and 4 below, and each counted cell must also have a wall cell to
    /// its left or right.
    /// </summary>
    private HashSet<Vector3Int> GetInvalidWallPositions(HashSet<Vector3Int> border, HashSet<Vector3Int> inaccessibleWall)
    {
        var invalidWallPositions = new HashSet<Vector3Int>();
        
        foreach (var pos in border)
        {
            //DetermineVerticalLength
            int verticalLength = 1;
           
            // The upward count stops at the first cell that is missing or has no horizontal
            // neighbour. Example: 2 counted above and 1 below give a run of 4, so the cell is
            // invalid.
            for (int i = 1; i <= 4; i++)
            {
                if (inaccessibleWall.Contains(pos + i * Vector3Int.up))
                {
                    if (inaccessibleWall.Contains(pos + i * Vector3Int.up + Vector3Int.left) || inaccessibleWall.Contains(pos + i * Vector3Int.up + Vector3Int.right))
                    {
                        verticalLength++;
                    }
                    else
                    {
                        break;
                    }
                } else
                {
                    break;
                }
            }

            for (int i = 1; i <= 4; i++)
            {
                if (inaccessibleWall.Contains(pos + i * Vector3Int.down))
                {
                    if (inaccessibleWall.Contains(pos + i * Vector3Int.down + Vector3Int.left) || inaccessibleWall.Contains(pos + i * Vector3Int.down + Vector3Int.right))
                    {
                        verticalLength++;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            if (verticalLength < 5)
            {
                invalidWallPositions.Add(pos);
            }
        }

        return invalidWallPositions;
    }

    /// <summary>
    /// Marks each chunk cell with the subbiome. When the subbiome has a Border, cells near the
    /// chunk edge become border cells and drop out of the accessible set recorded with the chunk.
    /// </summary>
    private void PlaceBiome(HashSet<Vector3Int> chunk, TilemapSubbiome biome)
    {
        HashSet<Vector3Int> accessiblePositions = new HashSet<Vector3Int>(chunk);

        var directions = new Vector3Int[] { Vector3Int.up, Vector3Int.right, Vector3Int.down, Vector3Int.left, Vector3Int.up + Vector3Int.right, Vector3Int.right + Vector3Int.down, Vector3Int.down + Vector3Int.left, Vector3Int.left + Vector3Int.up };

        foreach (var position in chunk)
        {
            if (biome.Border == null)
            {
                Map.GetPositionDataViaDataPosition(position).AssignInaccessibleBiome(biome, false);
            }
            else
            {
                // Neighbours are taken in all 8 directions at each distance up to BorderThickness.
                // With thickness 2, a cell whose neighbour two steps right lies outside the chunk
                // becomes a border cell.
                HashSet<Vector3Int> neighbours = new HashSet<Vector3Int>();
                for (int i = 1; i <= biome.BorderThickness; i++)
                {
                    for (int j = 0; j < directions.Length; j++)
                    {
                        neighbours.Add(position + i * directions[j]);
                    }
                }

                bool hasExternalNeighbour = false;
                foreach (Vector3Int pos in neighbours)
                {
                    if (chunk.Contains(pos) == false)
                    {
                        hasExternalNeighbour = true;
                        break;
                    }
                }

                if (hasExternalNeighbour)
                {
                    var data = Map.GetPositionDataViaDataPosition(position);
                    data.AssignInaccessibleBiome(biome, true);
                    // Border cells are blocked for placement only when the subbiome has no border
                    // prop to fill them.
                    if (biome.BorderProp == null)
                    {
                        data.BlockPosition();
                    }
                    accessiblePositions.Remove(position);
                }
                else
                {
                    Map.GetPositionDataViaDataPosition(position).AssignInaccessibleBiome(biome, false);
                }
            }
        }
        
        // The chunk is stored with the full cell set and the non-border cells that remain
        // accessible.
        Map.AllChunks.Add(new TilemapChunk(chunk, accessiblePositions, biome));
    }
    #endregion

    #region WaterLogic
    /// <summary>
    /// Keeps every chunk that contains at least one cell whose vertical run inside the chunk is
    /// under 5. The run counts the cell plus up to 4 above and 4 below, so a chunk 3 cells tall
    /// everywhere is kept, and one where every column is at least 5 tall is not.
    /// </summary>
    private HashSet<HashSet<Vector3Int>> FilterWaterChunks(HashSet<HashSet<Vector3Int>> allChunks)
    {
        HashSet<HashSet<Vector3Int>> waterChunks = new HashSet<HashSet<Vector3Int>>();

        foreach (var chunk in allChunks)
        {
            foreach (var position in chunk)
            {
                int verticalLength = 1;

                for (int j = 1; j <= 4; j++)
                {
                    if (chunk.Contains(position + j * Vector3Int.up))
                    {
                        verticalLength++;
                    }
                    else
                    {
                        break;
                    }
                }

                for (int j = 1; j <= 4; j++)
                {
                    if (chunk.Contains(position + j * Vector3Int.down))
                    {
                        verticalLength++;
                    }
                    else
                    {
                        break;
                    }
                }

                if (verticalLength < 5 && waterChunks.Contains(chunk) == false)
                {
                    waterChunks.Add(chunk);
                    // One short column is enough; the rest of the chunk is not checked.
                    break;
                }
            }
        }

        return waterChunks;
    }
    #endregion

    #region FilterDataPositions
    /// <summary>
    /// First pass: flags inaccessible cells as edge-case outer walls when a short wall column lies
    /// beside or under them, or one of two diagonal wall patterns matches. Second pass: records the
    /// two cells above each top edge of a height as behind-wall positions.
    /// </summary>
    private void FilterPositionData(GeneratedMap map)
    {
        List<Vector3Int> allPositions = map.GetAllDataPositions();
        for (int i = 0; i < allPositions.Count; i++)
        {
            var position = allPositions[i];
            var positionData = map.GetPositionDataViaDataPosition(position);
            if (positionData.IsInaccessible())
            {
                // Tests the wall column to the left, the right and at the cell itself;
                // IsEdgecaseHeight is true when that column is shorter than 5.
                bool up = IsEdgecaseHeight(position, Vector3Int.left, map);
                bool down = IsEdgecaseHeight(position, Vector3Int.right, map);
                bool neutral = IsEdgecaseHeight(position, Vector3Int.zero, map);

                bool leftRightEdgecase = false;
                if (((up && down) || (up && neutral)) || ((down && neutral || neutral)))
                {
                    leftRightEdgecase = true;
                }

                bool upDownEdgecase = false;
                if (!leftRightEdgecase)
                {
                    // These eight reads drive the diagonal checks: whether each neighbour exists
                    // and is a valid outer wall.
                    bool wallLeftUp = map.TryGetPositionDataViaDataPosition(position + Vector3Int.left + Vector3Int.up, out var dataLeftUp) && dataLeftUp.IsValidOuterWall();
                    bool wallLeftDown = map.TryGetPositionDataViaDataPosition(position + Vector3Int.left + Vector3Int.down, out var dataLeftDown) && dataLeftDown.IsValidOuterWall();
                    bool wallRightUp = map.TryGetPositionDataViaDataPosition(position + Vector3Int.right + Vector3Int.up, out var dataRightUp) && dataRightUp.IsValidOuterWall();
                    bool wallRightDown = map.TryGetPositionDataViaDataPosition(position + Vector3Int.right + Vector3Int.down, out var dataRightDown) && dataRightDown.IsValidOuterWall();
                    bool wallDown = map.TryGetPositionDataViaDataPosition(position + Vector3Int.down, out var dataDown) && dataDown.IsValidOuterWall();
                    bool wallUp = map.TryGetPositionDataViaDataPosition(position + Vector3Int.up, out var dataUp) && dataUp.IsValidOuterWall();
                    bool wallLeft = map.TryGetPositionDataViaDataPosition(position + Vector3Int.left, out var dataLeft) && dataLeft.IsValidOuterWall();
                    bool wallRight = map.TryGetPositionDataViaDataPosition(position + Vector3Int.right, out var dataRight) && dataRight.IsValidOuterWall();

                    // Matches a wall above plus walls to the right and lower right with every
                    // other neighbour open, or the same shape mirrored to the left.
                    if ((!wallLeftUp && wallUp && !wallRightUp && !wallLeft && wallRight && !wallLeftDown && !wallDown && wallRightDown)
                        || (!wallLeftUp && wallUp && !wallRightUp && wallLeft && !wallRight && wallLeftDown && !wallDown && !wallRightDown))
                    {
                        upDownEdgecase = true;
                    }
                }

                if (leftRightEdgecase || upDownEdgecase)
                {
                    positionData.IsEdgecaseOuterWall = true;
                }
            }
        }

        foreach (Vector3Int position in allPositions)
        {
            Vector3Int dataUp = position + Vector3Int.up;
            if (map.TryGetPositionDataViaDataPosition(dataUp, out var dataUpData))
            {
                // A height cell with a non-height cell directly above marks the cells 1 and 2
                // above it. The cell above must have position data for this to happen.
                if (map.GetPositionDataViaDataPosition(position).IsHeight() && dataUpData.IsHeight() == false)
                {
                    for (int i = 1; i < 3; i++)
                    {
                        map.BehindWallPositions.Add(position + i * Vector3Int.up);  
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the column at position plus horizontalDirection holds fewer than 5 outer wall
    /// cells, counting up from that cell and then down. Returns false at the map edge, when the run
    /// reaches 5, or when data below is missing. Example: walls at the cell and the two above, none
    /// below, give 3, so it returns true.
    /// </summary>
    private bool IsEdgecaseHeight(Vector3Int position, Vector3Int horizontalDirection, GeneratedMap map)
    {
        int distance = 5;
        int success = 0;

        Vector3Int positionNorth = position + horizontalDirection;
        if (map.IsDataPositionOnMap(positionNorth) == false)
        {
            return false;
        }
        
        // The starting cell only adds to the count; the scan upward continues even when it is not
        // a wall.
        if (map.GetPositionDataViaDataPosition(positionNorth).IsValidOuterWall()) //Check Top Level if empty
        {
            success++;
        }

        for (int i = 1; i <= distance - 1; i++) //Then Check height above
        {
            if (map.IsDataPositionOnMap(positionNorth + i * Vector3Int.up) == false)
            {
                return false;
            }

            if (map.GetPositionDataViaDataPosition(positionNorth + i * Vector3Int.up).IsValidOuterWall())
            {
                success++;
            }
            else
            {
                break;
            }
        }

        if (success >= distance)
        {
            return false;
        }

        for (int i = 1; i <= distance - 1; i++) //Then check height below
        {
            if (map.TryGetPositionDataViaDataPosition(positionNorth + i * Vector3Int.down, out var dataBelow) == false)
            {
                return false;
            }
            if (dataBelow.IsValidOuterWall())
            {
                success++;
            }
            else
            {
                break;
            }
        }

        if (success >= distance)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Grows outward from the accessible border in rings. The first 15 rings spread in all four
    /// directions and the last 5 only left and right. Every reached cell not yet on the map becomes
    /// inaccessible data of the outer wall area, so walls extend 15 cells vertically and 20
    /// horizontally.
    /// </summary>
    private void GenerateOuterWallPositionData(GeneratedMap map, int extensionHorizontal = 20, int extentialVertical = 15)
    {
        List<Vector3Int> previousPositions = map.GetAccessibleBorderDataPositions();
        HashSet<Vector3Int> allPositions = new HashSet<Vector3Int>();

        Vector3Int[] directions = { Vector3Int.left, Vector3Int.right, Vector3Int.up, Vector3Int.down };

        Vector3Int[] previousAccessiblePositions = previousPositions.ToArray();
        for (int j = 0; j < extensionHorizontal; j++)
        {
            int directionCount = j < extentialVertical ? directions.Length : 2;
            List<Vector3Int> newPositions = new List<Vector3Int>();
            for (int i = 0; i < previousAccessiblePositions.Length; i++)
            {
                for (int k = 0; k < directionCount; k++)
                {
                    Vector3Int dataPosition = previousAccessiblePositions[i] + directions[k];
                    // The HashSet stops a cell from being expanded twice, and only the newly
                    // reached cells seed the next ring.
                    if (allPositions.Add(dataPosition))
                    {
                        newPositions.Add(dataPosition);
                    }
                }
            }
            previousAccessiblePositions = newPositions.ToArray();
        }

        Vector3Int[] all = allPositions.ToArray();
        for (int i = 0; i < all.Length; i++)
        {
            if (map.IsDataPositionOnMap(all[i]) == false)
            {
                PositionData positionData = new PositionData(all[i], map, null);
                positionData.AddType(PositionData.TileType.Inaccessible);
                positionData.Area = map.outerWallArea;
                map.AddPositionData(all[i], positionData);
            }
        }
    }
    #endregion

    /// <summary>
    /// Gives every area a shape, purposes, small events and a prefab, premade or random, then
    /// generates heights. Each phase is reseeded so the phases stay independent.
    /// </summary>
    private void SelectLayoutPrefabs()
    {
        StabilizeGeneration(2);
        Map.AllAreas.ForEach(x => x.DetermineShapeType());
        StabilizeGeneration(3);

        DetermineAreaPurposes();

        //Small Event
        GenerateSmallEvents();

            StabilizeGeneration(4);
                var purposeAreas = DeterminePremadeAreas();
                // Counts areas that already carry the Encounter purpose. The target is the
                // bubble's encounter count, plus one each for a champion and a deity.
                int encounterPremadeSoFar = Map.AllAreas.Where(x => x.IsPurpose(TilemapArea.TilemapAreaPurpose.Encounter)).ToList().Count;
                int encounterCount = Map.MapBubble.HasChampion ? Map.MapBubble.EncounterCount + 1 : Map.MapBubble.EncounterCount; //+ 1 for Champ
                encounterCount = Map.MapBubble.HasDeity ? encounterCount + 1 : encounterCount; //+1 for Deity in HWG

        for (int i = 0; i < Map.AllAreas.Count; i++)
        {
            var area = Map.AllAreas[i];
            if (purposeAreas.ContainsKey(area))
            {
                //Check if purpose Area can accomodate all encounters
                var premade = purposeAreas[area].GetComponent<PremadeArea>();
                // A premade with encounters placed in an area without the Encounter purpose adds
                // an encounter. Once the target is reached, such areas fall back to a random
                // prefab instead.
                if (premade.ContainsPurpose(TilemapArea.TilemapAreaPurpose.Encounter) && area.IsPurpose(TilemapArea.TilemapAreaPurpose.Encounter) == false)
                {
                    //Roll Dice --> Place with another Prefab
                    if (encounterPremadeSoFar == encounterCount)
                    {
                        this.SelectRandomPrefab(area);
                        area.CalculateRotation();
                        // Path areas holding a monster shrine take the ZeroC_Data height data from
                        // their prefab.
                        if(area.content == "P" && area.IsPurpose(TilemapArea.TilemapAreaPurpose.MonsterShrine))
                        {
                            area.HeightData = area.AreaPrefab.GetComponentInChildren<TilemapHeightData>().ZeroC_Data;
                        }
                        continue;
                    }
                    encounterPremadeSoFar++;
                }
                 
                // Premade areas keep their own subbiome and height data and are never rotated.
                area.AreaPrefab = premade.gameObject;
                area.Subbiome = premade.AssignedSubbiome;
                area.PrefabRotation = 0;
                area.IsPremadeArea = true;
                area.HeightData = premade.HeightData;
            }
            else if (area.AreaPrefab == null)
            {
                this.SelectRandomPrefab(area);
                area.CalculateRotation();
                if (area.content == "P" && area.IsPurpose(TilemapArea.TilemapAreaPurpose.MonsterShrine))
                {
                    area.HeightData = area.AreaPrefab.GetComponentInChildren<TilemapHeightData>().ZeroC_Data;
                }
            }
        }

        this.StabilizeGeneration(3);
        // Heights are generated after all prefabs are fixed, since they read each area's height
        // data.
        GetComponent<HeightGeneration>().GenerateHeights(Map);
    }

    /// <summary>
    /// Places the non-encounter purposes first, over all areas. Encounter purposes follow, only
    /// into areas that are still unassigned or hold a small event.
    /// </summary>
    private void DetermineAreaPurposes()
    {
        List<AreaPurposeSettings> mapBubbleAreaPurposes = new List<AreaPurposeSettings>(this.Map.MapBubble.AreaPurposesToSpawn);

        mapBubbleAreaPurposes = mapBubbleAreaPurposes.Where(x => !x.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Encounter)).ToList();
        List<AreaPurposeSettings> encounterAreaPurposes = new List<AreaPurposeSettings>(this.Map.MapBubble.AreaPurposesToSpawn);
        encounterAreaPurposes = encounterAreaPurposes.Where(x => x.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Encounter)).ToList();

        AssignAreaPurposes(mapBubbleAreaPurposes, Map.AllAreas);
        AssignAreaPurposes(encounterAreaPurposes, Map.AllAreas.Where(x => x.IsPurposeFromList(new List<TilemapArea.TilemapAreaPurpose>() { TilemapArea.TilemapAreaPurpose.SmallEvent, TilemapArea.TilemapAreaPurpose.Unassigned })).ToList());
    }

    /// <summary>
    /// For each setting, gathers candidate areas by room type and distance, then gives the purpose
    /// to one of them at random and drops that area from the pool.
    /// </summary>
    private void AssignAreaPurposes(List<AreaPurposeSettings> areaPurposeSettings, List<TilemapArea> possibleAreas)
    {
        foreach (var purposeSettings in areaPurposeSettings)
        {
            List<TilemapArea> currentAreas = new List<TilemapArea>();
            switch (purposeSettings.Placement)
            {
                case AreaPurposeSettings.RoomType.Default:
                    // Area codes: "A" entry, "X" exit, "X2" secret exit, "P" path, "B" branch, "L"
                    // loop. Default placement excludes the entry and both exits.
                    currentAreas.AddRange(possibleAreas.Where(x => x.content != "A" && x.content != "X" && x.content != "X2"));
                    break;
                case AreaPurposeSettings.RoomType.Entry:
                    currentAreas.AddRange(possibleAreas.Where(x => x.content == "A"));
                    break;
                case AreaPurposeSettings.RoomType.Path:
                    currentAreas.AddRange(possibleAreas.Where(x => x.content == "P"));
                    break;
                case AreaPurposeSettings.RoomType.Branch:
                    currentAreas.AddRange(possibleAreas.Where(x => x.content == "B"));
                    break;
                case AreaPurposeSettings.RoomType.Loop:
                    currentAreas.AddRange(possibleAreas.Where(x => x.content == "L"));
                    break;
                case AreaPurposeSettings.RoomType.Exit:
                    currentAreas.AddRange(possibleAreas.Where(x => x.content == "X"));
                    break;
                case AreaPurposeSettings.RoomType.Furthest:
                    foreach (var purposeArea in Map.NonMainPathAreas)
                    {
                        if (purposeArea.Count > 0)
                        {
                            // From each non-main-path group, the non-secret area farthest from the
                            // entry is taken.
                            var items = purposeArea.Where(x => x.IsPurpose(TilemapArea.TilemapAreaPurpose.Secret) == false).OrderByDescending(x => x.DistanceToEntry).First();
                            currentAreas.Add(items);
                        }
                    }
                    break;
                case AreaPurposeSettings.RoomType.ThreeAreaLoop:
                    foreach (var purposeArea in Map.NonMainPathAreas)
                    {
                        // Every area of a group with at least 3 areas that starts with a loop area
                        // becomes a candidate.
                        if (purposeArea.Count >= 3 && purposeArea.First().content == "L")
                        {
                            List<TilemapArea> itemsForExclusion = new List<TilemapArea>(purposeArea);
                            currentAreas.AddRange(itemsForExclusion);
                        }
                    }
                    break;
                    
            }

            //Limit it to reachable ones
            if (purposeSettings.Placement != AreaPurposeSettings.RoomType.Entry && purposeSettings.Placement != AreaPurposeSettings.RoomType.Exit)
            {
                // A distance limit of 0 means no limit. Example: with min 2 and max 4, only areas
                // 2 to 4 steps from the entry stay.
                if (purposeSettings.MinDistanceFromStart > 0)
                {
                    currentAreas = currentAreas.Where(x => x.DistanceToEntry >= purposeSettings.MinDistanceFromStart).ToList();
                }

                if (purposeSettings.MaxDistanceFromStart > 0)
                {
                    currentAreas = currentAreas.Where(x => x.DistanceToEntry <= purposeSettings.MaxDistanceFromStart).ToList();
                }
            }

            if (currentAreas.Count == 0)
            {
                // Settings that include Secret may fail to place without an error being logged.
                if (purposeSettings.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Secret) == false)
                {
                    var purposes = "";
                    purposeSettings.Purposes.ForEach(x => purposes += x.ToString() + " ");
                    Debug.LogError("Issue placing '" + purposes + "'" + purposeSettings.ToString());
                }

                continue;
            }

            if (purposeSettings.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Encounter) == false)
            {
                // After a non-encounter purpose, the pool shrinks to unassigned areas, so later
                // settings in this list cannot stack onto those areas.
                possibleAreas = possibleAreas.Where(x => x.IsPurpose(TilemapArea.TilemapAreaPurpose.Unassigned)).ToList();
            }            

            int random = UnityEngine.Random.Range(0, currentAreas.Count);
            var currentArea = currentAreas[random];
            currentArea.AddAreaPurpose(purposeSettings.Purposes);
            possibleAreas.Remove(currentArea);
        }
    }

    /// <summary>
    /// Rolls, per area without a prefab, whether a premade layout replaces it. The first matching
    /// purpose decides the chance, and each layout chosen is removed from every shape list so it is
    /// used once.
    /// </summary>
    private Dictionary<TilemapArea, GameObject> DeterminePremadeAreas()
    {
        Dictionary<TilemapArea, GameObject> purposeAreas = new Dictionary<TilemapArea, GameObject>();
        List<TilemapArea> allAreas = new List<TilemapArea>(this.Map.AllAreas);

        // The list starts with all five shapes and removes each shape an area uses, so it ends
        // with only the shapes absent from the map.
        List<TilemapArea.ShapeType> unavailableShapes = new List<TilemapArea.ShapeType>() { TilemapArea.ShapeType.O, TilemapArea.ShapeType.I, TilemapArea.ShapeType.L, TilemapArea.ShapeType.T, TilemapArea.ShapeType.X };
        this.Map.AllAreas.ForEach(x => unavailableShapes.Remove(x.Shape));

        Dictionary<TilemapArea.ShapeType, List<GameObject>> availablePremadeLayouts = Map.MapBubble.GetAvailablePremadeLayouts(unavailableShapes);
        for (int i = 0; i < allAreas.Count; i++)
        {
            var currentArea = allAreas[i];
            if (currentArea.AreaPrefab != null)
            {
                continue;
            }

            bool canBePremadeArea = false;
            if (currentArea.content == "X2") //Secret Exit
            {
                canBePremadeArea = true;
            }
            else if (currentArea.IsPurpose(TilemapArea.TilemapAreaPurpose.MonsterShrine))
            {
                canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceMonsterShrine;
            }
            else if (currentArea.IsPurpose(TilemapArea.TilemapAreaPurpose.Champion))
            {
                canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceChampion;
            }
            else if (currentArea.IsPurpose(TilemapArea.TilemapAreaPurpose.Merchant))
            {
                canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceMerchant;
            }
            else if (currentArea.IsPurposeFromList(new List<TilemapArea.TilemapAreaPurpose> { TilemapArea.TilemapAreaPurpose.NPCEvent, TilemapArea.TilemapAreaPurpose.Knight, TilemapArea.TilemapAreaPurpose.Witch, TilemapArea.TilemapAreaPurpose.Cook, TilemapArea.TilemapAreaPurpose.Envoy }))
            {
                canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceNPC;
            }
            else if (currentArea.IsSinglePurpose(TilemapArea.TilemapAreaPurpose.Encounter))
            {
                canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceEncounter;
            }
            else if (currentArea.IsSinglePurpose(TilemapArea.TilemapAreaPurpose.SmallEvent))
            {
                canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceSmallEvent;
            }
            else if (currentArea.IsPurpose(TilemapArea.TilemapAreaPurpose.Secret))
            {
                canBePremadeArea = true;
            }
            else if (currentArea.Shape == TilemapArea.ShapeType.O && !currentArea.IsPurpose(TilemapArea.TilemapAreaPurpose.Encounter) && !currentArea.IsPurpose(TilemapArea.TilemapAreaPurpose.SmallEvent))
            {
                // Open entry areas stay procedural outside tier 4.
                if (currentArea.content == "A" && Map.LevelBiome.Tier != 4)
                {
                    canBePremadeArea = false;
                }
                else
                {
                    canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceOArea;
                }
            }
            else
            {
                canBePremadeArea = UnityEngine.Random.value < Map.MapBubble.PremadeAreaReplacementChanceDefault;
            }

            if (canBePremadeArea)
            {
                if (ChoosePremadeLayout(currentArea, ref availablePremadeLayouts, out var premadeLayout))
                {
                    purposeAreas.Add(currentArea, premadeLayout);
                    foreach (var prefabs in availablePremadeLayouts.Values)
                    {
                        prefabs.Remove(premadeLayout);
                    }
                }
            }
        }

        return purposeAreas;
    }

    /// <summary>
    /// Filters the premade layouts of the area's shape by connections and purpose, then picks one
    /// at random. Small-event areas need the option chosen for them and a layout with the same
    /// small event ID.
    /// </summary>
    private bool ChoosePremadeLayout(TilemapArea area, ref Dictionary<TilemapArea.ShapeType, List<GameObject>> availablePremadeLayouts, out GameObject chosenPremadeLayout)
    {
        chosenPremadeLayout = null;

        var shapePrefabs = availablePremadeLayouts[area.Shape].Where(x => x.GetComponent<PremadeArea>().GetConnections() == area.GetConnections()).ToList();

        if (area.IsSinglePurpose(TilemapArea.TilemapAreaPurpose.Encounter))
        {
            shapePrefabs = shapePrefabs.Where(x => x.GetComponent<PremadeArea>().ContainsPurpose(TilemapArea.TilemapAreaPurpose.Encounter)).ToList();
        }
        else if (area.IsSinglePurpose(TilemapArea.TilemapAreaPurpose.SmallEvent))
        {
            //Find SmallEventOption for area
            var possiblePurposeEvents = GetSmallEvents();
            if (possiblePurposeEvents.ContainsKey(area))
            {
                // Options whose prop has no SmallEventDialogueEventManager are matched as ID 1.
                int smallEventID = 1;
                if (possiblePurposeEvents[area].Prop.GetComponent<SmallEventDialogueEventManager>() != null)
                {
                    smallEventID = possiblePurposeEvents[area].Prop.GetComponent<SmallEventDialogueEventManager>().SmallEventID;
                }

                for (int i = shapePrefabs.Count - 1; i >= 0; i--)
                {
                    var prefab = shapePrefabs[i].GetComponent<PremadeArea>();
                    if (prefab.ContainsPurpose(TilemapArea.TilemapAreaPurpose.SmallEvent) == false || prefab.SmallEventGO == null || prefab.SmallEventGO.GetComponent<SmallEventDialogueEventManager>().SmallEventID != smallEventID)
                    {
                        shapePrefabs.RemoveAt(i);
                    }
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            shapePrefabs = shapePrefabs.Where(x => x.GetComponent<PremadeArea>().MatchesPurpose(area.AreaPurposes)).ToList();
        }


        if (shapePrefabs.Count == 0)
        {
            return false;
        }

        chosenPremadeLayout = shapePrefabs[Mathf.RoundToInt(UnityEngine.Random.value * (shapePrefabs.Count - 1))];
        return true;
    }

    /// <summary>
    /// Writes position data for every cell of one area from its prefab, rotation and height data.
    /// It also records path points, encounter, loot, grappling hook and secret positions, and the
    /// entry or exit cell.
    /// </summary>
    private void FillArea(TilemapArea area, GeneratedMap map)
    {
        int levelX = area.position.x * AreaSize;
        int levelY = area.position.y * AreaSize;

        GameObject prefab = area.AreaPrefab;
        TilemapConnection connection = prefab.GetComponent<TilemapConnection>();

        Tilemap prefabTilemap = prefab.GetComponent<Tilemap>();

        int rotation = area.PrefabRotation;

        // Areas one step from the entry get at most one zone. currentZone rounds Random.value
        // times the maximum: with 3 zones and 0.4, round(1.2) gives 1.
        int maximumZones = area.DistanceToEntry == 1 ? Mathf.Clamp(connection.Zones, 0, 1) : connection.Zones; //Entry Negation for Arenas
        int currentZone = Mathf.RoundToInt(UnityEngine.Random.value * (maximumZones));

        PremadeArea premadeArea = null;
        if (area.IsPremadeArea)
        {
            premadeArea = prefab.GetComponent<PremadeArea>();
        }

        if (area.IsPremadeArea)
        {
            area.PathAnchorPoints = premadeArea.GetPathPoints();

            // The entry area's premade path points are shifted into map space and appended to the
            // current path list.
            if (area == map.EntryArea)
            {
                var points = new List<Vector3Int>(premadeArea.GetPathPoints());
                for (int i = 0; i < points.Count; i++)
                {
                    points[i] += area.position * map.AreaSize;
                }

                map.PathPoints[map.PathPoints.Count - 1].AddRange(points);
            }
            else if (area.content == "P" || area.content == "X")
            {
                // The direction stored for the previous step is reversed to find the side this
                // area is entered from, so a path heading north enters from "S". Exit areas use
                // "X" as the next side.
                string previousConnectionDirection = map.PathDirections[area.DistanceToEntry - 1];
                switch (previousConnectionDirection)
                {
                    case "N":
                        previousConnectionDirection = "S";
                        break;
                    case "E":
                        previousConnectionDirection = "W";
                        break;
                    case "S":
                        previousConnectionDirection = "N";
                        break;
                    case "W":
                        previousConnectionDirection = "E";
                        break;
                }
                string nextConnectionDirection = area.content == "X" ? "X" : map.PathDirections[area.DistanceToEntry];

                var points = new List<Vector3Int>(premadeArea.GetPathPoints(previousConnectionDirection, nextConnectionDirection));
                for (int i = 0; i < points.Count; i++)
                {
                    points[i] += area.position * map.AreaSize;
                }

                if (area.content == "A" || area.content == "P" || area.content == "X")
                {
                    // A premade with no path points starts a new path list, so later areas append
                    // to a separate segment.
                    if (premadeArea.GetPathPoints().Count == 0)
                    {
                        map.PathPoints.Add(new List<Vector3Int>());
                    }
                    else
                    {
                        map.PathPoints[map.PathPoints.Count - 1].AddRange(points);
                    }
                }
            }
        }
        else
        {
            // Procedural areas get path points from their TilemapConnection for their content
            // code, grid position and rotation.
            area.PathAnchorPoints = connection.GetPathPoints(area.content, area.position, AreaSize, rotation);

            if (area.content == "A")
            {
                map.PathPoints[map.PathPoints.Count - 1].AddRange(connection.GetPathPoints(area.content, area.position, AreaSize, rotation));
            }
            else if (area.content == "X" || area.content == "P")
            {
                string previousConnectionDirection = map.PathDirections[area.DistanceToEntry - 1];
                switch (previousConnectionDirection)
                {
                    case "N":
                        previousConnectionDirection = "S";
                        break;
                    case "E":
                        previousConnectionDirection = "W";
                        break;
                    case "S":
                        previousConnectionDirection = "N";
                        break;
                    case "W":
                        previousConnectionDirection = "E";
                        break;
                }
                string nextConnectionDirection = area.content == "X" ? "X" : map.PathDirections[area.DistanceToEntry];
                map.PathPoints[map.PathPoints.Count - 1].AddRange(connection.GetPathPoints(area.content, area.position, AreaSize, rotation, previousConnectionDirection, nextConnectionDirection));
            }
        }
         
        List<Vector3Int> bushes = new List<Vector3Int>();

        HashSet<Vector3Int> mandatoryLoot = new HashSet<Vector3Int>();
        HashSet<Vector3Int> optionalLoot = new HashSet<Vector3Int>();

        for (int x = 0; x < AreaSize; x++)
        {
            for (int y = 0; y < AreaSize; y++)
            {
                var dataPosition = new Vector3Int(levelX + x, levelY + y);
                area.AllAreaPositions.Add(dataPosition);

                // The local prefab cell is found through the area's rotation, so one prefab serves
                // all orientations.
                var prefabPosition = connection.ConvertToLocalPosition(x, y, AreaSize, rotation);
                var prefabTile = prefabTilemap.GetTile(prefabPosition);

                // Loot, blocking and height markers sit one layer up (z + 1) on the prefab and
                // height tilemaps.
                var heightTile = area.HeightData.Tilemap.GetTile(prefabPosition + Vector3Int.forward);

                map.AddPositionData(dataPosition, new PositionData(dataPosition, map, area));

                var currentPosition = map.GetPositionDataViaDataPosition(dataPosition);
                if (prefabTile == this.NonwalkableTile)
                {
                    prefabTile = null;
                    currentPosition.AddType(PositionData.TileType.Inaccessible);
                } 
                else if ((prefabTile == this.PrefabZone1 && currentZone < 1) || (prefabTile == this.PrefabZone2 && currentZone < 2) || (prefabTile == this.PrefabZone3 && currentZone < 3) || (prefabTile == this.PrefabZone4 && currentZone < 4) || (prefabTile == this.PrefabZone5 && currentZone < 5))
                {
                    prefabTile = null;
                    currentPosition.AddType(PositionData.TileType.Inaccessible);
                }
                else
                {
                    if (DefaultBlockedTile == prefabTilemap.GetTile(prefabPosition + Vector3Int.forward))
                    {
                        currentPosition.IsDefaultBlocked = true;
                    }

                    if (area.IsPremadeArea)
                    {
                        if (premadeArea.PropBlockedTilemap != null)
                        {
                            if (premadeArea.PropBlockedTilemap.GetTile(prefabPosition) != null)
                            {
                                currentPosition.BlockedForBigPrefab = true;
                            }
                        }
                    }
                    else
                    {
                        // Loot markers are read only for procedural areas.
                        if (heightTile == MandatoryLootTile)
                        {
                            mandatoryLoot.Add(dataPosition);
                        }
                        else if (heightTile == OptionalLootTile)
                        {
                            optionalLoot.Add(dataPosition);
                        }
                    }

                    //Secret Rooms
                    if (area.IsPremadeArea && area.IsSinglePurpose(TilemapArea.TilemapAreaPurpose.Secret))
                    {
                        if (premadeArea.SecretRoomAreaTilemap != null)
                        {
                            if (premadeArea.SecretRoomAreaTilemap.GetTile(prefabPosition) != null)
                            {
                                currentPosition.IsSecretRoomArea = true;
                            }
                        }
                    }

                    //Tilemode Decides on noise level or level
                    if (area.Subbiome.UsesNoiseMap)
                    {
                        currentPosition.AddType(PositionData.TileType.Ground);
                        prefabTile = map.GetTerrainTile(dataPosition);
                    }
                    else
                    {
                        currentPosition.AddType(PositionData.TileType.Ground);
                        prefabTile = area.Subbiome.Terrain[0].FlatTerrain;
                    }
                }

                if (area.IsPremadeArea)
                {
                    if (premadeArea.ShadowFillTilemap != null)
                    {
                        // A shadow-fill cell is both custom inaccessible and visibly blocked,
                        // whatever terrain it had.
                        if (premadeArea.ShadowFillTilemap.GetTile(prefabPosition) != null)
                        {
                            currentPosition.IsCustomInaccessible = true;
                            currentPosition.IsVisiblyBlocked = true;
                        }
                    }
                }

                if (prefabTile != null)
                {
                    area.TilePositions.Add(dataPosition);
                    if (prefabTile == EncounterGroundTile || prefabTile == EncounterHeightTile)
                    {
                        area.EncounterPositions.Add(dataPosition);
                    }

                    // Height data is read only for cells that kept a tile, so closed cells never
                    // become heights.
                    GetHeightDataBools(area.HeightData, prefabPosition, out var isHeight, out var isEncounter, out var isGrapplingHook);
                    
                    if (isEncounter)
                    {
                        area.EncounterPositions.Add(dataPosition);
                    }

                    if (isGrapplingHook)
                    {
                        map.GrapplingHookPositions.Add(dataPosition);
                    }
                            
                    if (isHeight)
                    {
                        currentPosition.TurnIntoHeight();
                        bushes.Add(dataPosition);
                    }
                }

            }
        }

        // Loot cells are grouped into connected clusters for later placement.
        area.MandatoryLootPositions = ColliderGenerator.Instance.ConnectedComponentLabeling(mandatoryLoot);
        area.OptionalLootPositions = ColliderGenerator.Instance.ConnectedComponentLabeling(optionalLoot);

        if (area == map.EntryArea)
        {
            foreach (var position in area.TilePositions)
            {
                // The first ground cell in tile order becomes the entry or exit position.
                if (map.GetPositionDataViaDataPosition(position).IsGround())
                {
                    map.EntryPosition = position;
                    break;
                }
            }
        }
        else if (area == map.ExitArea)
        {
            foreach (var position in area.TilePositions)
            {
                if (map.GetPositionDataViaDataPosition(position).IsGround())
                {
                    map.ExitPosition = position;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Decodes one height data tile into three flags. Height and grappling hook tiles are heights,
    /// encounter height tiles are both height and encounter, and encounter ground tiles are
    /// encounter only. An empty cell sets none.
    /// </summary>
    public void GetHeightDataBools(TilemapHeightData.HeightData areaHeightData, Vector3Int position, out bool isHeight, out bool isEncounter, out bool isGrapplingHook)
    {
        var tile = areaHeightData.Tilemap.GetTile(position);

        isHeight = false;
        isEncounter = false;
        isGrapplingHook = false;

        if (tile == null)
        {
            return;
        }

        if (tile == HeightTile)
        {
            isHeight = true;
        }
        else if (tile == GrapplingHookTile)
        {
            isHeight = true;
            isGrapplingHook = true;
        }
        else if (tile == EncounterHeightTile)
        {
            isHeight = true;
            isEncounter = true;
        }
        else if (tile == EncounterGroundTile)
        {
            isEncounter = true;
        }
    }

    /// <summary>
    /// Seeds with offset 1, then draws the terrain offset's x and y followed by the height
    /// offset's, each in -10000 to 10000, so the noise differs per seed.
    /// </summary>
    private void SetNoiseValues(GeneratedMap map, float terrainScale, float terrainCutoff, float heightScale, float heightCutoff)
    {
        //Assign Terrain Noise Details
        this.StabilizeGeneration(1);

        map.TerrainNoiseOffset = new Vector3(UnityEngine.Random.Range(-10000f, 10000f), UnityEngine.Random.Range(-10000f, 10000f));
        map.TerrainNoiseScale = terrainScale;
        map.TerrainNoiseCutoff = terrainCutoff;

        //Assign Height Noise Details
        map.HeightNoiseOffset = new Vector3(UnityEngine.Random.Range(-10000f, 10000f), UnityEngine.Random.Range(-10000f, 10000f));
        map.HeightNoiseScale = heightScale;
        map.HeightNoiseCutoff = heightCutoff;
    }
    #endregion

    /// <summary>
    /// The top height collider is always included. Level 0 or below adds the ground-level
    /// colliders; higher levels add the top fence collider instead.
    /// </summary>
    public List<Collider2D> GetColliders(int level)
    {
        List<Collider2D> colliders = new List<Collider2D>();
        colliders.Add(HeightColliderSwitch.Instance.HeightTopCollider);

        if (level <= 0)
        {
            colliders.Add(HeightColliderSwitch.Instance.HeightGroundCollider);
            colliders.Add(HeightColliderSwitch.Instance.InnerCollider);
            colliders.Add(HeightColliderSwitch.Instance.PropFenceCollider);
            colliders.Add(HeightColliderSwitch.Instance.InnerTransitionCollider);
            colliders.Add(HeightColliderSwitch.Instance.BorderCollider);
        }
        else
        {
            colliders.Add(HeightColliderSwitch.Instance.HeightTopFenceCollider);
        }

        return colliders;
    }

    /// <summary>
    /// Picks a random procedural prefab from the bubble's list for the area's shape, using the
    /// rounded Random.value index.
    /// </summary>
    public void SelectRandomPrefab(TilemapArea area)
    {
        List<GameObject> choices = new List<GameObject>();
        switch (area.Shape)
        {
            case TilemapArea.ShapeType.O:
                choices = Map.MapBubble.PrefabO;
                break;
            case TilemapArea.ShapeType.I:
                choices = Map.MapBubble.PrefabI;
                break;
            case TilemapArea.ShapeType.L:
                choices = Map.MapBubble.PrefabL;
                break;
            case TilemapArea.ShapeType.T:
                choices = Map.MapBubble.PrefabT;
                break;
            case TilemapArea.ShapeType.X:
                choices = Map.MapBubble.PrefabX;
                break;
        }

        int random = Mathf.RoundToInt(UnityEngine.Random.value * (choices.Count - 1));
        area.AreaPrefab = choices[random];
    }

    #region Functionality

    /// <summary>
    /// A walkable cell that is not a height becomes visibly blocked when either of the two cells
    /// below it has height.
    /// </summary>
    private void DetermineVisiblyBlockedPositions()
    {
        List<Vector3Int> dataPositions = Map.GetAllDataPositions();
        for (int i = 0; i < dataPositions.Count; i++)
        {
            var dataPosition = dataPositions[i];
            var dataPositionPosition = Map.GetPositionDataViaDataPosition(dataPosition);
            if (dataPositionPosition.IsAccessible() && !dataPositionPosition.IsHeight())
            {
                for (int j = 1; j <= 2; j++)
                {
                    if (Map.TryGetPositionDataViaDataPosition(dataPosition + j * Vector3Int.down, out var dataPositionBelow))
                    {
                        if (dataPositionBelow.HasHeight())
                        {
                            dataPositionPosition.IsVisiblyBlocked = true;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks a subbiome from the bubble's list for the area's content code; both exit kinds share
    /// the exit list.
    /// </summary>
    private TilemapSubbiome ChooseBiome(TilemapArea area)
    {
        List<TilemapSubbiome> possibleBiomes = new List<TilemapSubbiome>();

        switch (area.content)
        {
            case "A":
                possibleBiomes = Map.MapBubble.EntryBiomes;
                break;
            case "X":
                possibleBiomes = Map.MapBubble.ExitBiomes;
                break;
            case "X2":
                possibleBiomes = Map.MapBubble.ExitBiomes;
                break;
            case "P":
                possibleBiomes = Map.MapBubble.PathBiomes;
                break;
            case "L":
                possibleBiomes = Map.MapBubble.LoopBiomes;
                break;
            case "B":
                possibleBiomes = Map.MapBubble.BranchBiomes;
                break;
        }

        int random = Mathf.RoundToInt(UnityEngine.Random.value * (possibleBiomes.Count - 1));
        return possibleBiomes[random];
    }

    /// <summary>
    /// Chooses a small-event option for every small-event area. If an option that must sit in a
    /// premade room finds no matching premade, it retries with the order reversed. If that also
    /// fails, or there is only one option, it recurses with these options excluded.
    /// </summary>
    private void GenerateSmallEvents(List<TilemapLevelBiome.SmallEventOption> optionsToExclude = null)
    {
        List<TilemapArea> possibleAreas = Map.AllAreas.Where(x => x.IsPurpose(TilemapArea.TilemapAreaPurpose.SmallEvent)).ToList();
        List<TilemapLevelBiome.SmallEventOption> selectedOptions = LevelBiome.DetermineSmallEventOptions(this.PropGenerator.GetSmallEventCounter(), possibleAreas.Count, optionsToExclude);
        // With areas but no options, the error is logged and smallEvents stays as the empty table
        // set in GenerateMap.
        if (possibleAreas.Count > 0 && selectedOptions.Count == 0)
        {
            Debug.LogError("Error generating small events: Couldn't find any fitting small events");
            return;
        }
        
        Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption> selectableOptions = new Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption>();
        if (CanSelectPremadeArea(possibleAreas, selectedOptions, out selectableOptions) == false)
        {
            if (selectedOptions.Count >= 2)
            {
                selectedOptions.Reverse();

                if (!CanSelectPremadeArea(possibleAreas, selectedOptions, out selectableOptions))
                {

                    GenerateSmallEvents(selectedOptions);
                    return;
                }

            }
            else
            {
                GenerateSmallEvents(selectedOptions);
                return;
            }
        }

        smallEvents = selectableOptions;
    }

    /// <summary>
    /// Pairs areas and options by index, so it needs at least as many options as areas.
    /// Premade-only options set the area's prefab directly and get no table entry. Areas handled
    /// before a false return keep the prefab they were given.
    /// </summary>
    private bool CanSelectPremadeArea(List<TilemapArea> smallEventAreas, List<TilemapLevelBiome.SmallEventOption> smallEventOptions, out Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption> selectedOptions)
    {
        selectedOptions = new Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption>();
        for (int i = 0; i < smallEventAreas.Count; i++)
        {
            var area = smallEventAreas[i];
            var smallEvent = smallEventOptions[i];
            if (smallEvent.OnlyPlacedAsPremadeRoom)
            {
                //Get all Prefabs
                List<GameObject> choices = new List<GameObject>();
                switch (area.Shape)
                {
                    case TilemapArea.ShapeType.O:
                        choices = Map.MapBubble.PremadePrefabO;
                        break;
                    case TilemapArea.ShapeType.I:
                        choices = Map.MapBubble.PremadePrefabI;
                        break;
                    case TilemapArea.ShapeType.L:
                        choices = Map.MapBubble.PremadePrefabL;
                        break;
                    case TilemapArea.ShapeType.T:
                        choices = Map.MapBubble.PremadePrefabT;
                        break;
                    case TilemapArea.ShapeType.X:
                        choices = Map.MapBubble.PremadePrefabX;
                        break;
                }

                List<GameObject> specificPurposeChoices = new List<GameObject>();
                for (int j = 0; j < choices.Count; j++)
                {
                    var prefab = choices[j].GetComponent<PremadeArea>();
                    // Candidates must contain a SmallEvent purpose and have the same connections
                    // as the area.
                    if (prefab.ContainsPurpose(TilemapArea.TilemapAreaPurpose.SmallEvent) && prefab.GetConnections().Equals(area.GetConnections()))
                    {
                        specificPurposeChoices.Add(choices[j]);
                    }
                }
                choices = specificPurposeChoices;

                //Remove Prefabs with wrong Small Events
                List<GameObject> purposeChoices = new List<GameObject>();
                for (int j = 0; j < choices.Count; j++)
                {
                    var premade = choices[j].GetComponent<PremadeArea>();
                    var premadeEvent = premade.SmallEventGO.GetComponent<SmallEventDialogueEventManager>();
                    var selectedEvent = smallEvent.Prop.GetComponent<SmallEventDialogueEventManager>();

                    // A premade matches when neither it nor the option has a dialogue manager, or
                    // when both have one with the same small event ID.
                    if (premadeEvent == null && selectedEvent == null)
                    {
                        purposeChoices.Add(choices[j]);
                    }
                    else if (premadeEvent != null && selectedEvent != null && premadeEvent.SmallEventID == selectedEvent.SmallEventID)
                    {
                        purposeChoices.Add(choices[j]);
                    }
                }
                choices = purposeChoices;

                if (choices.Count == 0)
                {
                   //Try for Swap
                    return false;
                }

                var currentArea = choices[Mathf.RoundToInt(UnityEngine.Random.value * (choices.Count - 1))].GetComponent<PremadeArea>();

                // A chosen premade that also holds encounters gives its area the Encounter
                // purpose.
                if (currentArea.ContainsPurpose(TilemapArea.TilemapAreaPurpose.Encounter))
                {
                    area.AddAreaPurpose(TilemapArea.TilemapAreaPurpose.Encounter);
                }

                area.AreaPrefab = currentArea.gameObject;
                area.Subbiome = currentArea.AssignedSubbiome;
                area.PrefabRotation = 0;
                area.IsPremadeArea = true;
                area.HeightData = currentArea.HeightData;
            } else
            {
                selectedOptions.Add(area, smallEvent);
            }
        }
        return true;
    }

    public Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption> GetSmallEvents()
    {
        return smallEvents;
    }

    /// <summary>
    /// Reads the first area with a Cook, Envoy, Knight or Witch purpose and maps that purpose to
    /// its portal customization. First() throws when no such area exists.
    /// </summary>
    public EPortalCustomization GetGeneratedMysteryNPC()
    {
        var area = Map.AllAreas.Where(x => x.IsPurposeFromList((new List<TilemapArea.TilemapAreaPurpose>() { TilemapArea.TilemapAreaPurpose.Cook, TilemapArea.TilemapAreaPurpose.Envoy, TilemapArea.TilemapAreaPurpose.Knight, TilemapArea.TilemapAreaPurpose.Witch }))).First();
        var purpose = area.AreaPurposes.Where(x => (x == TilemapArea.TilemapAreaPurpose.Cook || x == TilemapArea.TilemapAreaPurpose.Envoy || x == TilemapArea.TilemapAreaPurpose.Knight || x == TilemapArea.TilemapAreaPurpose.Witch)).ToList().First();

        switch (purpose)
        {
            case TilemapArea.TilemapAreaPurpose.Witch:
                return EPortalCustomization.Witch;
            case TilemapArea.TilemapAreaPurpose.Knight:
                return EPortalCustomization.Knight;
            case TilemapArea.TilemapAreaPurpose.Envoy:
                return EPortalCustomization.Envoy;
            case TilemapArea.TilemapAreaPurpose.Cook:
                return EPortalCustomization.Cook;
            case TilemapArea.TilemapAreaPurpose.Merchant:
                return EPortalCustomization.Merchant;
            default:
                return EPortalCustomization.MysteryNPC;
        }
    }

    /// <summary>
    /// Replaces the option for the area, or adds one if the area had none.
    /// </summary>
    public void AdjustSmallEventFor(TilemapArea area, TilemapLevelBiome.SmallEventOption newSelection)
    {
        smallEvents[area] = newSelection;
    }

    /// <summary>
    /// The biome's player background is instantiated as a child of the player, so it moves with the
    /// player.
    /// </summary>
    public void GeneratePlayerBackground()
    {
        GameObject pb = Map.LevelBiome.PlayerBackground;
        if (pb != null)
        {
            Instantiate(pb, PlayerMovementController.Instance.transform);
        }
    }

    /// <summary>
    /// Shows or hides every placed prop except the listed ones, along with all map tilemaps and
    /// shader masks.
    /// </summary>
    public void SetMapVisible(bool isVisible, List<GameObject> propExceptions)
    {
        //Make Map False
        for (int i = 0; i < PropGenerator.PrefabParentGO.transform.childCount; i++)
        {
            var go = PropGenerator.PrefabParentGO.transform.GetChild(i).gameObject;
            if (!propExceptions.Contains(go))
            {
                go.SetActive(isVisible);
            }            
        }

        GroundTilemap.gameObject.SetActive(isVisible);
        GroundShadowTilemap.gameObject.SetActive(isVisible);

        HeightEdgeTilemap.gameObject.SetActive(isVisible);
        HeightTerrainTilemap.gameObject.SetActive(isVisible);

        OuterWallEdgecaseTilemap.gameObject.SetActive(isVisible);
        HeightFenceTilemap.gameObject.SetActive(isVisible);

        OuterWallMaskTilemap.gameObject.SetActive(isVisible);
        OuterWallTilemap.gameObject.SetActive(isVisible);
        OuterWallTerrainTilemap.gameObject.SetActive(isVisible);

        StairTilemap.gameObject.SetActive(isVisible);

        Walls4Tilemap.gameObject.SetActive(isVisible);
        Walls3Tilemap.gameObject.SetActive(isVisible);
        Walls2Tilemap.gameObject.SetActive(isVisible);
        Walls1Tilemap.gameObject.SetActive(isVisible);

        TilemapMasks.ForEach(x => x.gameObject.SetActive(isVisible));
    }
    #endregion
}
