/*
 * A scene singleton for the Pilgrims Rest hub. In Start it shows or hides each upgrade's
 * decoration objects according to ProgressManager. Arrive then places the player and switches game
 * state, camera, UI and exploration to the hub, at once or after the SceneLoader's coroutine
 * completes. UnlockDecoration reveals decorations for an upgrade gained while the hub is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class PilgrimsRestScript : MonoBehaviour
{
    /// <summary>
    /// Pairs one upgrade with the objects shown once it is owned; several pairs may name the same
    /// upgrade.
    /// </summary>
    [System.Serializable]
    public class MetaUpgradeDecoration
    {
        public MetaUpgrade Upgrade;
        public List<GameObject> Decorations;
    }

    public static PilgrimsRestScript Instance { get; private set; }

    [Header("References - Scene")]
    public Transform PlayerSpawnPoint;

    [Header("Decorations")]
    public List<MetaUpgradeDecoration> Decorations = new List<MetaUpgradeDecoration>();

    private void Awake()
    {
        // A second copy destroys its object and returns before touching Instance, so the first
        // stays registered.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        // Show the decorations of all upgrades that were unlocked before
        foreach (MetaUpgradeDecoration decoration in Decorations)
        {
            SetDecorationVisible(decoration, ProgressManager.Instance.HasMetaUpgrade(decoration.Upgrade));
        }

        // The arrival needs the saved progress (mementos), which the SceneLoader loads after the scene's Start
        if (SceneLoader.Instance.IsLoading)
        {
            SceneLoader.Instance.OnCoroutineComplete += Arrive;
        }
        else
        {
            // With no load running, the hub starts in the same frame.
            Arrive();
        }
    }

    private void Arrive()
    {
        // The persistent player arrives at the hub: it can walk around, the camera follows it and the hub's HUD shows
        if (PlayerSpawnPoint != null)
        {
            // Without a spawn point, the player keeps its previous position.
            PlayerMovementController.Instance.transform.position = PlayerSpawnPoint.position;
        }
        PlayerController.Instance.gameObject.SetActive(true);
        PlayerMovementController.Instance.LockPlayer(false);
        ExplorationController.Instance.CurrentArea = EArea.PilgrimsRest;
        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InExploration);
        CameraController.Instance.AdjustSettingForScene(ESceneType.PilgrimsRest);
        UIController.Instance.ShowDefaultUiForScene(ESceneType.PilgrimsRest);
        ExplorationController.Instance.StartPilgrimsRest();
    }

    private void OnDestroy()
    {
        // Clears Instance only if this object is the registered one, so a duplicate destroyed in
        // Awake leaves the real reference alone.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void UnlockDecoration(MetaUpgrade upgrade)
    {
        foreach (MetaUpgradeDecoration decoration in Decorations)
        {
            // Every pair with this upgrade is shown, and nothing is ever hidden here.
            if (decoration.Upgrade == upgrade)
            {
                SetDecorationVisible(decoration, true);
            }
        }
    }

    private void SetDecorationVisible(MetaUpgradeDecoration decoration, bool visible)
    {
        foreach (GameObject decorationObject in decoration.Decorations)
        {
            decorationObject.SetActive(visible);
        }
    }
}
