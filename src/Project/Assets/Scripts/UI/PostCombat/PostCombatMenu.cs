/*
 * Drives the results screen after combat, with one PostCombatMonsterInfo panel for each of three
 * party slots, stepping through worthiness, level-up and skill-selection states. Each Open
 * overload fills the panels from MonsterManager.Instance.Active, pushes an InMenu state layer and
 * enables input; most of them also start the panels' bar animations after BarFillUpDelay. Confirm
 * or a full mouse click goes through Continue, which either moves from the worthiness view to the
 * level-up view or closes the menu. Closing removes the state layer and invokes the delegate
 * passed to Open. Skill selection is handed to SkillSelectMenu, and its callback either returns to
 * the level-up state or closes the menu.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class PostCombatMenu : MonoBehaviour
{
    /// <summary>
    /// Open stores this callback and Close invokes it, so the caller resumes once the menu is done.
    /// </summary>
    public delegate void SkillSelectMethod();

    /// <summary>
    /// WorthinessUI and LevelUpUI choose which bar each panel shows; WorthinessUIDetailed is the
    /// expanded badge view; SkillSelectionUI is set while SkillSelectMenu is open. CheckContinue
    /// never allows advancing from the last two.
    /// </summary>
    public enum EPostCombatMenuState { WorthinessUI, WorthinessUIDetailed, LevelUpUI, SkillSelectionUI }

    [Header("References")]
    public MenuList MenuList;
    public UIOpeningAnim OpeningAnim;
    public SkillSelectMenu SkillSelectMenu;
    /// <summary>
    /// Indexed by party slot: the Open methods and FinishSkillSelection use indices 0 to 2, so the
    /// list needs at least three entries.
    /// </summary>
    public List<PostCombatMonsterInfo> PostCombatMonsterInfos;

    [Header("Input Reminder")]
    public MenuInputReminder InputReminder;
    /// <summary>
    /// A shared list item whose InputOptions is swapped to one of the arrays below before it is
    /// passed to InputReminder.Show.
    /// </summary>
    public MenuListItem InputDescriptionProxy;
    public ButtonViewSettings[] InputReminderContinue;
    public ButtonViewSettings[] InputReminderContinueWorthinessToggle;
    public ButtonViewSettings[] InputReminderContinueToSkillSelection;
    public ButtonViewSettings[] InputReminderSelectSkill;
    public ButtonViewSettings[] InputReminderSelectSkillWithTooltip;

    [Header("Settings")]
    public float BarFillUpDelay = 1f;
    /// <summary>
    /// Its local position is copied onto the single visible panel during skill selection.
    /// </summary>
    public GameObject SkillSelectionMonsterPosition;

    public bool IsOpen { get; set; }
    public EPostCombatMenuState CurrentState { get; set; }

    /// <summary>
    /// Whether any monster gained xp. When false, Continue closes straight from the worthiness view
    /// instead of moving on to the level-up view.
    /// </summary>
    private bool showLevelUPUI = true;



    private InputActions input;

    private SkillSelectMethod postMenuDelegateMethod;


    /// <summary>
    /// The actions are created and bound here but left disabled until an Open call enables them.
    /// The panels and SkillSelectMenu are activated before Start hides them again.
    /// </summary>
    private void Awake()
    {
        CurrentState = EPostCombatMenuState.WorthinessUI;
        input = new InputActions();
        // Confirm advances, ShowTooltips toggles the detailed badge view, and Cancel can only
        // leave the detailed view, because pressedEscape blocks opening it.
        input.Main.Confirm.started += _ => Continue();
        input.Main.ShowTooltips.started += _ => ShowWorthinessBadgeMenu();
        input.Main.Cancel.started += _ => ShowWorthinessBadgeMenu(true);


        foreach (PostCombatMonsterInfo postCombatMonsterInfo in PostCombatMonsterInfos)
        {
            postCombatMonsterInfo.gameObject.SetActive(true);
        }
        InputReminder.ClearButtonViews();
        SkillSelectMenu.gameObject.SetActive(true);
        input.Disable();
    }



    /// <summary>
    /// The menu stays hidden until an Open call. Mouse events are subscribed once here, and the
    /// handlers check whether input is enabled.
    /// </summary>
    private void Start()
    {

        gameObject.SetActive(false);
        SkillSelectMenu.gameObject.SetActive(false);



        MouseInputController.Instance.OnLeftMousePressed += OnMousePressed;
        MouseInputController.Instance.OnLeftMouseReleased += OnMouseReleased;
    }





    /// <summary>
    /// Applies the same xp to all three slots; for example, 50 becomes {50, 50, 50}.
    /// </summary>
    public void Open(int xpGained, SkillSelectMethod skillSelectDelegate)
    {
        Open(new int[] { xpGained, xpGained, xpGained }, skillSelectDelegate);
    }

    /// <summary>
    /// xpGained is indexed by party slot, so it needs an entry for every active monster, up to
    /// three.
    /// </summary>
    public void Open(int[] xpGained, SkillSelectMethod skillSelectDelegate)
    {
        IsOpen = true;
        // Drops any press recorded earlier, so that only a press made after opening can lead to
        // Continue.
        mousePressedOnThisObject = false;
        gameObject.SetActive(true);
        MenuList.Clear(animate: false);
        // Starts in LevelUpUI and switches to WorthinessUI if any active monster gained
        // worthiness; for example, worthiness totals of 0 and 3 end in WorthinessUI.
        CurrentState = EPostCombatMenuState.LevelUpUI;




        showLevelUPUI = xpGained.Any(xp => xp > 0);


        for (int index = 0; index < 3; index++)
        {
            // Slots beyond the party size are hidden and their monster cleared, and CheckContinue
            // treats such slots as always ready.
            if (MonsterManager.Instance.Active.Count <= index)
                PostCombatMonsterInfos[index].DisableMonsterInfo();
            else
            {
                PostCombatMonsterInfos[index].gameObject.SetActive(true);


                // Worthiness is computed for each monster here rather than passed in, and the
                // total is then read back.
                MonsterManager.Instance.Active[index].Worthiness.CalculateWorthinessGained();
                int worthinessGained = MonsterManager.Instance.Active[index].Worthiness.WorthinessTotal;
                if (worthinessGained > 0)
                {
                    CurrentState = EPostCombatMenuState.WorthinessUI;
                }

                // A panel set up before a later monster switches the state receives the older
                // state here; StartBarFillUp later resets each panel's visible bar from the final
                // CurrentState.
                PostCombatMonsterInfos[index].SetUpUIs(MonsterManager.Instance.Active[index], xpGained[index],
                    worthinessGained, MonsterManager.Instance.Active.Count, CurrentState);
            }
        }

        SkillSelectMenu.Close(false);

        StartBarFillUpTimer();



        postMenuDelegateMethod = skillSelectDelegate;

        input.Enable();

        // The callback locks the menu list and toggles input whenever another layer covers or
        // uncovers this one; Close removes the layer.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);

        ShowContinueInputs();

        OpeningAnim?.Open();

        UIController.Instance.SetExplorationHUDVisibility(false);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }

    /// <summary>
    /// Gives every active monster the same xp and worthiness; any positive worthiness starts the
    /// menu in the worthiness view.
    /// </summary>
    public void Open(int xpGained, int worthinessGained, SkillSelectMethod skillSelectDelegate)
    {
        IsOpen = true;
        gameObject.SetActive(true);
        MenuList.Clear(animate: false);
        CurrentState = EPostCombatMenuState.LevelUpUI;

        showLevelUPUI = xpGained > 0;

        for (int index = 0; index < 3; index++)
        {
            if (MonsterManager.Instance.Active.Count <= index)
                PostCombatMonsterInfos[index].DisableMonsterInfo();
            else
            {
                if (worthinessGained > 0)
                {
                    CurrentState = EPostCombatMenuState.WorthinessUI;
                }


                PostCombatMonsterInfos[index].gameObject.SetActive(true);
                PostCombatMonsterInfos[index].SetUpUIs(MonsterManager.Instance.Active[index], xpGained, worthinessGained
                    , MonsterManager.Instance.Active.Count, CurrentState);
            }
        }

        SkillSelectMenu.Close(false);

        StartBarFillUpTimer();

        postMenuDelegateMethod = skillSelectDelegate;

        input.Enable();

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);

        ShowContinueInputs();

        OpeningAnim?.Open();


        UIController.Instance.SetExplorationHUDVisibility(false);
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }



    /// <summary>
    /// Only the panel whose monster equals the given one receives xpGained and worthinessGained.
    /// The others get 0 but are still shown. The state still switches to WorthinessUI when
    /// worthinessGained is positive.
    /// </summary>
    public void Open(Monster monster, int xpGained, int worthinessGained, SkillSelectMethod skillSelectDelegate)
    {
        IsOpen = true;
        gameObject.SetActive(true);
        MenuList.Clear(animate: false);
        CurrentState = EPostCombatMenuState.LevelUpUI;

        showLevelUPUI = xpGained > 0;

        for (int index = 0; index < 3; index++)
        {
            if (MonsterManager.Instance.Active.Count <= index)
                PostCombatMonsterInfos[index].DisableMonsterInfo();
            else
            {
                if (worthinessGained > 0)
                {
                    CurrentState = EPostCombatMenuState.WorthinessUI;
                }


                PostCombatMonsterInfos[index].gameObject.SetActive(true);
                Debug.Log(monster);
                Debug.Log(monster.name);
                bool selectedMonster = MonsterManager.Instance.Active[index] == monster;
                PostCombatMonsterInfos[index].SetUpUIs(MonsterManager.Instance.Active[index],
                    selectedMonster ? xpGained : 0, selectedMonster ? worthinessGained : 0
                    , MonsterManager.Instance.Active.Count, CurrentState);
            }
        }

        SkillSelectMenu.Close(false);

        StartBarFillUpTimer();

        postMenuDelegateMethod = skillSelectDelegate;

        input.Enable();

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);

        ShowContinueInputs();

        OpeningAnim?.Open();


        UIController.Instance.SetExplorationHUDVisibility(false);
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }


    /// <summary>
    /// Opens straight into skill selection for one monster. Only slot 0 is used: it is moved to the
    /// skill-selection position and shows its level-up view. No bar fill or continue prompt is
    /// started, and FinishOneTimeSkillSelection closes the whole menu when the skill menu finishes.
    /// </summary>
    public void Open(Monster monster, SkillSelectMethod skillSelectDelegate, SkillPicker.ELevelUpType levelUpOverride, SkillInstance previousSkill = null)
    {
        IsOpen = true;
        gameObject.SetActive(true);
        MenuList.Clear(animate: false);
        showLevelUPUI = false;
        CurrentState = EPostCombatMenuState.SkillSelectionUI;
        PostCombatMonsterInfos[0].gameObject.SetActive(true);
        PostCombatMonsterInfos[0].SetUpUIs(monster, 0, 0, 1, EPostCombatMenuState.LevelUpUI);
        PostCombatMonsterInfos[0].gameObject.transform.localPosition = SkillSelectionMonsterPosition.transform.localPosition;


        // Slots 1 and 2 are hidden with their monster cleared, so the readiness and worthiness
        // checks treat them as empty.
        for (int index = 1; index < 3; index++)
        {
            PostCombatMonsterInfos[index].DisableMonsterInfo();
        }

        SkillSelectMenu.Close(false);

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);

        SkillSelectMenu.Open(monster, FinishOneTimeSkillSelection, levelUpOverride, keepPreviouslyRolledSkills: false, new List<SkillInstance> { previousSkill });

        postMenuDelegateMethod = skillSelectDelegate;

        input.Enable();

        OpeningAnim?.Open();


        UIController.Instance.SetExplorationHUDVisibility(false);
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }







    /// <summary>
    /// isActiveLayer is true when this menu's layer is on top. Input is toggled only while the menu
    /// is open, so a callback arriving after Close cannot re-enable it.
    /// </summary>
    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        if (MenuList.IsOpen)
        {
            MenuList.SetLocked(!isActiveLayer);
        }

        if (IsOpen)
        {
            if (isActiveLayer)
                input.Enable();
            else
                input.Disable();
        }
    }

    /// <summary>
    /// CurrentState is read only when StartBarFillUp runs, not when the timer starts, so a state
    /// change made right after this call still takes effect.
    /// </summary>
    private void StartBarFillUpTimer()
    {
        Timer.StartTimer(gameObject, BarFillUpDelay, StartBarFillUp);
    }

    /// <summary>
    /// Only active panels animate: the worthiness bar plays in WorthinessUI, and the level-up bar
    /// plays in every other state.
    /// </summary>
    private void StartBarFillUp()
    {
        foreach (PostCombatMonsterInfo postCombatMonsterInfo in PostCombatMonsterInfos)
        {
            if (postCombatMonsterInfo.gameObject.activeSelf)
                postCombatMonsterInfo.StartBarFill
                    (CurrentState == EPostCombatMenuState.WorthinessUI);
        }
    }

    /// <summary>
    /// Input and the state layer are released before postMenuDelegateMethod runs, so the caller
    /// resumes with this menu no longer the active layer.
    /// </summary>
    private void Close(bool useAnimation = true)
    {
        IsOpen = false;
        if (useAnimation)
            OpeningAnim?.Close();
        else
            gameObject.SetActive(false);
        input.Disable();


        GameStateManager.Instance.RemoveStateLayer(this);



        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);



        postMenuDelegateMethod?.Invoke();

        UIController.Instance.SetExplorationHUDVisibility(true);
    }


    /// <summary>
    /// Set on a left press only while the input map is enabled. A click therefore counts only if
    /// both its press and its release happen while the menu accepts input.
    /// </summary>
    private Boolean mousePressedOnThisObject = false;
    private void OnMousePressed()
    {
        if (input.Main.enabled)
            mousePressedOnThisObject = true;
    }

    private void OnMouseReleased()
    {
        if (input.Main.enabled && mousePressedOnThisObject)
        {
            Continue();
        }
        mousePressedOnThisObject = false;
    }

    /// <summary>
    /// Nothing happens until CheckContinue reports that every shown bar has finished, and it
    /// returns false in WorthinessUIDetailed and SkillSelectionUI. In LevelUpUI, or in WorthinessUI
    /// with no xp gained, the menu closes; otherwise the worthiness view is swapped for the
    /// level-up view and the bars restart.
    /// </summary>
    private void Continue()
    {
        if (!input.Main.enabled)
        {
            return;
        }


        if (!CheckContinue())
        {
            return;
        }
        if (CurrentState == EPostCombatMenuState.LevelUpUI || (CurrentState == EPostCombatMenuState.WorthinessUI && !showLevelUPUI))
        {
            Close(false);
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
            return;
        }

        // Swaps the visible sub-UI on every panel, including hidden ones; StartBarFillUp animates
        // only the active panels.
        foreach (PostCombatMonsterInfo postCombatMonsterInfo in PostCombatMonsterInfos)
        {
            if (CurrentState == EPostCombatMenuState.WorthinessUI)
            {
                postCombatMonsterInfo.WorthinessUI.gameObject.SetActive(false);
                postCombatMonsterInfo.LevelUpUI.gameObject.SetActive(true);
            }
        }

        // The timer starts before the state changes, but StartBarFillUp reads CurrentState after
        // the delay, so it fills the level-up bars.
        StartBarFillUpTimer();

        if (CurrentState == EPostCombatMenuState.WorthinessUI)
        {
            CurrentState = EPostCombatMenuState.LevelUpUI;
        }


        ShowContinueInputs();
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
    }

    /// <summary>
    /// Toggles between WorthinessUI and WorthinessUIDetailed, and only when at least one panel has
    /// a badge. From WorthinessUI the detailed view opens only for a non-escape input once every
    /// worthiness bar has finished; from the detailed view, either input closes it. Other states
    /// ignore the call.
    /// </summary>
    public void ShowWorthinessBadgeMenu(bool pressedEscape = false)
    {
        if (!CanShowExpandedBadgesMenu())
        {
            return;
        }

        switch (CurrentState)
        {
            case EPostCombatMenuState.WorthinessUI:
                if (CurrentState == EPostCombatMenuState.WorthinessUI && !pressedEscape)
                {
                    if (!CheckContinue())
                    {
                        return;
                    }

                    CurrentState = EPostCombatMenuState.WorthinessUIDetailed;
                    // The shade layer is opened only on slot 0's detail menu object, while each
                    // panel that holds a monster initialises its own detail menu.
                    ShadeLayer.Instance.Open(PostCombatMonsterInfos[0].WorthinessDetailMenu.gameObject);

                    foreach (PostCombatMonsterInfo postCombatMonsterInfo in PostCombatMonsterInfos)
                    {
                        if (postCombatMonsterInfo.monster != null)
                        {
                            postCombatMonsterInfo.WorthinessDetailMenu.Init((postCombatMonsterInfo.monster));
                        }
                    }
                }
                break;

            case EPostCombatMenuState.WorthinessUIDetailed:

                CurrentState = EPostCombatMenuState.WorthinessUI;

                ShadeLayer.Instance.Close(PostCombatMonsterInfos[0].WorthinessDetailMenu.gameObject);
                // Closes every panel's detail menu, including those of empty slots.
                foreach (PostCombatMonsterInfo postCombatMonsterInfo in PostCombatMonsterInfos)
                {
                    postCombatMonsterInfo.WorthinessDetailMenu.Close();

                }

                break;
            default:
                break;
        }
    }

    public void ShowContinueToSkillSelectionInputs()
    {
        InputDescriptionProxy.InputOptions = InputReminderContinueToSkillSelection;
        InputReminder.Show(InputDescriptionProxy);
    }

    /// <summary>
    /// The reminder is chosen in this order: the worthiness toggle when in a worthiness state with
    /// finished bars and at least one badge; then continue-to-skill-selection when the menu list
    /// has items and badges exist; otherwise the plain continue prompt.
    /// </summary>
    public void ShowContinueInputs()
    {
        if (CurrentState == EPostCombatMenuState.WorthinessUI || CurrentState == EPostCombatMenuState.WorthinessUIDetailed)
        {
            if (CheckContinue() && CanShowExpandedBadgesMenu())
            {
                // The worthiness tutorial is requested every time this prompt is shown.
                DynamicTutorialManager.Instance.ShowTutorial(ETutorial.WorthinessMenuIntroduction);

                InputDescriptionProxy.InputOptions = InputReminderContinueWorthinessToggle;
                InputReminder.Show(InputDescriptionProxy);
                return;
            }
        }

        if (MenuList.List.Count > 0 && CanShowExpandedBadgesMenu())
        {
            InputDescriptionProxy.InputOptions = InputReminderContinueToSkillSelection;
            InputReminder.Show(InputDescriptionProxy);
            return;
        }

        InputDescriptionProxy.InputOptions = InputReminderContinue;
        InputReminder.Show(InputDescriptionProxy);
    }

    public void ShowSelectSkillInputs()
    {
        InputDescriptionProxy.InputOptions = InputReminderSelectSkill;
        InputReminder.Show(InputDescriptionProxy);
    }



    public void ShowSelectSkillWithTooltipsInputs()
    {
        InputDescriptionProxy.InputOptions = InputReminderSelectSkillWithTooltip;
        InputReminder.Show(InputDescriptionProxy);
    }

    /// <summary>
    /// Opens the skill-choice list only when the state is LevelUpUI, this menu owns the top state
    /// layer, the list has entries and every occupied slot's level-up UI can continue. Otherwise it
    /// falls back to the continue reminder on UIController.Instance.PostCombatMenu.
    /// </summary>
    public void CheckIfMenuListShouldBeAbleToBeSelected()
    {
        if (CurrentState == EPostCombatMenuState.LevelUpUI && GameStateManager.Instance.CurrentStateLayer.Source == this)
        {
            if (MenuList.List.Count > 0)
            {
                if (PostCombatMonsterInfos.All(postCombatMonsterInfo => postCombatMonsterInfo.LevelUpUI.CanContinue || postCombatMonsterInfo.monster == null))
                {
                    MenuList.Open();
                    ShowContinueToSkillSelectionInputs();
                    return;
                }
            }
        }

        UIController.Instance.PostCombatMenu.ShowContinueInputs();
    }

    /// <summary>
    /// Shows only the chosen monster's panel at the skill-selection position, and turns off list
    /// selection until SkillSelectMenu calls FinishSkillSelection, which restores the layout.
    /// </summary>
    public void CallSkillSelectionForMonster(Monster monster, SkillPicker.ELevelUpType levelUpOverrid)
    {
        foreach (PostCombatMonsterInfo postCombatMonsterInfo in PostCombatMonsterInfos)
        {
            postCombatMonsterInfo.gameObject.SetActive(postCombatMonsterInfo.monster == monster);
            postCombatMonsterInfo.gameObject.transform.localPosition = SkillSelectionMonsterPosition.transform.localPosition;
        }

        CurrentState = EPostCombatMenuState.SkillSelectionUI;
        MenuList.SetSelecting(false);
        SkillSelectMenu.Open(monster, FinishSkillSelection, levelUpOverrid);
    }

    /// <summary>
    /// Passing null deselects every panel that holds a monster.
    /// </summary>
    public void SelectMonster(Monster monster)
    {
        foreach (PostCombatMonsterInfo postCombatMonsterInfo in PostCombatMonsterInfos)
        {
            postCombatMonsterInfo.SetBackground(postCombatMonsterInfo.monster == monster);
        }
    }


    /// <summary>
    /// Empty slots (monster null) always count as ready; for example, two finished monsters and an
    /// empty third slot give true. LevelUpUI also requires LevelsGainedLeft at or below 0 for each
    /// monster, so pending level-ups block closing.
    /// </summary>
    private bool CheckContinue()
    {
        switch (CurrentState)
        {
            case EPostCombatMenuState.WorthinessUI:

                if (PostCombatMonsterInfos.All(postCombatMonsterInfo => postCombatMonsterInfo.WorthinessUI.CanContinue || postCombatMonsterInfo.monster == null))
                {
                    return true;
                }
                break;

            case EPostCombatMenuState.LevelUpUI:

                if (PostCombatMonsterInfos.All(postCombatMonsterInfo => (postCombatMonsterInfo.LevelUpUI.CanContinue &&
                postCombatMonsterInfo.LevelUpUI.LevelsGainedLeft <= 0) || postCombatMonsterInfo.monster == null))
                {
                    return true;
                }
                break;


            default: break;


        }
        return false;
    }


    /// <summary>
    /// True when at least one panel's badge container has a child. With no badges anywhere, the
    /// detailed view and its prompts are skipped.
    /// </summary>
    private bool CanShowExpandedBadgesMenu()
    {
        if (PostCombatMonsterInfos.All(postCombatMonsterInfo => postCombatMonsterInfo.WorthinessUI.WorthinessBadgeContainer.transform.childCount <= 0))
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Returns to LevelUpUI after one monster's skill pick. If the list still has entries,
    /// selection resumes on its first item; otherwise the list is cleared and closed and every
    /// panel is deselected. Panels for all active monsters are then shown again with the spacing
    /// for the party size, undoing the single-panel layout from CallSkillSelectionForMonster.
    /// </summary>
    private void FinishSkillSelection()
    {
        CurrentState = EPostCombatMenuState.LevelUpUI;

        if (MenuList.List.Count > 0)
        {
            MenuList.SetSelecting(true);
            MenuList.SelectByIndex(0);
        }
        else
        {
            MenuList.Clear(false);
            MenuList.Close();
            SelectMonster(null);
        }

        for (int index = 0; index < 3; index++)
        {
            if (MonsterManager.Instance.Active.Count <= index)
                PostCombatMonsterInfos[index].DisableMonsterInfo();
            else
            {
                var monsterInfo = PostCombatMonsterInfos[index];

                monsterInfo.gameObject.SetActive(true);

                monsterInfo.AdjustPositions(MonsterManager.Instance.Active.Count);

            }
        }


        UIController.Instance.PostCombatMenu.ShowContinueInputs();

    }


    /// <summary>
    /// Used by the skill-selection-only Open. It closes the whole menu, which in turn invokes
    /// postMenuDelegateMethod.
    /// </summary>
    private void FinishOneTimeSkillSelection()
    {
        Close(false);
    }

}
