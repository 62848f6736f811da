using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saves the current state of the game. There is a base state (exploring, in combat, in a transition) and a stack of layers on top of it
/// (menus, cinematics) that objects add while they are open. The topmost layer decides the current state; layers get told when they become
/// or stop being the active one.
/// </summary>
public class GameStateManager : MonoBehaviour
{
    public enum EGameState
    {
        InExploration,
        InCombat,
        InMenu,
        InCinematic,
        InTransition,
    }

    public class StateLayer
    {
        public object Source;
        public EGameState State;
        public Action<bool> ExitAction;
        public bool IsPriorityLayer;
        public bool FreezeTime;
        public bool AffectsGameplay;
    }

    public static GameStateManager Instance => GameController.Instance.GameState;

    public EGameState BaseState
    {
        get { return baseLayer.State; }
        private set { baseLayer.State = value; }
    }

    /// <summary>
    /// The topmost layer that affects the gameplay; the base layer (no source, the base state) if no layer is open.
    /// </summary>
    public StateLayer CurrentStateLayer
    {
        get
        {
            for (int i = stateLayers.Count - 1; i >= 0; i--)
            {
                if (stateLayers[i].AffectsGameplay)
                    return stateLayers[i];
            }
            return baseLayer;
        }
    }

    public EGameState CurrentState => CurrentStateLayer.State;

    public int FinishedEncounterCount { get; set; }

    /// <summary>
    /// The tier of the biome the player is in (1 outside of the run biomes).
    /// </summary>
    public int BiomeTier
    {
        get
        {
            if (ExplorationController.Instance == null)
                return 1;

            TilemapLevelBiome biome = SceneLoader.Instance.GetTilemap(ExplorationController.Instance.CurrentArea);
            return biome != null ? biome.Tier : 1;
        }
    }

    public bool IsTargetingForVoidBlitz => CurrentState == EGameState.InExploration && PlayerMovementController.Instance != null && PlayerMovementController.Instance.IsTargetingForVoidBlitz();
    public bool IsExploring => CurrentState == EGameState.InExploration && !IsTargetingForVoidBlitz;
    public bool IsExploringOrInterrupted => BaseState == EGameState.InExploration && CurrentState != EGameState.InMenu;
    public bool IsCombat => BaseState == EGameState.InCombat;
    public bool IsMenu => CurrentState == EGameState.InMenu;
    public bool IsCinematic => CurrentState == EGameState.InCinematic;
    public bool IsMainMenu => SceneLoader.Instance.CurrentSceneType == ESceneType.MainMenu;
    public bool IsPriorityLayerOpen => stateLayers.Exists(layer => layer.IsPriorityLayer);

    private readonly StateLayer baseLayer = new StateLayer() { State = EGameState.InTransition, AffectsGameplay = true };
    private readonly List<StateLayer> stateLayers = new List<StateLayer>();
    private bool isTimeFrozen;
    private float timeScaleBeforeFreeze = 1f;

    public void SetBaseState(EGameState state)
    {
        BaseState = state;
    }

    /// <summary>
    /// Adds a layer for the source on top of the others.
    /// </summary>
    /// <param name="exitAction">Called with true when the layer becomes the active (topmost) one, with false when another layer is opened on top of it.</param>
    /// <param name="isPriorityLayer">A priority layer blocks other menus (like the pause menu) from opening.</param>
    /// <param name="freezeTime">Stops the game time while the layer is open.</param>
    /// <param name="reentry">If the source already has a layer, move it to the top again.</param>
    /// <param name="forceOpen">Open on top even if a priority layer is open; otherwise the layer is put below the priority layers.</param>
    /// <param name="affectsGameplay">If false, the layer doesn't change the current state (exploring stays exploring).</param>
    public void AddStateLayer(object source, EGameState state, Action<bool> exitAction = null, bool isPriorityLayer = false, bool freezeTime = false,
        bool reentry = true, bool forceOpen = true, bool affectsGameplay = true)
    {
        StateLayer existing = stateLayers.Find(layer => layer.Source == source);
        if (existing != null)
        {
            if (!reentry)
                return;

            stateLayers.Remove(existing);
        }

        StateLayer previousTop = GetTopLayer();

        StateLayer newLayer = new StateLayer()
        {
            Source = source,
            State = state,
            ExitAction = exitAction,
            IsPriorityLayer = isPriorityLayer,
            FreezeTime = freezeTime,
            AffectsGameplay = affectsGameplay,
        };

        int index = stateLayers.Count;
        if (!forceOpen && !isPriorityLayer)
        {
            while (index > 0 && stateLayers[index - 1].IsPriorityLayer)
                index--;
        }
        stateLayers.Insert(index, newLayer);

        StateLayer newTop = GetTopLayer();
        if (newTop != previousTop)
        {
            previousTop?.ExitAction?.Invoke(false);
            newTop.ExitAction?.Invoke(true);
        }

        UpdateTimeFreeze();
    }

    public void RemoveStateLayer(object source)
    {
        StateLayer layer = stateLayers.Find(x => x.Source == source);
        if (layer == null)
            return;

        StateLayer previousTop = GetTopLayer();
        stateLayers.Remove(layer);

        StateLayer newTop = GetTopLayer();
        if (previousTop == layer && newTop != null)
        {
            newTop.ExitAction?.Invoke(true);
        }

        UpdateTimeFreeze();
    }

    public bool HasStateLayer(object source)
    {
        return stateLayers.Exists(layer => layer.Source == source);
    }

    /// <summary>
    /// Is any layer open that doesn't belong to the given source?
    /// </summary>
    public bool StateLayerOpenBesides(object source)
    {
        return stateLayers.Exists(layer => layer.Source != source);
    }

    private StateLayer GetTopLayer()
    {
        return stateLayers.Count > 0 ? stateLayers[stateLayers.Count - 1] : null;
    }

    private void UpdateTimeFreeze()
    {
        bool freeze = stateLayers.Exists(layer => layer.FreezeTime);
        if (freeze == isTimeFrozen)
            return;

        isTimeFrozen = freeze;
        if (freeze)
        {
            timeScaleBeforeFreeze = Time.timeScale;
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = timeScaleBeforeFreeze;
        }
    }
}
