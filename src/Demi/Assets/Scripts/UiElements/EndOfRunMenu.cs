/*
 * Runs the end-of-run screen. Open shows it, pushes an in-menu game state layer and starts a
 * sequence that fills and animates the biome history, worthiness and other-stats panels in turn.
 * The sequence then shows the victory or defeat banner and enables input. Input moves a selection
 * between the monster history row and the worthiness rows, and confirm closes the menu. Close
 * hides and clears every panel, removes the state layer, and runs the close listeners before
 * dropping them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class EndOfRunMenu : MonoBehaviour
{
    [Header("Settings")]
    public float AnimationDelay = .25f;

    [Header("References - Self")]
    public GameObject UiParent;
    public MenuInputReminder InputReminder;
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxy;

    [Space]
    public BiomeHistoryDisplay BiomeHistory;
    public MonsterHistoryDisplay MonsterHistory;
    public WorthinessRunDataDisplay WorthinessDisplay;
    public EndOfRunOtherStatsDisplay OtherDataContainer;
    public GameObject VictoryBanner;
    public GameObject DefeatBanner;

    [Header("Events")]
    public UnityEvent OnClose;

    /// <summary>
    /// Created once in Awake and kept off while the opening sequence runs.
    /// </summary>
    private InputActions Input;
    /// <summary>
    /// Non-null while the opening sequence runs; the state-layer callback reads it to keep input
    /// off.
    /// </summary>
    private Coroutine openingSequence;

    public bool IsOpen => UiParent.activeInHierarchy;

    private void Awake()
    {
        Input = new InputActions();

        // Bound to started, so each press triggers a single call.
        Input.Main.Navigate.started += value => OnNavigate(value.ReadValue<Vector2>());
        Input.Main.LeftMonster.started += value => OnGoLeft();
        Input.Main.RightMonster.started += value => OnGoRight();
        Input.Main.Confirm.started += value => OnConfirm();

        // Input starts disabled and the menu starts hidden until Open is called.
        Input.Disable();
        UiParent.SetActive(false);
    }

    public void Open(GameData data, UnityAction closeCallback)
    {
        UiParent.SetActive(true);

        // One listener is added per Open, and Close removes all of them after invoking them.
        if (closeCallback != null)
            OnClose.AddListener(closeCallback);

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction, affectsGameplay: false);

        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
        InputReminder.Show(InputProxy);
        // The reminder is set up with the proxy's description but hidden until the sequence ends.
        InputReminder.gameObject.SetActive(false);

        // The state callback enables input only while openingSequence is null, and that field is
        // set only on the next line. Disabling here keeps input off until the sequence finishes.
        Input.Disable();


        openingSequence = StartCoroutine(HandleOpeningSequence(data));
    }

    private IEnumerator HandleOpeningSequence(GameData data)
    {
        // MonsterHistory is passed in so the zone animations fill it with monster events as they
        // play.
        BiomeHistory.Initialize(data.BiomeHistory.Entries, MonsterHistory);
        WorthinessDisplay.Initialize(data.WorthinessRunData);
        OtherDataContainer.Initialize(data);

        // A run that was not won is treated as a defeat in the last biome. Each panel's animation
        // finishes before the next one starts.
        yield return BiomeHistory.StartAnimation(!data.DidWin);
        yield return WorthinessDisplay.StartAnimation();
        yield return OtherDataContainer.StartAnimation();

        if (data.DidWin)
        {
            VictoryBanner.SetActive(true);
            DefeatBanner.SetActive(false);
        }
        else
        {
            VictoryBanner.SetActive(false);
            DefeatBanner.SetActive(true);
        }

        yield return new WaitForSeconds(AnimationDelay);
        InputReminder.gameObject.SetActive(true);
        Input.Enable();
        MonsterHistory.ShowHighlight(false);
        // Starts with no monster selected; -1 means no selection.
        WorthinessDisplay.SetSelectedMonster(-1, EMonsterShift.Normal);

        // Cleared so that later state-layer callbacks may enable input again.
        openingSequence = null;
    }

    public void Close()
    {
        UiParent.SetActive(false);
        GameStateManager.Instance.RemoveStateLayer(this);

        Input.Disable();

        BiomeHistory.Clear();
        MonsterHistory.Clear();
        WorthinessDisplay.Clear();
        OtherDataContainer.Clear();

        VictoryBanner.SetActive(false);
        DefeatBanner.SetActive(false);

        InputReminder.gameObject.SetActive(false);

        // Invoked before removal, so each callback passed to Open runs exactly once.
        OnClose?.Invoke();
        OnClose.RemoveAllListeners();

        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);
    }

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        // Input is on only when this menu is the top layer and the opening sequence has ended.
        if (isActiveLayer && openingSequence == null)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }
    }

    #region Input

    private void OnNavigate(Vector2 direction)
    {
        // Horizontal input wins. For example, (0.7, 0.7) counts as right, and only a pure vertical
        // input moves up or down.
        if (direction.x < 0)
        {
            OnGoLeft();
        }
        else if (direction.x > 0)
        {
            OnGoRight();
        }
        else if (direction.y < 0)
        {
            OnGoDown();
        }
        else if (direction.y > 0)
        {
            OnGoUp();
        }
    }

    private void OnGoLeft()
    {
        // Reached both from Navigate and from the dedicated left action, so this guard covers both
        // paths.
        if (!Input.Main.enabled) return;

        // The first press only re-selects the current monster; later presses move through the
        // entries.
        if (WorthinessDisplay.IsMonsterSelected)
            MonsterHistory.SelectPreviousEntry();

        MonsterHistory.ShowHighlight(true);
        WorthinessDisplay.SetSelectedMonster(MonsterHistory.SelectedMonsterId, MonsterHistory.SelectedMonsterShift);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
    }

    private void OnGoRight()
    {
        if (!Input.Main.enabled) return;

        if (WorthinessDisplay.IsMonsterSelected)
            MonsterHistory.SelectNextEntry();

        MonsterHistory.ShowHighlight(true);
        WorthinessDisplay.SetSelectedMonster(MonsterHistory.SelectedMonsterId, MonsterHistory.SelectedMonsterShift);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
    }

    private void OnGoDown()
    {
        if (!Input.Main.enabled) return;

        // When a monster is selected, down only leaves the monster row; otherwise it moves one
        // worthiness row down.
        if (!WorthinessDisplay.IsMonsterSelected)
            WorthinessDisplay.GoDown();

        WorthinessDisplay.SetSelectedMonster(-1, EMonsterShift.Normal);
        MonsterHistory.ShowHighlight(false);
    }

    private void OnGoUp()
    {
        if (!Input.Main.enabled) return;

        // From worthiness row 0, up returns the selection to the monster history row.
        if (WorthinessDisplay.SelectedRow == 0)
        {
            MonsterHistory.ShowHighlight(true);
            WorthinessDisplay.SetSelectedMonster(MonsterHistory.SelectedMonsterId, MonsterHistory.SelectedMonsterShift);
        }
        else
        {
            MonsterHistory.ShowHighlight(false);
            WorthinessDisplay.GoUp();
            WorthinessDisplay.SetSelectedMonster(-1, EMonsterShift.Normal);
        }
    }

    private void OnSelectMonster()
    {
        if (!Input.Main.enabled) return;

        WorthinessDisplay.SetSelectedMonster(MonsterHistory.SelectedMonsterId, MonsterHistory.SelectedMonsterShift);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
    }

    private void OnDeselectMonster()
    {
        if (!Input.Main.enabled) return;

        WorthinessDisplay.SetSelectedMonster(-1, EMonsterShift.Normal);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
    }

    private void OnConfirm()
    {
        if (!Input.Main.enabled) return;

        // Close runs before the confirm sound is posted.
        Close();
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
    }

    #endregion Input
}
