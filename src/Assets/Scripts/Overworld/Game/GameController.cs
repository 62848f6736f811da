using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using UnityEngine.Events;

/// <summary>
/// An object that persists between scenes. (Does not get destroyed on new scene loads)
/// Could be revised to be part of the (Game Manager)(for Combat)/ (PlayerController)(for exploration)?)
/// </summary>
public class GameController : MonoBehaviour
{
    public static GameController Instance { get; private set; }
    public static bool DisableAudio;
    public List<GameObject> ActiveMonsterList;
    public List<GameObject> CompleteMonsterList;
    public List<GameObject> BossMonsterList;
    
    public bool UseWholeMonsterList { get; set; }

    /// <summary>
    /// ActiveMonsterList is the default. GetMonsterPrefab ignores this switch and searches the
    /// complete and boss lists.
    /// </summary>
    public List<GameObject> MonsterList
    {
        get
        {
            if (UseWholeMonsterList)
                return CompleteMonsterList;

            return ActiveMonsterList;
        }
    }

    public List<MonsterType> MonsterTypes;
    
    /// <summary>
    /// Defines, which kind of levelUps happen at a total level. Used to select the next levelUpType. If Modified at runtime, needs to be restored at the end of combat, see LevelUpSkills() in Combat Controller
    /// </summary>
    public List<SkillPicker.ELevelUpType> LevelUpDefine;

    //Helper Classes.
    public InputActions Input { get; private set; } //Initialized the new input System
    public WorldData WorldData;
    [FormerlySerializedAs("LocalisationDataGatherer")] public LocalisationData LocalisationData;
    public FontMapper FontMapper;
    public GameStateManager GameState { get; private set; } //Saves the current state of the game. (Console commands, Fishing, etc.)
    public SaveFileManager SaveFileManager { get; private set; }
    public OptionsManager OptionsManager { get; private set; }
    public TimeScaleManager TimeScaleManager { get; private set; }

    public AudioController Audio;
    public ScreenSettingsController ScreenSettings;
    public GameSettingsController GameSettingsController;
    public WwiseAudioController WwiseAudioController;

    public ItemManager ItemManager { get; private set; }
    public PlayerPrefsManager PlayerPrefsManager;
    public Prefabs Prefabs { get; private set; }
    public SceneLoader SceneLoader { get; private set; }
    public InputTracker InputTracker { get; set; }
    public GameplaySettings GameplaySettings;

    public ColorCodes ColorCodes;

    public LevelGenerator CurrentLevel { get; set; } //Could be storing a link to the generated Level later,for RunData and such. (Discuss as team)
    public LightingController ExplorationLighting { get; set; }
    public LightingController CombatLighting { get; set; }
    public PlayerMovementController PlayerCharacter { get; set; }

    //Used to track how many SkillInstances are currently created. Needed for generating Unique ID's for binding Cooldowns. Removal not needed as we reset the CombatSkills each Combat.
    //(Combat Skills are created each combat and used for figuring out what the enemy is going to do, or for tracking the cooldowns in the combat sistuation. They are ancestors of the skills on the normal Monster prefab)
    public int SkillInstanceCounter;
    public EGameplayType GameplayType { get; set; }
    public bool ForceCutscene { get; set; }

    #region Grid

    /// <summary>
    /// Defines the size in PIXEL of a Tile. Is used to scale the Player to its corresponding size. 16, 32 and also 80, 100, 110 are typical values.
    /// Tilesize is not used to scale the pixel sprites up (for visual reasons is better to do this in the engine setting PixelPerfect)
    /// </summary>
    public int TileSize = 32;

    #endregion

    private void Awake()
    {
        // A second controller arriving with a later scene destroys its whole GameObject. The first
        // one survives scene loads, and Initialize runs only once.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Initialize();
        }
    }

    private void Start()
    {
    }

    //Initializes various components that don't need/have Monobehavior. (I.E. if they don't extend monobehavior, they should either have a reference to the gamecontroller inspail or should be initialized here.)
    private void Initialize()
    {
        // Sibling components are fetched before the Initialize calls below use them. A missing
        // component leaves its property null and makes the later call throw.
        GameState = GetComponent<GameStateManager>();
        SaveFileManager = GetComponent<SaveFileManager>();
        Prefabs = GetComponent<Prefabs>();
        OptionsManager = GetComponent<OptionsManager>();
        SceneLoader = GetComponent<SceneLoader>();
        ItemManager = gameObject.GetComponent<ItemManager>();
        // AddComponent always adds a fresh instance, so a TimeScaleManager or InputTracker also
        // placed on the prefab would exist twice.
        TimeScaleManager = gameObject.AddComponent<TimeScaleManager>();

        InputTracker = gameObject.AddComponent<InputTracker>();
        Input = new InputActions();

        SaveFileManager.Initialize();
        OptionsManager.InitOptions();
        
        Audio.Initialize();
        ScreenSettings.Initialize();
        GameSettingsController.Initialize();

        WorldData.BuildReferenceablesCache();
        // The tile size reaches shaders only here, at startup. Changing TileSize later has no
        // effect on them unless it is set again.
        Shader.SetGlobalFloat(CustomShaderReferences.TileSize, TileSize);
    }

    /// <summary>
    /// Starts combat. Pretty basic, could be expanded later.
    /// </summary>
    public void StartCombat(MonsterEncounter encounter, bool aetherBlitzed, int blitzedMonster, UnityAction onCombatLoaded=null)
    {
        // Combat setup waits for the async load to finish, then onCombatLoaded runs. When not
        // blitzed, 0 selects the transition enum's zero value.
        UIController.Instance.SetExplorationHUDVisibility(false, false, false);
        
        SceneLoader.LoadScenesAsync(SceneLoader.CombatScene, ESceneType.Combat, false, true, aetherBlitzed ? ELoadingScreenTransitionType.AetherBlitzed : 0, () =>
        {
            OnLoadedCombatScenes(encounter, blitzedMonster);
            onCombatLoaded?.Invoke();
        });
        
        // Posted right away, while the combat scenes are still loading.
        global::WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_exploration_startFight");
    }

    private void OnLoadedCombatScenes(MonsterEncounter encounter, int blitzedMonster)
    { 
        // Only fills in the default handler. An encounter that brings its own OnCombatFinished
        // bypasses the victory flow below.
        if (encounter.OnCombatFinished == null)
        {
            encounter.OnCombatFinished = OnCombatFinished;
        }
        
        UIController.Instance.ShowDefaultUiForScene(ESceneType.Combat);
        CombatController.Instance.StartCombat(encounter, blitzedMonster, -1, new Vector3(0f, -15f, 0f), encounter.CombatModifiers);
    }

    /// <summary>
    /// Defeat does nothing here. On victory, a forced cutscene takes priority, then the Chernobog
    /// teaser, then the normal return.
    /// </summary>
    private void OnCombatFinished(bool wasVictorious)
    {
        if (wasVictorious)
        {
            if (ForceCutscene)
            {
                UIController.Instance.SetCombatUIVisibility(false);
                CameraController.Instance.CameraBrain.enabled = false;
                SceneLoader.LoadScenesAsync(global::SceneLoader.Instance.DemoScene, ESceneType.Exploration, false, false);
                    
                ExplorationController.Instance.ClearLastEncounter();
            }
            else if (CombatRecorder.Instance != null && CombatRecorder.Instance.ShowChernobogTeaser)
            {
                UIController.Instance.SetCombatUIVisibility(false);
                SceneLoader.LoadScenesAsync(global::SceneLoader.Instance.DemoScene, ESceneType.Combat, false, false);
            }
            else
            {
                ReturnToExploration();
            }
        }
    }

    public void ReturnToExploration()
    {
        UIController.Instance.SetCombatUIVisibility(false);
        // The scene type follows the current area, so the tutorial area reloads as Tutorial.
        // Everything in the callback runs only after loading completes.
        SceneLoader.LoadScenesAsync(null, ExplorationController.Instance.CurrentArea == EArea.Tutorial ? ESceneType.Tutorial : ESceneType.Exploration,false, true, ELoadingScreenTransitionType.Default, () =>
        {
            DynamicTutorialManager.Instance.CheckPostCombat(CombatController.Instance.DeadPlayerMonsters.Count > 0);
                
            ExplorationController.Instance.SetExplorationVisibility(true);
            UIController.Instance.ShowDefaultUiForScene(ESceneType.Exploration);

            PlayerMovementController.Instance.LockPlayer(false);
            PlayerController.Instance.AppearAfterCombat();
            PlayerFollower.Instance.UpdateActiveFollowerMonster(0);
                
            LevelGenerator.Instance.LevelBiome.VignetteSettingsExploration.ApplyTo(PostProcessingController.Instance.CustomVignetteMaterial);
            LevelGenerator.Instance.LevelBiome.GodRaySettingsExploration.ApplyTo(PostProcessingController.Instance.GodRayMaterial);
        });
        
        // Runs right after the load is started, before the completion callback above.
        ExplorationController.Instance.ClearLastEncounter();
    }

    public void ReturnToMenu()
    {
        SceneLoader.LoadScenesAsync(SceneLoader.MainMenuScene, ESceneType.MainMenu,false, true);
    }

    public void ReturnToPilgrimsRest()
    {
        // The run is reported finished before its save data is deleted.
        ProgressManager.Instance.RunFinished();
        
        global::SaveFileManager.instance.DeleteRunDataSaveAndLoad(true, false);
        global::WwiseAudioController.Instance.ReturnToPilgrimsRest();
        
        SceneLoader.LoadScenesAsync(SceneLoader.PilgrimsRest, ESceneType.PilgrimsRest,true, true);
    }

    /// <summary>
    /// Searches the complete list, then the boss list, and the first ID match wins. Null entries
    /// and objects without a Monster are skipped, and null is returned when nothing matches.
    /// </summary>
    public GameObject GetMonsterPrefab(int monsterId)
    {
        foreach (GameObject monsterObject in CompleteMonsterList)
        {
            if (monsterObject == null || monsterObject.GetComponent<Monster>() == null)
                continue;

            if (monsterObject.GetComponent<Monster>().ID == monsterId)
            {
                return monsterObject;
            }
        }
        foreach (GameObject monsterObject in BossMonsterList)
        {
            if (monsterObject == null || monsterObject.GetComponent<Monster>() == null)
                continue;

            if (monsterObject.GetComponent<Monster>().ID == monsterId)
            {
                return monsterObject;
            }
        }
        return null;
    }
}
