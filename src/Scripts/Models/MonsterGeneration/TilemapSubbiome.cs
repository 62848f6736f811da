/*
 * Describes one subbiome for tilemap generation: its terrain, border, prefab groups, and the
 * lighting, fog and post-processing applied while the player is inside it. OnEnterSubbiome pushes
 * each enabled setting to its controller. OnExitSubbiome removes them again and fades the
 * post-processing tween out through the id kept from entry. Prefab placement uses weighted loot
 * tables. GetPrefabs takes the non-filler groups of one priority, turns each into a number of
 * picks, draws each pick by weight, and returns a prefab-to-count map. Filler groups are read
 * separately as weight shares.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "New TilemapSubbiome", menuName = "Scriptable Objects/TilemapSubbiome")]
public class TilemapSubbiome : ScriptableObject
{
    public string Name = "";
    public bool IsInaccessible;
    public bool TerrainIsWater;
    public bool CanHaveHeights;
    public bool UsesNoiseMap;
    public List<TilemapTerrain> Terrain = new List<TilemapTerrain>();
    public TilemapTerrain Path;

    public BorderType borderType;
    public TileBase Border;
    public GameObject BorderProp;
    public List<TileBase> MixedBorder;
    public int BorderThickness = 1;
    [HideInInspector, SerializeField]
    public List<PrefabGroup> PrefabGroups = new List<PrefabGroup>();
    //The gameObject containing the tilemaps to fill gaps between the border and the actual Tiles in the sublayer
    public GameObject FillerBorderPrefab;
    public List<TilemapSubbiome> neighbourInaccessibleBiomes = new List<TilemapSubbiome>();

    public GameObject AreaParticle;

    public bool UseSunLightSettings;
    public SunLightSettings SunLightSettings;

    public bool UsePlayerFogSettings;
    public FogSettings PlayerFogSettings;

    public bool UseTerrainFogSettings;
    public FogSettings TerrainFogSettings;

    public bool UsePostProcessingSettings;
    public PostProcessingTweenData PostProcessingSettings;
    public AnimationCurve PostProcessingFadeOut;

    [SerializeField]
    private UnityEvent onEnterSubbiome;
    [SerializeField]
    private UnityEvent onExitSubbiome;

    /// <summary>
    /// Id handed back by the post-processing controller on entry; exit uses it to fade that same
    /// tween, so entry must come before exit.
    /// </summary>
    private int postProcessingId = 0;

    public void OnEnterSubbiome()
    {
        if (UseSunLightSettings)
        {
            GameController.Instance.ExplorationLighting.AddAreaSettings(SunLightSettings);
        }

        if (UsePlayerFogSettings)
        {
            FogController.Instance.AddPlayerSettings(PlayerFogSettings);
        }

        if (UseTerrainFogSettings)
        {
            FogController.Instance.AddTerrainSettings(TerrainFogSettings);
        }

        if (UsePostProcessingSettings)
        {
            postProcessingId = PostProcessingController.Instance.AddPostProcessingTween(PostProcessingSettings);
        }

        onEnterSubbiome.Invoke();
    }

    public void OnExitSubbiome()
    {
        if (UseSunLightSettings)
        {
            GameController.Instance.ExplorationLighting.RemoveAreaSettings(SunLightSettings);
        }

        if (UsePlayerFogSettings)
        {
            FogController.Instance.RemovePlayerSettings(PlayerFogSettings);
        }

        if (UseTerrainFogSettings)
        {
            FogController.Instance.RemoveTerrainSettings(TerrainFogSettings);
        }

        if (UsePostProcessingSettings)
        {
            // The tween is adjusted over the settings' Duration along the fade-out curve rather
            // than dropped at once.
            PostProcessingController.Instance.AdjustPostProcessingTween(postProcessingId, PostProcessingSettings.Duration, PostProcessingFadeOut, true);
        }

        onExitSubbiome.Invoke();
    }


    // CREATION //
    #region CREATION
    public void AddEmptyPrefabGroup()
    {
        PrefabGroups.Add(new PrefabGroup());
    }

    public void RemovePrefabGroup(PrefabGroup group)
    {
        PrefabGroups.Remove(group);
    }

    public void DuplicatePrefabGroup(PrefabGroup originalGroup)
    {
        PrefabGroup newGroup = new PrefabGroup();
        newGroup.CopyData(originalGroup);
        // The copy is inserted at the original's index, so it lands just before the original,
        // which moves one place down.
        PrefabGroups.Insert(PrefabGroups.IndexOf(originalGroup), newGroup);
    }

    /// <summary>
    /// input[0] is the group index and input[1] the offset. Example: [A,B,C,D] with {1,1} removes B
    /// to give [A,C,D], then inserts at 2 to give [A,C,B,D]. index + direction must lie between 0
    /// and the shortened count.
    /// </summary>
    public void MovePrefabGroup(int[] input)
    {
        int index = input[0];
        int direction = input[1];

        PrefabGroup originalGroup = PrefabGroups[index];
        PrefabGroups.RemoveAt(index);
        PrefabGroups.Insert(index + direction, originalGroup);
    }
    #endregion

    // SPAWNING //
    #region SPAWNING

    //Get Prefabs sorts them into a dictionary with amount instead of returning a list with duplicates
    public Dictionary<GameObject, int> GetPrefabs(PriorityLevel priority, int areaSize)
    {
        // Groups of type Grid pass this filter but add nothing in the loop below, which handles
        // only Percentage and Amount.
        List<PrefabGroup> currentGroups = GetAllPrefabGroups(priority);

        List<GameObject> selectedPrefabs = new List<GameObject>();
        foreach (PrefabGroup group in currentGroups)
        {
            if (group.GroupType == PrefabGroup.PrefabGroupType.Percentage)
            {
                selectedPrefabs.AddRange(GetSelectedPercentagePrefabs(group, areaSize));
            }

            else if (group.GroupType == PrefabGroup.PrefabGroupType.Amount)
            {
                selectedPrefabs.AddRange(GetSelectedAmountPrefabs(group, group.Amount));
            }
        }
        return SortPrefabs(selectedPrefabs);
    }

    /// <summary>
    /// Maps each non-null prefab to its weight's share of the whole weight list. Example: weights
    /// {1,3} give 0.25 and 0.75. Weights of null slots still count in the total. A null group
    /// yields an empty map and null terrain.
    /// </summary>
    public Dictionary<GameObject, float> GetFillerPrefabs(PrefabGroup group, out TilemapTerrain requiredTerrain)
    {
        Dictionary<GameObject, float> result = new Dictionary<GameObject, float>();
        if (group == null)
        {
            requiredTerrain = null;
            return result;
        }

        for (int i = 0; i < group.Prefabs.Count; i++)
        {
            GameObject selectedPrefab = group.Prefabs[i];
            if (selectedPrefab != null)
                result.Add(selectedPrefab, CalculateLootTablePercentage(group.LootTableValue, group.LootTableValue[i]));
        }
        requiredTerrain = group.FillerTerrain;
        return result;
    }

    public List<PrefabGroup> GetAllPrefabGroups(PriorityLevel priority)
    {
        List<PrefabGroup> result = new List<PrefabGroup>();
        foreach (PrefabGroup group in PrefabGroups)
        {
            // Priority must match exactly, not "at least"; filler groups are always left out.
            if (group.Priority == priority && group.GroupType != PrefabGroup.PrefabGroupType.Filler)
            {
                result.Add(group);
            }
        }
        return result;
    }

    public List<PrefabGroup> GetFillerGroups()
    {
        return PrefabGroups.FindAll(x => x.GroupType == PrefabGroup.PrefabGroupType.Filler);
    }

    /// <summary>
    /// Returns value over the sum of the whole table, or 0 when that sum is 0, which avoids a
    /// division by zero.
    /// </summary>
    private float CalculateLootTablePercentage(List<int> lootTable, int value)
    {
        int sum = 0;
        foreach(int i in lootTable)
        {
            sum += i;
        }

        if(sum == 0)
        {
            return 0;
        }

        return (float)value / sum;
    }

    private List<GameObject> GetSelectedAmountPrefabs(PrefabGroup group, int amount)
    {
        // Tables are built once per group rather than per draw, and only from the unrotated lists
        // since rotated is false.
        GetLootTable(group, out List<int> chanceTable, out List<GameObject> objectTable, false);
        int chanceSum = Sum(chanceTable);

        List<GameObject> selectedPrefabs = new List<GameObject>();

        for (int i = 0; i < amount; i++)
        {
            GameObject selected = SelectFromLootTable(chanceTable, objectTable, chanceSum);
            if (selected != null)
                selectedPrefabs.Add(selected);
        }

        return selectedPrefabs;
    }

    private List<GameObject> GetSelectedPercentagePrefabs(PrefabGroup group, int areaSize)
    {
        // Clamped to at least 1 so the division below cannot be by zero. Example: areaSize 200,
        // PercentageFill 0.1 and average 4 give 200 × 0.1 / 4 = 5 picks.
        int averageArea = Mathf.Clamp(AverageBlockedSize(group),1,9999);
        int amount = Mathf.RoundToInt(((areaSize * group.PercentageFill) / averageArea));

        return GetSelectedAmountPrefabs(group, amount);
    }

    private int AverageBlockedSize(PrefabGroup group)
    {
        float sizeSum = 0;
        foreach (GameObject gameObject in group.Prefabs)
        {
            //Prefabs in GridGroup have a null prefab between each row and a whole list of nulls as last object
            if (gameObject == null) continue;
            
            // Every non-null prefab in a percentage group must carry a PlacementRequirement
            // component.
            sizeSum += gameObject.GetComponent<PlacementRequirement>().GetBlockedTileCount();
        }

        // Divides by the full list count, nulls included. Example: sizes 4 and 6 plus one null
        // give 10 / 3, rounded to 3.
        return Mathf.RoundToInt(sizeSum / group.Prefabs.Count);
    }

    private GameObject SelectFromLootTable(List<int> chanceTable, List<GameObject> objectTable, int chanceSum)
    {
        GameObject selected = null;
        // rand starts in 1..chanceSum and walks the table, subtracting weights until one covers
        // it. Example: chances {5,3,2}, rand 7: 7 exceeds 5, leaving 2, and 2 ≤ 3 picks the second
        // entry.
        int rand = (int)(Random.value * chanceSum) + 1;
        for (int i = 0; i < chanceTable.Count; i++)
        {
            int chance = chanceTable[i];
            if (rand <= chance)
            {
                selected = objectTable[i];
                break;
            }
            rand -= chance;
        }

        return selected;
    }

    /// <summary>
    /// Builds parallel tables sorted by descending weight. For each weight it takes the first
    /// remaining prefab with that weight and removes it, so equal weights map to distinct prefabs.
    /// A weight with no matching prefab stores null, which later draws skip.
    /// </summary>
    private void GetLootTable(PrefabGroup group, out List<int> chanceTable, out List<GameObject> objectTable, bool rotated)
    {
        objectTable = new List<GameObject>();

        chanceTable = new List<int>(rotated ? group.LootTableValueRotated : group.LootTableValue);
        chanceTable.Sort();
        chanceTable.Reverse();

        List<GameObject> prefabs = new List<GameObject>(rotated ? group.PrefabsRotated : group.Prefabs);
        for (int i = 0; i < chanceTable.Count; i++)
        {
            int chance = chanceTable[i];
            GameObject destinationObject = null;

            foreach (GameObject gameObject in prefabs)
            {
                if(group.ValueOf(gameObject, rotated) == chance)
                {
                    destinationObject = gameObject;
                    break;
                }
            }

            objectTable.Add(destinationObject);
            prefabs.Remove(destinationObject);

        }
    }

    /// <summary>
    /// Counts repeats: [A, B, A] gives {A:2, B:1}. A null entry logs an error and stops the loop,
    /// so entries after it are not counted.
    /// </summary>
    Dictionary<GameObject, int> SortPrefabs(List<GameObject> prefabs)
    {
        Dictionary<GameObject, int> result = new Dictionary<GameObject, int>();
        foreach (GameObject prefab in prefabs)
        {
            if (prefab == null)
            {
                Debug.LogError("TilemapSubbiome: Prefab Group not set up correctly");
                break;
            }

            if (!result.TryAdd(prefab, 1))
            {
                result[prefab] += 1;
            }
        }
        return result;
    }

    private int Sum(List<int> chances)
    {
        int result = 0;
        foreach (int chance in chances)
        {
            result += chance;
        }
        return result;
    }
    #endregion

    /// <summary>
    /// Prefabs[i] is weighted by LootTableValue[i], and likewise for the rotated pair. The add and
    /// remove methods change both lists of a pair together so the indices stay aligned.
    /// </summary>
    [System.Serializable]
    public class PrefabGroup
    {
        public enum PrefabGroupType
        {
            Amount,
            Percentage,
            Filler,
            Grid
        };

        //Needed for INSPECTOR SETUP
        public bool CollapsedInEditor;
        public PrefabGroupType GroupType;

        public string Name = "PrefabGroup";
        /// <summary>
        /// New groups default to LowPriority.
        /// </summary>
        public PriorityLevel Priority = PriorityLevel.LowPriority;

        /// <summary>
        /// Amount is read by Amount groups, PercentageFill by Percentage groups, and FillerTerrain
        /// by filler lookups.
        /// </summary>
        public int Amount;
        public float PercentageFill;
        public TilemapTerrain FillerTerrain;
        public string GridName = "";

        public List<GameObject> Prefabs = new List<GameObject>();
        public List<int> LootTableValue = new List<int>();
        public List<GameObject> PrefabsRotated = new List<GameObject>();
        public List<int> LootTableValueRotated = new List<int>();

        public PrefabGroup() { }
        /// <summary>
        /// Lists are copied into new lists, so later edits to one group's lists leave the other's
        /// alone; the prefab references themselves are shared.
        /// </summary>
        public PrefabGroup(PrefabGroup group)
        {
            Name = group.Name;
            CollapsedInEditor = group.CollapsedInEditor;
            Priority = group.Priority;
            GroupType = group.GroupType;
            Amount = group.Amount;
            PercentageFill = group.PercentageFill;
            FillerTerrain = group.FillerTerrain;
            GridName = group.GridName;

            Prefabs = new List<GameObject>();
            this.Prefabs.AddRange(group.Prefabs);

            LootTableValue = new List<int>();
            LootTableValue.AddRange(group.LootTableValue);

            PrefabsRotated = new List<GameObject>();
            PrefabsRotated.AddRange(group.PrefabsRotated);

            LootTableValueRotated = new List<int>();
            LootTableValueRotated.AddRange(group.LootTableValueRotated);
        }

        public void AddEmptyPrefab(bool rotated)
        {
            if (rotated)
            {
                PrefabsRotated.Add(null);
                // A new slot has no prefab yet and weight 1.
                LootTableValueRotated.Add(1);
            }
            else
            {
                Prefabs.Add(null);
                LootTableValue.Add(1);
            }
        }

        public void RemoveAtIndex(int index, bool rotated)
        {
            if (rotated)
            {
                PrefabsRotated.RemoveAt(index);
                LootTableValueRotated.RemoveAt(index);
            }
            else
            {
                Prefabs.RemoveAt(index);
                LootTableValue.RemoveAt(index);
            }
        }

        /// <summary>
        /// Uses the first index of the prefab, so a prefab listed twice always reports its first
        /// weight. An absent prefab logs an error and gives 0.
        /// </summary>
        public int ValueOf(GameObject gameObject, bool rotated)
        {
            if (rotated && PrefabsRotated.Contains(gameObject))
            {
                return LootTableValueRotated[PrefabsRotated.IndexOf(gameObject)];
            }
            else if(!rotated && Prefabs.Contains(gameObject))
            {
                return LootTableValue[Prefabs.IndexOf(gameObject)];
            }
            Debug.LogError("Missing prefab");
            //You should not be able to get here
            return 0;
        }

        public void CopyData(PrefabGroup originalGroup)
        {
            Name = originalGroup.Name;
            CollapsedInEditor = originalGroup.CollapsedInEditor;
            Priority = originalGroup.Priority;
            GroupType = originalGroup.GroupType;
            Amount = originalGroup.Amount;
            PercentageFill = originalGroup.PercentageFill;
            FillerTerrain = originalGroup.FillerTerrain;
            GridName = originalGroup.GridName;

            Prefabs = new List<GameObject>(originalGroup.Prefabs);
            LootTableValue = new List<int>(originalGroup.LootTableValue);

            PrefabsRotated = new List<GameObject>(originalGroup.PrefabsRotated);
            LootTableValueRotated = new List<int>(originalGroup.LootTableValueRotated);
        }
    }

    public enum BorderType
    {
        Terrain,
        Water,
        Blocked,
        FullBlocked,
        MixedWaterBlocked,
    }

    public enum PriorityLevel
    {
        Mandatory,
        HighPriority,
        MediumPriority,
        LowPriority
    };
}
