/*
 * Runs a standalone combat loop. A persistent singleton switches the game to CombatPrototype and
 * hides the player. After a short delay it sets up the camera, the monster manager, start items,
 * monster unlocks and mementos, then opens a start popup. The player picks from the shrine until
 * three monsters are active, then fights up to three random enemies at CurrentLevel. A win raises
 * the level, offers an equipment reward, grants a rest every FightsPerRest wins and starts the
 * next encounter, while a loss quits the application.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrototypeScript : MonoBehaviour
{
    public List<GameObject> PreSelectecEnemies;

    public GameObject HealPotion;
    public GameObject ManaPotion;

    public int FightsPerRest = 5;

    public int AmountOfDuplicateMonsters = 2;

    public static PrototypeScript Instance { get; set; }

    public bool TargetDummyAsEnemy;

    public int CurrentLevel;


    /// <summary>
    /// The first instance survives scene loads, and any later copy destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Start resets the enemy list and the level to 1, overriding any inspector values.
        PreSelectecEnemies = new List<GameObject>();
        CurrentLevel = 1;
        Timer.StartTimer(gameObject, 0.1f, StartDelayed);

        GameController.Instance.GameplayType = EGameplayType.CombatPrototype;
        DynamicTutorialManager.Instance.DisableTutorialManagerForThisInstance = true;

        PlayerController.Instance.gameObject.SetActive(false);
    }

    private void StartDelayed()
    {
        CameraController.Instance.AdjustSettingForScene(ESceneType.Combat);
        ExplorationController.Instance.ResetAetherSprings();

        MonsterManager.Instance.InitializeMonsterManager(true, true);

        InitPlayerStartSetup();

        // Unlocks every meta upgrade of type UnlockMonster so that all monsters can be picked.
        foreach (var progressData in ProgressManager.Instance.MetaUpgrades)
        {
            foreach (var upgrade in progressData.MetaUpgrades)
            {
                if (upgrade.UpgradeType == EMetaUpgradeType.UnlockMonster)
                    ProgressManager.Instance.UnlockMetaUpgrade(upgrade);
            }
        }

        foreach (GameObject monster in GameController.Instance.MonsterList)
        {
            // Unlocks shift values 0 and 1 for every monster in the list, skipping mementos
            // already owned.
            for (int i = 0; i < 2; i++)
            {
                if (!InventoryManager.Instance.OwnsMonsterMemento(monster.GetComponent<Monster>(), (EMonsterShift)i))
                    PlayerController.Instance.Inventory.UnlockMonsterMemento(monster.GetComponent<Monster>(), (EMonsterShift)i);
            }
            
        }

        InventoryManager.Instance.AddSkillReroll(5);
        InventoryManager.Instance.AddBlankMemento(1);

        PopupController.Instance.Open("Combat Prototype", "- Battle random monsters\n- Progress your own Monsters after encounters\n- What enemy level can you reach?\n\nGame Version: " + Application.version + "\n\nConfirm to start encounter.", StartMonsterSelectionAndEncounter);
    }

    private void InitPlayerStartSetup()
    {
        PlayerController.Instance.AddStartConsumables();
    }

    private void StartNewEncounter()
    {
        Timer.StartTimer(gameObject, 0.1f, StartNewEncounterMessage);
    }

    private void StartNewEncounterMessage()
    {
        PopupController.Instance.Open("Encounter!", "Enemy Level: " + CurrentLevel, StartNewEncounterConfirmed);
    }

    private void MonsterSelected()
    {
        Timer.StartTimer(gameObject, 0.05f, StartMonsterSelectionAndEncounter);
    }

    public void StartMonsterSelectionAndEncounter()
    {
        // Loops through MonsterSelected, which calls back here 0.05 s after each shrine pick,
        // until three monsters are active. With the target dummy flag set, selection is skipped.
        if (MonsterManager.Instance.Active.Count < 3 && !TargetDummyAsEnemy)
        {
            UIController.Instance.SetMonsterShrineVisibility(true, EShrineState.RunStartSelection, 0, MonsterSelected);
            return;
        }

        StartNewEncounter();
    }



    private void StartNewEncounterConfirmed()
    {
        MonsterEncounter encounter = new MonsterEncounter();
        encounter.Enemies = new List<GameObject>();
        encounter.Level = CurrentLevel;
        if (!TargetDummyAsEnemy)
        {
            // Always adds three enemies. Preselected ones fill the first slots as Shifted and the
            // rest are drawn at random as Normal, so with one preselected enemy, slots 1 and 2 are
            // random.
            for (int i = 0; i < 3; i++)
            {
                if (i >= PreSelectecEnemies.Count)
                    encounter.AddEnemy(GameController.Instance.ActiveMonsterList[GetMonsterIndex(encounter.Enemies)], EMonsterShift.Normal);
                else
                    encounter.AddEnemy(PreSelectecEnemies[i], EMonsterShift.Shifted);
            }
        }
        else
        {
            encounter.AddEnemy(GameController.Instance.Prefabs.TargetDummy, EMonsterShift.Normal);
            // The flag is cleared once used, so only one encounter faces the dummy.
            TargetDummyAsEnemy = false;
        }
        PreSelectecEnemies.Clear();

        encounter.OnCombatFinished = OnCombatFinished;

        // The first fight starts through GameController. Later fights go straight to
        // CombatController with a fixed position offset.
        if (CurrentLevel == 1)
        {
            GameController.Instance.StartCombat(encounter, false, -1);
            return;
        }

        CombatController.Instance.StartCombat(encounter, -1, -1, new Vector3(0, -15, 0));
    }

    private int GetMonsterIndex(List<GameObject> encounter)
    {
        // Redraws until CanAddThisMonster accepts the index; there is no limit on attempts.
        int index = Random.Range(0, GameController.Instance.ActiveMonsterList.Count);

        while(!CanAddThisMonster(encounter, index))
        {
            index = Random.Range(0, GameController.Instance.ActiveMonsterList.Count);
        }

        return index;
    }

    private bool CanAddThisMonster(List<GameObject> encounter, int index)
    {
        // Monsters with a MonID of 4444 or higher are rejected outright.
        Monster monster = GameController.Instance.ActiveMonsterList[index].GetComponent<Monster>();

        // No corrupted
        if (monster.MonID >= 4444)
            return false;

        int sameCount = 0;

        foreach (GameObject encounterMonster in encounter)
        {
            if (encounterMonster.GetComponent<Monster>().Name == monster.Name)
                sameCount++;
        }


        // Copies are matched by Name. With AmountOfDuplicateMonsters at 2 and two of a name
        // already in the encounter, sameCount is 2 and a third copy is refused.
        if (sameCount >= AmountOfDuplicateMonsters)
            return false;

        return true;
    }

    private void OnCombatFinished(bool victory)
    {
        if (victory)
        {
            // The level rises before the reward, so Rest sees the raised value.
            CurrentLevel++;

            EquipmentInstance item = new EquipmentInstance(GameController.Instance.ItemManager.GetRandomEquipment(Equipment.EEquipmentType.Accessory, ERarity.Common), null, 1f, true, GameplaySettings.Instance.LootDropRareAffixChance);
            // Rest runs only after the equipment selection closes.
            UIController.Instance.SetEquipmentSelectionVisibility(true, Rest, item);

        }
        else
        {
            PopupController.Instance.Open("Lost Combat", "Reached enemy level: " + CurrentLevel, ConfirmLoseCombat);
        }
    }

    private void RewardMessageConfirmed()
    {
        StartNewEncounter();
    }

    private void ConfirmLoseCombat()
    {
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }

    private void Rest()
    {

        // CurrentLevel - 1 is the number of wins. With FightsPerRest 5, winning the fifth fight
        // gives CurrentLevel 6 and (6 - 1) % 5 == 0, so a rest follows.
        if ((CurrentLevel - 1) % FightsPerRest == 0)
        {
            foreach (Monster monster in CombatController.Instance.PlayerMonsters)
            {
                // Corruption drops by 5 and is floored at 0. Health rises by a third of maximum,
                // rounded, so 100 max health heals 33.
                monster.Stats.CurrentCorruption = Mathf.Max(0, monster.Stats.CurrentCorruption - 5);
                monster.ModifyHealth(Mathf.RoundToInt(monster.MaxHealth / 3f));
            }

            PopupController.Instance.Open("Rest", $"Since this was your {CurrentLevel - 1}th encounter your monsters regain some health and heal Corruption. This happens every {FightsPerRest} combats.", RewardMessageConfirmed);
        }
        else
        {
            RewardMessageConfirmed();
        }
    }
}
