using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the game's scenes. The ControllerScene (GameController and the managers) stays loaded the whole time, one content scene
/// (main menu, Pilgrims Rest, exploration, rest site, tutorial...) is loaded additively next to it. The combat scene is loaded on top of the
/// exploration scene and unloaded again when returning to exploration.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    [System.Serializable]
    public class AreaData
    {
        public EArea Area;
        public TilemapLevelBiome LevelBiome;
        public string RestSiteScene;
    }

    public static SceneLoader Instance => GameController.Instance.SceneLoader;

    #region Scenes

    [Header("Scenes")]
    public string MainMenuScene = "MainMenu";
    public string PilgrimsRest = "PilgrimsRest";
    public string ExplorationScene = "Exploration";
    public string TutorialScene = "Tutorial";
    public string CombatScene = "Combat";
    public string DemoScene = "Demo";

    [Header("Areas")]
    public List<EArea> AreaOrder = new List<EArea>();
    public List<AreaData> Areas = new List<AreaData>();

    #endregion

    public ESceneType CurrentSceneType { get; set; } = ESceneType.MainMenu;
    public Scene CurrentExplorationScene { get; set; }
    public bool IsLoading { get; private set; }

    /// <summary>
    /// Called once when the current scene load has finished (after the scene callback and the save data were loaded).
    /// </summary>
    public UnityAction OnCoroutineComplete;

    private readonly List<string> loadedScenes = new List<string>();

    private void Awake()
    {
        string activeScene = SceneManager.GetActiveScene().name;
        if (!string.IsNullOrEmpty(activeScene) && activeScene != "ControllerScene")
        {
            loadedScenes.Add(activeScene);
            CurrentSceneType = GetSceneTypeOfScene(activeScene);
        }
    }

    #region Loading

    /// <summary>
    /// Loads a scene.
    /// </summary>
    /// <param name="scene">The scene to load. Null returns from combat to the still loaded exploration scene.</param>
    /// <param name="sceneType">The type of the new scene.</param>
    /// <param name="skipSaving">The run data was already finished/deleted: don't save the current state before leaving.</param>
    /// <param name="useLoadingScreen">Fade the loading screen in before and out after loading.</param>
    /// <param name="transitionType">Mask of the loading screen.</param>
    /// <param name="onScenesLoaded">Called when the scene is loaded and started, before the map bubble data is loaded.</param>
    public void LoadScenesAsync(string scene, ESceneType sceneType, bool skipSaving = false, bool useLoadingScreen = true,
        ELoadingScreenTransitionType transitionType = ELoadingScreenTransitionType.Default, UnityAction onScenesLoaded = null)
    {
        if (IsLoading)
        {
            Debug.LogWarning($"SceneLoader: already loading a scene, ignoring the request to load {scene} ({sceneType}).");
            return;
        }

        StartCoroutine(LoadScenesRoutine(scene, sceneType, skipSaving, useLoadingScreen, transitionType, onScenesLoaded));
    }

    private IEnumerator LoadScenesRoutine(string scene, ESceneType sceneType, bool skipSaving, bool useLoadingScreen,
        ELoadingScreenTransitionType transitionType, UnityAction onScenesLoaded)
    {
        IsLoading = true;
        Debug.Log($"SceneLoader: loading {(scene ?? "(return from combat)")} as {sceneType}");

        if (useLoadingScreen)
        {
            yield return FadeInLoadingScreen(transitionType);
        }

        bool isCombatOverlay = sceneType == ESceneType.Combat && scene == CombatScene;
        bool isReturnFromCombat = scene == null;

        // Nothing to save in the main menu, and nothing is saved once the run was finished. A run started in Pilgrims Rest lives in the
        // managers until its first level has its biome and saves it (ExplorationController.StartRun): no save and load on the way
        bool leavingPilgrimsRest = CurrentSceneType == ESceneType.PilgrimsRest;
        if (!skipSaving && CurrentSceneType != ESceneType.MainMenu && !leavingPilgrimsRest && SaveFileManager.instance.HasGameData())
        {
            SaveFileManager.instance.SaveGame(false);
        }

        if (isReturnFromCombat)
        {
            if (loadedScenes.Contains(CombatScene))
            {
                yield return UnloadScene(CombatScene);
            }
        }
        else
        {
            if (!isCombatOverlay)
            {
                foreach (string loadedScene in loadedScenes.ToArray())
                {
                    yield return UnloadScene(loadedScene);
                }
            }

            CurrentSceneType = sceneType; // the new scene's objects check it in Awake/Start (Interactable, LevelGenerator.GeneratePremadeMap)
            AsyncOperation loading = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            while (loading != null && !loading.isDone)
            {
                yield return null;
            }
            loadedScenes.Add(scene);

            Scene newScene = SceneManager.GetSceneByName(scene);
            if (!isCombatOverlay && newScene.IsValid())
            {
                SceneManager.SetActiveScene(newScene);
            }
        }

        CurrentSceneType = sceneType;

        // Let the objects of the new scene run their Start (they subscribe to the SaveFileManager there)
        yield return null;

        bool loadSaveData = !isCombatOverlay && !isReturnFromCombat && sceneType != ESceneType.MainMenu && !leavingPilgrimsRest;
        if (loadSaveData)
        {
            SaveFileManager.instance.LoadGameData();
        }

        onScenesLoaded?.Invoke();

        if (loadSaveData)
        {
            SaveFileManager.instance.LoadBubbleData();
        }

        UnityAction onComplete = OnCoroutineComplete;
        OnCoroutineComplete = null;
        onComplete?.Invoke();

        if (useLoadingScreen)
        {
            yield return FadeOutLoadingScreen(transitionType);
        }

        IsLoading = false;
    }

    private IEnumerator UnloadScene(string scene)
    {
        loadedScenes.Remove(scene);
        AsyncOperation unloading = SceneManager.UnloadSceneAsync(scene);
        while (unloading != null && !unloading.isDone)
        {
            yield return null;
        }
    }

    public IEnumerator FadeInLoadingScreen(ELoadingScreenTransitionType transitionType)
    {
        if (LoadingScreenController.Instance == null)
        {
            yield break;
        }

        bool finished = false;
        LoadingScreenController.Instance.StartFadeIn(transitionType, () => finished = true);
        while (!finished)
        {
            yield return null;
        }
    }

    public IEnumerator FadeOutLoadingScreen(ELoadingScreenTransitionType transitionType)
    {
        if (LoadingScreenController.Instance == null)
        {
            yield break;
        }

        bool finished = false;
        LoadingScreenController.Instance.StartFadeOut(transitionType, () => finished = true);
        while (!finished)
        {
            yield return null;
        }
    }

    private ESceneType GetSceneTypeOfScene(string scene)
    {
        if (scene == PilgrimsRest)
            return ESceneType.PilgrimsRest;
        if (scene == ExplorationScene)
            return ESceneType.Exploration;
        if (scene == TutorialScene)
            return ESceneType.Tutorial;
        if (scene == CombatScene)
            return ESceneType.Combat;
        foreach (AreaData area in Areas)
        {
            if (area.RestSiteScene == scene)
                return ESceneType.RestSite;
        }
        return ESceneType.MainMenu;
    }

    #endregion

    #region Areas

    /// <summary>
    /// The area that follows the given one in a run. Outside of the run areas (Pilgrims Rest, tutorial) it's the first area, after the last one it's None.
    /// </summary>
    public EArea GetNextArea(EArea area)
    {
        int index = AreaOrder.IndexOf(area);
        if (index < 0)
        {
            return AreaOrder.Count > 0 ? AreaOrder[0] : EArea.None;
        }

        return index + 1 < AreaOrder.Count ? AreaOrder[index + 1] : EArea.None;
    }

    public TilemapLevelBiome GetTilemap(EArea area)
    {
        AreaData data = Areas.Find(x => x.Area == area);
        return data != null ? data.LevelBiome : null;
    }

    public string GetRestSiteForArea(EArea area)
    {
        AreaData data = Areas.Find(x => x.Area == area);
        return data != null ? data.RestSiteScene : null;
    }

    #endregion
}
