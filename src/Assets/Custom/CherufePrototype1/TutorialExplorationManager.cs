/*
 * Sets up a fixed tutorial exploration scene: on Start it clears loot-drop data, builds a premade
 * map and initialises the monster manager. GenerateMonsterEncounters then picks one of four
 * encounter lists by the first active monster and activates a MonsterGroup for each encounter. It
 * binds each group to the generated map, rolls chest rewards from the tier settings and tunes the
 * first two groups. Finally it hands the groups to ExplorationController. It reads
 * LevelGenerator.Instance.Map, so it has to run after the map from Start exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;

public class TutorialExplorationManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts can reach it from their own Start or later.
    /// </summary>
    public static TutorialExplorationManager Instance;
    
    public List<MonsterGroup> MonsterGroups;
    
    [SerializeField] private GameObject firstDialogueInteractable;

    [SerializeField] private TilemapTier tierSettings;

    public Monster JotunnMonster;
    public Monster NixeMonster;
    public Monster MinokawaMonster;

    /// <summary>
    /// The Cherufe list is the default; the other three are used only when the first active
    /// monster's MonID matches the matching Monster field.
    /// </summary>
    [Header("Encounters")] public List<MonsterEncounter> EncountersCherufe;
    public List<MonsterEncounter> EncountersJotunn;
    public List<MonsterEncounter> EncountersNixe;
    public List<MonsterEncounter> EncountersMinokawa;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Loot data is cleared before the map is generated and monsters are initialised, so no
        // earlier drop data carries into the tutorial map.
        ExplorationController.Instance.CleanupLootdropData();
        LevelGenerator.Instance.GeneratePremadeMap(-1);
        MonsterManager.Instance.InitializeMonsterManager(true, true);
    }

    public void GenerateMonsterEncounters()
    {
        // With no active monster there is nothing to choose a list by, so no group is activated
        // and ExplorationController.EncounterGroups is left as it was.
        if (MonsterManager.Instance.Active.Count <= 0)
        {
            return;
        }

        List<MonsterEncounter> currentEncounters = EncountersCherufe;
        if (MonsterManager.Instance.Active[0].MonID == JotunnMonster.MonID)
        {
            currentEncounters = EncountersJotunn;
        }
        else if (MonsterManager.Instance.Active[0].MonID == NixeMonster.MonID)
        {
            currentEncounters = EncountersNixe;
        }
        else if (MonsterManager.Instance.Active[0].MonID == MinokawaMonster.MonID)
        {
            currentEncounters = EncountersMinokawa;
        }

        //Set Levels to one for simple encounters
        foreach (var encounter in currentEncounters)
        {
            encounter.Level = 1;
        }

        // The list must hold at least three encounters; only the enemies of the third one get the
        // raised ambush multiplier.
        foreach (var monster in currentEncounters[2].Enemies)
        {
            monster.GetComponent<OverworldMonsterBehaviour>().AmbushMonsterTriggerMultiplier = 6.00f;
        }

        // MonsterGroups needs at least as many entries as the chosen list, since group i is paired
        // with encounter i.
        for (int i = 0; i < currentEncounters.Count; i++)
        {
            MonsterGroups[i].gameObject.SetActive(true);
            MonsterGroups[i].AssignEncounterData(currentEncounters[i], LevelGenerator.Instance.Map,
                LevelGenerator.Instance);

            foreach (var interactable in MonsterGroups[i].Interactables)
            {
                var chest = interactable.GetComponentInChildren<ChestInteractible>(true);
                if (chest != null)
                {
                    chest.SelectReward(tierSettings.RegularEncounterCommonDropChance,
                        tierSettings.RegularEncounterRareDropChance, tierSettings.RegularEncounterEpicDropChance,
                        false, false);
                }
            }
        }
        
        // Group 0 gets a low observe threshold and a 40-unit roaming limit; group 1 gets no sneak
        // gain at all, so the player's sneak meter does not rise near it.
        foreach (var monster in MonsterGroups[0].OverworldMonsters)
        {
            monster.StayObservingPlayerThreshold = 0.1f;
        }
        MonsterGroups[0].MaxRoamingDistance = 40.0f;
        
        foreach (var monster in MonsterGroups[1].OverworldMonsters)
        {
            monster.SneakIncrease = 0;
            monster.MaximumSneakMeterIncreasePerSecond = 0;
        }
        MonsterGroups[1].MaxRoamingDistance = 40.0f;
        MonsterGroups[1].MaxChaseDistanceToPlayer = 70.0f;

        ExplorationController.Instance.EncounterGroups = MonsterGroups;
    }

    public void EnableFirstDialogue()
    {
        firstDialogueInteractable.SetActive(true);
    }
}
