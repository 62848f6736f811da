/*
 * Sets up exploration mode from this scene when it is entered outside normal gameplay with no
 * active monsters. It creates a save profile under a fixed name, saves it, then selects and loads
 * it. It then sets the gameplay type, scene type and base game state, initializes the monster
 * manager and shows the exploration UI. Finally, when an ExplorationController exists, it resets
 * aether springs and adds the start items.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ExplorationPrototypePlayerMonsterSelection : MonoBehaviour
{
    public List<GameObject> AvailableMonsters;
    public List<GameObject> PlayerMonsters;
    
    public LevelGenerator Generator;

    public bool ForceHasDataToBeFalse;

    private void Start()
    {
        // Both conditions must hold; entering the scene with monsters already active skips the
        // whole setup.
        if (GameController.Instance.GameplayType is not EGameplayType.NormalGameplay && MonsterManager.Instance.Active.Count <= 0) {
            // The new profile is saved before it is selected and loaded, so the load reads the
            // state just created.
            SaveFileManager.instance.NewGame("prototypeSaveFile");
            SaveFileManager.instance.SaveGame(false);
            SaveFileManager.instance.SetSelectedProfileAndLoad("prototypeSaveFile");
        
            GameController.Instance.GameplayType = EGameplayType.ExplorationPrototype;
            SceneLoader.Instance.CurrentSceneType = ESceneType.Exploration;
            GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InExploration);
            MonsterManager.Instance.InitializeMonsterManager(true, true);
            UIController.Instance.ShowDefaultUiForScene(ESceneType.Exploration);
            // ExplorationController may be absent from the scene, so each call is guarded
            // separately.
            if(ExplorationController.Instance != null) ExplorationController.Instance.ResetAetherSprings();
            if(ExplorationController.Instance != null) ExplorationController.Instance.AddStartItems();
        }
    }
}
