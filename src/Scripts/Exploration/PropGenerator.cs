/*
 * Builds the props of a freshly generated tile map and holds per-level prop state used afterwards.
 * PlaceAllPrefabs clears the prop lists, then runs a fixed sequence of phases, most preceded by a
 * numbered LevelGenerator.Instance.StabilizeGeneration call. Each placement filters candidate
 * tiles through GetPossiblePositions, and then PlacePrefab or PlacePrefabs instantiate the prefab,
 * mark its footprint blocked and write terrain adjustments into the map's PositionData, so later
 * phases see the tiles earlier phases took. Other public methods serve play after generation:
 * giving exits their next map bubbles, counting small events, widening breakable trigger ranges
 * and reporting loot totals.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Tilemaps;
using System.Linq;
using UnityEngine.SceneManagement;
using static PlacementRequirement;
using static LevelGenerator;

/// <summary>
/// Scene component reached through the static Instance. It reads the current map, biome and map
/// bubble from LevelGenerator.Instance instead of holding its own copies, so it must run after
/// LevelGenerator has produced a map.
/// </summary>
public class PropGenerator : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if more than one PropGenerator wakes, the last one to run Awake is the one
    /// every caller reaches.
    /// </summary>
    public static PropGenerator Instance;

    /// <summary>
    /// Each of these properties goes through LevelGenerator.Instance on every access, so the values
    /// follow whatever map the generator currently holds and nothing is cached here.
    /// </summary>
    public TilemapLevelBiome LevelBiome { get { return LevelGenerator.Instance.LevelBiome; } }
    public MapBubble MapBubble { get { return LevelGenerator.Instance.Map.MapBubble; } }
    private GeneratedMap Map { get { return LevelGenerator.Instance.Map; } }
    /// <summary>
    /// Returns the Merchant field, which PlaceAllPrefabs resets to null and PlaceAreaPurposePrefab
    /// sets only when a merchant was actually placed.
    /// </summary>
    public GameObject GetMerchant { get { return Merchant; } }
    /// <summary>
    /// Returns the live MonsterShrine list itself, not a copy, so changes by the caller affect this
    /// component.
    /// </summary>
    public List<GameObject> GetMonsterShrine { get { return MonsterShrine; } }

    public int WindLayer;

    /// <summary>
    /// Parent for the sound sphere objects PlaceSoundSpheres creates, one per map chunk; the
    /// parent's rotation is also used for each sphere.
    /// </summary>
    public GameObject SoundSphereParentGO;

    public GameObject SoundSphere;

    /// <summary>
    /// Parent for the per-area particle effects created in PlaceAreaParticles.
    /// </summary>
    [Space]
    public GameObject AreaParticlePrefabParentGO;

    /// <summary>
    /// Parent for nearly every instantiated prop and trigger; SetPropsUpForRendering later
    /// processes this whole hierarchy, so anything placed elsewhere misses that setup.
    /// </summary>
    public GameObject PrefabParentGO;

    /// <summary>
    /// Trigger prefab placed on the exit area's second connection by
    /// PlaceLastEncounterAndReminderInteractable.
    /// </summary>
    public GameObject LastEncounterPrefab;

    /// <summary>
    /// Trigger prefab placed on the entry area's first connection.
    /// </summary>
    public GameObject MonsterShrineReminderPrefab;

    /// <summary>
    /// Trigger placed once on every distinct area connection position by PlaceAreaEffectTriggers.
    /// </summary>
    public GameObject AreaEffectTrigger;

    /// <summary>
    /// Prefab used for every monster group that PlaceMonsterGroups has to place itself, when the
    /// chosen area does not already carry an Encounter.
    /// </summary>
    public GameObject MonsterGroupPrefab;

    /// <summary>
    /// The prefabs from here to EpicLootDropPrefab are each placed in areas marked with the
    /// matching purpose; a null entry is simply skipped by PlaceAreaPurposePrefab.
    /// </summary>
    public GameObject AetherSpringPrefab;

    public GameObject ExitInteractablePrefab;

    public GameObject MonsterShrinePrefab;

    public GameObject NPCWitchPrefab;

    public GameObject NPCKnightPrefab;

    public GameObject NPCEnvoyPrefab;

    public GameObject NPCCookPrefab;

    public GameObject MerchantPrefab;

    public GameObject GoldPrefab;

    public GameObject AetherCrystalPrefab;

    public GameObject EpicLootDropPrefab;

    /// <summary>
    /// Every prop instantiated through PlacePrefab or PlacePrefabs, plus premade-area children, is
    /// appended here. PlaceAllPrefabs does not clear it, and PlaceMonsterGroups reads its last
    /// element to find the group it just placed.
    /// </summary>
    public List<GameObject> AllProps = new();

    public List<GameObject> MonsterEncounters = new();

    public List<GameObject> AetherSprings = new();

    public List<GameObject> NPCEvents = new();

    public List<GameObject> MonsterShrine = new();

    public List<GameObject> ExitInteractables = new();

    /// <summary>
    /// Unlike most lists here this has no initializer; it is null until PlaceAllPrefabs runs, so
    /// CollectCollectibles called earlier would throw.
    /// </summary>
    public List<CollectibleLoot> CollectibleLoot;

    /// <summary>
    /// Also null until PlaceAllPrefabs creates it; RerollEquipment, GenerateLootDropRewards and
    /// both loot-count methods iterate it.
    /// </summary>
    public List<ChestInteractible> LootDrops;

    public List<GameObject> GeneratedSmallEvents = new();

    public List<GameObject> GeneratedEpicLootDrop = new();

    public List<BreakableInteraction> GeneratedBreakableObjects = new();

    /// <summary>
    /// Maps a small event ID to how many times it has been counted. It starts null;
    /// IncreaseSmallEventCounter creates it lazily and GetSmallEventCounter hands out an empty
    /// dictionary while it is null.
    /// </summary>
    private Dictionary<int, int> smallEventCounter;

    /// <summary>
    /// Created in PlaceAllPrefabs; AddFenceReplacement before that first call would throw because
    /// the list is still null.
    /// </summary>
    private List<FenceReplacementProp> fenceReplacementProps;

    /// <summary>
    /// Filled through AddFencePropSpawner and emptied by GeneratePropsFromFencePropSpawners once it
    /// has spawned a prop for each entry.
    /// </summary>
    private List<PropSpawner> propSpawners = new List<PropSpawner>();

    /// <summary>
    /// Looked up by name once in Awake; Shader.Find returns null when no shader of that name is
    /// available in the build.
    /// </summary>
    private Shader windAffectedShader;

    /// <summary>
    /// Reset to false at the start of PlaceAllPrefabs.
    /// </summary>
    public bool HasLastEncounterTeleportMarker = false;

    public GameObject Merchant;

    private void Awake()
    {
        // Registering in Awake makes the instance available to other components' Start methods,
        // which run after all Awake calls in the scene.
        Instance = this;
        windAffectedShader = Shader.Find("Custom/WindsweptGrass");
    }

    /// <summary>
    /// Order matters throughout: each phase blocks tiles and adjusts terrain, so earlier phases get
    /// first pick. Purpose props and loot go first, monster groups before the exit update that
    /// reads them, scenery next, and fences and rendering setup last, once every prop exists.
    /// </summary>
    public void PlaceAllPrefabs()
    {
        // Fresh lists drop references to objects from the previous level; only AllProps and
        // propSpawners are left as they are.
        MonsterEncounters = new List<GameObject>();
        AetherSprings = new List<GameObject>();
        MonsterShrine = new List<GameObject>();
        NPCEvents = new List<GameObject>();
        Merchant = null;
        MonsterShrine = new List<GameObject>();
        ExitInteractables = new List<GameObject>();
        CollectibleLoot = new List<CollectibleLoot>();
        LootDrops = new List<ChestInteractible>();
        GeneratedSmallEvents = new List<GameObject>();
        GeneratedEpicLootDrop = new List<GameObject>();
        GeneratedBreakableObjects = new List<BreakableInteraction>();
        fenceReplacementProps = new List<FenceReplacementProp>();
        HasLastEncounterTeleportMarker = false;

        // Runs before any placement so every later GetPossiblePositions call already sees the
        // tiles just above raised terrain as blocked.
        BlockUnavailablePrefabPositions();

        // Single purpose props are placed before loot, monsters and scenery so they can still find
        // room in their marked areas.
        PlaceAreaPurposePrefab(MerchantPrefab, TilemapArea.TilemapAreaPurpose.Merchant);

        PlaceAreaPurposePrefab(MonsterShrinePrefab, TilemapArea.TilemapAreaPurpose.MonsterShrine);

        PlaceAreaPurposePrefab(NPCWitchPrefab, TilemapArea.TilemapAreaPurpose.Witch);
        PlaceAreaPurposePrefab(NPCKnightPrefab, TilemapArea.TilemapAreaPurpose.Knight);
        PlaceAreaPurposePrefab(NPCCookPrefab, TilemapArea.TilemapAreaPurpose.Cook);
        PlaceAreaPurposePrefab(NPCEnvoyPrefab, TilemapArea.TilemapAreaPurpose.Envoy);

        PlaceAreaPurposePrefab(GoldPrefab, TilemapArea.TilemapAreaPurpose.Gold);

        PlaceAreaPurposePrefab(AetherCrystalPrefab, TilemapArea.TilemapAreaPurpose.AetherCrystal);

        PlaceAreaPurposePrefab(EpicLootDropPrefab, TilemapArea.TilemapAreaPurpose.EpicLootDrop);

        PlaceAreaPurposePrefab(AetherSpringPrefab, TilemapArea.TilemapAreaPurpose.AetherSpring);

        // Small events placed here fall back to another option when their own prop does not fit;
        // see PlaceSmallEvents.
        PlaceSmallEvents(LevelGenerator.Instance.GetSmallEvents());

        LevelGenerator.Instance.StabilizeGeneration(5);

        // The two lists are parallel: index i of the prefab list belongs with index i of the
        // purpose list, so one random index picks a matching pair.
        var NPCGameObjcts = new List<GameObject>() { NPCWitchPrefab, NPCKnightPrefab, NPCCookPrefab, NPCEnvoyPrefab };
        var NPCPurposes = new List<TilemapArea.TilemapAreaPurpose>()
        { TilemapArea.TilemapAreaPurpose.Witch, TilemapArea.TilemapAreaPurpose.Knight, TilemapArea.TilemapAreaPurpose.Cook, TilemapArea.TilemapAreaPurpose.Envoy };
        // Random.value is in [0, 1], so with four NPCs the product lies in [0, 3] and rounds to
        // 0..3; because of rounding, indices 0 and 3 each cover half as wide a range as 1 and 2.
        var randomIndex = Mathf.RoundToInt(Random.value * (NPCGameObjcts.Count - 1));
        var selectedGO = NPCGameObjcts[randomIndex];
        // Only areas with the NPCEvent purpose receive the chosen NPC, and each such area also
        // gets that NPC's own purpose added.
        PlaceAreaPurposePrefab(selectedGO, TilemapArea.TilemapAreaPurpose.NPCEvent, NPCPurposes[randomIndex]);

        LevelGenerator.Instance.StabilizeGeneration(4);
        // Loot goes in before premade areas and monster groups; see PlaceLoot for the mandatory
        // and optional passes.
        PlaceLoot();

        LevelGenerator.Instance.StabilizeGeneration(6);

        PlacePremadeAreaPrefabs();

        // Must precede PlaceExitPrefab, which reads ExplorationController.Instance.EncounterGroups
        // as filled here.
        PlaceMonsterGroups();

        PlaceExitPrefab();

        // Uses the MonsterEncounters list, which PlaceAllPrefabs reset above.
        GenerateEquipmentDropRewards();

        PlaceInaccessiblePrefabs();

        PlaceAreaPrefabs();

        // The one-of-each, fallback, decal and biome passes take whatever tiles are still free
        // after the gameplay props.
        PlaceOneOfEachMapPrefabs();

        PlaceFallbackProps();

        PlaceDecalPrefabs();

        PlaceBiomePrefabs();

        PlaceLastEncounterAndReminderInteractable();

        PlaceAreaParticles();

        PlaceAreaEffectTriggers();

        PlaceSoundSpheres();

        // Runs after every chest-bearing prop has been placed so each unguarded chest in LootDrops
        // gets a reward.
        GenerateLootDropRewards();

        // Fence prop spawners registered while props were being instantiated are resolved here,
        // after all other placement.
        GeneratePropsFromFencePropSpawners();

        // Any active boon with the EquipmentDrop effect triggers a reroll of every loot drop's
        // rarity.
        if (ExplorationController.Instance.ActiveBoons.Where(x => x.Effect == Boon.BoonEffect.EquipmentDrop).Count() > 0)
        {
            RerollEquipment();
        }

        // Rendering setup and fence replacement come last so they cover every object placed above.
        SetPropsUpForRendering();
        ReplaceFence();
    }

    /// <summary>
    /// Narrows the caller's list of candidate map bubbles in place, then gives each exit
    /// interactable one of the remaining bubbles. Exits that get none are removed from AllProps and
    /// destroyed.
    /// </summary>
    public void AssignMapBubbles(List<MapBubble> choices)
    {
        // Stays true only when none of the three conditions below holds; it then allows one exit
        // to be steered toward an aether-spring bubble.
        bool isAetherSpringPresent = true;

        // Aether-spring bubbles are removed when the active boon count equals the biome tier, when
        // any active boon has this tier, or when the current bubble itself spawns an aether
        // spring.
        if (ExplorationController.Instance.ActiveBoons.Count == LevelBiome.Tier || ExplorationController.Instance.ActiveBoons.Where(x => x.Tier == LevelBiome.Tier).ToList().Count > 0
            || LevelGenerator.Instance.Map.MapBubble.AreaPurposesToSpawn.Where(x => x.Purposes.Contains(TilemapArea.TilemapAreaPurpose.AetherSpring)).ToList().Count > 0)
        {
            choices.RemoveAll(x => x.AreaPurposesToSpawn.Where(a => a.Purposes.Contains(TilemapArea.TilemapAreaPurpose.AetherSpring)).ToList().Count > 0);
            isAetherSpringPresent = false;
        }

        var currentMapBubble = LevelGenerator.Instance.Map.MapBubble;

        // For a MysteryNPC bubble, the NPC purposes it actually spawns decide which NPC
        // customizations are excluded; otherwise only bubbles with the current bubble's own
        // customization are removed.
        if (currentMapBubble.Customization == EPortalCustomization.MysteryNPC)
        {
            foreach (var item in currentMapBubble.AreaPurposesToSpawn)
            {
                if (item.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Witch))
                {
                    choices.RemoveAll(x => x.Customization == EPortalCustomization.Witch);
                }
                else if (item.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Knight))
                {
                    choices.RemoveAll(x => x.Customization == EPortalCustomization.Knight);
                }
                else if (item.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Envoy))
                {
                    choices.RemoveAll(x => x.Customization == EPortalCustomization.Envoy);
                }
                else if (item.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Cook))
                {
                    choices.RemoveAll(x => x.Customization == EPortalCustomization.Cook);
                }
            }
        }
        else
        {
            choices.RemoveAll(x => x.Customization == currentMapBubble.Customization);
        }

        // With nothing to offer, every exit except the one at index 1 is removed and destroyed,
        // and no bubble is assigned to any exit.
        if (choices.Count == 0)
        {
            for (int i = 0; i < ExitInteractables.Count; i++)
            {
                if (i == 1)
                {
                    var interactable = ExitInteractables[i].GetComponent<ExitInteractable>();
                }
                else
                {
                    AllProps.Remove(ExitInteractables[i]);
                    Destroy(ExitInteractables[i]);
                }
            }
            return;
        }

        // Same rounding formula as in PlaceAllPrefabs, so the first and last exits are half as
        // likely to be chosen as the others.
        var interactableIndex = Mathf.RoundToInt(Random.value * (ExitInteractables.Count - 1));

        LevelGenerator.Instance.NextMabBubbles.Clear();
        // Exits are served in order; once choices runs out, every remaining exit is removed from
        // AllProps and destroyed.
        for (int i = 0; i < ExitInteractables.Count; i++)
        {
            if (choices.Count == 0)
            {
                AllProps.Remove(ExitInteractables[i]);
                Destroy(ExitInteractables[i]);
            }
            else
            {
                MapBubble mapBubble = choices[Mathf.RoundToInt(Random.value * (choices.Count - 1))];

                // For the chosen exit, an aether-spring bubble replaces the random pick if one is
                // left, and all aether-spring bubbles then leave the pool so no other exit gets
                // one.
                if (isAetherSpringPresent && i == interactableIndex)
                {
                    var aetherSprings = choices.Where(x => x.AreaPurposesToSpawn.Any(a => a.Purposes.Contains(TilemapArea.TilemapAreaPurpose.AetherSpring))).ToList();

                    if (aetherSprings.Count > 0)
                    {
                        mapBubble = aetherSprings[Mathf.RoundToInt(Random.value * (aetherSprings.Count - 1))];
                        choices.RemoveAll(x => aetherSprings.Contains(x));
                    }
                }

                ExitInteractables[i].GetComponent<ExitInteractable>().SetMapBubble(mapBubble);
                // Removing the assigned bubble keeps two exits from sharing it; the pool shrinks
                // by at least one per exit.
                choices.Remove(mapBubble);
            }
        }
    }

    public void CollectCollectibles()
    {
        // Walks backwards so the loop stays valid even if collecting an item takes it out of
        // CollectibleLoot.
        for (int i = CollectibleLoot.Count - 1; i >= 0; i--)
        {
            CollectibleLoot[i].Collect(true);
        }
    }

    public void RerollEquipment()
    {
        // Levels in the Void area keep their rolled rarities.
        if (ExplorationController.Instance.CurrentArea == EArea.Void)
        {
            return;
        }

        // The fixed number passed here comes before the reroll loop, as in PlaceAllPrefabs before
        // its own random steps.
        LevelGenerator.Instance.StabilizeGeneration(5);

        for (int i = 0; i < LootDrops.Count; i++)
        {
            LootDrops[i].RerollEquipmentRarity();
        }
    }

    public void AddNPCEvent(GameObject npc)
    {
        // NPCEvents is null only if something cleared it; the check then drops the NPC silently.
        if (NPCEvents != null)
        {
            NPCEvents.Add(npc);
        }
    }

    /// <summary>
    /// Swaps the chest prop of a monster group for another prop within a square window around it.
    /// With positionRadius 3 the offsets run from -3 to 2 on each axis, giving 36 candidate tiles,
    /// of which only accessible ones are kept.
    /// </summary>
    private bool ReplaceMonsterInteractable(GameObject replacedProp, GameObject replacementProp, MonsterGroup monsterGroup, int positionRadius = 3)
    {
        Vector3Int replacedPropPosition = Map.WorldPositionToDataPosition(replacedProp.transform.position);
        List<Vector3Int> testedPositions = new List<Vector3Int>();
        for (int x = -positionRadius; x < positionRadius; x++)
        {
            for (int y = -positionRadius; y < positionRadius; y++)
            {
                Vector3Int position = replacedPropPosition + new Vector3Int(x, y);
                if (Map.TryGetPositionDataViaDataPosition(position, out PositionData positionData) && positionData.IsAccessible())
                {
                    testedPositions.Add(position);
                }
            }
        }
        // An empty candidate list is only logged; the method carries on, and ChoosePosition below
        // then fails and returns false.
        if (testedPositions.Count == 0)
        {
            Debug.LogError("placing aether springs impossible");
        }
        // The old prop's footprint is released before filtering, so the replacement may reuse
        // those tiles.
        UnblockPosition(replacedProp.GetComponent<PlacementRequirement>(), new Vector3Int((int)replacedProp.transform.position.x, (int)replacedProp.transform.position.y), false);
        testedPositions = GetPossiblePositions(testedPositions, replacementProp, false, true);
        Vector3Int choosenPosition;
        if (ChoosePosition(out choosenPosition, testedPositions))
        {
            // The replacement is parented where the old prop was, keeping it inside the same
            // monster group hierarchy.
            GameObject prefab = PlacePrefab(replacementProp, choosenPosition, false, false, replacedProp.transform.parent.gameObject);
            // The old chest's group carries over to the new prop's chest, if it has one, and the
            // group's first interactable then points at the new prop.
            MonsterGroup prefabMonsterGroup = replacedProp.GetComponentInChildren<ChestInteractible>().Group;
            if (prefab.GetComponentInChildren<ChestInteractible>() != null)
            {
                prefab.GetComponentInChildren<ChestInteractible>().Group = prefabMonsterGroup;
            }
            if (prefabMonsterGroup != null)
            {
                prefabMonsterGroup.Interactables[0] = prefab;
                // The old prop leaves the map's chest list before being destroyed, but only when
                // it belonged to a group.
                Map.ChestInteractables.Remove(replacedProp.GetComponent<Interactable>());
                Destroy(replacedProp);
            }
            return true;
        }
        else
        {
            Debug.LogError("placing aether springs impossible");
            return false;
        }
    }

    /// <summary>
    /// Frees the tiles of the group's first interactable, empties the group's interactable list and
    /// destroys that object. The group must have at least one interactable or indexing throws.
    /// </summary>
    private void RemoveMonsterEncounterInteractable(MonsterGroup monsterGroup)
    {
        var interactable = monsterGroup.Interactables[0];
        UnblockPosition(interactable.GetComponent<PlacementRequirement>(), new Vector3Int((int)interactable.transform.position.x, (int)interactable.transform.position.y), false);
        monsterGroup.Interactables = new List<GameObject>();
        Map.ChestInteractables.Remove(interactable.GetComponent<Interactable>());
        Destroy(interactable);
    }

    /// <summary>
    /// Area variant: uses the area's placeable positions and its tile count as the size that
    /// GetPrefabs receives.
    /// </summary>
    public void PlaceAccessibleBiomePrefabs(TilemapArea area, TilemapSubbiome.PriorityLevel priority)
    {
        PlacePrefabs(area.GetPlaceablePositions(), area.Subbiome, priority, area.TilePositions.Count);
    }

    /// <summary>
    /// Chunk variant of the same call, sized by the chunk's full position count.
    /// </summary>
    public void PlaceBiomePrefabs(TilemapChunk chunk, TilemapSubbiome.PriorityLevel priority)
    {
        PlacePrefabs(chunk.PlaceablePositions, chunk.Biome, priority, chunk.AllChunkPositions.Count);
    }

    /// <summary>
    /// The subbiome decides which prefabs and how many of each for this priority and area size;
    /// each prefab then takes tiles out of the same shared list in dictionary order.
    /// </summary>
    public void PlacePrefabs(List<Vector3Int> placeablePositions, TilemapSubbiome biome, TilemapSubbiome.PriorityLevel priority, int areaSize)
    {
        Dictionary<GameObject, int> prefabs = biome.GetPrefabs(priority, areaSize);

        foreach (GameObject prefab in prefabs.Keys)
        {
            PlacePrefabs(placeablePositions, prefab, prefabs[prefab], false, false, false);
        }
    }

    /// <summary>
    /// A PlacementRequirement found on the prefab or any child, inactive ones included, can switch
    /// path placement on; it never switches it off.
    /// </summary>
    public void PlacePrefabs(List<Vector3Int> placeablePositions, GameObject prefab, int maxAmount, bool allowPlacementOnHeightEdge = false, bool allowPlacementOnPath = false, bool allowPlacementInPremadeArea = false)
    {
        PlacementRequirement reqs = prefab.GetComponentInChildren<PlacementRequirement>(true);
        if (reqs != null && reqs.CanBePlacedOnPath)
        {
            allowPlacementOnPath = true;
        }
        PlacePrefabs(prefab, placeablePositions, maxAmount, allowPlacementOnHeightEdge, allowPlacementOnPath, allowPlacementInPremadeArea);
    }

    /// <summary>
    /// Places up to maxAmount copies and returns how many were placed. Candidates are recomputed
    /// through GetPossiblePositions before every copy, so each placement sees the tiles the
    /// previous one blocked; it stops at the first copy that finds no spot.
    /// </summary>
    public int PlacePrefabs(GameObject prefab, List<Vector3Int> possiblePositions, int maxAmount, bool allowPlacementOnHeightEdge = false, bool allowPlacementOnPath = false, bool allowPlacementInPremadeArea = false)
    {
        // A null prefab places nothing and returns 0.
        int placedAmount = 0;
        if (prefab == null)
        {
            return 0;
        }
        // Read from the prefab root only; the flip and footprint calls below need it to be present
        // there.
        PlacementRequirement reqs = prefab.GetComponent<PlacementRequirement>();
        for (int i = 1; i <= maxAmount; i++)
        {
            Vector3Int prefabPosition = Vector3Int.zero;
            bool flipped = false;
            if (possiblePositions.Count == 0)
            {
                return placedAmount;
            }
            // When flipped and unflipped footprints differ, a random side is tried first and the
            // other side second; when they do not differ, one unflipped search suffices and the
            // flip is purely visual.
            if (reqs.CanBeFlipped)
            {
                if (reqs.DoFlippedPositionsDiffer())
                {
                    flipped = Random.value < 0.5f ? true : false;
                    if (!ChoosePosition(out prefabPosition, GetPossiblePositions(possiblePositions, prefab, flipped, allowPlacementInPremadeArea, allowPlacementOnHeightEdge, allowPlacementOnPath)))
                    {
                        flipped = !flipped;
                        if (!ChoosePosition(out prefabPosition, GetPossiblePositions(possiblePositions, prefab, flipped, allowPlacementInPremadeArea, allowPlacementOnHeightEdge, allowPlacementOnPath)))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    if (!ChoosePosition(out prefabPosition, GetPossiblePositions(possiblePositions, prefab, false, allowPlacementInPremadeArea, allowPlacementOnHeightEdge, allowPlacementOnPath)))
                    {
                        break;
                    }
                    else
                    {
                        flipped = Random.value < 0.5f ? true : false;
                    }
                }
            }
            else
            {
                if (!ChoosePosition(out prefabPosition, GetPossiblePositions(possiblePositions, prefab, false, allowPlacementInPremadeArea, allowPlacementOnHeightEdge, allowPlacementOnPath)))
                {
                    break;
                }
            }
            // The chosen anchor and the positions GetPositionsToBlock(flipped, true) returns are
            // taken out of the caller's list, so repeated calls over the same list keep shrinking
            // it.
            possiblePositions.Remove(prefabPosition);
            foreach (Vector3Int position in reqs.GetPositionsToBlock(flipped, true))
            {
                possiblePositions.Remove(position);
            }
            // The reference position is the prefab's anchor cell; subtracting it gives the tile
            // where the prefab's origin must sit.
            Vector3 placePosition = prefabPosition - reqs.GetReferencePosition(flipped);
            // Props on raised terrain are drawn two tiles higher and at depth 2 × scale; with
            // scale 32, a prop whose origin tile is (5, 7) lands at world (160, 288, 64).
            if (Map.TryGetPositionDataViaDataPosition(prefabPosition, out PositionData positionData) && positionData.IsHeight())
            {
                BlockPosition(reqs, new Vector3Int(prefabPosition.x, prefabPosition.y), flipped);
                var prefabClone = Instantiate(prefab, new Vector3(placePosition.x * Map.scale, (placePosition.y + 2f) * Map.scale, 2 * Map.scale), new Quaternion(), PrefabParentGO.transform);
                placedAmount += 1;
                AllProps.Add(prefabClone);
                if (flipped)
                {
                    prefabClone.GetComponent<PlacementRequirement>().Flip();
                }
            }
            else
            {
                BlockPosition(reqs, new Vector3Int(prefabPosition.x, prefabPosition.y), flipped);
                var prefabClone = Instantiate(prefab, new Vector3(placePosition.x * Map.scale, placePosition.y * Map.scale, 0f), new Quaternion(), PrefabParentGO.transform);
                placedAmount += 1;
                AllProps.Add(prefabClone);
                if (flipped)
                {
                    prefabClone.GetComponent<PlacementRequirement>().Flip();
                }
            }
            // Runs for both branches, writing the prefab's terrain needs and changes into the map
            // after it is instantiated.
            AdjustTerrain(prefabPosition, prefab, flipped);
        }
        return placedAmount;
    }

    /// <summary>
    /// Instantiates one prefab at a tile that the caller already validated; nothing here checks the
    /// position. It blocks the footprint, applies terrain changes, records the clone in AllProps
    /// and returns it.
    /// </summary>
    private GameObject PlacePrefab(GameObject prefab, Vector3Int prefabPosition, bool flipPrefab, bool isMonsterGroup = false, GameObject overrideParentGameObject = null, int gridRotation = -1)
    {
        var parentGameObject = overrideParentGameObject != null ? overrideParentGameObject : PrefabParentGO;
        PlacementRequirement reqs = prefab.GetComponent<PlacementRequirement>();
        GameObject prefabClone;
        // gridRotation -1 is passed on unchanged to GetReferencePosition, BlockPosition and
        // AdjustTerrain, so those calls decide what it means.
        Vector3Int placePosition = prefabPosition - reqs.GetReferencePosition(flipPrefab, gridRotation);
        if (Map.TryGetPositionDataViaDataPosition(prefabPosition, out PositionData positionData) && positionData.IsHeight())
        {
            BlockPosition(reqs, new Vector3Int(prefabPosition.x, prefabPosition.y), flipPrefab, gridRotation);
            prefabClone = Instantiate(prefab, new Vector3(placePosition.x * Map.scale, (placePosition.y + 2) * Map.scale, 2 * Map.scale), new Quaternion(), parentGameObject.transform);
            AllProps.Add(prefabClone);
            // Monster groups on raised terrain, and every OverworldMonster below them, move to
            // layer 18; groups on ground keep the prefab's layers.
            if (isMonsterGroup)
            {
                prefabClone.layer = 18;
                foreach (OverworldMonster monster in prefabClone.GetComponent<MonsterGroup>().GetComponentsInChildren<OverworldMonster>())
                {
                    monster.gameObject.layer = 18;
                }
            }
            if (flipPrefab)
            {
                prefabClone.GetComponent<PlacementRequirement>().Flip();
            }
        }
        else
        {
            BlockPosition(reqs, new Vector3Int(prefabPosition.x, prefabPosition.y), flipPrefab, gridRotation);
            prefabClone = Instantiate(prefab, new Vector3(placePosition.x * Map.scale, placePosition.y * Map.scale, 0f), new Quaternion(), parentGameObject.transform);
            AllProps.Add(prefabClone);
            if (flipPrefab)
            {
                prefabClone.GetComponent<PlacementRequirement>().Flip();
            }
        }
        AdjustTerrain(prefabPosition, prefab, flipPrefab, gridRotation);
        return prefabClone;
    }

    /// <summary>
    /// Both utilities work on the whole PrefabParentGO hierarchy, so props parented elsewhere are
    /// not included.
    /// </summary>
    public void SetPropsUpForRendering()
    {
        CustomRenderingUtils.SetLightOrder(PrefabParentGO);
        CustomRenderingUtils.SetupForCustomDepth(PrefabParentGO);
    }

    /// <summary>
    /// Spawners are only collected here; they produce props when PlaceAllPrefabs reaches
    /// GeneratePropsFromFencePropSpawners.
    /// </summary>
    public void AddFencePropSpawner(PropSpawner propSpawner)
    {
        propSpawners.Add(propSpawner);
    }

    /// <summary>
    /// Places grid-type prefab groups at the intersections of a named grid in the area's prefab, in
    /// ascending group Priority. A rotation of 90 or 270 switches to the rotated prefab and weight
    /// lists, but only when the group defines rotated prefabs.
    /// </summary>
    private void PlaceGridPrefabs(TilemapArea area)
    {
        TilemapConnection areaConnections = area.AreaPrefab.GetComponent<TilemapConnection>();
        TilemapSubbiome subbiome = area.Subbiome;
        var gridPrefabGroups = subbiome.PrefabGroups.Where(x => x.GroupType == TilemapSubbiome.PrefabGroup.PrefabGroupType.Grid)
                                                    .ToList().OrderBy(x => x.Priority).ToList();
        foreach (TilemapSubbiome.PrefabGroup prefabGroup in gridPrefabGroups.ToList())
        {
            string gridName = prefabGroup.GridName;
            bool isRotated = area.PrefabRotation % 180 != 0 && prefabGroup.PrefabsRotated.Count > 0;
            List<GameObject> prefabs = isRotated ? prefabGroup.PrefabsRotated : prefabGroup.Prefabs;
            List<int> weights = isRotated ? prefabGroup.LootTableValueRotated : prefabGroup.LootTableValue;
            GameObject prefab = prefabs[0];
            // Weights become fractions of their sum: weights 3 and 1 give 0.75 and 0.25, so about
            // three in four grid points get the first prefab.
            float totalWeight = weights.Sum();
            List<float> percentege = new List<float>();
            weights.ForEach(x => percentege.Add((float)x / totalWeight));
            // The first prefab's requirement defines the candidate intersections and the filter,
            // even though another weighted prefab may be placed at each point.
            List<Vector3Int> gridPositions = areaConnections.GetGridIntersectionPositions(area, gridName, prefabGroup, prefab.GetComponent<PlacementRequirement>());

            var canBePlacedOnPath = prefab.GetComponentInChildren<PlacementRequirement>(true).CanBePlacedOnPath;
            var possibleGridPositions = GetPossiblePositions(gridPositions, prefab, false, false, false, canBePlacedOnPath, area.PrefabRotation);

            for (int i = 0; i < possibleGridPositions.Count; i++)
            {
                Utils.DetermineRandomWeighted(percentege.ToArray());
                // Each grid point draws its prefab independently from the weighted fractions.
                prefab = prefabs[Utils.DetermineRandomWeighted(percentege.ToArray())];
                // A failing placement is logged with the subbiome name and skipped, so one bad
                // prefab does not stop the remaining grid points.
                try
                {
                    PlacePrefab(prefab, possibleGridPositions[i], false, false, null, area.PrefabRotation);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Issue placing grid prefab when using subbiome: " + subbiome.name);
                    Debug.LogError(e);
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Turns each filler prefab's fill fraction into a count. With 200 matching unblocked tiles, a
    /// fraction of 0.1 and a prefab blocking 4 tiles, it places round(200 × 0.1 / 4) = 5 copies.
    /// </summary>
    private void PlaceFillerPrefabs(List<Vector3Int> positions, Dictionary<GameObject, float> prefabsToPlace, TilemapTerrain fillerTerrain)
    {
        // Counts come from the tile total before any filler is placed, while all prefabs then draw
        // from this one shrinking list, so later prefabs may get fewer than their count.
        var appplicableTiles = GetUnblockedPositionsOfTerrain(positions, fillerTerrain);
        List<GameObject> prefabKeys = new List<GameObject>(prefabsToPlace.Keys);
        Dictionary<GameObject, int> prefabsToPlaceWithAmount = new Dictionary<GameObject, int>();
        for (int i = 0; i < prefabKeys.Count; i++)
        {
            var percentageToFill = prefabsToPlace[prefabKeys[i]];
            int blokedTiles = prefabKeys[i].GetComponent<PlacementRequirement>().GetBlockedTileCount();
            int requiredAmount = Mathf.RoundToInt(appplicableTiles.Count * percentageToFill / blokedTiles);
            prefabsToPlaceWithAmount.Add(prefabKeys[i], requiredAmount);
        }
        for (int i = 0; i < prefabKeys.Count; i++)
        {
            GameObject prefab = prefabKeys[i];
            int maxAmount = prefabsToPlaceWithAmount[prefab];
            PlacePrefabs(appplicableTiles, prefab, maxAmount);
        }
    }

    /// <summary>
    /// One copy of each listed prefab anywhere in the non-premade areas; a prefab with no valid
    /// tile is simply not placed.
    /// </summary>
    private void PlaceOneOfEachMapPrefabs()
    {
        LevelGenerator.Instance.StabilizeGeneration(17);

        for (int i = 0; i < this.MapBubble.OneOfEachPrefabs.Count; i++)
        {
            GameObject prefab = this.MapBubble.OneOfEachPrefabs[i];
            PlacePrefabs(prefab, GetPossibleAreaPositions("All"), 1);
        }
    }

    /// <summary>
    /// Runs fallbackPropAmount rounds. In each round, candidates from PickPropWithFallback are
    /// tried until one places; a prefab that fails is added to fallbackUsed and passed back to the
    /// picker.
    /// </summary>
    private void PlaceFallbackProps()
    {
        LevelGenerator.Instance.StabilizeGeneration(1310);

        List<GameObject> fallbackUsed = new List<GameObject>();

        // With no fallback props configured, the method returns before any placement.
        if (this.MapBubble.PropWithFallback == null || this.MapBubble.PropWithFallback.Count == 0)
        {
            return;
        }

        for (int amount = 0; amount < this.MapBubble.fallbackPropAmount; amount++)
        {
            for (int i = 0; i < this.MapBubble.PropWithFallback.Count; i++)
            {
                GameObject prefab = this.MapBubble.PickPropWithFallback(fallbackUsed);

                // The picker returning null is the signal that no candidates remain for this
                // round.
                if (prefab == null)
                {
                    break;
                }

                // A fresh "All" position list is built for every attempt, so failed attempts do
                // not shrink anyone's candidates.
                var placeAmount = PlacePrefabs(prefab, GetPossibleAreaPositions("All"), 1);

                if (placeAmount == 0)
                {
                    fallbackUsed.Add(prefab);
                    continue;
                }
                else if (placeAmount == 1)
                {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Each call gets a fresh list for its region; Entry and Exit lists are empty when that area is
    /// premade, leaving their prefabs unplaced.
    /// </summary>
    private void PlaceAreaPrefabs()
    {
        PlaceMapPrefabs(this.MapBubble.EntryPrefabs, this.MapBubble.EntryPrefabAmount, GetPossibleAreaPositions("Entry"));
        PlaceMapPrefabs(this.MapBubble.ExitPrefabs, this.MapBubble.ExitPrefabAmount, GetPossibleAreaPositions("Exit"));
        PlaceMapPrefabs(this.MapBubble.PathPrefabs, this.MapBubble.PathPrefabAmount, GetPossibleAreaPositions("Path"));
        PlaceMapPrefabs(this.MapBubble.BranchPrefabs, this.MapBubble.BranchPrefabAmount, GetPossibleAreaPositions("Branch"));
        PlaceMapPrefabs(this.MapBubble.LoopPrefabs, this.MapBubble.LoopPrefabAmount, GetPossibleAreaPositions("Loop"));
    }

    /// <summary>
    /// Collects the tiles of all non-premade areas once; every decal prefab then tries up to 99
    /// copies on that shared list.
    /// </summary>
    private void PlaceDecalPrefabs()
    {
        LevelGenerator.Instance.StabilizeGeneration(18);

        List<Vector3Int> allAreas = new List<Vector3Int>();
        foreach (var area in Map.AllAreas.Where(x => !x.IsPremadeArea))
        {
            allAreas.AddRange(area.TilePositions);
        }
        for (int i = 0; i < this.MapBubble.DecalsPrefabs.Count; i++)
        {
            PlacePrefabs(this.MapBubble.DecalsPrefabs[i], allAreas, 99);
        }
    }

    /// <summary>
    /// Amounts are matched to prefabs by position in the list; a prefab appearing twice uses the
    /// amount of its first occurrence both times.
    /// </summary>
    private void PlaceMapPrefabs(List<GameObject> prefabList, List<int> prefabAmounts, List<Vector3Int> possiblePositions)
    {
        LevelGenerator.Instance.StabilizeGeneration();

        foreach (GameObject prefab in prefabList)
        {
            int amount = prefabAmounts[prefabList.IndexOf(prefab)];
            PlacePrefabs(prefab, possiblePositions, amount);
        }
    }

    /// <summary>
    /// Per non-premade area, in passes over all areas: mandatory prefabs, then grid prefabs, then
    /// high, medium and low priority prefabs, then fillers, so higher priorities claim tiles first.
    /// </summary>
    private void PlaceBiomePrefabs()
    {
        LevelGenerator.Instance.StabilizeGeneration(19);

        var areas = Map.AllAreas.Where(x => !x.IsPremadeArea).ToList();

        foreach (TilemapArea area in areas)
        {
            PlaceAccessibleBiomePrefabs(area, TilemapSubbiome.PriorityLevel.Mandatory);
        }
        foreach (TilemapArea area in areas)
        {
            PlaceGridPrefabs(area);
        }
        foreach (TilemapArea area in areas)
        {
            PlaceAccessibleBiomePrefabs(area, TilemapSubbiome.PriorityLevel.HighPriority);
        }
        foreach (TilemapArea area in areas)
        {
            PlaceAccessibleBiomePrefabs(area, TilemapSubbiome.PriorityLevel.MediumPriority);
        }
        foreach (TilemapArea area in areas)
        {
            PlaceAccessibleBiomePrefabs(area, TilemapSubbiome.PriorityLevel.LowPriority);
        }
        foreach (TilemapArea area in areas)
        {
            var fillGroups = area.Subbiome.GetFillerGroups();
            foreach (TilemapSubbiome.PrefabGroup fillGroup in fillGroups)
            {
                Dictionary<GameObject, float> prefabs = area.Subbiome.GetFillerPrefabs(fillGroup, out TilemapTerrain filterTerrain);
                // Tiles are first narrowed to the group's FillerTerrain; PlaceFillerPrefabs
                // narrows them again by the terrain GetFillerPrefabs returns.
                PlaceFillerPrefabs(GetUnblockedPositionsOfTerrain(area.GetPlaceablePositions(), fillGroup.FillerTerrain), prefabs, filterTerrain);
            }
        }
    }

    /// <summary>
    /// For each premade area, the premade's base prop layout is expanded first, then one extra
    /// layout for every area purpose that has one.
    /// </summary>
    private void PlacePremadeAreaPrefabs()
    {
        foreach (TilemapArea area in Map.AllAreas.Where(x => x.IsPremadeArea))
        {
            PremadeArea premadeArea = area.AreaPrefab.GetComponent<PremadeArea>();
            GeneratePropsFromPremadeArea(area, premadeArea, premadeArea.ParentPrefab);
            foreach (var purpose in area.AreaPurposes)
            {
                var purposeProp = premadeArea.GetAdditionalPurposeProps(purpose);
                if (purposeProp != null)
                {
                    GeneratePropsFromPremadeArea(area, premadeArea, purposeProp);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates a premade prop layout at the area's corner, moves its children into
    /// PrefabParentGO and destroys the emptied container.
    /// </summary>
    private void GeneratePropsFromPremadeArea(TilemapArea area, PremadeArea premadeArea, GameObject propParent)
    {
        // Area grid position times AreaSize × scale, plus half a tile right and down. With
        // AreaSize 25 and scale 32, area (1, 2) gives (816, 1584).
        Vector3 position = (Map.AreaSize * Map.scale) * new Vector3(area.position.x, area.position.y) + Map.scale * new Vector3(0.5f, -0.5f);
        GameObject prefabGameObject = Instantiate(propParent, position, PrefabParentGO.transform.rotation, PrefabParentGO.transform);

        List<GameObject> propGroupGameObjects = new List<GameObject>();
        // Walks children backwards because AddPremadeAreaProp reparents each one, taking it out of
        // this container's child list.
        for (int i = prefabGameObject.transform.childCount - 1; i >= 0; i--)
        {
            GameObject prop = prefabGameObject.transform.GetChild(i).gameObject;
            AreaPropGroup propGroup = prop.GetComponent<AreaPropGroup>();
            AddPremadeAreaProp(prop, area);
            if (propGroup != null)
            {
                propGroupGameObjects.Add(prop);
            }
        }
        // Groups are disassembled only after every child has been moved, so they are already in
        // the prop hierarchy when they split.
        for (int i = 0; i < propGroupGameObjects.Count; i++)
        {
            AreaPropGroup propGroup = propGroupGameObjects[i].GetComponent<AreaPropGroup>();
            propGroup.AssignArea(area);
            propGroup.Disassemble();
        }
        Destroy(prefabGameObject);

    }

    /// <summary>
    /// In encounter or champion areas, a prop carrying a MonsterGroup becomes the area's Encounter,
    /// which PlaceMonsterGroups reuses instead of placing a new group.
    /// </summary>
    public void AddPremadeAreaProp(GameObject prop, TilemapArea area)
    {
        AllProps.Add(prop);
        if (area.IsPurposeFromList(new List<TilemapArea.TilemapAreaPurpose>() { TilemapArea.TilemapAreaPurpose.Encounter, TilemapArea.TilemapAreaPurpose.Champion }))
        {
            MonsterGroup monsterGroup = prop.GetComponent<MonsterGroup>();
            if (monsterGroup != null)
            {
                area.Encounter = monsterGroup;
            }
        }
        prop.transform.parent = PrefabParentGO.transform;
    }

    /// <summary>
    /// First dresses each chunk: border props on a copy of its edge positions, then priority passes
    /// and fillers over its placeable positions. Then places the map bubble's inaccessible prop
    /// sets, each on a fresh copy of the position pool its Placement names.
    /// </summary>
    private void PlaceInaccessiblePrefabs()
    {
        LevelGenerator.Instance.StabilizeGeneration(11);

        foreach (TilemapChunk clump in Map.AllChunks)
        {
            // Up to one border prop per edge position; the copy keeps the chunk's own edge list
            // untouched.
            PlacePrefabs(clump.Biome.BorderProp, new List<Vector3Int>(clump.EdgePositions), clump.EdgePositions.Count);

            // The chunk's placeable list is passed directly, so each priority pass removes the
            // tiles it used before the next pass.
            PlacePrefabs(clump.PlaceablePositions, clump.Biome, TilemapSubbiome.PriorityLevel.Mandatory, clump.AllChunkPositions.Count);
            PlacePrefabs(clump.PlaceablePositions, clump.Biome, TilemapSubbiome.PriorityLevel.HighPriority, clump.AllChunkPositions.Count);
            PlacePrefabs(clump.PlaceablePositions, clump.Biome, TilemapSubbiome.PriorityLevel.MediumPriority, clump.AllChunkPositions.Count);
            PlacePrefabs(clump.PlaceablePositions, clump.Biome, TilemapSubbiome.PriorityLevel.LowPriority, clump.AllChunkPositions.Count);

            var fillGroups = clump.Biome.GetFillerGroups();
            foreach (TilemapSubbiome.PrefabGroup fillGroup in fillGroups)
            {
                Dictionary<GameObject, float> prefabs = clump.Biome.GetFillerPrefabs(fillGroup, out TilemapTerrain filterTerrain);
                PlaceFillerPrefabs(GetUnblockedPositionsOfTerrain(clump.PlaceablePositions, fillGroup.FillerTerrain), prefabs, filterTerrain);
            }
        }

        List<Vector3Int> inaccessibles = new List<Vector3Int>(Map.GetAllInaccessiblePositionsAsVector3Int());
        List<Vector3Int> borders = new List<Vector3Int>(Map.WallFrontPositions);
        List<Vector3Int> subbiomeBorders = new List<Vector3Int>(Map.GetSubbiomeBorderPositions());
        for (int i = 0; i < this.MapBubble.InaccessibleProps.Count; i++)
        {
            var set = this.MapBubble.InaccessibleProps[i];
            var possiblePositionsSubSet = new List<Vector3Int>();
            switch (set.Placement)
            {
                case MapBubble.InaccessibleAreaPlacement.Inaccessible:
                    possiblePositionsSubSet = new List<Vector3Int>(inaccessibles);
                    break;
                case MapBubble.InaccessibleAreaPlacement.IAWallFront:
                    possiblePositionsSubSet = new List<Vector3Int>(borders);
                    break;
                case MapBubble.InaccessibleAreaPlacement.SubbiomeBorder:
                    possiblePositionsSubSet = new List<Vector3Int>(subbiomeBorders);
                    break;
                case MapBubble.InaccessibleAreaPlacement.IAWallFrontAndSubbiomeBorder:
                    possiblePositionsSubSet = new List<Vector3Int>(borders);
                    possiblePositionsSubSet.AddRange(subbiomeBorders);
                    break;
            }
            // A percentage set scales by its pool: Value 0.25 over 40 wall-front tiles gives 10
            // copies; otherwise Value itself is rounded to a count.
            int maxAmount = set.AsPercentage ? Mathf.RoundToInt(set.Value * possiblePositionsSubSet.Count) : Mathf.RoundToInt(set.Value);
            // These props may go into premade areas, unlike most other passes.
            PlacePrefabs(set.Prop, possiblePositionsSubSet, maxAmount, false, false, true);
        }
    }

    /// <summary>
    /// Each registered spawner may return a prop, which is placed at the spawner's tile with a
    /// coin-flip orientation and no GetPossiblePositions check.
    /// </summary>
    private void GeneratePropsFromFencePropSpawners()
    {
        GeneratedMap map = LevelGenerator.Instance.Map;
        for (int i = 0; i < propSpawners.Count; i++)
        {
            PropSpawner spawner = propSpawners[i];
            GameObject prefab = spawner.GetProp();
            if (prefab != null)
            {
                Vector3 position = spawner.transform.position;
                if (map.TryGetPositionDataViaWorldPosition(position, out PositionData positionData))
                {
                    PlacePrefab(prefab, positionData.Position, (UnityEngine.Random.value <= 0.5f) ? true : false);
                }
            }
        }
        // Clearing the list after use stops the same spawners from firing again on the next level.
        propSpawners = new List<PropSpawner>();
    }

    /// <summary>
    /// Attaches extra equipment-drop props next to a share of the undefeated monster groups. chance
    /// 0.5 with 7 distinct groups gives (int)3.5 = 3 drops.
    /// </summary>
    public void GenerateAdditionalEquipmentDrops(float chance)
    {
        List<MonsterGroup> monsterGroups = new List<MonsterGroup>(ExplorationController.Instance.EncounterGroups.FindAll(m => !m.EncounterDefeated));
        monsterGroups = new List<MonsterGroup>(monsterGroups.Distinct().ToList());
        int amount = (int)(monsterGroups.Count * chance);
        // Only the first entry of the bubble's AdditionalEquipmentDrops list is used; the list
        // must not be empty.
        GameObject equipmentEncounter = this.MapBubble.AdditionalEquipmentDrops[0];
        Dictionary<List<Vector3Int>, MonsterGroup> potentialPlacements = new Dictionary<List<Vector3Int>, MonsterGroup>();

        for (int i = 0; i < monsterGroups.Count; i++)
        {
            MonsterGroup monsterGroup = monsterGroups[i];
            Vector3Int groupPosition = new Vector3Int(Mathf.FloorToInt(monsterGroup.transform.position.x), Mathf.FloorToInt(monsterGroup.transform.position.y), 0);
            // A group at z 96 is moved down 64 world units before sampling.
            if (monsterGroup.transform.position.z == 96) //offset if in high terrain area
            {
                groupPosition += 64 * Vector3Int.down;
            }
            List<Vector3Int> possiblePositions = new List<Vector3Int>();
            // Samples a 7 × 7 grid of world points 32 units apart around the group, 49 candidates,
            // each converted to a map tile and then filtered for the drop prefab.
            for (int x = -3; x <= 3; x++)
            {
                for (int y = -3; y <= 3; y++)
                {
                    var position = new Vector3Int(groupPosition.x + x * 32, groupPosition.y + y * 32, 0);
                    possiblePositions.Add(Map.WorldPositionToDataPosition(position));
                }
            }
            possiblePositions = GetPossiblePositions(possiblePositions, equipmentEncounter, false);

            // The candidate list object itself is the key, so each group keeps its own list even
            // when the contents match.
            potentialPlacements.Add(possiblePositions, monsterGroup);
        }

        Dictionary<Vector3Int, MonsterGroup> placements = ChooseAdditionalEquipmentDropPositions(potentialPlacements);

        // Either every required drop gets a spot or none is placed.
        if (placements.Keys.Count < amount)
        {
            Debug.Log("Couldn't find enough positions to place additional equipment drops. Difference: " + (amount - placements.Keys.Count));
            return;
        }

        List<Vector3Int> keys = new List<Vector3Int>(placements.Keys);
        for (int i = 0; i < amount; i++)
        {
            // Draws from the remaining keys, and the chosen key is removed from both collections
            // so no position is used twice.
            int index = UnityEngine.Random.Range(0, placements.Keys.Count);
            Vector3Int position = keys[index];
            MonsterGroup group = placements[position];
            placements.Remove(position);
            keys.Remove(position);
            // The drop is parented with the group's first interactable, placing it in the same
            // hierarchy.
            GameObject propsGameObject = PlacePrefab(equipmentEncounter, position, false, false, group.Interactables[0].gameObject.transform.parent.gameObject);
            group.AddAdditionalEquipmentDrop(propsGameObject);
        }
    }

    /// <summary>
    /// Uses the exit area's second connecting direction and the entry area's first, so the exit
    /// must have at least two connections.
    /// </summary>
    private void PlaceLastEncounterAndReminderInteractable()
    {
        string connectingDirection = LevelGenerator.Instance.Map.ExitArea.connectingDirections[1];
        PlaceAreaTrigger(LastEncounterPrefab, connectingDirection, LevelGenerator.Instance.Map.ExitArea.GetConnectedPosition(connectingDirection));

        PlaceAreaTrigger(MonsterShrineReminderPrefab, LevelGenerator.Instance.Map.EntryArea.connectingDirections[0], LevelGenerator.Instance.Map.EntryArea.GetConnectedPositions()[0]);
    }

    /// <summary>
    /// One particle object per area, taken from the premade prefab or the subbiome. Centre: 32 ×
    /// (25 × area position + 12), so area (1, 2) gives (1184, 1984).
    /// </summary>
    private void PlaceAreaParticles()
    {
        for (int j = 0; j < Map.AllAreas.Count; j++)
        {
            TilemapArea area = Map.AllAreas[j];
            var particle = area.IsPremadeArea ? area.AreaPrefab.GetComponent<PremadeArea>().AreaParticle : area.Subbiome.AreaParticle;
            if (area.Subbiome == null || particle == null)
            {
                continue;
            }
            area.AreaParticle = Instantiate(particle, 32 * (25 * area.position + new Vector3Int(12, 12, 0)), new Quaternion(), AreaParticlePrefabParentGO.transform);
        }
    }

    /// <summary>
    /// Places one trigger per connection position between areas; the ignore list keeps a connection
    /// shared by two neighbours from getting two triggers.
    /// </summary>
    private void PlaceAreaEffectTriggers()
    {
        List<Vector3Int> ignore = new List<Vector3Int>();
        for (int j = 0; j < Map.AllAreas.Count; j++)
        {
            TilemapArea area = Map.AllAreas[j];
            List<Vector3Int> connectedPositions = area.GetConnectedPositions();
            for (int i = 0; i < area.neighbors.Count; i++)
            {
                // Assumes connected positions, neighbors and connectingDirections share index
                // order.
                Vector3Int connectedPosition = connectedPositions[i];
                if (!ignore.Contains(connectedPosition))
                {
                    ignore.Add(connectedPosition);
                    LevelGenerator.Instance.Map.TryGetPositionDataViaDataPosition(connectedPosition, out PositionData connectingPosition);
                    // Connections on raised terrain are shifted two tiles up.
                    if (connectingPosition.IsHeight())
                    {
                        connectedPosition = connectedPosition + 2 * Vector3Int.up;
                    }
                    GameObject propsGameObject = PlaceAreaTrigger(AreaEffectTrigger, area.connectingDirections[i], connectedPosition);

                    propsGameObject.GetComponentInChildren<AreaEffectTrigger>(true);
                }
            }
        }
    }

    private GameObject PlaceAreaTrigger(GameObject triggerGameObject, string connectedDirection, Vector3Int connectedPosition)
    {
        // A north or south connection gets a trigger 25 tiles wide and 1 tall, so the box collider
        // becomes 800 × 32; east and west get the opposite.
        Vector2 scale = new Vector2((connectedDirection == "N" || connectedDirection == "S") ? 25.0f : 1.0f, (connectedDirection == "N" || connectedDirection == "S") ? 1.0f : 25.0f);
        Vector3 position = LevelGenerator.Instance.Map.DataPositionToWorldPosition(connectedPosition);

        GameObject propsGameObject = Instantiate(triggerGameObject, position, new Quaternion(), PrefabParentGO.transform);
        propsGameObject.GetComponentInChildren<BoxCollider2D>(true).size = 32.0f * Vector2.one * scale;

        return propsGameObject;
    }

    /// <summary>
    /// Greedy choice: lists with the fewest candidates pick first, and each picked tile is removed
    /// from every later list so no two drops share a tile. A group whose list is empty by its turn
    /// gets no placement.
    /// </summary>
    private Dictionary<Vector3Int, MonsterGroup> ChooseAdditionalEquipmentDropPositions(Dictionary<List<Vector3Int>, MonsterGroup> potentialPlacements)
    {
        Dictionary<Vector3Int, MonsterGroup> placements = new Dictionary<Vector3Int, MonsterGroup>();
        List<List<Vector3Int>> placementMoves = new List<List<Vector3Int>>(potentialPlacements.Keys);
        placementMoves.Sort((list1, list2) => list1.Count.CompareTo(list2.Count));

        for (int i = 0; i < placementMoves.Count; i++)
        {
            List<Vector3Int> possiblePlacementMove = placementMoves[i];
            Vector3Int position = new Vector3Int();
            if (ChoosePosition(out position, possiblePlacementMove))
            {
                placements.Add(position, potentialPlacements[possiblePlacementMove]);
                for (int j = i + 1; j < placementMoves.Count; j++)
                {
                    placementMoves[j].Remove(position);
                }
            }
        }

        return placements;
    }

    /// <summary>
    /// Determines the level's encounters, chooses one area per encounter ordered by distance from
    /// the entry with the exit last, then either reuses an area's existing Encounter or places
    /// MonsterGroupPrefab in it, and registers every group in
    /// ExplorationController.Instance.EncounterGroups.
    /// </summary>
    private void PlaceMonsterGroups()
    {
        LevelGenerator.Instance.StabilizeGeneration(9);

        List<MonsterEncounter> monsterEncounters = LevelBiome.DetermineMonsterEncounters(Map.MapBubble);

        ExplorationController.Instance.EncounterData = monsterEncounters;

        ExplorationController.Instance.EncounterGroups = new List<MonsterGroup>();

        List<TilemapArea> areas = new List<TilemapArea>();
        // Starts with areas already marked for encounters; the exit is always included.
        areas.AddRange(Map.AllAreas.Where(x => x.IsPurpose(TilemapArea.TilemapAreaPurpose.Encounter)).ToList());
        if (!areas.Contains(Map.ExitArea))
        {
            areas.Add(Map.ExitArea);
        }

        foreach (var branch in Map.NonMainPathAreas)
        {
            // Stops collecting as soon as there is one area per encounter.
            if (areas.Count == monsterEncounters.Count)
            {
                break;
            }

            // Picks one area per branch, rated by DistanceToEntry; areas that cannot take an
            // encounter rate -1.
            var selectedArea = Utils.DetermineRated(branch, (area) => { return area.CanPlaceEncounter() ? area.DistanceToEntry : -1; });

            if (selectedArea != null && !areas.Contains(selectedArea))
            {
                areas.Add(selectedArea);
            }
        }

        // Any shortfall is filled from the main path, excluding entry and exit and only unassigned
        // or small-event areas, and failing that from the branches.
        int missingAmount = monsterEncounters.Count - areas.Count;
        for (int i = 0; i < missingAmount; i++)
        {
            var selectedArea = Utils.DetermineRandom(Map.MainPath, (area) =>
            {
                return area != Map.EntryArea && area != Map.ExitArea && area.CanPlaceEncounter() && !areas.Contains(area)
                    && area.IsPurposeFromList(new List<TilemapArea.TilemapAreaPurpose>() { TilemapArea.TilemapAreaPurpose.Unassigned, TilemapArea.TilemapAreaPurpose.SmallEvent });
            });

            if (selectedArea == null)
            {
                foreach (var branch in Map.NonMainPathAreas)
                {
                    selectedArea = Utils.DetermineRandom(branch, (area) =>
                    {
                        return area.CanPlaceEncounter() && !areas.Contains(area) && area.IsPurposeFromList(new List<TilemapArea.TilemapAreaPurpose>() { TilemapArea.TilemapAreaPurpose.Unassigned, TilemapArea.TilemapAreaPurpose.SmallEvent });
                    });

                    if (selectedArea != null)
                    {
                        break;
                    }
                }
            }

            if (selectedArea != null)
            {
                areas.Add(selectedArea);
            }
        }

        // Sorting by distance and then moving the exit to the end pairs early encounters with near
        // areas and the last encounter with the exit.
        areas.Sort((area1, area2) => area1.DistanceToEntry.CompareTo(area2.DistanceToEntry));
        areas.Remove(Map.ExitArea);
        areas.Add(Map.ExitArea);

        if (monsterEncounters.Count > 0)
        {
            // Without a champion, an ambush in the final slot is swapped with a random regular or
            // hidden encounter: [R1, R2, A] can become [R1, A, R2], so the exit gets a regular
            // fight.
            if (monsterEncounters.Where(x => x.EncounterType == MonsterEncounter.EEncounterType.Champion).ToList().Count == 0
                && monsterEncounters[monsterEncounters.Count - 1].EncounterType == MonsterEncounter.EEncounterType.Ambush)
            {
                var regularMonsterEncounters = monsterEncounters.Where(x => x.EncounterType == MonsterEncounter.EEncounterType.Regular || x.EncounterType == MonsterEncounter.EEncounterType.HiddenMonsters).ToList();

                if (regularMonsterEncounters.Count > 0)
                {
                    var randomAmbushMonsterEncounter = monsterEncounters[monsterEncounters.Count - 1];
                    monsterEncounters.Remove(randomAmbushMonsterEncounter);
                    var index = monsterEncounters.IndexOf(regularMonsterEncounters[Random.Range(0, regularMonsterEncounters.Count)]);
                    var swapCandidate = monsterEncounters[index];
                    monsterEncounters.Remove(swapCandidate);
                    monsterEncounters.Insert(index, randomAmbushMonsterEncounter);
                    monsterEncounters.Add(swapCandidate);
                }
            }
        }

        for (int i = 0; i < monsterEncounters.Count; i++)
        {
            // A champion always goes to the exit area regardless of its index.
            if (monsterEncounters[i].EncounterType == MonsterEncounter.EEncounterType.Champion)
            {
                Map.ExitArea.AddAreaPurpose(TilemapArea.TilemapAreaPurpose.Champion);
                if (Map.ExitArea.Encounter != null)
                {
                    var prefabMonsterGroup = Map.ExitArea.Encounter.GetComponent<MonsterGroup>();
                    prefabMonsterGroup.AssignEncounterData(monsterEncounters[i], Map, LevelGenerator.Instance);
                    ExplorationController.Instance.EncounterGroups.Add(prefabMonsterGroup);
                    continue;
                }
                if (PlacePrefabs(MonsterGroupPrefab, Map.ExitArea.EncounterPositions, 1, true, true) == 0)
                {
                    Debug.LogError("Issue placing monster group in area prefab: " + Map.ExitArea.AreaPrefab.name);
                }
            }
            else if (i < areas.Count)
            {
                TilemapArea area = areas[i];
                // A premade Encounter already in the area is reused and registered; no new group
                // is placed for it.
                if (area.Encounter != null)
                {
                    var prefabMonsterGroup = area.Encounter.GetComponent<MonsterGroup>();
                    prefabMonsterGroup.AssignEncounterData(monsterEncounters[i], Map, LevelGenerator.Instance);
                    ExplorationController.Instance.EncounterGroups.Add(prefabMonsterGroup);
                    continue;
                }
                area.AddAreaPurpose(TilemapArea.TilemapAreaPurpose.Encounter);
                if (PlacePrefabs(MonsterGroupPrefab, area.EncounterPositions, 1, true, true) == 0)
                {
                    Debug.LogError("Issue placing monster group in area prefab: " + area.AreaPrefab.name);
                }
            }
            else
            {
                Debug.LogError("Error occured during monster distribution - not enough valid areas");
            }

            // The group just placed is found as the last entry of AllProps, since PlacePrefabs
            // appends each clone there.
            if (AllProps.Count == 0 || AllProps[AllProps.Count - 1] == null)
            {
                Debug.LogError("Error occured during monster distribution");
                continue;
            }

            var monsterGroup = AllProps[AllProps.Count - 1].GetComponent<MonsterGroup>();
            if (monsterGroup != null)
            {
                monsterGroup.AssignEncounterData(monsterEncounters[i], Map, LevelGenerator.Instance);
                ExplorationController.Instance.EncounterGroups.Add(monsterGroup);
            }
        }
    }

    /// <summary>
    /// Refreshes monster level labels: without a champion, for the first registered group found in
    /// an area whose content is "X"; with one, for the champion group when the exit area is
    /// premade.
    /// </summary>
    private void PlaceExitPrefab()
    {
        if (!Map.MapBubble.HasChampion)
        {
            var groups = ExplorationController.Instance.EncounterGroups.Where(x => Map.GetPositionDataViaWorldPosition(x.transform.position).Area.content == "X").ToList();

            if (groups.Count > 0)
            {
                foreach (OverworldMonster item in groups[0].OverworldMonsters)
                {
                    item.UpdateLevelText(groups[0].EncounterData);
                }
            }
        }
        else
        {
            var championMonsterGroup = ExplorationController.Instance.EncounterGroups.Find(x => x.IsChampion == true);
            if (Map.ExitArea.IsPremadeArea)
            {
                foreach (OverworldMonster item in championMonsterGroup.OverworldMonsters)
                {
                    item.UpdateLevelText(championMonsterGroup.EncounterData);
                }
            }
        }
    }

    /// <summary>
    /// While no counter exists, a new empty dictionary is returned each time and not stored.
    /// </summary>
    public Dictionary<int, int> GetSmallEventCounter()
    {
        if (smallEventCounter != null)
        {
            return smallEventCounter;
        }
        else
        {
            return new Dictionary<int, int>();
        }
    }

    /// <summary>
    /// Each area tries its assigned small event prop once; on failure, other options not limited to
    /// premade rooms are tried at random, and an option that fails is dropped with every option
    /// sharing its prop.
    /// </summary>
    private void PlaceSmallEvents(Dictionary<TilemapArea, TilemapLevelBiome.SmallEventOption> smallEvents)
    {
        foreach (TilemapArea area in smallEvents.Keys)
        {
            if (PlacePrefabs(smallEvents[area].Prop, area.TilePositions, 1) != 1)
            {
                List<TilemapLevelBiome.SmallEventOption> validEvents = new List<TilemapLevelBiome.SmallEventOption>(LevelGenerator.Instance.ValidSmallEventOptions.Where(x => !x.OnlyPlacedAsPremadeRoom));
                // Bounds the attempts by the starting option count, as each failed try removes at
                // least one option.
                int max = validEvents.Count;
                for (int i = 0; i < max; i++)
                {
                    if (validEvents.Count == 0)
                    {
                        Debug.LogError("Small Events: Tried replacing small event but couldn't");
                        break;
                    }
                    int index = Mathf.RoundToInt(Random.value * (validEvents.Count - 1));
                    TilemapLevelBiome.SmallEventOption chosenOption = validEvents[index];
                    if (PlacePrefabs(chosenOption.Prop, area.TilePositions, 1) != 1)
                    {
                        validEvents.RemoveAll(x => x.Prop == chosenOption.Prop);
                    }
                    else
                    {
                        Debug.Log("Small Events: Replaced '" + smallEvents[area].Prop.name + "' with '" + chosenOption.Prop + "'");
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rolls rewards for encounter chests using tier chances: regular, ambush and hidden encounters
    /// share one set and champions use another.
    /// </summary>
    private void GenerateEquipmentDropRewards()
    {
        for (int i = 0; i < MonsterEncounters.Count; i++)
        {
            GameObject monsterEncounter = MonsterEncounters[i];
            ChestInteractible groups = monsterEncounter.GetComponentInChildren<ChestInteractible>(true);
            if (groups != null)
            {
                var encounterType = monsterEncounter.GetComponent<MonsterGroup>().EncounterData.EncounterType;
                var tier = LevelGenerator.Instance.GetCurrentTierSettings();
                if (encounterType == MonsterEncounter.EEncounterType.Regular || encounterType == MonsterEncounter.EEncounterType.Ambush || encounterType == MonsterEncounter.EEncounterType.HiddenMonsters)
                {
                    groups.SelectReward(tier.RegularEncounterCommonDropChance, tier.RegularEncounterRareDropChance, tier.RegularEncounterEpicDropChance);
                }
                else if (encounterType == MonsterEncounter.EEncounterType.Champion)
                {
                    groups.SelectReward(tier.ChampionCommonDropChance, tier.ChampionRareDropChance, tier.ChampionEpicDropChance);
                }
            }
        }
    }

    /// <summary>
    /// Places the prefab once in every non-premade area with the given purpose and returns the
    /// instances. Areas with no valid tile are logged and skipped.
    /// </summary>
    private List<GameObject> PlaceAreaPurposePrefab(GameObject prefab, TilemapArea.TilemapAreaPurpose purpose, TilemapArea.TilemapAreaPurpose overwritePurpose = TilemapArea.TilemapAreaPurpose.Unassigned)
    {
        if (prefab == null)
        {
            return new List<GameObject>();
        }
        List<GameObject> gameObjects = new List<GameObject>();
        var areaTiles = Map.AllAreas.Where(x => x.IsPurpose(purpose) && !x.IsPremadeArea);
        foreach (var area in areaTiles)
        {
            var positions = GetPossiblePositions(area.TilePositions, prefab, false, false, false, prefab.GetComponent<PlacementRequirement>().CanBePlacedOnPath);
            // Aether springs get a second try allowing flipping, premade-area placement and paths.
            if (positions.Count == 0 && purpose == TilemapArea.TilemapAreaPurpose.AetherSpring)
            {
                positions = GetPossiblePositions(area.TilePositions, prefab, true, false, false, true);
            }
            if (positions.Count == 0)
            {
                Debug.LogError("Generation Error: Can't place prefab \"" + prefab.name + "\"");
                continue;
            }
            var placePosition = positions[Random.Range(0, positions.Count)];
            gameObjects.Add(PlacePrefab(prefab, placePosition, false, false));

            // Only the NPCEvent call passes an overwrite purpose, which then marks each area that
            // received the NPC.
            if (purpose == TilemapArea.TilemapAreaPurpose.NPCEvent && overwritePurpose != TilemapArea.TilemapAreaPurpose.Unassigned)
            {
                area.AddAreaPurpose(overwritePurpose);
            }
        }

        // Only the first instance is recorded for the merchant, shrine and epic loot drop fields.
        if (gameObjects.Count > 0)
        {
            if (purpose == TilemapArea.TilemapAreaPurpose.Merchant)
            {
                Merchant = gameObjects[0];
            }
            else if (purpose == TilemapArea.TilemapAreaPurpose.MonsterShrine)
            {
                MonsterShrine = new List<GameObject> { gameObjects[0] };
            }
            else if (purpose == TilemapArea.TilemapAreaPurpose.EpicLootDrop)
            {
                GeneratedEpicLootDrop = new List<GameObject> { gameObjects[0] };
            }
        }

        if (purpose == TilemapArea.TilemapAreaPurpose.EpicLootDrop)
        {
            for (int i = 0; i < gameObjects.Count; i++)
            {
                // Every epic loot drop placed here gets its rarity forced to the tier's
                // MapBubblePurposeLootDropRarity.
                gameObjects[i].GetComponentInChildren<ChestInteractible>(true).OverwriteLootDropRarity(LevelGenerator.Instance.GetCurrentTierSettings().MapBubblePurposeLootDropRarity);
            }
        }

        return gameObjects;
    }

    /// <summary>
    /// Picks an area with the purpose whose content occurs in allowedContentAreas, with
    /// DistanceToEntry strictly between the bounds and at least one valid tile. Areas where
    /// CanPlaceEncounter is false are preferred over the rest.
    /// </summary>
    private GameObject PlaceAreaPurposePrefab(GameObject prefab, string allowedContentAreas, int minDistanceToEntry, int maxDistanceToEntry, TilemapArea.TilemapAreaPurpose purpose)
    {
        var areaTiles = Map.AllAreas.FindAll((x) => x.IsPurpose(purpose) && allowedContentAreas.Contains(x.content) && x.DistanceToEntry > minDistanceToEntry && x.DistanceToEntry < maxDistanceToEntry
            && GetPossiblePositions(x.TilePositions, prefab, false).Count > 0);
        if (areaTiles.Count == 0)
        {
            Debug.LogError("Generation Error: Can't place prefab \"" + prefab.name + "\"");
            return null;
        }
        var notBlockedAreas = areaTiles.FindAll((x) => !x.CanPlaceEncounter());
        var selectedArea = areaTiles[Random.Range(0, areaTiles.Count)];
        if (notBlockedAreas.Count > 0)
        {
            selectedArea = notBlockedAreas[Random.Range(0, notBlockedAreas.Count)];
        }
        // The purpose is added again to the selected area before placing the prefab at a random
        // valid tile.
        selectedArea.AddAreaPurpose(purpose);
        var possiblePositions = GetPossiblePositions(selectedArea.TilePositions, prefab, false);
        var placePosition = possiblePositions[Random.Range(0, possiblePositions.Count)];
        return PlacePrefab(prefab, placePosition, false, false);
    }

    private void PlaceLoot()
    {
        Debug.Log("Prop Placement: Placing mandatory loot");
        PlaceMandatoryLoot();

        LevelGenerator.Instance.StabilizeGeneration(7);

        Debug.Log("Prop Placement: Placing optional loot");
        PlaceOptionalLoot();
    }

    /// <summary>
    /// Every mandatory cluster of every area is given one loot prop.
    /// </summary>
    private void PlaceMandatoryLoot()
    {
        for (int i = 0; i < Map.AllAreas.Count; i++)
        {
            TilemapArea area = Map.AllAreas[i];
            PlaceLootInClusters(area.MandatoryLootPositions, true);
        }
    }

    /// <summary>
    /// Pools optional clusters from all areas and draws OptionalLootCount of them without
    /// replacement, stopping early with a log when the pool runs out.
    /// </summary>
    private void PlaceOptionalLoot()
    {
        List<HashSet<Vector3Int>> optionalLootPositions = new List<HashSet<Vector3Int>>();
        Map.AllAreas.ForEach(x => optionalLootPositions.AddRange(x.OptionalLootPositions));

        List<HashSet<Vector3Int>> optionalLootClusters = new List<HashSet<Vector3Int>>();
        for (int i = 0; i < this.MapBubble.OptionalLootCount; i++)
        {
            if (optionalLootPositions.Count == 0)
            {
                Debug.Log("Prop Placement: Couldn't place all optional props due to too little clusters");
                break;
            }

            int index = Mathf.RoundToInt(Random.value * (optionalLootPositions.Count - 1));
            optionalLootClusters.Add(optionalLootPositions[index]);
            optionalLootPositions.RemoveAt(index);
        }

        PlaceLootInClusters(optionalLootClusters, false);
    }

    /// <summary>
    /// Places one loot prop per cluster. A cluster whose picked prefab fits neither orientation
    /// records that prefab and is retried in a recursive pass that passes the failed prefabs to the
    /// picker; a cluster is dropped when the picker returns null.
    /// </summary>
    private void PlaceLootInClusters(List<HashSet<Vector3Int>> lootPositionClusters, bool isMandatoryLoot, Dictionary<HashSet<Vector3Int>, List<GameObject>> faultyPlacements = null)
    {
        if (faultyPlacements == null)
        {
            faultyPlacements = new Dictionary<HashSet<Vector3Int>, List<GameObject>>();
        }
        foreach (HashSet<Vector3Int> cluster in lootPositionClusters)
        {
            faultyPlacements.TryGetValue(cluster, out var generatedFaultyPlacements);
            GameObject prefab = isMandatoryLoot ? this.MapBubble.PickMandatoryLoot(generatedFaultyPlacements) : this.MapBubble.PickOptionalLoot(generatedFaultyPlacements);
            if (prefab == null)
            {
                faultyPlacements.Remove(cluster);
                continue;
            }
            // Tries a random orientation first and the other one only if the first finds no tile.
            bool flipped = Random.value <= 0.5f;
            List<Vector3Int> possiblePositions = GetPossiblePositions(cluster.ToList(), prefab, flipped);
            if (possiblePositions.Count == 0)
            {
                flipped = !flipped;
                possiblePositions = GetPossiblePositions(cluster.ToList(), prefab, flipped);
                if (possiblePositions.Count == 0)
                {
                    if (faultyPlacements.ContainsKey(cluster))
                    {
                        faultyPlacements[cluster].Add(prefab);
                    }
                    else
                    {
                        faultyPlacements.Add(cluster, new List<GameObject>() { prefab });
                    }
                    continue;
                }
            }
            // A successful placement clears the cluster's failure record so the recursion stops
            // revisiting it.
            faultyPlacements.Remove(cluster);
            Vector3Int position = possiblePositions[Mathf.RoundToInt(Random.value * (possiblePositions.Count - 1))];

            GameObject prop = PlacePrefab(prefab, position, flipped);
            // The prefix marks mandatory and optional loot apart in the hierarchy.
            prop.name = (isMandatoryLoot ? "Loot_Mand_" : "Loot_Opt_") + prop.name;
        }
        if (faultyPlacements.Keys.Count != 0)
        {
            PlaceLootInClusters(new List<HashSet<Vector3Int>>(faultyPlacements.Keys), isMandatoryLoot, faultyPlacements);
        }
    }

    /// <summary>
    /// Rolls rewards only for chests not tied to a monster group; shifting stone altars use their
    /// own tier chances.
    /// </summary>
    private void GenerateLootDropRewards()
    {
        var tier = LevelGenerator.Instance.GetCurrentTierSettings();
        List<ChestInteractible> chestInteractibles = LootDrops.Where(x => x.Group == null).ToList();
        for (int i = 0; i < chestInteractibles.Count; i++)
        {
            var chestInteractible = chestInteractibles[i];
            if (chestInteractible.IsShiftingStoneAltar)
            {
                chestInteractible.SelectReward(tier.ShiftingStoneCommonDropChance, tier.ShiftingStoneRareDropChance, tier.ShiftingStoneEpicDropChance);
            }
            else
            {
                chestInteractible.SelectReward(tier.OverworldCommonDropChance, tier.OverworldRareDropChance, tier.OverworldEpicDropChance);
            }
        }
    }

    /// <summary>
    /// Marks the prefab's footprint in the map: positions from the false set are blocked with flags
    /// (false, true), positions from the true set with (true, false). Tiles off the map are
    /// skipped.
    /// </summary>
    private void BlockPosition(PlacementRequirement reqs, Vector3Int position, bool flipped, int gridRotation = -1)
    {
        foreach (Vector3Int pos in reqs.GetPositionsToBlock(flipped, false))
        {
            Vector3Int currentPosition = PrefabToTilemapPosition(reqs, pos, position, flipped, gridRotation);
            if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData positionData))
            {
                positionData.BlockPosition(false, true);
            }
        }
        foreach (Vector3Int pos in reqs.GetPositionsToBlock(flipped, true))
        {
            Vector3Int currentPosition = PrefabToTilemapPosition(reqs, pos, position, flipped, gridRotation);
            if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData positionData))
            {
                positionData.BlockPosition(true, false);
            }
        }
    }

    /// <summary>
    /// Same traversal as BlockPosition with the two flag pairs swapped, and always using the
    /// default grid rotation.
    /// </summary>
    private void UnblockPosition(PlacementRequirement reqs, Vector3Int position, bool flipped)
    {
        foreach (Vector3Int pos in reqs.GetPositionsToBlock(flipped, false))
        {
            Vector3Int currentPosition = PrefabToTilemapPosition(reqs, pos, position, flipped);
            if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData positionData))
            {
                positionData.BlockPosition(true, false);
            }
        }
        foreach (Vector3Int pos in reqs.GetPositionsToBlock(flipped, true))
        {
            Vector3Int currentPosition = PrefabToTilemapPosition(reqs, pos, position, flipped);
            if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData positionData))
            {
                positionData.BlockPosition(false, true);
            }
        }
    }

    /// <summary>
    /// For each height tile whose tile above is not height, blocks the next two tiles upward with
    /// both flags, so props cannot sit right where raised terrain is drawn.
    /// </summary>
    private void BlockUnavailablePrefabPositions()
    {
        var allPositions = Map.GetAllDataPositions();
        for (int i = 0; i < allPositions.Count; i++)
        {
            Vector3Int position = allPositions[i];
            PositionData positionData = Map.GetPositionDataViaDataPosition(position);
            if (positionData.IsHeight())
            {
                if (allPositions.Contains(position + Vector3Int.up))
                {
                    PositionData abovePosData = Map.GetPositionDataViaDataPosition(position + Vector3Int.up);
                    if (positionData.IsHeight() && !abovePosData.IsHeight())
                    {
                        int max = positionData.IsHeight() ? 2 : 3;
                        for (int j = 1; j <= max; j++)
                        {
                            if (allPositions.Contains(position + (j * Vector3Int.up)))
                            {
                                Map.GetPositionDataViaDataPosition(position + (j * Vector3Int.up)).BlockPosition(true, true);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the prefab's effect into the map in three passes: required terrain tiles record that
    /// terrain, adjusted tiles record and paint their new terrain, and decal prefabs mark their
    /// tiles as holding a decal.
    /// </summary>
    private void AdjustTerrain(Vector3Int position, GameObject prefab, bool flipped, int gridRotation = -1)
    {
        PlacementRequirement reqs = prefab.GetComponent<PlacementRequirement>();
        List<PositionInfo> terrainRequirements = reqs.GetAllRequiredTerrainPositionInfos();
        foreach (var positionInfo in terrainRequirements)
        {
            Vector3Int currentPosition = PrefabToTilemapPosition(reqs, flipped ? positionInfo.FlippedPosition : positionInfo.Position, position, flipped, gridRotation);
            var posData = Map.GetPositionDataViaDataPosition(currentPosition);
            posData.AdjustedTerrain = positionInfo.TerrainRequirement;
            posData.CanTerrainBeOverwritten = reqs.AllowTerrainOverwrite;
        }

        var adjustedTerrain = reqs.GetAllTerrainAdjustments(flipped);
        foreach (Vector3Int pos in adjustedTerrain.Keys)
        {
            Vector3Int currentPosition = PrefabToTilemapPosition(reqs, pos, position, flipped, gridRotation);
            var posData = Map.GetPositionDataViaDataPosition(currentPosition);
            posData.AdjustedTerrain = adjustedTerrain[pos];
            posData.CanTerrainBeOverwritten = reqs.AllowTerrainOverwrite;

            if (posData.IsGround() || posData.IsEdgecaseOuterWall)
            {
                // Ground and edge-case outer wall tiles are painted on the ground tilemap; height
                // tiles on the height tilemap, offset by (0, 2, 2) to match how raised terrain is
                // drawn.
                Map.GroundTilemap.SetTile(currentPosition, posData.AdjustedTerrain.FlatTerrain);
            }
            else if (posData.IsHeight())
            {
                Map.HeightTerrainTilemap.SetTile(currentPosition + new Vector3Int(0, 2, 2), posData.AdjustedTerrain.FlatTerrain);
            }
        }

        if (reqs.PlaceAsDecal)
        {
            var decalPositions = reqs.GetAllDecalPositions(flipped);
            // Required terrain tiles also count as decal tiles, so a second decal cannot overlap
            // them either.
            terrainRequirements.ForEach(x => decalPositions.Add(flipped ? x.FlippedPosition : x.Position));
            foreach (Vector3Int pos in decalPositions)
            {
                Vector3Int currentPosition = PrefabToTilemapPosition(reqs, pos, position, flipped, gridRotation);
                var posData = Map.GetPositionDataViaDataPosition(currentPosition);
                posData.HasDecalBeenPlaced = true;
            }
        }

    }

    /// <summary>
    /// Keeps tiles not blocked for prefabs whose terrain is exactly the required terrain.
    /// </summary>
    private List<Vector3Int> GetUnblockedPositionsOfTerrain(List<Vector3Int> positions, TilemapTerrain requiredTerrain)
    {
        var appplicableTiles = new List<Vector3Int>();
        foreach (var position in positions)
        {
            PositionData positionData = Map.GetPositionDataViaDataPosition(position);
            if (!positionData.IsBlockedForPrefab(false, true, false) && positionData.GetTerrain() == requiredTerrain)
            {
                appplicableTiles.Add(position);
            }
        }
        return appplicableTiles;
    }

    /// <summary>
    /// Filters candidate anchor tiles through a fixed chain: same-level, accessible same-level,
    /// plane requirements, required terrain, terrain adjustments, blocking, path and decal checks.
    /// Without a PlacementRequirement on the prefab root it returns an empty list.
    /// </summary>
    public List<Vector3Int> GetPossiblePositions(List<Vector3Int> areaPositions, GameObject prefab, bool flipped, bool allowPremadeAreaPlacement = false, bool allowPlacementOnHeightEdge = false, bool allowPlacementOnPath = false, int gridRotation = 0)
    {
        var prefabReqs = new List<Vector3Int>();
        var requirementPositions = new List<Vector3Int>();
        var possiblePositions = new List<Vector3Int>();

        PlacementRequirement reqs = prefab.GetComponent<PlacementRequirement>();

        if (reqs != null)
        {
            if (reqs.RequiresSameLevelCheck())
            {
                SameLevelCheck(reqs, ref requirementPositions, areaPositions, flipped, allowPremadeAreaPlacement, allowPlacementOnHeightEdge, gridRotation);
            }
            else
            {
                // When a check is not required the input passes through unchanged;
                // CustomPlaneCheck then builds a new list, so later removals never touch the
                // caller's list.
                requirementPositions = areaPositions;
            }

            if (reqs.RequiresAccessibleSameLevelCheck())
            {
                AccessibleSameLevelCheck(reqs, ref prefabReqs, requirementPositions, flipped, allowPremadeAreaPlacement, allowPlacementOnHeightEdge, gridRotation);
            }
            else
            {
                prefabReqs = requirementPositions;
            }

            CustomPlaneCheck(reqs, ref possiblePositions, prefabReqs, flipped, allowPremadeAreaPlacement, allowPlacementOnHeightEdge, gridRotation);

            if (reqs.RequiresTerrainCheck())
            {
                TerrainRequirementsCheck(reqs, ref possiblePositions, flipped, gridRotation);
            }

            TerrainAdjustmentsCheck(reqs, ref possiblePositions, flipped, gridRotation, allowPlacementOnPath);

            if (reqs.RequiresBlockCheck())
            {
                BlockCheck(reqs, ref possiblePositions, flipped, gridRotation, allowPlacementOnPath);
            }

            if (reqs.RequiresPathCheck() && !allowPlacementOnPath)
            {
                PathAndDefaultBlockCheck(reqs, ref possiblePositions, flipped, gridRotation);
            }

            if (reqs.PlaceAsDecal)
            {
                DecalCheck(reqs, ref possiblePositions, flipped, gridRotation);
            }

            return possiblePositions;
        }
        else
        {
            return possiblePositions;
        }
    }

    /// <summary>
    /// Returns a new list of tile positions for the named region; premade areas are excluded and an
    /// unknown name gives an empty list.
    /// </summary>
    private List<Vector3Int> GetPossibleAreaPositions(string areaType)
    {
        List<Vector3Int> areaPositions = new List<Vector3Int>();
        if (areaType == "Entry" && !Map.EntryArea.IsPremadeArea)
        {
            areaPositions = new List<Vector3Int>(Map.EntryArea.TilePositions);
        }
        else if (areaType == "Exit" && !Map.ExitArea.IsPremadeArea)
        {
            areaPositions = new List<Vector3Int>(Map.ExitArea.TilePositions);
        }
        else if (areaType == "Path")
        {
            foreach (var area in Map.MainPath.Where(x => !x.IsPremadeArea))
            {
                areaPositions.AddRange(area.TilePositions);
            }
        }
        else if (areaType == "Branch")
        {
            foreach (var branch in Map.NonMainPathAreas)
            {
                // Branches and loops are told apart by the content of the branch's first area, "B"
                // or "L".
                if (branch.Count > 0 && branch[0].content == "B")
                {
                    foreach (var area in branch.Where(x => !x.IsPremadeArea))
                    {
                        areaPositions.AddRange(area.TilePositions);
                    }
                }
            }
        }
        else if (areaType == "Loop")
        {
            foreach (var branch in Map.NonMainPathAreas)
            {
                if (branch.Count > 0 && branch[0].content == "L")
                {
                    foreach (var area in branch.Where(x => !x.IsPremadeArea))
                    {
                        areaPositions.AddRange(area.TilePositions);
                    }
                }
            }
        }
        else if (areaType == "All")
        {
            foreach (var area in Map.AllAreas.Where(x => !x.IsPremadeArea))
            {
                areaPositions.AddRange(area.TilePositions);
            }
        }
        return areaPositions;
    }
    /// <summary>
    /// Uniform random pick; returns false with a zero vector when the list is empty.
    /// </summary>
    private bool ChoosePosition(out Vector3Int prefabPosition, List<Vector3Int> possiblePositions)
    {
        prefabPosition = new Vector3Int();
        if (possiblePositions.Count == 0)
        {
            return false;
        }
        prefabPosition = possiblePositions[Random.Range(0, possiblePositions.Count)];
        return true;
    }

    /// <summary>
    /// Keeps anchors where every same-level cell of the footprint sits on the same kind of level as
    /// the anchor: ground, inaccessible biome or height. With no same-level positions the method
    /// adds nothing, leaving the result empty.
    /// </summary>
    private void SameLevelCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, List<Vector3Int> areaPositions, bool flipped, bool allowPremadeAreaPlacement, bool allowPlacementOnHeightEdge, int gridRotation = 0)
    {
        var sameLevelPositions = reqs.GetAllSameLevelPositions(flipped);
        if (sameLevelPositions.Count == 0)
        {
            return;
        }
        foreach (var position in areaPositions)
        {
            bool success = true;
            Vector3Int currentPrefabPosition = PrefabToTilemapPosition(reqs, reqs.GetReferencePosition(flipped), position, flipped, gridRotation);
            
            var currentTilePositionDataNullable = Map.TryGetPositionDataViaDataPosition(currentPrefabPosition, out var currentTilePositionData);
            if (!currentTilePositionDataNullable)
                continue;
            // A single-cell footprint only needs land that is not a height edge, unless edge
            // placement is allowed.
            if (sameLevelPositions.Count == 1)
            {
                if (allowPremadeAreaPlacement || !currentTilePositionData.Area.IsPremadeArea)
                {
                    if (!currentTilePositionData.IsLand())
                    {
                        continue;
                    }
                    else if (currentTilePositionData.IsHeight() && !allowPlacementOnHeightEdge && Map.GetCluster(position) != null && Map.GetCluster(position).EdgePositions.Contains(position))
                    {
                        continue;
                    }
                    possiblePositions.Add(position);
                    continue;
                }
            }
            var isGround = currentTilePositionData.IsGround();
            var isHeight = currentTilePositionData.IsHeight();
            var isInaccessibleBiome = currentTilePositionData.IsInaccessibleBiome();

            foreach (Vector3Int pos in sameLevelPositions)
            {
                currentPrefabPosition = PrefabToTilemapPosition(reqs, pos, position, flipped, gridRotation);
                Map.TryGetPositionDataViaDataPosition(currentPrefabPosition, out PositionData positionData);
                if (positionData == null)
                {
                    success = false;
                    break;
                }
                if (isGround)
                {
                    if (positionData.IsGround())
                    {
                        if (allowPremadeAreaPlacement || !positionData.Area.IsPremadeArea)
                        continue;
                    }
                    success = false;
                    break;
                }
                else if (isInaccessibleBiome)
                {
                    if (positionData.IsInaccessibleBiome())
                    {
                        continue;
                    }
                    success = false;
                    break;
                }
                else if (isHeight)
                {
                    // On height, a mismatch rejects the anchor only when the tile is outside a
                    // premade area or premade placement is allowed.
                    if (!positionData.IsHeight() || (!allowPlacementOnHeightEdge && Map.GetCluster(currentPrefabPosition).EdgePositions.Contains(currentPrefabPosition)))
                    {
                        if (allowPremadeAreaPlacement || !positionData.Area.IsPremadeArea)
                        {
                            success = false;
                            break;
                        }
                    }
                }
            }
            if (success)
            {
                possiblePositions.Add(position);
            }
        }
    }

    /// <summary>
    /// Like SameLevelCheck, but anchors on inaccessible tiles are skipped and any inaccessible
    /// footprint cell rejects the anchor.
    /// </summary>
    private void AccessibleSameLevelCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, List<Vector3Int> areaPositions, bool flipped, bool allowPremadeAreaPlacement, bool allowPlacementOnHeightEdge, int gridRotation = 0)
    {
        var sameLevelPositions = reqs.GetAllAccessibleSameLevelPositions(flipped);
        if (sameLevelPositions.Count == 0)
        {
            return;
        }
        foreach (var position in areaPositions)
        {
            Vector3Int currentPrefabPosition = PrefabToTilemapPosition(reqs, reqs.GetReferencePosition(flipped), position, flipped, gridRotation);
            var currentPositionNullable = Map.TryGetPositionDataViaDataPosition(currentPrefabPosition, out var currentPosition);
            if (!currentPositionNullable)
                continue;
            if (!currentPosition.IsInaccessible())
            {
                if (sameLevelPositions.Count == 1)
                {
                    if (allowPremadeAreaPlacement || !currentPosition.Area.IsPremadeArea)
                    {
                        if (currentPosition.IsInaccessible() || !currentPosition.IsLand())
                        {
                            continue;
                        }
                        else if (currentPosition.IsHeight() && !allowPlacementOnHeightEdge && Map.GetCluster(position) != null && Map.GetCluster(position).EdgePositions.Contains(position))
                        {
                            continue;
                        }
                        possiblePositions.Add(position);
                        continue;
                    }
                }

                var isGround = currentPosition.IsGround();
                var isHeight = currentPosition.IsHeight();
                bool success = true;

                foreach (Vector3Int pos in sameLevelPositions)
                {
                    currentPrefabPosition = PrefabToTilemapPosition(reqs, pos, position, flipped, gridRotation);
                    Map.TryGetPositionDataViaDataPosition(currentPrefabPosition, out PositionData positionData);
                    if (positionData == null)
                    {
                        success = false;
                        break;
                    }
                    if (positionData.IsInaccessible())
                    {
                        success = false;
                        break;
                    }
                    if (isGround)
                    {
                        if (positionData.IsGround() || (!allowPremadeAreaPlacement && positionData.Area.IsPremadeArea))
                        {
                            continue;
                        }
                        success = false;
                        break;
                    }
                    else if (isHeight)
                    {
                        if (!positionData.IsHeight() || (!allowPlacementOnHeightEdge && Map.GetCluster(currentPrefabPosition).EdgePositions.Contains(currentPrefabPosition)))
                        {
                            if (allowPremadeAreaPlacement || !positionData.Area.IsPremadeArea)
                            {
                                success = false;
                                break;
                            }
                        }
                    }
                }
                if (success)
                {
                    possiblePositions.Add(position);
                }
            }
        }
    }
    /// <summary>
    /// Keeps anchors where every requirement cell passes CheckPlaneRequirement; with no
    /// requirements every input passes.
    /// </summary>
    private void CustomPlaneCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, List<Vector3Int> areaPositions, bool flipped, bool allowPremadeAreaPlacement, bool allowPlacementOnHeightEdge, int gridRotation)
    {
        var requirements = reqs.GetAllRequirements(flipped);
        var keys = new List<Vector3Int>(requirements.Keys);
        for (int i = 0; i < areaPositions.Count; i++)
        {
            var position = areaPositions[i];
            var success = true;
            for (int j = 0; j < keys.Count; j++)
            {
                var currentPosition = PrefabToTilemapPosition(reqs, keys[j], position, flipped, gridRotation);
                if (!CheckPlaneRequirement(currentPosition, requirements[keys[j]], allowPremadeAreaPlacement, allowPlacementOnHeightEdge))
                {
                    success = false;
                    break;
                }
            }
            if (success)
            {
                possiblePositions.Add(position);
            }
        }
    }

    /// <summary>
    /// Off-map cells fail. Accessible cells in premade areas fail unless premade placement is
    /// allowed; otherwise the requirement kind decides.
    /// </summary>
    private bool CheckPlaneRequirement(Vector3Int position, PositionRequirement requirement, bool allowPremadeAreaPlacement, bool allowPlacementOnHeightEdge)
    {
        if (!Map.IsDataPositionOnMap(position))
        {
            return false;
        }
        PositionData positionData = Map.GetPositionDataViaDataPosition(position);
        if (positionData.Area.IsPremadeArea && !positionData.IsInaccessible() && !allowPremadeAreaPlacement)
        {
            return false;
        }

        switch (requirement)
        {
            case PositionRequirement.GroundOrHeight:
                // Height counts for GroundOrHeight only away from its cluster's edge.
                return positionData.IsGround() || (positionData.IsHeight() && !Map.GetCluster(position).EdgePositions.Contains(position));
            case PositionRequirement.Water:
                return positionData.IsInaccessibleWater();
            case PositionRequirement.NotWater:
                return !positionData.IsInaccessibleWater();
            case PositionRequirement.IAHeight:
                return positionData.IsValidOuterWall();
            case PositionRequirement.Ground:
                return positionData.IsGround();
            case PositionRequirement.Height:
                return positionData.IsHeight() && (allowPlacementOnHeightEdge || !Map.GetCluster(position).EdgePositions.Contains(position));
            case PositionRequirement.HeightOrIAHeight:
                return positionData.IsValidOuterWall(true) || positionData.IsHeight(true);
            default:
                return true;
        }

    }
    /// <summary>
    /// Each required terrain cell must exist and its flat tile must equal the requirement's flat
    /// tile; a missing requirement also rejects.
    /// </summary>
    private void TerrainRequirementsCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, bool flipped, int gridRotation)
    {
        List<PositionInfo> positions = reqs.GetAllRequiredTerrainPositionInfos();
        List<Vector3Int> toBeRemoved = new List<Vector3Int>();
        for (int i = 0; i < possiblePositions.Count; i++)
        {
            Vector3Int position = possiblePositions[i];
            for (int j = 0; j < positions.Count; j++)
            {
                Vector3Int currentPosition = PrefabToTilemapPosition(reqs, flipped ? positions[j].FlippedPosition : positions[j].Position, position, flipped, gridRotation);
                if (!Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData posData))
                {
                    toBeRemoved.Add(position);
                    break;
                }
                TileBase tile = posData.GetTerrain().FlatTerrain;
                TilemapTerrain requiredTerrain = positions[j].TerrainRequirement;
                if (requiredTerrain == null)
                {
                    toBeRemoved.Add(position);
                    break;
                }
                else if (tile != requiredTerrain.FlatTerrain)
                {
                    toBeRemoved.Add(position);
                    break;
                }
            }
        }
        possiblePositions.RemoveAll(x => toBeRemoved.Contains(x));
    }

    /// <summary>
    /// Rejects an anchor when a target cell is off the map, or already carries a different adjusted
    /// terrain that cannot be overwritten, unless that terrain is the subbiome path and path
    /// placement is allowed.
    /// </summary>
    private void TerrainAdjustmentsCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, bool flipped, int gridRotation, bool allowPlacementOnPath)
    {
        Dictionary<Vector3Int, TilemapTerrain> adjustedTerrain = reqs.GetAllTerrainAdjustments(flipped);
        List<Vector3Int> positions = new List<Vector3Int>(adjustedTerrain.Keys);
        if (adjustedTerrain.Count == 0)
        {
            return;
        }
        List<Vector3Int> toBeRemoved = new List<Vector3Int>();
        for (int i = 0; i < possiblePositions.Count; i++)
        {
            Vector3Int position = possiblePositions[i];
            for (int j = 0; j < positions.Count; j++)
            {
                Vector3Int currentPosition = PrefabToTilemapPosition(reqs, positions[j], position, flipped, gridRotation);
                if (!Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData posData) ||
                    posData.AdjustedTerrain != null && posData.AdjustedTerrain != adjustedTerrain[positions[j]]
                    && (posData.AdjustedTerrain != posData.Area.Subbiome.Path || !allowPlacementOnPath) && !posData.CanTerrainBeOverwritten)
                {
                    toBeRemoved.Add(position);
                    break;
                }
            }
        }
        possiblePositions.RemoveAll(x => toBeRemoved.Contains(x));
    }

    /// <summary>
    /// Checks two cell sets against the map's block flags; cells off the map do not reject here.
    /// </summary>
    private void BlockCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, bool flipped, int gridRotation, bool allowPlacementOnPath)
    {
        var blocked = reqs.GetBlockCheckPositions(flipped, true, false);
        var blockedHeight = reqs.GetBlockCheckPositions(flipped, false, true);
        List<Vector3Int> toBeRemoved = new List<Vector3Int>();
        for (int i = 0; i < possiblePositions.Count; i++)
        {
            Vector3Int position = possiblePositions[i];
            for (int j = 0; j < blocked.Count; j++)
            {
                Vector3Int currentPosition = PrefabToTilemapPosition(reqs, blocked[j], position, flipped, gridRotation);
                if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData posData) && posData.IsBlockedForPrefab(false, true, allowPlacementOnPath))
                {
                    toBeRemoved.Add(position);
                    break;
                }
            }
            for (int j = 0; j < blockedHeight.Count; j++)
            {
                Vector3Int currentPosition = PrefabToTilemapPosition(reqs, blockedHeight[j], position, flipped, gridRotation);
                if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData posData) && posData.IsBlockedForPrefab(true, false, allowPlacementOnPath))
                {
                    toBeRemoved.Add(position);
                    break;
                }
            }
        }
        possiblePositions.RemoveAll(x => toBeRemoved.Contains(x));
    }

    /// <summary>
    /// Used only when path placement is off: any footprint cell on a path or blocked by default
    /// rejects the anchor.
    /// </summary>
    private void PathAndDefaultBlockCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, bool flipped, int gridRotation)
    {
        List<Vector3Int> toBeRemoved = new List<Vector3Int>();
        for (int i = 0; i < possiblePositions.Count; i++)
        {
            Vector3Int position = possiblePositions[i];
            var positionsToBlock = reqs.GetAllPositionsToBlock(flipped);
            for (int j = 0; j < positionsToBlock.Count; j++)
            {
                Vector3Int currentPosition = PrefabToTilemapPosition(reqs, positionsToBlock[j], position, flipped, gridRotation);
                if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData posData))
                {
                    if (posData.IsPath || posData.IsDefaultBlocked)
                    {
                        toBeRemoved.Add(position);
                        break;
                    }
                }
            }
        }
        possiblePositions.RemoveAll(x => toBeRemoved.Contains(x));
    }

    /// <summary>
    /// Allows at most one decal per tile by rejecting anchors that touch a cell already marked.
    /// </summary>
    private void DecalCheck(PlacementRequirement reqs, ref List<Vector3Int> possiblePositions, bool flipped, int gridRotation)
    {
        if (!reqs.PlaceAsDecal)
        {
            return;
        }
        List<Vector3Int> toBeRemoved = new List<Vector3Int>();
        for (int i = 0; i < possiblePositions.Count; i++)
        {
            Vector3Int position = possiblePositions[i];
            var decalPositions = new List<Vector3Int>(reqs.GetAllDecalPositions(flipped));
            for (int j = 0; j < decalPositions.Count; j++)
            {
                Vector3Int currentPosition = PrefabToTilemapPosition(reqs, decalPositions[j], position, flipped, gridRotation);
                if (Map.TryGetPositionDataViaDataPosition(currentPosition, out PositionData posData) && posData.HasDecalBeenPlaced)
                {
                    toBeRemoved.Add(position);
                    break;
                }
            }
        }
        possiblePositions.RemoveAll(x => toBeRemoved.Contains(x));
    }

    /// <summary>
    /// One sound sphere per chunk at its first edge position, so every chunk must have at least one
    /// edge position; all spheres go to SoundSphereManager together.
    /// </summary>
    private void PlaceSoundSpheres()
    {
        List<SoundSphere> sounds = new List<SoundSphere>();
        foreach (TilemapChunk clump in Map.AllChunks)
        {
            Vector3 position = Map.DataPositionToWorldPosition(clump.EdgePositions[0]);
            GameObject soundGameObject = Instantiate(SoundSphere, position, SoundSphereParentGO.transform.rotation, SoundSphereParentGO.transform);
            SoundSphere soundSphere = soundGameObject.GetComponent<SoundSphere>();
            sounds.Add(soundSphere);
            soundSphere.AssignChunk(clump);
        }
        SoundSphereManager.Instance.AssignSoundSpheres(sounds);
    }

    /// <summary>
    /// Adds one to each generated small event's ID; two events with the same ID add two.
    /// </summary>
    public void IncreaseSmallEventCounter()
    {
        if (smallEventCounter == null)
        {
            smallEventCounter = new Dictionary<int, int>();
        }
        for (int i = 0; i < GeneratedSmallEvents.Count; i++)
        {
            SmallEventDialogueEventManager smallEvent = GeneratedSmallEvents[i].GetComponent<SmallEventDialogueEventManager>();
            if (smallEvent != null)
            {
                if (smallEventCounter.ContainsKey(smallEvent.SmallEventID))
                {
                    smallEventCounter[smallEvent.SmallEventID] += 1;
                }
                else
                {
                    smallEventCounter.Add(smallEvent.SmallEventID, 1);
                }
            }
        }
    }

    public void ResetSmallEventCounter()
    {
        smallEventCounter = new Dictionary<int, int>();
    }

    /// <summary>
    /// Stores the caller's dictionary itself, so later counts change that same object.
    /// </summary>
    public void AssignSmallEventCounter(Dictionary<int, int> smallEventCounter)
    {
        this.smallEventCounter = smallEventCounter;
    }

    public void AddFenceReplacement(FenceReplacementProp fenceReplacement)
    {
        fenceReplacementProps.Add(fenceReplacement);
    }

    /// <summary>
    /// Converts fence replacement props into fence tiles: each prop's tile is grouped by fence tile
    /// into ground or height dictionaries, tagged as PropFence and Inaccessible, and the props are
    /// destroyed afterwards.
    /// </summary>
    private void ReplaceFence()
    {
        Dictionary<TileBase, List<Vector3Int>> fencetileDictionary = new Dictionary<TileBase, List<Vector3Int>>();
        Dictionary<TileBase, List<Vector3Int>> highFencetileDictionary = new Dictionary<TileBase, List<Vector3Int>>();

        for (int i = 0; i < fenceReplacementProps.Count; i++)
        {
            Vector3 worldPosition = fenceReplacementProps[i].transform.position;
            // A positive z means the prop stands on raised terrain; its position is moved down two
            // tiles before conversion.
            bool isInHeightArea = worldPosition.z > 0;
            if (isInHeightArea)
            {
                //for some reason the z position of 3D assets isnt accurate so we cant use 2 Vector3Int.down
                worldPosition += (Vector3)(Map.scale * 2 * Vector3Int.down);
            }
            Vector3Int dataposition = LevelGenerator.Instance.Map.WorldPositionToDataPosition(worldPosition);

            if (isInHeightArea)
            {
                AddPositionToFenceTileDictionary(ref highFencetileDictionary, dataposition, fenceReplacementProps[i].GetFenceReplacementTile());
            }
            else
            {
                AddPositionToFenceTileDictionary(ref fencetileDictionary, dataposition, fenceReplacementProps[i].GetFenceReplacementTile());
            }

            LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(dataposition).AddType(PositionData.TileType.PropFence);
            LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(dataposition).AddType(PositionData.TileType.Inaccessible);
            // Called for each prop with both dictionaries as they stand after that prop is added.
            GetComponent<PositionDataTiler>().GeneratePropFences(fencetileDictionary, highFencetileDictionary);
        }

        for (int i = fenceReplacementProps.Count - 1; i >= 0; i--)
        {
            Destroy(fenceReplacementProps[i].gameObject);
        }
    }

    private void AddPositionToFenceTileDictionary(ref Dictionary<TileBase, List<Vector3Int>> fencetileDictionary, Vector3Int position, TileBase fenceTile)
    {
        // A prop without its own tile falls back to the biome's fence tile.
        if (fenceTile == null)
        {
            fenceTile = LevelGenerator.Instance.Map.LevelBiome.FenceTile;
        }
        if (fencetileDictionary.ContainsKey(fenceTile))
        {
            fencetileDictionary[fenceTile].Add(position);
        }
        else
        {
            fencetileDictionary.Add(fenceTile, new List<Vector3Int>() { position });
        }
    }
    /// <summary>
    /// Widens the trigger of every breakable not yet used up.
    /// </summary>
    public void ChangeLootRange(float increase)
    {
        for (int i = 0; i < GeneratedBreakableObjects.Count; i++)
        {
            BreakableInteraction breakable = GeneratedBreakableObjects[i];
            if (!breakable.WasUsedUp)
            {
                Collider2D collider = breakable.GetComponent<Collider2D>();
                AdjustColliderRange(collider, increase);
            }
        }
    }

    /**
     * returns percentage of collected breakables
     * 
     * 0 - 0%
     * 1 - 100%
     */
    public float GetCollectedBreakablesPercentage()
    {
        // Only breakables that can drop an item count: 3 used up out of 4 gives 0.75. With none
        // counted, 0f / 0f yields NaN.
        float breakableTotal = 0;
        float brakeableAvaliableTotal = 0;
        for (int i = 0; i < GeneratedBreakableObjects.Count; i++)
        {
            BreakableInteraction breakable = GeneratedBreakableObjects[i];
            if (breakable.CanDropItem())
            {
                brakeableAvaliableTotal++;
                if (breakable.WasUsedUp)
                {
                    breakableTotal++;
                }
            }

        }

        return breakableTotal / brakeableAvaliableTotal;
    }

    public int GetTotalLootDropCount()
    {
        return LootDrops.Count;
    }

    public int GetCollectedLootDropCount()
    {
        int total = 0;
        for (int i = 0; i < LootDrops.Count; i++)
        {
            if (LootDrops[i].WasUsedUp)
            {
                total++;
            }
        }
        return total;
    }

    /// <summary>
    /// Only trigger colliders are changed. A box grows by increase on each axis, a circle's radius
    /// by half of it, and a polygon by moving each vertex outward.
    /// </summary>
    private void AdjustColliderRange(Collider2D collider, float increase)
    {
        if (!collider.isTrigger)
        {
            Debug.LogError("Tried to edit collider of: " + gameObject.name + " at position: " + transform.position + ". Collider isn't a trigger");
            return;
        }
        if (collider is BoxCollider2D)
        {
            var boxCollider = (BoxCollider2D)collider;
            boxCollider.size = boxCollider.size + new Vector2(increase, increase);
        }
        else if (collider is CircleCollider2D)
        {
            var circleCollider = (CircleCollider2D)collider;
            circleCollider.radius = circleCollider.radius + increase / 2; //because it scales symmetrically in all directions
        }
        else if (collider is PolygonCollider2D)
        {
            var polygonCollider = (PolygonCollider2D)collider;
            ResizePolygonCollider2D(ref polygonCollider, increase);
        }
        else
        {
            Debug.LogError("Tried to edit collider of: " + collider.gameObject.name + " at position: " + transform.position + ". No implementation on how to edit trigger");
        }
    }

    /// <summary>
    /// Moves each vertex away from the vertex average by increase: a square with corners (±1, ±1)
    /// and increase 1 moves each corner about 0.707 along x and y.
    /// </summary>
    private void ResizePolygonCollider2D(ref PolygonCollider2D collider, float increase)
    {
        var centroid = new Vector2();
        for (int i = 0; i < collider.points.Length; i++)
        {
            centroid = centroid + collider.points[i];
        }
        centroid = centroid / collider.points.Length;
        var newPoints = new Vector2[collider.points.Length];
        for (int i = 0; i < collider.points.Length; i++)
        {
            var colliderPoint = collider.points[i];

            var direction = (colliderPoint - centroid).normalized;
            newPoints[i] = colliderPoint + increase * direction;
        }
        collider.points = newPoints;
    }

    /// <summary>
    /// Turns a footprint cell into a map tile by offsetting from the anchor: reference (1, 0), cell
    /// (2, 1), anchor on map (10, 10) give (11, 11).
    /// </summary>
    private Vector3Int PrefabToTilemapPosition(PlacementRequirement requirements, Vector3Int positionToConvert, Vector3Int referencePositionOnTilemap, bool flipped, int gridRotation = 0)
    {
        return referencePositionOnTilemap - requirements.GetReferencePosition(flipped, gridRotation) + positionToConvert;
    }
}
