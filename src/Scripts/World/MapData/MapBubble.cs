/*
 * Configuration asset for one generated map section: path and branch lengths, encounter and reward
 * settings, layout prefabs per area shape, premade-layout replacement chances, biome pools per
 * area role, and weighted loot tables. The biome pools are edited through the Set, Add and Remove
 * methods, which change the asset's own lists, so every user of this asset sees the result.
 * GetAdditionalAreas rolls for a map extension and returns its descriptors.
 * GetAvailablePremadeLayouts returns copied prefab lists keyed by shape. The three Pick methods
 * share one weighted draw in PickLoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "New MapBubble", menuName = "Scriptable Objects/MapBubble")]
public class MapBubble : ScriptableObject
{

    /// <summary>
    /// Probability is a relative integer weight, not a percentage: an entry weighted 3 is three
    /// times as likely as one weighted 1 within the same draw.
    /// </summary>
    [Serializable]
    public class LootStashOption
    {
        public GameObject Loot;
        public int Probability = 1;
    }

    [Serializable]
    public class InaccessibleProp
    {
        public GameObject Prop;
        public bool AsPercentage;
        public InaccessibleAreaPlacement Placement;
        public float Value = 1;
    }

    public enum InaccessibleAreaPlacement {Inaccessible, IAWallFront, SubbiomeBorder, IAWallFrontAndSubbiomeBorder}
    public enum MapBubbleSection { First, Second, Third, Fourth }

    public int MapBubbleID = -1;
    public int PathLength = 3;
    public float ChanceAdditionalMapExtention;
    public float ChanceBranch;
    /// <summary>
    /// Total areas to spread over branches in GetAdditionalAreas. MaxBranchLength is the divisor
    /// there, so it must be above zero.
    /// </summary>
    public int BranchExtentionAreaCount = 2;
    public int MaxBranchLength = 10;
    public MapBubbleSection BubbleSection;

    public EPortalCustomization Customization;
    public bool HasChampion;
    public bool HasDeity;
    public int EncounterCount;
    public MonsterEncounterSet MonsterEncounterSet;
    public List<AreaPurposeSettings> AreaPurposesToSpawn = new List<AreaPurposeSettings>();
    public bool ExclusiveIAWallGeneration;

    public float HeightChance = 0.5f;
    public int IAChunkCount = 99;

    [Header("Terrain Replacement")]
    public Sprite TileToReplaceA;
    public Sprite TileToReplaceB;
    public Sprite TileToReplaceC;
    public TileBase ReplacementTileA;
    public TileBase ReplacementTileB;
    public TileBase ReplacementTileC;

    [Header("Layout Prefabs")]
    public List<GameObject> PrefabO;    // 1-area
    public List<GameObject> PrefabI;    // 2-area
    public List<GameObject> PrefabL;    // 3-area
    public List<GameObject> PrefabT;    // 4-area
    public List<GameObject> PrefabX;    // 5-area

    [Header("Premade Layout Prefabs")]
    public float PremadeAreaReplacementChanceMonsterShrine;
    public float PremadeAreaReplacementChanceOArea;
    public float PremadeAreaReplacementChanceChampion;
    public float PremadeAreaReplacementChanceEncounter;
    public float PremadeAreaReplacementChanceNPC;
    public float PremadeAreaReplacementChanceMerchant;
    public float PremadeAreaReplacementChanceDefault;
    public float PremadeAreaReplacementChanceSmallEvent;
    /// <summary>
    /// GetAvailablePremadeLayouts copies each premade list under the ShapeType of the same letter.
    /// </summary>
    public List<GameObject> PremadePrefabO;    // 1-area
    public List<GameObject> PremadePrefabI;    // 2-area
    public List<GameObject> PremadePrefabL;    // 3-area
    public List<GameObject> PremadePrefabT;    // 4-area
    public List<GameObject> PremadePrefabX;    // 5-area

    [Header("Certain Area Prefabs")]
    public List<GameObject> EntryPrefabs;
    public List<GameObject> ExitPrefabs;
    public List<GameObject> PathPrefabs;
    public List<GameObject> BranchPrefabs;
    public List<GameObject> LoopPrefabs;

    [Header("Certain Area Prefab Amount")]
    public List<int> EntryPrefabAmount;
    public List<int> ExitPrefabAmount;
    public List<int> PathPrefabAmount;
    public List<int> BranchPrefabAmount;
    public List<int> LoopPrefabAmount;

    [Header("Decals")]
    public List<GameObject> DecalsPrefabs = new List<GameObject>();

    [Header("One of each")]
    public List<GameObject> OneOfEachPrefabs = new List<GameObject>();

    [Header("Biomes")]
    public List<TilemapSubbiome> AllBiomes;
    public List<TilemapSubbiome> EntryBiomes;
    public List<TilemapSubbiome> ExitBiomes;
    public List<TilemapSubbiome> PathBiomes;
    public List<TilemapSubbiome> LoopBiomes;
    public List<TilemapSubbiome> BranchBiomes;

    public List<LootStashOption> PropWithFallback = new List<LootStashOption>();
    public int fallbackPropAmount;

    [Header("Equipment Drops")]
    public List<GameObject> AdditionalEquipmentDrops = new List<GameObject>();

    /// <summary>
    /// Drawn through PickMandatoryLoot and PickOptionalLoot with the same weighted draw as
    /// PropWithFallback.
    /// </summary>
    public List<LootStashOption> MandatoryLoot = new List<LootStashOption>();
    public List<LootStashOption> OptionalLoot = new List<LootStashOption>();

    public int OptionalLootCount;

    [Header("Inaccessible Areas")]
    public List<InaccessibleProp> InaccessibleProps = new List<InaccessibleProp>();


    /// <summary>
    /// Each returned array names the extension kind in its first element. Branch arrays carry their
    /// length as text in the second element.
    /// </summary>
    public List<string[]> GetAdditionalAreas()
    {
        List<string[]> list = new List<string[]>();

        // Random.value lies in 0 to 1 inclusive, so a chance of 1 always passes. A chance of 0 is
        // cut off explicitly and always yields an empty list.
        if(ChanceAdditionalMapExtention == 0 || UnityEngine.Random.value > ChanceAdditionalMapExtention)    return list;

        // Once the extension roll passes, this second roll chooses branches; otherwise the map
        // gets a single outer loop.
        if(UnityEngine.Random.value <= ChanceBranch)
        {
            // Splits the area count into branches of at most MaxBranchLength. With 25 areas and a
            // maximum of 10, fullBranches is 2 and residualBranch is 5, giving Branch 10, Branch
            // 10, Branch 5. With the defaults of 2 and 10, the result is a single Branch 2.
            int fullBranches = BranchExtentionAreaCount / MaxBranchLength;
            int residualBranch = BranchExtentionAreaCount % MaxBranchLength;
            for(int i = 0; i < fullBranches; i++)
            {
                list.Add(new string[] { "Branch", MaxBranchLength.ToString() });
            }
            if(residualBranch != 0)
            {
                list.Add(new string[] { "Branch", residualBranch.ToString() });
            }
        }
        else
        {
            list.Add(new string[] { "OuterLoop" });
        }
        return list;
    }

    /// <summary>
    /// Adds given biome to accessible types, but only as default biome
    /// </summary>
    public void SetAsDefaultBiome(TilemapSubbiome biome)
    {
        // The biome joins the three middle-of-map pools and is taken out of Entry and Exit, so it
        // can appear along the map but not at its start or end.
        if (!PathBiomes.Contains(biome))           PathBiomes.Add(biome);
        if (!LoopBiomes.Contains(biome))           LoopBiomes.Add(biome);
        if (!BranchBiomes.Contains(biome))         BranchBiomes.Add(biome);
        if (EntryBiomes.Contains(biome))           EntryBiomes.Remove(biome);   
        if (ExitBiomes.Contains(biome))            ExitBiomes.Remove(biome);
    }

    /// <summary>
    /// Adds given biome to accessible types, but as both default and start/exit biome
    /// </summary>
    public void SetAsAnyBiome(TilemapSubbiome biome)
    {
        // Same as SetAsDefaultBiome, but it also adds the biome to Entry and Exit. Every add is
        // guarded, so repeated calls leave one entry per list.
        if (!PathBiomes.Contains(biome))           PathBiomes.Add(biome);
        if (!LoopBiomes.Contains(biome))           LoopBiomes.Add(biome);
        if (!BranchBiomes.Contains(biome))         BranchBiomes.Add(biome);
        if (!EntryBiomes.Contains(biome))          EntryBiomes.Add(biome);   
        if (!ExitBiomes.Contains(biome))           ExitBiomes.Add(biome);
    }

    /// <summary>
    /// Adds a completely new, inaccessible biome, unless biome exists in general
    /// </summary>    
    public void AddNewBiome(TilemapSubbiome biome, bool[] biomeTypes)
    {
        // Only AllBiomes is checked here. The role lists below are appended to without a check of
        // their own.
        if (AllBiomes.Contains(biome))   return;
        AllBiomes.Add(biome);

        // biomeTypes is read by index in this order: 0 Entry, 1 Exit, 2 Path, 3 Branch, 4 Loop, so
        // it needs at least five elements. For example, true, false, true, false, false adds the
        // biome to Entry and Path only.
        List<List<TilemapSubbiome>> biomes = new List<List<TilemapSubbiome>>();
        biomes.Add(EntryBiomes);
        biomes.Add(ExitBiomes);
        biomes.Add(PathBiomes);
        biomes.Add(BranchBiomes);
        biomes.Add(LoopBiomes);

        for(int i = 0; i < 5; i++)
        {
            if(biomeTypes[i]) biomes[i].Add(biome);
        }
    }

    /// <summary>
    /// Removes a given accessible biome (for example hot area)
    /// </summary>
    public void RemoveAccessibleBiome(TilemapSubbiome biome)
    {
        // List.Remove ignores items that are absent, so biomes that are only in some pools are
        // handled the same way.
        AllBiomes.Remove(biome);
        EntryBiomes.Remove(biome);
        ExitBiomes.Remove(biome);
        PathBiomes.Remove(biome);
        LoopBiomes.Remove(biome);
        BranchBiomes.Remove(biome);
    }

    /// <summary>
    /// Removes a given accessible biome (for example hot area) from a given list
    /// </summary>
    public void RemoveBiomeFromList(string list,TilemapSubbiome biome)
    {
        List<TilemapSubbiome> l = null;
        // Accepted names are exactly Entry, Exit, Path, Branch and Loop, with case matching.
        switch (list)
        {
            case "Entry":
                l = EntryBiomes;
                break;
            case "Exit":
                l = ExitBiomes;
                break;
            case "Path":
                l = PathBiomes;
                break;
            case "Branch":
                l = BranchBiomes;
                break;
            case "Loop":
                l = LoopBiomes;
                break;
        }
        l.Remove(biome);
    }

    /// <summary>
    /// Returns a list of all available premade layouts.
    /// Optional list can be added to remove layouts
    /// </summary>
    public Dictionary<TilemapArea.ShapeType, List<GameObject>> GetAvailablePremadeLayouts(List<TilemapArea.ShapeType> unavailableShapes)
    {
        // Each list is copied, so callers can consume entries without changing the asset's prefab
        // lists.
        Dictionary<TilemapArea.ShapeType, List<GameObject>> dict = new Dictionary<TilemapArea.ShapeType, List<GameObject>>();
        dict.Add(TilemapArea.ShapeType.O, new List<GameObject>(PremadePrefabO));
        dict.Add(TilemapArea.ShapeType.I, new List<GameObject>(PremadePrefabI));
        dict.Add(TilemapArea.ShapeType.L, new List<GameObject>(PremadePrefabL));
        dict.Add(TilemapArea.ShapeType.T, new List<GameObject>(PremadePrefabT));
        dict.Add(TilemapArea.ShapeType.X, new List<GameObject>(PremadePrefabX));

        // Dictionary.Remove returns false for a missing key, so repeated shapes in
        // unavailableShapes do no harm.
        foreach(TilemapArea.ShapeType t in unavailableShapes)
        {
            dict.Remove(t);
        }

        return dict;
    }

    public GameObject PickMandatoryLoot(List<GameObject> excludedObjects)
    {
        return PickLoot(MandatoryLoot, excludedObjects);
    }

    public GameObject PickOptionalLoot(List<GameObject> excludedObjects)
    {
        return PickLoot(OptionalLoot, excludedObjects);
    }

    public GameObject PickPropWithFallback(List<GameObject> excludedProps)
    {
        return PickLoot(PropWithFallback, excludedProps);
    }

    /// <summary>
    /// Weighted random draw over a copy of the options, with excluded prefabs filtered out first.
    /// Returns null when no option is left.
    /// </summary>
    private GameObject PickLoot(List<LootStashOption> lootOptions, List<GameObject> excludedObjects)
    {
        List<LootStashOption> options = new List<LootStashOption>(lootOptions);

        if(excludedObjects != null)
        {
            // Exclusion compares each option's Loot against the excluded list. When the list is
            // null, every option stays in.
            options = new List<LootStashOption>(from x in lootOptions where !excludedObjects.Contains(x.Loot) select x);
        }

        // If only one object to spawn, spawn this one
        if (options.Count == 1)
        {
            // A single remaining option is returned whatever its weight, even zero.
            return options[0].Loot;
        }

        if (options.Count == 0)
        {
            Debug.Log("Loot Placement: Couldn't find fitting prop to place as loot");
            return null;
        }

        // Calculate combined probability
        int combinedProbabily = 0;
        // The sum of all remaining weights sets the range for the random draw that follows.
        options.ForEach(delegate (LootStashOption x) { combinedProbabily += x.Probability; });

        // Random number from 0 up to, but excluding, the combined probability
        int rand = UnityEngine.Random.Range(0, combinedProbabily);

        // check random number with probability of each possible item
        for (int i = 0; i < options.Count; i++)
        {
            // Walks the weights, subtracting each one that rand passes. With weights 1 and 3 the
            // sum is 4, so rand is 0 to 3. A rand of 0 picks the first option. A rand of 2 fails 2
            // < 1, drops to 1, then passes 1 < 3 and picks the second. The odds are 1 in 4 and 3
            // in 4.
            LootStashOption today = options[i];
            if (rand < today.Probability)
            {
                // item found
                options.Remove(today);   
                return today.Loot;
            }
            rand -= today.Probability;
        }   

        // Reached when no weight absorbs rand, for example when every weight is zero and Unity's
        // integer Range returns 0.
        return null;
    }

}
