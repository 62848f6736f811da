/*
 * Sets up a standalone combat scene for recording. On Awake it makes itself the singleton, puts
 * the game controllers into the combat prototype mode, spawns default player and enemy monsters
 * and starts a dummy encounter whose callback applies the current CombatRecordingSetup. That setup
 * holds the background, aether, per-monster data and turn order. Setters update it and push the
 * change into CombatController and the UI, and it can be exported to or imported from a JSON file.
 * Applying it ends the current timeline, replaces the live monsters with ones rebuilt from the
 * stored data and then restores health, poise and base skills.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class CombatRecorder : MonoBehaviour
{
    /// <summary>
    /// Up to three prefabs per side; null entries are skipped when spawning.
    /// </summary>
    public GameObject[] DefaultPlayerMonsters = new GameObject[3];
    public GameObject[] DefaultEnemyMonsters = new GameObject[3];
    public static CombatRecorder Instance { get; private set; }
    List<Monster> playerMonsters = new List<Monster>();
    List<Monster> enemyMonsters = new List<Monster>();
    /// <summary>
    /// Indexed like the setup's monster data arrays, with null where a slot is empty or its ID is
    /// zero or below, so SetCombatMonsters can pair each instance with its data by index.
    /// </summary>
    Monster[] playerMonsterInstances;
    Monster[] enemyMonsterInstances;
    CombatRecordingSetup currentRecordingSetup;
    MonsterEncounter encounter;
    /// <summary>
    /// These properties read currentRecordingSetup, so they only work after Initialize has built it
    /// or ImportSettings has loaded one.
    /// </summary>
    public Aether PlayerAether => currentRecordingSetup.PlayerAether;
    public Aether EnemyAether => currentRecordingSetup.EnemyAether;
    public CombatRecordingMonsterData[] PlayerMonsterData => currentRecordingSetup.PlayerMonsters;
    public CombatRecordingMonsterData[] EnemyMonsterData => currentRecordingSetup.EnemyMonsters;
    public bool ShowChernobogTeaser { get => currentRecordingSetup.ShowChernobogTeaser; set => currentRecordingSetup.ShowChernobogTeaser = value; }

    public bool ShowVictoryMessage
    {
        get { return currentRecordingSetup.ShowVictoryMessage; }
        // Also tells CombatStateManager whether a victory may be shown, keeping it in step with
        // the stored flag.
        set
        {
            CombatStateManager.Instance.CanShowVictory = value;
            currentRecordingSetup.ShowVictoryMessage = value;
        }
    }


    public bool PlayerGoesFirst { get => currentRecordingSetup.PlayerGoesFirst; }


    void Awake()
    {
        // A second instance destroys its own GameObject and never runs Initialize.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        Initialize();
    }

    void Initialize()
    {
        GameController.Instance.GameplayType = EGameplayType.CombatPrototype;
        GameController.Instance.UseWholeMonsterList = true;
        PlayerController.Instance.gameObject.SetActive(false);
        DynamicTutorialManager.Instance.DisableTutorialManagerForThisInstance = true;
        CameraController.Instance.AdjustSettingForScene(ESceneType.Combat);
        ExplorationController.Instance.ResetAetherSprings();
        MonsterManager.Instance.InitializeMonsterManager(true, true);

        for (int i = 0; i < DefaultPlayerMonsters.Length; ++i)
        {
            if (DefaultPlayerMonsters[i] != null)
            {

                // Player monsters are registered as active monsters through MonsterManager, while
                // enemies below are plain instances.
                playerMonsters.Add(MonsterManager.Instance.AddActiveMonster(DefaultPlayerMonsters[i]));
            }
        }

        for (int i = 0; i < DefaultEnemyMonsters.Length; ++i)
        {
            if (DefaultEnemyMonsters[i] != null)
            {
                enemyMonsters.Add(Instantiate(DefaultEnemyMonsters[i]).GetComponent<Monster>());
            }
        }

        //Add the start consumables to make Chernobog testing easier
        PlayerController.Instance.AddStartConsumables();

        //Unlock all Monsters to make Chernobog testing easier
        foreach (ProgressManager.MetaData metaTier in ProgressManager.Instance.MetaUpgrades)
        {
            foreach (MetaUpgrade upgrade in metaTier.MetaUpgrades)
            {
                if (upgrade.UpgradeType == EMetaUpgradeType.UnlockMonster)
                {
                    ProgressManager.Instance.UnlockMetaUpgrade(upgrade);
                }

            }
        }

        //Add skill rerolls to make Chernobog testing easier
        InventoryManager.Instance.AddSkillReroll(5);


        //Create dummy encounter
        encounter = new MonsterEncounter();
        // The dummy encounter keeps the default enemy prefabs as they are, nulls included.
        encounter.Enemies = DefaultEnemyMonsters.ToList();
        encounter.Level = 1;

        currentRecordingSetup = new CombatRecordingSetup()
        {
            BackgroundIndex = 0,
            PlayerAether = new Aether(),
            EnemyAether = new Aether(),
            PlayerMonsters = new CombatRecordingMonsterData[3],
            EnemyMonsters = new CombatRecordingMonsterData[3],
            PlayerGoesFirst = true
        };
        // Each side is capped at three entries and position indices follow the packed list, so
        // prefabs [A, null, B] give A position 0 and B position 1.
        for (int i = 0; i < playerMonsters.Count && i < currentRecordingSetup.PlayerMonsters.Length; ++i)
        {
            currentRecordingSetup.PlayerMonsters[i] = new CombatRecordingMonsterData(playerMonsters[i]);
            currentRecordingSetup.PlayerMonsters[i].CombatPositionIndex = i;
        }
        for (int i = 0; i < enemyMonsters.Count && i < currentRecordingSetup.EnemyMonsters.Length; ++i)
        {
            currentRecordingSetup.EnemyMonsters[i] = new CombatRecordingMonsterData(enemyMonsters[i].GetComponent<Monster>());
            currentRecordingSetup.EnemyMonsters[i].CombatPositionIndex = i;
        }

        // ApplyCurrentSetup is passed as the start callback, and the victory flag is set after the
        // call so its setter reaches CombatStateManager.
        GameController.Instance.StartCombat(encounter, false, -1, ApplyCurrentSetup);
        ShowVictoryMessage = true;
        ShowChernobogTeaser = false;
    }

    public void EndCombat()
    {
        if (ShowChernobogTeaser)
        {
            // The teaser path waits 15 seconds and then loads the demo scene; otherwise the whole
            // setup in Initialize runs again after one second.
            Timer.StartTimer(gameObject, 15f, LoadChernobogTeaser); // specified delay for chernobog teaser to end
        }
        else
        {
            Timer.StartTimer(gameObject, 1f, Initialize);
        }
    }

    public void ExportSettings()
    {
        // Definition of allowed file types
        var extensions = new[] {
            new SFB.ExtensionFilter("JSON", "json")
        };

        // An empty or null path means the panel was cancelled, and nothing is written.
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Export Combat Recording Setup", Application.persistentDataPath, "MyRecordingSetup", extensions);

        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        string jsonString = currentRecordingSetup.ToJson();
        File.WriteAllText(path, jsonString);
    }

    public void ImportSettings()
    {
        // Definition of allowed file types
        var extensions = new[] {
            new SFB.ExtensionFilter("JSON", "json" )
        };

        // Multi-select is off, so only the first returned path is read.
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Import Combat Recording Setup", Application.persistentDataPath, extensions, false);

        if (paths == null || paths.Length == 0)
        {
            return;
        }
        string jsonString = File.ReadAllText(paths[0]);
        // The loaded setup replaces the current one completely and is applied right away.
        currentRecordingSetup = CombatRecordingSetup.FromJson(jsonString);
        Debug.Log(jsonString);
        ApplyCurrentSetup();
    }

    public void ApplyCurrentSetup()
    {
        // With no CombatController in the scene nothing is applied, though any stored setup
        // changes remain.
        if (CombatController.Instance == null)
        {
            return;
        }

        // The running timeline is ended before monsters are swapped so the rebuild starts from a
        // stopped combat.
        CombatController.Instance.Timeline.EndCombat();
        CombatController.Instance.UseManualPosition = true;
        SetBackground(currentRecordingSetup.BackgroundIndex);
        SetAether(currentRecordingSetup.PlayerAether, currentRecordingSetup.EnemyAether);
        SetCombatMonsters();
    }

    public void SetBackground(int index)
    {
        currentRecordingSetup.BackgroundIndex = index;
        CombatController.Instance.Backgrounds.SetBackgroundActive(currentRecordingSetup.BackgroundIndex);
    }

    public void SetAether(Aether playerAether, Aether enemyAether)
    {
        // The setup and the controllers each get their own Aether built from the argument rather
        // than the argument object itself.
        currentRecordingSetup.PlayerAether = new Aether(playerAether);
        currentRecordingSetup.EnemyAether = new Aether(enemyAether);
        CombatController.Instance.PlayerAether.Aether = new Aether(playerAether);
        CombatController.Instance.EnemyAether.Aether = new Aether(enemyAether);
        UIController.Instance.CombatUI.PlayerAetherHUD.EarthDisplay.SetAetherAmount(playerAether.Earth);
        UIController.Instance.CombatUI.PlayerAetherHUD.FireDisplay.SetAetherAmount(playerAether.Fire);
        UIController.Instance.CombatUI.PlayerAetherHUD.WaterDisplay.SetAetherAmount(playerAether.Water);
        UIController.Instance.CombatUI.PlayerAetherHUD.WindDisplay.SetAetherAmount(playerAether.Wind);
        UIController.Instance.CombatUI.PlayerAetherHUD.WildDisplay.SetAetherAmount(playerAether.Wild);
        UIController.Instance.CombatUI.EnemyAetherHUD.EarthDisplay.SetAetherAmount(enemyAether.Earth);
        UIController.Instance.CombatUI.EnemyAetherHUD.FireDisplay.SetAetherAmount(enemyAether.Fire);
        UIController.Instance.CombatUI.EnemyAetherHUD.WaterDisplay.SetAetherAmount(enemyAether.Water);
        UIController.Instance.CombatUI.EnemyAetherHUD.WindDisplay.SetAetherAmount(enemyAether.Wind);
        UIController.Instance.CombatUI.EnemyAetherHUD.WildDisplay.SetAetherAmount(enemyAether.Wild);
    }

    public void SetMonsterData(CombatRecordingMonsterData[] playerData, CombatRecordingMonsterData[] enemyData)
    {
        // The arrays are stored as given and the full setup is reapplied, which rebuilds every
        // monster on both sides.
        currentRecordingSetup.PlayerMonsters = playerData;
        currentRecordingSetup.EnemyMonsters = enemyData;
        ApplyCurrentSetup();
    }

    public void SetTurnOrder(CombatRecordingMonsterData[] playerData, CombatRecordingMonsterData[] enemyData, bool playerGoesFirst)
    {
        // The flag is stored before SetMonsterData so the reapply it triggers already uses the new
        // turn order.
        currentRecordingSetup.PlayerGoesFirst = playerGoesFirst;
        SetMonsterData(playerData, enemyData);
    }

    void LoadPlayerMonsters(CombatRecordingMonsterData[] monsters)
    {
        playerMonsterInstances = new Monster[monsters.Length];
        for (int i = 0; i < monsters.Length; ++i)
        {
            CombatRecordingMonsterData monsterData = monsters[i];
            if (monsterData != null && monsterData.ID > 0)
            {
                Monster monster = DeserializeMonsterData(monsterData, true);
                // A position of -1 falls back to the slot index, e.g. data in slot 2 with -1 goes
                // to position 2.
                monster.InitialCombatPositionIndex = monsterData.CombatPositionIndex == -1 ? i : monsterData.CombatPositionIndex;
                monster.SetCombatPosition(CombatController.Instance.Placements.GetMonsterPosition(true, monster.InitialCombatPositionIndex, false, true));

                playerMonsterInstances[i] = monster;
            }
        }
        // Old instances are destroyed only after the new ones exist, then MonsterManager's active
        // list is cleared and replaced with the non-null new instances.
        foreach (Monster monster in playerMonsters)
        {
            Destroy(monster.gameObject);
        }
        playerMonsters = new List<Monster>();
        MonsterManager.Instance.ClearActiveAndAethermancer();
        foreach (Monster monster in playerMonsterInstances)
        {
            if (monster != null)
            {
                playerMonsters.Add(monster);
            }
        }
        // MonsterManager's active list and playerMonsters are now the same list object.
        MonsterManager.Instance.Active = playerMonsters;
    }

    void LoadEnemyMonsters(CombatRecordingMonsterData[] monsters)
    {
        enemyMonsterInstances = new Monster[monsters.Length];

        for (int i = 0; i < monsters.Length; ++i)
        {
            CombatRecordingMonsterData monsterData = monsters[i];
            if (monsterData != null && monsterData.ID > 0)
            {
                Monster monster = DeserializeMonsterData(monsterData, false);
                monster.InitialCombatPositionIndex = monsterData.CombatPositionIndex == -1 ? i : monsterData.CombatPositionIndex;
                monster.SetCombatPosition(CombatController.Instance.Placements.GetMonsterPosition(false, monster.InitialCombatPositionIndex, false, true));
                enemyMonsterInstances[i] = monster;
            }
        }
        foreach (Monster monster in enemyMonsters)
        {
            Destroy(monster.gameObject);
        }
        enemyMonsters = new List<Monster>();

        foreach (Monster monster in enemyMonsterInstances)
        {
            if (monster != null)
            {
                enemyMonsters.Add(monster);
            }
        }
    }

    void SetCombatMonsters()
    {
        LoadPlayerMonsters(currentRecordingSetup.PlayerMonsters);
        LoadEnemyMonsters(currentRecordingSetup.EnemyMonsters);
        // The player side comes from MonsterManager.Active, which LoadPlayerMonsters has just set.
        CombatController.Instance.SetMonsters(MonsterManager.Instance.Active, enemyMonsters);
        CombatController.Instance.InitAllMonsters();

        // Only enemies enter the turn queue, ordered by ascending CustomTurnOrder; monsters of
        // either side that cannot act any more go to the return queue.
        var turnQueue = enemyMonsters.OrderBy(m => m.CustomTurnOrder).ToList();
        var returnQueue = playerMonsters.Concat(enemyMonsters).Where(m => !m.CustomCanStillAct).ToList();
        CombatController.Instance.InitCombatStateCombatRecorder(turnQueue, returnQueue, currentRecordingSetup.PlayerGoesFirst, 2f);

        // The instance arrays were sized from these same data arrays, so index i pairs each
        // monster with its data; the helpers skip a pair if either is null.
        for (int i = 0; i < playerMonsterInstances.Length; ++i)
        {
            ApplyMonsterHealth(playerMonsterInstances[i], PlayerMonsterData[i]);
            ApplyMonsterPoise(playerMonsterInstances[i], PlayerMonsterData[i]);
            ReinitializeBaseSkills(playerMonsterInstances[i], PlayerMonsterData[i]);
        }
        for (int i = 0; i < enemyMonsterInstances.Length; ++i)
        {
            ApplyMonsterHealth(enemyMonsterInstances[i], EnemyMonsterData[i]);
            ApplyMonsterPoise(enemyMonsterInstances[i], EnemyMonsterData[i]);
            ReinitializeBaseSkills(enemyMonsterInstances[i], EnemyMonsterData[i]);
        }

        // When the combat UI is set to DisableAll, every monster's damage numbers, HUD and health
        // or buff displays are hidden too.
        if (UIController.Instance.CurrentCombatUIState == UIController.CombatUIStates.DisableAll)
        {
            foreach (Monster playerMonster in CombatController.Instance.PlayerMonsters)
            {
                playerMonster.Numbers.HideNumbers = true;
                playerMonster.PlayerMonsterHUD.CanShow = false;
                playerMonster.PlayerMonsterFieldHealthBar.CanShow = false;
            }
            foreach (Monster enemyMonster in CombatController.Instance.Enemies)
            {
                enemyMonster.Numbers.HideNumbers = true;
                enemyMonster.EnemyMonsterHUD.CanShow = false;
                enemyMonster.EnemyMonsterHUD.EnemyMonsterHealthBar.BuffView.CanShow = false;
            }
        }
    }

    Monster DeserializeMonsterData(CombatRecordingMonsterData monsterData, bool isPlayerMoster)
    {
        // The prefab is looked up by the stored ID and activated before the data is deserialized
        // onto it.
        Monster monster = Instantiate(GameController.Instance.GetMonsterPrefab(monsterData.ID)).GetComponent<Monster>();
        monster.gameObject.SetActive(true);
        monster = monsterData.Deserialize(monster);
        monster.BelongsToPlayer = isPlayerMoster;
        monster.CustomTurnOrder = monsterData.TurnOrderIndex;
        monster.CustomCanStillAct = monsterData.CanStillAct;

        return monster;
    }

    void ApplyMonsterHealth(Monster monsterInstance, CombatRecordingMonsterData monsterData)
    {
        if (monsterInstance == null || monsterData == null)
        {
            return;
        }

        // Max health is cleared to zero and rebuilt as one never-reset additive modifier, e.g. 80
        // base plus 20 increase gives 100, then current health is set directly.
        monsterInstance.Stats.MaxHealth.Clear(0f);
        monsterInstance.Stats.MaxHealth.Add(monsterInstance, null, monsterData.MaxHealth + monsterData.MaxHealthIncrease, CombinedStat.EModifyType.Add, EVariableResetType.Never);
        monsterInstance.Stats.CurrentHealth = monsterData.CurrentHealth;
    }

    void ApplyMonsterPoise(Monster monsterInstance, CombatRecordingMonsterData monsterData)
    {
        if (monsterInstance == null || monsterData == null)
        {
            return;
        }

        foreach (StaggerDefine staggerDefine in monsterInstance.SkillManager.StaggerDefines)
        {
            // Every stagger definition gets the same maximum and current poise from the data.
            staggerDefine.SetHits(monsterData.MaxPoise, monsterData.CurrentPoise);
        }
    }

    void ReinitializeBaseSkills(Monster monsterInstance, CombatRecordingMonsterData monsterData)
    {
        if (monsterInstance == null || monsterData == null)
        {
            return;
        }

        // Base skills are reinitialized last, after health and poise have been restored.
        monsterInstance.SkillManager.InitBaseSkills();
    }

    void LoadChernobogTeaser()
    {
        // The combat UI is hidden before the demo scene starts loading asynchronously as a combat
        // scene.
        UIController.Instance.SetCombatUIVisibility(false);
        SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.DemoScene, ESceneType.Combat);
    }
}
