/*
 * Places and drives one overworld encounter. AssignEncounterData builds OverworldMonster instances
 * from a MonsterEncounter, positions them near the group's origin and hides the reward
 * interactables until FinishCombat reveals them. While exploring, spotting the player opens a
 * timed window through MonstersEngagePlayerWitTimer; if that window is missed, the player is
 * frozen and GotAttacked starts combat. Direct contact goes through MonstersEngagePlayer, which
 * branches either to an ambush or to StartCombat. Update ends the chase when the monsters leave
 * the group's range or height level. Roaming monsters ask GetNewDestination for targets, which
 * come from a lazily built set of reachable world positions around a shared anchor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class MonsterGroup : MonoBehaviour
{
    [Header("References - Seld")]
    public MonsterEncounter EncounterData;
    /// <summary>
    /// Reward objects are kept inactive until FinishCombat activates them.
    /// AddAdditionalEquipmentDrop can append more of them at runtime.
    /// </summary>
    public List<GameObject> Interactables;
    /// <summary>
    /// Parent transform for every monster instantiated in AssignEncounterData.
    /// </summary>
    public GameObject MonsterParent;

    [Header("References - Other")]
    public OverworldMonster OverworldMonster;
    public OverworldMonsterShambler OverworldMonsterShambler;
    public OverworldMonsterDjinn OverworldMonsterDjinn;
    public ExplorationChampionVFX ChampionVfxPrefab;

    [Header("Settings")]
    public float TimeWindowForVoidBlitzWhenSpotted = 1;
    /// <summary>
    /// Seconds between that freeze and GotAttacked starting combat.
    /// </summary>
    public float TimeTillCombatStartAfterVoidBlitzWindow = 1.5f;
    /// <summary>
    /// Truncated to int and used as the radius, in map data cells, of the roaming area built by
    /// DetermineAccessibleMovingPositions.
    /// </summary>
    public float MaxRoamingDistance = 5;
    /// <summary>
    /// Each active monster's distance from the group's own origin, not from the player, is compared
    /// against this value to decide whether the chase ends.
    /// </summary>
    public float MaxChaseDistanceToPlayer = 10;
    /// <summary>
    /// Invoked first thing in FinishCombat.
    /// </summary>
    public UnityEvent onWinCombat;

    private LevelGenerator generator;
    private GeneratedMap map;
    /// <summary>
    /// World position that GetPositionAroundDestinationAnchor searches around. It starts as the
    /// zero vector until AssignNewDestinationAnchor replaces it.
    /// </summary>
    private Vector3Int destinationAnchor;
    public List<OverworldMonster> OverworldMonsters { get; set; }
    public bool EncounterDefeated { get; set; }
    /// <summary>
    /// Set false when the spotted timer starts, and true once that timer expires without a blitz.
    /// </summary>
    public bool AetherBlitzWindowMissed { get; set; }

    public bool IsAmbush => EncounterData.EncounterType == MonsterEncounter.EEncounterType.Ambush;
    public bool IsChampion => EncounterData.EncounterType == MonsterEncounter.EEncounterType.Champion;
    public bool IsBeingVoidBlitzed { get; set; }
    /// <summary>
    /// Set in AssignEncounterData when the group's z is at least 3. It selects the collider mask,
    /// the roaming cells and the height offset.
    /// </summary>
    public bool IsPlacedOnHeight { get; private set; }

    private void Awake()
    {
        // The group registers with the prop generator as soon as the object exists. The list is
        // created here so that AssignEncounterData can add to it.
        LevelGenerator.Instance.PropGenerator.MonsterEncounters.Add(gameObject);
        OverworldMonsters = new List<OverworldMonster>();
    }

    private void OnEnable()
    {
        // Rewards are re-hidden each time the object is re-enabled before the fight is won. With
        // one or zero interactables nothing is hidden here, and AssignEncounterData's own
        // HideChest call covers them.
        if (!EncounterDefeated && Interactables.Count > 1)
            HideChest();
    }

    public bool CanBeAetherBlitzed()
    {
        // Ambush encounters and defeated groups cannot be blitzed; every other group can.
        if (EncounterData.EncounterType == MonsterEncounter.EEncounterType.Ambush)
            return false;
        if (EncounterDefeated)
            return false;

        return true;
    }

    public void StartVoidBlitz()
    {
        // Halts chasing across all groups through the exploration controller, then stops this
        // group's own monsters so they stay in place for the blitz.
        ExplorationController.Instance.StopMonsterGroupsFromChasing();

        foreach (OverworldMonster monster in OverworldMonsters)
        {
            monster.StopMovement();
        }
    }

    /// <summary>
    /// Latches the first accepted MonstersEngagePlayer call. Nothing in this class sets it back, so
    /// later contacts return early.
    /// </summary>
    private bool triggered;
    /// <summary>
    /// True while the spotted timer chain runs. It blocks a second window and lets
    /// MonstersEngagePlayer accept contact even when the game is not in the plain exploring state.
    /// </summary>
    private bool triggeredTimer;

    private void EndChase()
    {
        // Cancels any pending spotted or attack timer on this object and allows a new spotted
        // window to open.
        Timer.EndTimers(gameObject);
        triggeredTimer = false;
    }

    public void MonstersEngagePlayerWitTimer(OverworldMonster monster)
    {
        // Repeated sightings return early until EndChase resets the flag, so the window opens only
        // once per chase.
        if (triggeredTimer)
            return;

        if (!GameStateManager.Instance.IsExploring)
            return;

        AetherBlitzWindowMissed = false;
        triggeredTimer = true;

        // Timers are keyed on this gameObject, so a single EndTimers call cancels both this timer
        // and the follow-up timer.
        Timer.StartTimer(gameObject, TimeWindowForVoidBlitzWhenSpotted, FreezePlayerAndStartGettingAttackTimer);
    }

    void FreezePlayerAndStartGettingAttackTimer()
    {
        // Runs when the window expires. The blitz prompt is withdrawn, player movement stops, and
        // an InCinematic layer owned by this group is pushed. While that layer exists,
        // CheckIfPlayerStillChaseable keeps the chase alive. GotAttacked removes the layer.
        AetherBlitzWindowMissed = true;

        UIController.Instance.PlayerButtonPrompt.SetVoidBlitzAvailable(false);
        PlayerMovementController.Instance.StopMovement(true, true);

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);

        Timer.StartTimer(gameObject, TimeTillCombatStartAfterVoidBlitzWindow, GotAttacked);
    }

    public void MonstersEngagePlayer(OverworldMonster monster)
    {
        // Contact is accepted while exploring, while the spotted timer chain is running, or while
        // the player is dashing. Otherwise, and after the first accepted call, the method returns.
        if (triggered || (!GameStateManager.Instance.IsExploring && !triggeredTimer && !PlayerMovementController.Instance.IsDashing))
            return;

        triggered = true;

        // Ambush groups hand off to StartAmbush and skip the timer cleanup below.
        if (IsAmbush)
        {
            StartAmbush(monster);
            return;
        }

        // Cancels the pending timers and pops the group's state layer before combat, so
        // GotAttacked cannot also start a fight.
        Timer.EndTimers(gameObject);
        GameStateManager.Instance.RemoveStateLayer(this);

        StartCombat(false, null);
    }

    public void StartCombat(bool aetherBlitzed, OverworldMonster blitzedMonster, bool ignoreGameState = false)
    {
        // Both flags are written to the combat controller before ExplorationController.StartCombat
        // runs. ignoreGameState is passed through unchanged.
        CombatController.Instance.WasAetherBlitzed = aetherBlitzed;
        CombatController.Instance.PlayerHadHeightAdvantage = PlayerController.Instance.HasHeightAdvantage;
        ExplorationController.Instance.StartCombat(this, aetherBlitzed, blitzedMonster, false, ignoreGameState);
        PlayerMovementController.Instance.StopMovement(true, true);

        // Timers are cancelled here only for blitzed starts, because MonstersEngagePlayer cancels
        // them itself beforehand.
        if (aetherBlitzed)
            Timer.EndTimers(gameObject);
    }

    public void GotAttacked()
    {
        // Timer path into combat. It drops the cinematic layer and forces WasAetherBlitzed to
        // false. Unlike StartCombat, it leaves PlayerHadHeightAdvantage untouched.
        GameStateManager.Instance.RemoveStateLayer(this);
        CombatController.Instance.WasAetherBlitzed = false;
        ExplorationController.Instance.StartCombat(this, false, null, false);

        PlayerMovementController.Instance.StopMovement(true, true);
    }

    public void PlayerSpotted()
    {
        foreach (OverworldMonster monster in OverworldMonsters)
        {
            // Null or inactive monsters are skipped, such as the ambush extras disabled in
            // AssignEncounterData.
            if (monster != null && monster.gameObject.activeSelf)
            {
                monster.PlayerSpotted();
            }
        }
    }

    private void Update()
    {
        // The range check runs only in frames where at least one active monster is in the Chasing
        // state.
        if (AreMonstersChasingPlayer())
            CheckIfPlayerStillChaseable();
    }

    public bool AreMonstersChasingPlayer()
    {
        foreach (OverworldMonster monster in OverworldMonsters)
        {
            if (monster == null)
                continue;
            if (!monster.gameObject.activeSelf)
                continue;
            if (monster.State.IsState(OverworldMonster.EOverworldMonsterState.Chasing))
            {
                return true;
            }
        }

        return false;
    }

    private void CheckIfPlayerStillChaseable()
    {
        // maxDistance ends as the farthest active monster's distance from the group origin. With
        // no active monsters it stays at float.MinValue and onSameHeight stays true, so the chase
        // is not stopped.
        float maxDistance = float.MinValue;
        float minDistance = float.MaxValue;
        bool onSameHeight = true;

        foreach (OverworldMonster monster in OverworldMonsters)
        {
            if (monster == null)
                continue;
            if (!monster.gameObject.activeSelf)
                continue;

            minDistance = Mathf.Min(minDistance, Vector3.Distance(monster.transform.position, monster.ChasePullSources[0].transform.position));
            maxDistance = Mathf.Max(maxDistance, Vector3.Distance(monster.transform.position, transform.position));
            onSameHeight &= monster.IsOnHeight == PlayerMovementController.Instance.IsOnHeight;
        }

        // While the group owns a state layer (the frozen countdown after a missed window), the
        // chase is kept regardless of distance. Otherwise one height mismatch, or any monster past
        // the limit, ends it. For example, with a limit of 10, monsters at distances 4 and 12 from
        // the origin stop the chase.
        if (!GameStateManager.Instance.HasStateLayer(this))
        {
            if (!onSameHeight || maxDistance > MaxChaseDistanceToPlayer)
            {
                StopMonsterGroupChase();
            }
            return;
        }
    }

    public void StopMonsterGroupChase()
    {
        foreach (OverworldMonster monster in OverworldMonsters)
        {
            if (monster != null)
            {
                // Inactive monsters keep their current state. All timers are then cleared through
                // EndChase.
                if (!monster.gameObject.activeSelf)
                    continue;
                monster.StopChasing();
            }
        }

        EndChase();
    }

    private void StartAmbush(OverworldMonster ambushMonster)
    {
        // Only monsters flagged IsAmbushMonster play their ambush start. The player controller
        // then takes over with the monster that triggered the ambush.
        foreach (OverworldMonster monster in OverworldMonsters)
        {
            if (!monster.IsAmbushMonster)
                continue;

            monster.StartAmbush();
        }

        PlayerController.Instance.StartGettingAmbushed(this, ambushMonster);
    }

    public void AssignEncounterData(MonsterEncounter encounter, GeneratedMap map, LevelGenerator generator)
    {
        // The map, encounter and height flag must be set before AssignNewDestinationAnchor, which
        // builds the roaming positions from them on first use.
        this.generator = generator;

        EncounterData = encounter;
        this.map = map;

        IsPlacedOnHeight = transform.position.z >= 3;
        // Collider mask index passed to generator.GetColliders: 1 when the group is on height, 0
        // otherwise.
        int mask = IsPlacedOnHeight ? 1 : 0;
        AssignNewDestinationAnchor();

        HideChest();

        GameObject player = GameObject.FindGameObjectWithTag("Player");

        // Reassigning replaces the previous monsters: they are destroyed and the list is cleared
        // rather than reused.
        if (OverworldMonsters != null)
        {
            foreach (OverworldMonster oldMonster in OverworldMonsters)
            {
                Destroy(oldMonster.gameObject);
            }
            OverworldMonsters.Clear();
        }

        bool ambushMonsterFound = false;
        for (int i = 0; i < encounter.Enemies.Count; i++)
        {
            // Null slots are skipped, so OverworldMonsters can end up shorter than
            // encounter.Enemies.
            if (encounter.Enemies[i] == null)
                continue;

            // Shambler and Djinn behaviours use dedicated prefabs, while Ambush and Summoner use
            // the generic OverworldMonster prefab. Any other behaviour is logged and skipped
            // before anything is added to the list.
            if (encounter.Enemies[i].GetComponent<OverworldMonsterBehaviour>().OverWorldBehaviour == EOverWorldBehaviour.Shambler)
                OverworldMonsters.Add(Instantiate(OverworldMonsterShambler.gameObject, MonsterParent.transform).GetComponent<OverworldMonsterShambler>());
            else if (encounter.Enemies[i].GetComponent<OverworldMonsterBehaviour>().OverWorldBehaviour == EOverWorldBehaviour.Djinn)
                OverworldMonsters.Add(Instantiate(OverworldMonsterDjinn.gameObject, MonsterParent.transform).GetComponent<OverworldMonsterDjinn>());
            else
            {
                switch (encounter.Enemies[i].GetComponent<OverworldMonsterBehaviour>().OverWorldBehaviour)
                {
                    case EOverWorldBehaviour.Ambush:
                    case EOverWorldBehaviour.Summoner:
                        OverworldMonsters.Add(Instantiate(OverworldMonster.gameObject, MonsterParent.transform).GetComponent<OverworldMonster>());
                        break;
                    default:
                        Debug.LogError("No OverWorldMonster set for this OverWorld Behaviour");
                        continue;
                }
            }

            // The instance just added is always the last entry in the list.
            OverworldMonster currentMonster = OverworldMonsters[OverworldMonsters.Count - 1];
            // Each monster gets its own copy of the collider list for the group's height level,
            // the enemy's shift for this slot, and a reference back to this group.
            currentMonster.AssignMonster(encounter.Enemies[i], encounter.GetMonsterShift(i), new List<Collider2D>(generator.GetColliders(mask)), IsPlacedOnHeight, encounter,this);
            // The player becomes the first pull source, which CheckIfPlayerStillChaseable reads as
            // ChasePullSources[0].
            currentMonster.ChasePullSources.Add(player);
            if (encounter.EncounterType == MonsterEncounter.EEncounterType.Ambush)
            {
                // In ambush encounters, non-ambush monsters are deactivated. When a monster allows
                // only one ambusher per encounter, every ambusher after the first is deactivated
                // too. Deactivated monsters remain in OverworldMonsters. For example, with enemies
                // [ambusher, ambusher, regular] and that flag set, only the first stays active.
                if ((!currentMonster.Monster.GetComponent<OverworldMonsterBehaviour>().IsAmbushMonster) || ((currentMonster.Monster.GetComponent<OverworldMonsterBehaviour>().OnlyGenerateOneAmbushMonsterPerEncounter == true) && ambushMonsterFound == true))
                {
                    currentMonster.gameObject.SetActive(false);
                    continue;
                }
            }

            if (encounter.EncounterType == MonsterEncounter.EEncounterType.Champion)
            {
                // Champion encounters attach the VFX to each spawned monster's sprite. This branch
                // never sets ambushMonsterFound.
                var champefect = Instantiate(ChampionVfxPrefab, currentMonster.SpriteGO.transform);
                champefect.SetMonster(currentMonster);
            }
            else if (currentMonster.Monster.GetComponent<OverworldMonsterBehaviour>().IsAmbushMonster)
            {
                if (!ambushMonsterFound)
                    ambushMonsterFound = true;
            }
        }

        // In tutorial scenes, monsters keep the positions their prefabs give them.
        if (SceneLoader.Instance.CurrentSceneType != ESceneType.Tutorial)
            PlaceMonsters();

        var icon = GetComponentInChildren<MinimapDecorIcon>(true);
        // Ambush groups show an empty minimap icon; all other groups show a normal one.
        if (encounter.EncounterType == MonsterEncounter.EEncounterType.Ambush)
        {
            icon.AddEmptyMinimapIcon();
        }
        else
        {
            icon.AddMinimapIcon();
        }
    }

    public Vector3Int GetNewDestination(GameObject monster)
    {
        // When a monster asks again, a new round starts: a new anchor is chosen, and both the
        // claimed set and the occupied cells are cleared. Until then each caller gets a different
        // free cell around the same anchor, so the monsters move as a cluster.
        if (monstersMovingToNewDestination.Contains(monster))
        {
            AssignNewDestinationAnchor();

            monstersMovingToNewDestination = new List<GameObject>();
            occupiedPositions = new List<Vector3Int>();
        }

        monstersMovingToNewDestination.Add(monster);

        // The search starts with rings 1 and 2 around the anchor.
        return GetPositionAroundDestinationAnchor(2);
    }

    public void FinishCombat(bool skipChestAnimation = false)
    {
        // Order of steps: flag and event, removal of spawned floor objects, reward reveal, exit
        // unlock, monster hiding, trigger marking, then the boon counter.
        EncounterDefeated = true;
        onWinCombat.Invoke();

        // Walks from Count down to 1, destroying the entry at index i - 1 each time.
        for (int i = gameObjectsBeneathPlayerToRemoveAfterCombat.Count; i > 0; i--)
        {
            Destroy(gameObjectsBeneathPlayerToRemoveAfterCombat[i - 1]);
        }

        foreach (GameObject chest in Interactables)
        {
            chest.SetActive(true);
            var chestInteract = chest.GetComponentInChildren<Interactable>();
            // skipChestAnimation is forwarded only to ChestInteractible; an aether spring simply
            // becomes usable.
            if (chestInteract is ChestInteractible chestI)
                chestI.UnlockEquipment(skipChestAnimation);
            else if (chestInteract is AetherSpringInteractable aether)
                aether.SetInteractable(true);
        }

        var data = LevelGenerator.Instance.Map.WorldPositionToDataPosition(transform.position, true);
        // Exit interactables are enabled only when the map area under the group has content "X".
        if (LevelGenerator.Instance.Map.GetArea(data).content == "X")
        {
            for (int i = 0; i < LevelGenerator.Instance.PropGenerator.ExitInteractables.Count; i++)
            {
                var interactable = LevelGenerator.Instance.PropGenerator.ExitInteractables[i];
                if (interactable == null)
                    continue;
                interactable.GetComponent<ExitInteractable>().SetInteractable(true);
            }
        }

        foreach (OverworldMonster monster in OverworldMonsters)
        {
            monster.gameObject.SetActive(false);
        }

        // Triggers are marked used up, inactive ones included, so a saved game reloads this group
        // as defeated through MonsterGroupTrigger.LoadInteraction.
        foreach (MonsterGroupTrigger trigger in gameObject.GetComponentsInChildren<MonsterGroupTrigger>(true))
        {
            trigger.WasUsedUp = true;
        }

        ExplorationController.Instance.IncreaseBoonCombatCount();
    }

    private void DetermineAccessibleMovingPositions()
    {
        // Scans a square of data cells from -distH to distH on both axes and keeps the cells
        // within distH in Euclidean distance. For example, distH 5 checks 121 cells.
        int distH = (int)MaxRoamingDistance;
        PossibleMovingPositions = new List<Vector3Int>();

        Vector3Int dataPosition = LevelGenerator.Instance.ScalePointToData(transform.position);

        // When any enemy is a Shambler, cells blocked for prefabs are excluded as well.
        bool containsHeightIgnoringEnemies = EncounterData.Enemies.Any(x => x != null && x.GetComponent<OverworldMonsterBehaviour>().OverWorldBehaviour == EOverWorldBehaviour.Shambler);
        for (int x = -distH; x <= distH; x++)
        {
            for (int y = distH; y >= -distH; y--)
            {
                Vector3Int pos = dataPosition + new Vector3Int(x, y, 0);
                PositionData posData = map.GetPositionDataViaDataPosition(pos);

                if (Vector3.Distance(pos, dataPosition) <= distH && map.IsDataPositionOnMap(pos)&& posData.IsAccessible(false) && !posData.IsBorder)
                {
                    // Keeps only cells on the group's own level: ground groups skip height cells,
                    // and groups on height skip ground cells.
                    if (!IsPlacedOnHeight && posData.IsHeight(false) || IsPlacedOnHeight && !posData.IsHeight(false))
                    {
                        continue;
                    }

                    if (containsHeightIgnoringEnemies && posData.IsBlockedForPrefab())
                    {
                        continue;
                    }

                    Vector3 worldPos = LevelGenerator.Instance.ScalePointToWorld(pos);

                    // A ground cell whose right neighbour is a height cell gets an offset of 16 up
                    // and 8 right instead of the usual 16 on both axes. Cells for groups on height
                    // are also raised by two map scales.
                    if (!IsPlacedOnHeight && map.TryGetPositionDataViaDataPosition(pos + Vector3Int.right, out PositionData rightData) && rightData.IsHeight(false))
                        PossibleMovingPositions.Add(new Vector3Int((int)worldPos.x, (int)worldPos.y, 0) + 16 * Vector3Int.up + 8 * Vector3Int.right);
                    else
                    {
                        Vector3Int heightOffset = IsPlacedOnHeight ? 2 * map.scale * Vector3Int.up : Vector3Int.zero;
                        PossibleMovingPositions.Add(new Vector3Int((int)worldPos.x, (int)worldPos.y, 0) + 16 * Vector3Int.one + heightOffset);
                    }
                }
            }
        }

        // Falls back to a single entry so that the random picks in AssignNewDestinationAnchor
        // always have something to index.
        if (PossibleMovingPositions.Count == 0)
        {
            Debug.LogError("Issue determining moving positions for monster group");
            PossibleMovingPositions.Add(dataPosition + 16 * Vector3Int.one);
        }
    }

    /// <summary>
    /// Searches outward in square rings from destinationAnchor, using eight directions per ring
    /// scaled by the map scale. It keeps cells that are in PossibleMovingPositions and not in
    /// occupiedPositions, picks one at random and marks it occupied.
    /// </summary>
    private Vector3Int GetPositionAroundDestinationAnchor(int distance, int startingDistance = 1)
    {
        List<Vector3Int> directions = new List<Vector3Int>();
        List<Vector3Int> directionsOrdened = new List<Vector3Int>()
        {
            Vector3Int.up,
            Vector3Int.up + Vector3Int.right,
            Vector3Int.right,
            Vector3Int.right + Vector3Int.down,
            Vector3Int.down,
            Vector3Int.down + Vector3Int.left,
            Vector3Int.left,
            Vector3Int.left + Vector3Int.up
        };

        for (int i = 0; i < directionsOrdened.Count; i++)
        {
            directionsOrdened[i] *= LevelGenerator.Instance.Map.scale;
        }

        for (int i = startingDistance; i <= distance; i++)
        {
            for (int j = 0; j < directionsOrdened.Count; j++)
            {
                Vector3Int checkPosition = destinationAnchor + i * directionsOrdened[j];
                if (PossibleMovingPositions.Contains(checkPosition))
                {
                    directions.Add(checkPosition);
                }
            }
        }

        foreach (Vector3Int occupiedPosition in occupiedPositions)
        {
            directions.Remove(occupiedPosition);
        }

        // When nothing is free, the search widens by one ring and rechecks the previous ring too:
        // (2,1), then (3,2), (4,3) and so on up to distance 10. An empty result at distance 10
        // returns the group's own position truncated to int, and that position is not marked
        // occupied.
        if (directions.Count == 0)
        {
            if (distance >= 10)
            {
                return new Vector3Int((int)transform.position.x, (int)transform.position.y, 0);
            }
            distance++;
            return GetPositionAroundDestinationAnchor(distance, distance - 1);
        }

        Vector3Int result = directions[Random.Range(0, directions.Count)];
        occupiedPositions.Add(result);
        return result;
    }

    private void AssignNewDestinationAnchor()
    {
        // The roaming positions are built lazily, on first use.
        if (PossibleMovingPositions.Count == 0)
            DetermineAccessibleMovingPositions();

        // Prefers positions at least 2 units from the current anchor. If none qualify, any
        // position can be picked.
        var positionsWithDistance = GetPositionsWithDistance(destinationAnchor, PossibleMovingPositions, 2);

        if (positionsWithDistance.Count > 0)
        {
            // Random.value is scaled to Count - 1 and rounded, giving indexes 0 to Count - 1. The
            // two end indexes are half as likely as the others.
            destinationAnchor = positionsWithDistance[Mathf.RoundToInt(Random.value * (positionsWithDistance.Count - 1))];
        }
        else
        {
            destinationAnchor = PossibleMovingPositions[Mathf.RoundToInt(Random.value * (PossibleMovingPositions.Count - 1))];
        }
    }

    /// <summary>
    /// Returns, in their original order, the positions whose distance from startPosition is at
    /// least minDistance.
    /// </summary>
    private List<Vector3Int> GetPositionsWithDistance(Vector3Int startPosition, List<Vector3Int> allPositions, float minDistance)
    {
        List<Vector3Int> properPositions = new List<Vector3Int>();

        for (int i = 0; i < allPositions.Count; i++)
        {
            if (Vector3.Distance(startPosition, allPositions[i]) >= minDistance)
            {
                properPositions.Add(allPositions[i]);
            }
        }

        return properPositions;
    }

    private void PlaceMonsters()
    {
        // The group's position, truncated to whole world units, is the chest position the monsters
        // are placed around.
        Vector3Int chestPosition = new Vector3Int((int)transform.position.x, (int)transform.position.y, 0);

        // Ambush groups search a wider radius: 5 instead of 3.
        int radius = EncounterData.EncounterType == MonsterEncounter.EEncounterType.Ambush ? 5 : 3;
        List<Vector3Int> possiblePositions = LevelGenerator.Instance.Map.GetEmptyWorldPositionsInDistance(chestPosition, radius, IsPlacedOnHeight);

        // Premade maps keep the authored monster positions.
        if (map.IsPremadeMap)
            return;

        // At least one free position is required per enemy slot, null slots included.
        // OverworldMonsters never outnumbers Enemies, so SelectRegularMonsterPositions, which
        // removes one position per monster, never draws from an empty list.
        if (possiblePositions.Count < EncounterData.Enemies.Count)
        {
            Debug.LogError("Couldn't find position to spawn monster");
            return;
        }

        if (EncounterData.EncounterType == MonsterEncounter.EEncounterType.Ambush)
            SelectAmbushMonsterPositions(possiblePositions, chestPosition);
        else
            SelectRegularMonsterPositions(possiblePositions);
    }

    private void SelectAmbushMonsterPositions(List<Vector3Int> possiblePositions, Vector3Int chestPosition)
    {
        List<Vector3Int> neighbors = new List<Vector3Int>()
        {
            Vector3Int.up,
            Vector3Int.left,
            Vector3Int.down,
            Vector3Int.right,
            Vector3Int.up + Vector3Int.left,
            Vector3Int.up + Vector3Int.right,
            Vector3Int.down + Vector3Int.left,
            Vector3Int.down + Vector3Int.right,
        };

        // Finds the path cell or path anchor in the chest's area that lies closest to the chest.
        // Monsters are then placed as near to that cell as possible.
        TilemapArea area = map.GetPositionDataViaWorldPosition(chestPosition, false).Area;

        float minDistanceToChest = float.MaxValue;
        Vector3Int positionRightNextToChest = new Vector3Int();
        foreach (Vector3Int pos in area.AllAreaPositions)
        {
            if (map.TryGetPositionDataViaDataPosition(pos, out PositionData data))
            {
                if (data.IsPath || area.PathAnchorPoints.Contains(pos))
                {
                    float distance = Vector3Int.Distance(chestPosition, pos);
                    if (distance < minDistanceToChest)
                    {
                        minDistanceToChest = distance;
                        positionRightNextToChest = pos;
                    }
                }
            }
        }

        Dictionary<Vector3Int, float> positionDistances = new Dictionary<Vector3Int, float>();
        Vector3Int possiblePositionClosestToChest = new Vector3Int();
        float smallestDistancePossibleMonster = Mathf.Infinity;
        // Measures each candidate's distance to that path cell; the closest candidate becomes the
        // first monster's spot.
        for (int i = 0; i < possiblePositions.Count; i++)
        {
            Vector3Int possPos = possiblePositions[i];

            float distance = Vector3Int.Distance(possPos, positionRightNextToChest);
            positionDistances.Add(possPos, distance);

            if (distance < smallestDistancePossibleMonster)
            {
                smallestDistancePossibleMonster = distance;
                possiblePositionClosestToChest = possPos;
            }
        }

        for (int i = 0; i < OverworldMonsters.Count; i++)
        {
            OverworldMonster om = OverworldMonsters[i];
            GameObject monster = om.gameObject;

            // Monsters whose behaviour asks for it lose collision.
            if (OverworldMonsters[i].OverworldBehaviour.ShouldDisableCollider)
                OverworldMonsters[i].MonsterCollider.enabled = false;

            Vector3Int placement = new Vector3Int();

            if (i == 0)
            {
                placement = possiblePositionClosestToChest;
            }
            else
            {
                // Later monsters take the nearest remaining candidate. Earlier picks and the cells
                // one unit away from them have been removed, so each monster gets a different
                // spot.
                float pos = float.MaxValue;
                bool foundPosition = false;
                for (int j = 0; j < possiblePositions.Count; j++)
                {
                    Vector3Int possPos = possiblePositions[j];
                    if (Vector3.Distance(possPos, positionRightNextToChest) < pos)
                    {
                        pos = (Vector3Int.Distance(possPos, positionRightNextToChest));
                        placement = possPos;
                        foundPosition = true;
                    }
                }
                if (!foundPosition)
                    placement = possiblePositions[0];
            }

            possiblePositions.Remove(placement);
            neighbors.ForEach(x => possiblePositions.Remove(placement + x));

            // Only the first monster's cell is blocked in the map data.
            if (i == 0 && LevelGenerator.Instance.Map.TryGetPositionDataViaWorldPosition(placement, out PositionData data))
                data.BlockPosition(true, true);

            // Centres the monster in its cell by adding half the map scale (integer division)
            // while keeping its current z.
            monster.transform.position = new Vector3(placement.x + map.scale / 2, placement.y + map.scale / 2, monster.transform.position.z);
            possiblePositions.Remove(placement);
        }


        // Spawns each active monster's configured floor object beneath it, shifted by the
        // behaviour's offset. Objects flagged to disappear are recorded so FinishCombat can
        // destroy them. Only the ambush placement path does this.
        foreach (OverworldMonster monster in OverworldMonsters)
        {
            bool shouldCheckForSpawn = monster.isActiveAndEnabled && monster.OverworldBehaviour.ObjectToSpawnBeneathMonster != null;
            if (!shouldCheckForSpawn)
                continue;

            GameObject obj = Instantiate(monster.OverworldBehaviour.ObjectToSpawnBeneathMonster, transform);
            if (monster.OverworldBehaviour.ShouldTheObjectDisappearAfterCombat == true)
            {
                gameObjectsBeneathPlayerToRemoveAfterCombat.Add(obj);
            }
            obj.transform.position = monster.transform.position + monster.OverworldBehaviour.ObjectToSpawnBeneathMonsterOffset;
        }
    }

    private void SelectRegularMonsterPositions(List<Vector3Int> possiblePositions)
    {
        for (int i = 0; i < OverworldMonsters.Count; i++)
        {
            GameObject monster = OverworldMonsters[i].gameObject;

            // Picks a random remaining position for each monster, inactive ones included, and
            // removes it so no two monsters share a position.
            int random = Random.Range(0, possiblePositions.Count);
            Vector3Int position = possiblePositions[random];

            // Adds 16 on x and y. The position's z is 0, so the resulting z equals the monster's
            // current z.
            monster.transform.position = position + new Vector3(16, 16, monster.transform.position.z);
            possiblePositions.Remove(position);
        }
    }

    public void AddAdditionalEquipmentDrop(GameObject equipmentDrop)
    {
        // The drop is linked back to this group and hidden until FinishCombat activates it along
        // with the others.
        var interactible = equipmentDrop.GetComponentInChildren<ChestInteractible>();

        Interactables.Add(equipmentDrop);
        interactible.Group = this;
        equipmentDrop.SetActive(false);
    }

    private void HideChest()
    {
        foreach (GameObject chest in Interactables)
        {
            chest.SetActive(false);
        }
    }

    private void ShowChest()
    {
        foreach (GameObject chest in Interactables)
        {
            chest.SetActive(true);
        }
    }

    /// <summary>
    /// Monsters that have received a destination since the current anchor was chosen.
    /// </summary>
    private List<GameObject> monstersMovingToNewDestination = new List<GameObject>();
    /// <summary>
    /// Reachable world positions around the group, built once by
    /// DetermineAccessibleMovingPositions.
    /// </summary>
    private List<Vector3Int> PossibleMovingPositions = new List<Vector3Int>();
    /// <summary>
    /// Cells handed out around the current anchor. They are cleared together with
    /// monstersMovingToNewDestination.
    /// </summary>
    private List<Vector3Int> occupiedPositions = new List<Vector3Int>();
    /// <summary>
    /// Spawned floor objects that FinishCombat destroys.
    /// </summary>
    private List<GameObject> gameObjectsBeneathPlayerToRemoveAfterCombat = new List<GameObject>();
}
