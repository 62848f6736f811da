/*
 * Runs an in-game bug report form that pauses the game, collects a name, title, category and
 * description, and hands a formatted report to IngameBugReportTool. Awake wires two input maps:
 * the Main map only listens for the open key, and the BugReporting map drives the form while it is
 * open, so Open and FinishClosing swap which map is enabled. The menu rows are registered once, on
 * the first Open, and their registration order fixes the MenuList indices that the category and
 * navigation code depend on. Sending builds a Markdown-style text from the form fields plus a
 * game-state dump from GetAdditionalInformation, and the report tool calls Close when it is done.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

public class IngameBugReportMenu : MonoBehaviour
{
    [Header("Reference - Self")]
    public GameObject UIParent;
    public MenuInputReminder InputReminder;
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxy;

    [Header("References - Other")]
    public MenuList MenuList;
    public TMP_InputField NameInput;
    public TMP_InputField TitleInput;
    public TMP_InputField DescriptionInput;
    public EventSystem InputEventSystem;
    public SpriteRenderer SelectedIndicator;
    public GameObject SendIssueGO;
    public GameObject PrivacyPolicyText;

    [Header("Menu Items - Main")]
    public MenuListItem NameInputField;
    public MenuListItem TitleInputField;
    public MenuListItem DescriptionInputField;
    public MenuListItem SendButton, ShowPolicyButton;
    [Header("Menu Items - Category")]
    public MenuListItem CombatOption, OverworldOption, FeedbackOption, OtherOption;

    [Header("Events")]
    public UnityEvent OnClose;

    /// <summary>
    /// Menu index of the first category row (Combat), since Name and Title occupy indices 0 and 1;
    /// subtracting it from selectedCategory gives a 0-3 offset into both lists below.
    /// </summary>
    private int defaultCategory = 2;
    /// <summary>
    /// Holds a MenuList index (2-5), not a list offset; e.g. Feedback at index 4 gives offset 2,
    /// which is "UI" and x position 165.
    /// </summary>
    private int selectedCategory = 2;
    private List<int> selectedXPositions = new List<int>() { 37, 97, 165, 220 };
    private List<string> categoryOptions = new List<string> { "Combat", "Overworld", "UI", "Other" };

    private bool isSendingBug;
    private bool isShowingPolicy;
    private float previousTimeScale;
    private bool isInitialized;

    public static IngameBugReportMenu Instance;
    public bool IsOpen { get; private set; }
    public InputActions Input { get; private set; }

    private void Awake()
    {
        Instance = this;
        Input = new InputActions();
        Input.Main.ReportBug.started += (value) => { Open(); };
        // With listenForControlKey set, this step is ignored while Ctrl is held.
        Input.BugReporting.Next.started += (value) => {
            ProgressToNextSelection(true);
        };
        Input.BugReporting.Previous.started += (value) => { GoToPreviousSelection(); };
        Input.BugReporting.Confirm.started += (value) => { Confirm(); };
        Input.BugReporting.Close.started += (value) => { Close(); };
        Input.Main.Enable();
        // BugReporting stays off until Open, so form navigation keys do nothing while the menu is
        // closed.
        Input.BugReporting.Disable();

        UIParent.SetActive(false);
    }

    /// <summary>
    /// Item order fixes the indices used everywhere else: Name 0, Title 1, Combat 2, Overworld 3,
    /// Feedback 4, Other 5, Description 6, Send 7, Policy 8. Inserting or reordering rows breaks
    /// the 2-5 ranges in the navigation methods and the defaultCategory offset.
    /// </summary>
    private void InitializeMenuList()
    {
        //Name field
        MenuList.AddMenuItem(NameInputField);
        // Pressing submit in a single-line field moves on to the next row instead of leaving focus
        // in the field.
        NameInput.onSubmit.AddListener((value) =>
        {
            ProgressToNextSelection();
        });
        //Title field
        MenuList.AddMenuItem(TitleInputField);
        TitleInput.onSubmit.AddListener((value) =>
        {
            ProgressToNextSelection();
        });

        //Category options
        MenuList.AddMenuItem(CombatOption);
        MenuList.AddMenuItem(OverworldOption);
        MenuList.AddMenuItem(FeedbackOption);
        MenuList.AddMenuItem(OtherOption);

        //Description field
        MenuList.AddMenuItem(DescriptionInputField);
        // Submit in the description field adds a line break and refocuses the field, so Enter
        // never leaves the description; the user navigates away with the Next or Previous keys
        // instead.
        DescriptionInput.onSubmit.AddListener((value) =>
        {
            DescriptionInput.text += "\n";
            DescriptionInput.ActivateInputField();
        });

        //Buttons
        MenuList.AddMenuItem(SendButton);
        MenuList.AddMenuItem(ShowPolicyButton);

        MenuList.OnItemSelected = OnMenuItemSelected;
        MenuList.OnItemHovered = OnMenuItemHovered;

        isInitialized = true;
    }

    public void Open()
    {
        // Opening is refused during cinematics, so no state layer is pushed and the time scale is
        // untouched.
        if (GameStateManager.Instance.IsCinematic)
            return;

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu);

        IsOpen = true;
        // The current time scale is stored so Close can restore it, and so the success popup knows
        // whether the game was running before.
        previousTimeScale = Time.timeScale;
        Time.timeScale = 0;
        gameObject.SetActive(true);
        UIParent.SetActive(true);

        // Listeners and items are added only once; calling InitializeMenuList again would register
        // duplicate rows and handlers.
        if (!isInitialized)
            InitializeMenuList();

        MenuList.Open(true);

        InputReminder.Show(InputProxy);

        isSendingBug = false;
        SendIssueGO.SetActive(false);

        // Title and description are cleared on each open, but the name field is left as it was, so
        // a reporter's name carries over between reports.
        DescriptionInput.text = "";
        TitleInput.text = "";
        selectedCategory = defaultCategory;
        // Resets the indicator to the Combat slot: 2 - 2 = 0 gives x position 37.
        SelectedIndicator.transform.position = new Vector3(selectedXPositions[selectedCategory - defaultCategory], SelectedIndicator.transform.position.y, SelectedIndicator.transform.position.z);

        PrivacyPolicyText.SetActive(false);

        Input.BugReporting.Enable();
        Input.Main.Disable();
    }

    public void Confirm()
    {
        // Confirm only dismisses the privacy policy text; selecting rows goes through
        // MenuList.OnItemSelected instead.
        if (isShowingPolicy)
        {
            isShowingPolicy = false;
            PrivacyPolicyText.SetActive(false);
            ResumeSelection();
        }
    }

    public void Close()
    {
        // While the policy is visible, Close only hides it and unlocks the list, so a second Close
        // is needed to leave the menu.
        if (isShowingPolicy)
        {
            isShowingPolicy = false;
            PrivacyPolicyText.SetActive(false);
            ResumeSelection();
        }
        else
        {
            IsOpen = false;
            MenuList.Close();
            Time.timeScale = previousTimeScale;
            UIParent.SetActive(false);

            GameStateManager.Instance.RemoveStateLayer(this);

            // The report tool calls Close after sending with isSendingBug still true; the success
            // popup appears only if no send error was flagged, and FinishClosing then runs from
            // the popup callback.
            if(isSendingBug && !SendIssueGO.activeSelf)
            {
                PopupController.Instance.Open(Loca.TEXT("Report Successful"), Loca.TEXT("Your report has been sent."), FinishClosing, null, previousTimeScale > 0);
            }
            else
            {
                FinishClosing();
            }
        }
    }

    private void FinishClosing()
    {
        // Listeners are removed after being invoked, so each callback added through
        // AddOnCloseListener fires for one close only.
        OnClose?.Invoke();
        OnClose.RemoveAllListeners();

        isSendingBug = false;

        Input.Main.Enable();
        Input.BugReporting.Disable();
    }

    public static string GetBuildBranchInformation()
    {
        return "Release Build Demo";
    }

    public static string GetAdditionalInformation()
    {
        // Slot 0 is the game state; both branches then add fifteen more entries (i from 0 to 14),
        // giving slots 1-15 that the numbered placeholders in the format strings read by index.
        List<string> additionalInformationParts = new List<string>();

        //Game state: 0
        additionalInformationParts.Add(GameStateManager.Instance.CurrentState.ToString());

        if(GameStateManager.Instance.IsCombat)
        {
            // Slots start empty in combat, so fields with no data show as blank.
            for(int i = 0; i <= 14; i++)
            {
                additionalInformationParts.Add(string.Empty);
            }

            //Combat state: 1
            additionalInformationParts[1] = CombatStateManager.Instance.State.CurrentState.ID.ToString();

            //Current monster/monster state: 2
            if(CombatController.Instance.CurrentMonster != null)
            {
                additionalInformationParts[2] = GetMonsterName(CombatController.Instance.CurrentMonster) + " State: " + CombatController.Instance.CurrentMonster.State.State.CurrentState.ID.ToString();
            }

            //Triggers: 3
            foreach(CombatStackTrigger trigger in CombatTimeline.Instance.TriggerStack)
            {
                // A trigger without a monster is labeled "Pause".
                string sourceMonster = trigger.Monster != null
                    ? GetMonsterName(trigger.Monster)
                    : "Pause";

                if (trigger is PassiveStackTrigger passiveStackTrigger)
                {
                    string passive = GetReferenceableName(passiveStackTrigger.PassiveInstance.Source);
                    string param = passiveStackTrigger.Param.ToString();
                    string targets = string.Empty;

                    // A passive's target may be a single Monster or a MonsterList; the names in a
                    // list are joined with trailing spaces, and any other target type leaves the
                    // field empty.
                    if(passiveStackTrigger.Target is Monster monster)
                    {
                        targets = GetMonsterName(monster);
                    }
                    else if(passiveStackTrigger.Target is MonsterList monsterList)
                    {
                        foreach(Monster monsterInList in monsterList.Monsters)
                        {
                            targets += GetMonsterName(monsterInList) + " ";
                        }
                    }

                    additionalInformationParts[3] +=
                        $"Trigger: {sourceMonster}. \n+++ Priority {trigger.Priority} \n+++ Delay {trigger.Delay} \n+++ Duration {trigger.Duration} \n+++  Started {trigger.Started} \n+++ Passive {passive} \n+++  Param {param} \n+++  Targets {targets} \n";
                }
                else
                {
                    additionalInformationParts[3] +=
                        $"Trigger: {sourceMonster}. \n+++ Priority {trigger.Priority} \n+++ Delay {trigger.Delay} \n+++  Duration {trigger.Duration} \n+++  Started {trigger.Started} \n";
                }
            }

            //Monsters: 4+
            for (int i = 0; i < CombatController.Instance.AllMonsters.Count; i++)
            {
                Monster monster = CombatController.Instance.AllMonsters[i];
                additionalInformationParts[4 + i] += "*" + GetMonsterName(monster) + "* State: " + monster.State.State.CurrentState.ID.ToString() + "\n+++ Traits: ";

                // isFirst suppresses the " | " separator before the first entry of each list and
                // is reset before each new section.
                bool isFirst = true;
                foreach (PassiveInstance passiveInstance in monster.SkillManager.Traits)
                {
                    additionalInformationParts[4 + i] += $"{(isFirst ? "" : " | ")}{passiveInstance.Trait.Name}";
                    isFirst = false;
                }

                isFirst = true;
                additionalInformationParts[4 + i] += "\n+++ Actions: ";
                foreach (var action in monster.SkillManager.Actions)
                {
                    additionalInformationParts[4 + i] += $"{(isFirst ? "" : " | ")}{action.Action.Name}";
                    isFirst = false;
                }

                isFirst = true;
                additionalInformationParts[4 + i] += "\n+++ Perks: ";
                foreach (PerkInstance perk in monster.Stats.Perks)
                {
                    additionalInformationParts[4 + i] += $"{(isFirst ? "" : " | ")}{perk.Perk.Name}({perk.GetDisplayValue()})";
                    isFirst = false;
                }

                isFirst = true;
                additionalInformationParts[4 + i] += "\n+++ Buffs: ";
                foreach (BuffInstance buff in monster.BuffManager.Buffs)
                {
                    additionalInformationParts[4 + i] += $"{(isFirst ? "" : " | ")}{buff.Buff.Name}({buff.Stacks})";
                    isFirst = false;
                }

                isFirst = true;
                additionalInformationParts[4 + i] += "\n+++ Equipment: ";
                // The equipment line is left as just its heading when the monster has nothing
                // equipped.
                if (monster.Equipment.Equipment != null)
                {
                    additionalInformationParts[4 + i] += monster.Equipment.Equipment.Equipment.Name + " (";
                    foreach (PerkInstance perk in monster.Equipment.Equipment.Affixes)
                    {
                        additionalInformationParts[4 + i] += $"{(isFirst ? "" : " | ")}{perk.Perk.Name}";
                        isFirst = false;
                    }
                    additionalInformationParts[4 + i] += ")";
                }
            }

            //Run count: 14
            additionalInformationParts[14] = ProgressManager.Instance.RunCount.ToString();

            return Loca.TEXT_FORMAT("**Game State:** {0}\nRun Count: {14}" +
                        "\n\n**Combat Information**" +
                        "\nCombat State: {1} \nCurrent Monster: {2} " +
                        "\n\n**Trigger**\n {3}" +
                        "\n\n**Monsters**\n {4} \n\n {5} \n\n {6} \n\n {7} \n\n {8} \n\n {9}",
                        additionalInformationParts.ToArray());
        }
        else
        {
            for (int i = 0; i <= 14; i++)
            {
                // Outside combat, unset slots default to "---", so a missing map or position shows
                // dashes rather than blanks.
                additionalInformationParts.Add("---");
            }

            // The tutorial returns a fixed string without the game state or run count.
            if (ExplorationController.Instance.CurrentArea == EArea.Tutorial)
            {
                return "In Tutorial";
            }

            // Map details are skipped at rest sites and when there is no generator or map; the run
            // count is also filled only inside this block, so otherwise it prints as "---".
            if (LevelGenerator.Instance != null && LevelGenerator.Instance.Map != null && SceneLoader.Instance.CurrentSceneType != ESceneType.RestSite)
            {
                GeneratedMap map = LevelGenerator.Instance.Map;

                //Seed: 1
                additionalInformationParts[1] = map.Seed.ToString();
                //Has monsters: 3
                additionalInformationParts[3] = map.HasGeneratedMonsters ? "Yes" : "No";
                //Monsters: 4
                additionalInformationParts[4] = "";
                MonsterManager.Instance.Active.ForEach(x => additionalInformationParts[4] += x.Name + ";");
                additionalInformationParts[12] = "";

                if (map.MapBubble != null)
                {
                    additionalInformationParts[2] = map.MapBubble.name;
                    additionalInformationParts[13] = map.MapBubbleTier.ToString();
                }

                //Data position: 5
                //Content: 6
                if (map.TryGetPositionDataViaWorldPosition(PlayerMovementController.Instance.transform.position, out PositionData position))
                {
                    additionalInformationParts[5] = position.Area.position.ToString();
                    additionalInformationParts[6] = position.Area.content;
                    additionalInformationParts[7] = position.Area.AreaPrefab?.name;
                    additionalInformationParts[8] = position.Area.PrefabRotation + "°";
                    additionalInformationParts[9] = position.Area.HeightData?.ToString();
                }

                //World position: 10
                additionalInformationParts[10] = PlayerMovementController.Instance.transform.position.ToString();

                //Final position: 11
                additionalInformationParts[11] = map.WorldPositionToDataPosition(PlayerMovementController.Instance.transform.position).ToString();

                //Run count: 14
                additionalInformationParts[14] = ProgressManager.Instance.RunCount.ToString();
            }

            return Loca.TEXT_FORMAT("**Game State:** {0}\nRun Count: {14}" +
                                   "\n\n**Map Information**\nSeed: {1} ({2}; Stage: {13})\nHas monsters: {3}" +
                                   "\n\n**Current Area**\nArea Position: {5} (Content: {6})\nPrefab Information: {7}; {8}; {9}" +
                                   "\n\n**Player**\nWorld Position: {10}\nData Position: {11}\nMonsters: {4}",
                                    additionalInformationParts.ToArray());
        }
    }

    /// <summary>
    /// Prefers the Name of the known subclasses and falls back to the object's name; null yields
    /// the literal "null".
    /// </summary>
    private static string GetReferenceableName(Referenceable referenceable)
    {
        if (referenceable == null)
            return "null";

        if (referenceable is BaseSkill skill)
            return skill.Name;
        else if (referenceable is BaseItem item)
            return item.Name;
        else if (referenceable is Boon boon)
            return boon.Name;
        else if (referenceable is Buff buff)
            return buff.Name;
        else
            return referenceable.name;
    }

    /// <summary>
    /// Marks ownership, e.g. a player monster named Wolf becomes "Wolf (Player)"; null gives
    /// "null".
    /// </summary>
    private static string GetMonsterName(Monster monster)
    {
        if (monster != null)
            return $"{monster.Name}{(monster.BelongsToPlayer ? " (Player)" : " (Enemy)")}";

        return "null";
    }

    #region MenuList
    private void OnMenuItemSelected(MenuListItem menuItem)
    {
        // Every selection first locks the list and opens the overlay keyboard; branches for rows
        // that aren't text fields call ResumeSelection to undo this.
        StopSelection();

        //Name input field
        if (menuItem == NameInputField)
        {
            NameInput.ActivateInputField();
        }
        else if(menuItem == TitleInputField)
        {
            TitleInput.ActivateInputField();
        }
        else if(menuItem == CombatOption || menuItem == OverworldOption || menuItem == FeedbackOption || menuItem == OtherOption)
        {
            // The category is taken from the list position, which works only while the four
            // options sit at indices 2-5.
            selectedCategory = MenuList.CurrentIndex;
            SelectedIndicator.transform.position = new Vector3(selectedXPositions[selectedCategory - defaultCategory], SelectedIndicator.transform.position.y, SelectedIndicator.transform.position.z);
            ResumeSelection();
            // From a category row the next step jumps straight to the description (index 6).
            ProgressToNextSelection();
        }
        else if(menuItem == DescriptionInputField)
        {
            DescriptionInput.ActivateInputField();
        }
        else if (menuItem == SendButton)
        {
            SendIssueGO.SetActive(false);

            isSendingBug = true;

            // An empty name, title or description cancels the send silently and unlocks the list
            // again.
            if (string.IsNullOrEmpty(NameInput.text) ||
                string.IsNullOrEmpty(TitleInput.text) ||
                string.IsNullOrEmpty(DescriptionInput.text))
            {
                isSendingBug = false;
                ResumeSelection();
                return;
            }

            try
            {
                string title = TitleInput.text;
                string description =
                    $"{title}\n\n" +
                    $"**Bug Category:** {categoryOptions[selectedCategory - defaultCategory]}\n" +
                    $"**Version:** {Application.version}\n" +
                    $"**Build/Branch:** {GetBuildBranchInformation()}\n" +
                    $"**Category:** {categoryOptions[selectedCategory - defaultCategory]}\n" +
                    $"**Reporting user:** {NameInput.text}\n" +
                    $"**Description:** \n{DescriptionInput.text}\n" +
                    $"**Language:** {GameController.Instance.LocalisationData.GetCurrentLanguageDisplayString()}\n" +
                    $" **--Additional information--**\n" +
                    $"{GetAdditionalInformation()}";

                // The form is hidden while the coroutine sends; the tool calls Close when
                // finished, which takes the success popup path.
                UIParent.SetActive(false);
                StartCoroutine(IngameBugReportTool.Instance.ReportBug(true, true, description, Close));
            }
            catch (System.Exception exception)
            {
                // If building the report throws, SendIssueGO is shown and nothing is sent; because
                // it is active, a later Close skips the success popup.
                Debug.LogError(exception);
                isSendingBug = false;
                SendIssueGO.SetActive(true);
                ResumeSelection();
            }
        }
        else if (menuItem == ShowPolicyButton)
        {
            // The list stays locked from StopSelection, so navigation is blocked until Confirm or
            // Close hides the policy and resumes selection.
            isShowingPolicy = true;
            PrivacyPolicyText.SetActive(true);
        }
    }

    /// <summary>
    /// Hovering a text field selects it at once, which activates the field for typing; category and
    /// button rows only react when chosen.
    /// </summary>
    private void OnMenuItemHovered(MenuListItem menuItem)
    {
        //Name input field
        if (menuItem == NameInputField)
        {
            MenuList.ItemSelected(MenuList.CurrentSelected);
        }
        else if (menuItem == TitleInputField)
        {
            MenuList.ItemSelected(MenuList.CurrentSelected);
        }
        else if (menuItem == CombatOption || menuItem == OverworldOption || menuItem == FeedbackOption || menuItem == OtherOption)
        {

        }
        else if (menuItem == DescriptionInputField)
        {
            MenuList.ItemSelected(MenuList.CurrentSelected);
        }
        else if (menuItem == SendButton)
        {

        }
    }
    #endregion

    /// <summary>
    /// Locks list navigation and enables the EventSystem so the TMP input fields receive
    /// keystrokes, then shows the overlay keyboard in a mode matching the row.
    /// </summary>
    public void StopSelection()
    {
        MenuList.SetLocked(true);

        InputEventSystem.enabled = true;

        MenuListItem selection = MenuList.CurrentSelected;
        EOverlayKeyboardMode mode = EOverlayKeyboardMode.SingleLine;

        // The name field uses the e-mail layout, the description uses multi-line, and every other
        // row, including non-text rows, uses single-line.
        if (selection == NameInputField)
            mode = EOverlayKeyboardMode.eMail;
        else if(selection == DescriptionInputField)
            mode = EOverlayKeyboardMode.MultiLine;

        Utils.ShowOverlayKeyboard(selection, mode);
    }

    /// <summary>
    /// Disabling the EventSystem stops the input fields from consuming keys while the menu list
    /// handles navigation.
    /// </summary>
    public void ResumeSelection()
    {
        MenuList.SetLocked(false);

        InputEventSystem.enabled = false;
    }

    /// <summary>
    /// Examples: from Title (1) to Combat (2); from any category (2-5) to Description (6), skipping
    /// the other options; from the last row (Policy, 8) back to Name (0).
    /// </summary>
    public void ProgressToNextSelection(bool listenForControlKey = false)
    {
        if (listenForControlKey && Keyboard.current.ctrlKey.isPressed)
            return;

        ResumeSelection();

        if (MenuList.CurrentIndex >= (MenuList.MenuItemCount - 1))
            MenuList.SelectByIndex(0);
        else if (MenuList.CurrentIndex >= 2 && MenuList.CurrentIndex <= 5)
            MenuList.SelectByIndex(6);
        else
            MenuList.SelectByIndex(MenuList.CurrentIndex + 1);
    }

    /// <summary>
    /// Examples: from Name (0) to the last row; from any category back to Title (1); from
    /// Description (6) to Other (5), not to the category that is currently chosen.
    /// </summary>
    public void GoToPreviousSelection()
    {
        ResumeSelection();

        if (MenuList.CurrentIndex <= 0)
            MenuList.SelectByIndex(MenuList.MenuItemCount - 1);
        else if (MenuList.CurrentIndex >= 2 && MenuList.CurrentIndex <= 5)
            MenuList.SelectByIndex(1);
        else
            MenuList.SelectByIndex(MenuList.CurrentIndex - 1);
    }

    public void AddOnCloseListener(UnityAction callback)
    {
        OnClose.AddListener(callback);
    }
}
