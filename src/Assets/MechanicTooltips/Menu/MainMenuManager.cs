using UnityEngine;

/// <summary>
/// The main menu of the first scene. Once the opening animation opened it, confirming continues the game:
/// the saved run where there is one, otherwise Pilgrims Rest.
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    public static MainMenuManager Instance { get; private set; }

    [Header("References - Scene")]
    public MainMenuAnimator MenuAnimator;

    [Header("Settings")]
    public bool PlayBootSequence = true;

    private InputActions input;
    private bool isMainMenuOpen;

    private void Awake()
    {
        Instance = this;

        input = new InputActions();
        input.Main.Confirm.started += _ => Continue();
    }

    private void Start()
    {
        // Back from a run (Save & Quit): no HUD over the main menu; on the first start the UI isn't loaded yet
        if (UIController.Instance != null) UIController.Instance.ShowDefaultUiForScene(ESceneType.MainMenu);

        if (MenuAnimator != null)
        {
            MenuAnimator.PlayOpeningAnimation(PlayBootSequence);
        }
        else
        {
            OpenMainMenu();
        }
    }

    private void OnDestroy()
    {
        input.Disable();
        input.Dispose();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void OpenMainMenu()
    {
        isMainMenuOpen = true;
        input.Enable();
        Debug.Log("Main menu opened");
    }

    public bool IsMainMenuOpen()
    {
        return isMainMenuOpen;
    }

    private void Continue()
    {
        // A menu opened over the main menu (cheat menu, bug report) takes the Confirm
        if (!isMainMenuOpen || GameStateManager.Instance.StateLayerOpenBesides(this))
        {
            return;
        }

        isMainMenuOpen = false;
        input.Disable();

        SaveFileManager saveFileManager = SaveFileManager.instance;
        SceneLoader sceneLoader = SceneLoader.Instance;

        // The roster (and the Aethermancer) exists before the save data is loaded into it when the scene has loaded
        MonsterManager.Instance.InitializeMonsterManager(true, true);

        bool hasSavedRun = saveFileManager.HasGameData() && saveFileManager.Data.CurrentArea >= 0 && saveFileManager.GetActiveMonsters().Count > 0;
        if (!hasSavedRun)
        {
            if (!saveFileManager.HasGameData())
            {
                saveFileManager.NewGame(SaveFileManager.DefaultProfile);
            }

            WwiseAudioController.Instance.ReturnToPilgrimsRest();
            sceneLoader.LoadScenesAsync(sceneLoader.PilgrimsRest, ESceneType.PilgrimsRest, true, true, ELoadingScreenTransitionType.Default,
                () => ExplorationController.Instance.GetStartFunction(EArea.PilgrimsRest, false, false)?.Invoke());
            return;
        }

        EArea area = saveFileManager.GetArea();
        bool isRestSite = saveFileManager.Data.IsInRestSite;
        bool isFirstBubble = saveFileManager.GetBubbleTier() <= 0;

        string scene = sceneLoader.ExplorationScene;
        ESceneType sceneType = ESceneType.Exploration;
        if (area == EArea.PilgrimsRest)
        {
            scene = sceneLoader.PilgrimsRest;
            sceneType = ESceneType.PilgrimsRest;
            WwiseAudioController.Instance.ReturnToPilgrimsRest();
        }
        else if (area == EArea.Tutorial)
        {
            scene = sceneLoader.TutorialScene;
            sceneType = ESceneType.Tutorial;
        }
        else if (isRestSite)
        {
            scene = sceneLoader.GetRestSiteForArea(area);
            sceneType = ESceneType.RestSite;
        }

        sceneLoader.LoadScenesAsync(scene, sceneType, false, true, ELoadingScreenTransitionType.Default,
            () => ExplorationController.Instance.GetStartFunction(area, isRestSite, isFirstBubble)?.Invoke());
    }
}
