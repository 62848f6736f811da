/*
 * Runs the level-up choice for one monster. It offers three rolled skills of the requested kind
 * and a reroll button. When the monster already holds MonsterMaxSkillCount skills of that kind, it
 * also offers a flat max-health bonus. Open rolls the skills through the monster's SkillPicker,
 * fills MenuList and pushes an InMenu state layer. The MenuList selection and hover callbacks
 * wired in Awake then handle all further input. Picking a skill learns it at once or, when the
 * monster is full, hands off to SkillReplaceMenu, which answers through OnSkillToReplaceSelected.
 * Each finished choice calls Close before the delegate given to Open, while a reroll re-enters
 * Open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class SkillSelectMenu : MonoBehaviour
{
    /// <summary>
    /// Called with no arguments once a choice is finished (skill learned, skill replaced or health
    /// bonus taken), always after the menu has closed.
    /// </summary>
    public delegate void SkillSelectMethod();

    public TextMeshPro SelectionTitle;
    public MenuList MenuList;
    public UIOpeningAnim OpeningAnim;
    public KeywordTooltipList TooltipList;
    public MenuListItem RerollSkillsButton;
    public MenuListItem AlternativeBonusButton;
    public List<SkillTooltip> SkillTooltips;
    public SkillReplaceMenu SkillReplaceMenu;
    public Transform SkillReplaceSkillRoot;

    /// <summary>
    /// Skill count per kind (actions or traits) at which a new pick must replace an existing skill
    /// and the health bonus is offered.
    /// </summary>
    public int MonsterMaxSkillCount = 4;
    public int AlternativeMaxHealthBonus = 5;

    private Monster monster;
    private SkillSelectMethod skillSelectDelegate;
    /// <summary>
    /// Skills from earlier rolls in the same level-up, passed to RollThreeSkills; each reroll adds
    /// to it and a plain Open clears it.
    /// </summary>
    private List<SkillInstance> previouslyRolledSkills = new List<SkillInstance>();
    private List<SkillInstance> rolledSkills = new List<SkillInstance>();
    private Vector3 rerollSkillsButtonPos;
    private Vector3 alternativeBonusButtonPos;
    /// <summary>
    /// Where the chosen skill sat before sliding to SkillReplaceSkillRoot; restored when the
    /// replace menu answers.
    /// </summary>
    private Vector3 replaceSkillOriginalPos;
    /// <summary>
    /// True when the monster is already full for the current kind; decides whether the bonus button
    /// is shown and is logged with every pick.
    /// </summary>
    private bool hasMaxHealthButton;


    

    #region INTERFACE
    public bool IsOpen { get; set; }
    public bool TooltipsEnabled { get; set; }
    public SkillPicker.ELevelUpType LevelUpType { get; private set; }
    #endregion


    #region CALLBACKS
    private void Awake()
    {
        MenuList.OnItemSelected = OnMenuItemSelected;
        MenuList.OnItemHovered = OnMenuItemHovered;
        rerollSkillsButtonPos = RerollSkillsButton.transform.localPosition;
        alternativeBonusButtonPos = AlternativeBonusButton.transform.localPosition;
        SkillReplaceMenu.gameObject.SetActive(true);
    }

    private void Start()
    {
        MenuList.Input.Main.ShowTooltips.started += (InputAction.CallbackContext context) =>
        {
            OnShowTooltipsInput();
        };

        MenuList.Input.Main.Interact.started += (InputAction.CallbackContext context) =>
        {
            OpenMonsterInspector();
        };
    }
    #endregion


    /// <summary>
    /// keepPreviouslyRolledSkills appends the current roll to the history for RollThreeSkills,
    /// overridePreviousRolledSkills replaces that history, and with neither the history is cleared.
    /// </summary>
    public void Open(Monster monster, SkillSelectMethod skillSelectDelegate, SkillPicker.ELevelUpType levelUpType, bool keepPreviouslyRolledSkills = false, List<SkillInstance> overridePreviousRolledSkills = null)
    {
        this.monster = monster;
        monster.Stats.Calculate();
        this.skillSelectDelegate = skillSelectDelegate;
        IsOpen = true;
        LevelUpType = levelUpType;
        TooltipsEnabled = true;

        MenuList.Clear();

        if (keepPreviouslyRolledSkills)
        {
            previouslyRolledSkills.AddRange(rolledSkills);
        }
        else if (overridePreviousRolledSkills != null)
        {
            // The caller's list is adopted as is, so later rerolls append to that same list.
            previouslyRolledSkills = overridePreviousRolledSkills;
        }
        else
        {
            previouslyRolledSkills.Clear();
        }

        SelectionTitle.text = GetTitleText(levelUpType);

        // The loop indexes rolledSkills by tooltip position, so the roll must return at least
        // SkillTooltips.Count skills; each MenuListItem then carries the SkillInstance that
        // selection reads back.
        rolledSkills = monster.SkillManager.SkillPicker.RollThreeSkills(true, levelUpType, previouslyRolledSkills);
        for (int i = 0; i < SkillTooltips.Count; i++)
        {
            SkillTooltips[i].Open(rolledSkills[i]);
            SkillTooltips[i].GetComponent<MenuListItem>().SetDisplayable(rolledSkills[i]);
        }

        foreach (SkillTooltip tooltip in SkillTooltips)
        {
            MenuList.AddMenuItem(tooltip.GetComponent<MenuListItem>());
        }

        hasMaxHealthButton = false;
        // The bool picks the kind counted: true counts traits for a trait level-up. With the
        // default limit of 4, a monster holding 4 traits on PickTrait gets the bonus button.
        hasMaxHealthButton = monster.SkillManager.GetSkillTypeCount(levelUpType == SkillPicker.ELevelUpType.PickTrait) >= MonsterMaxSkillCount;

        MenuList.AddMenuItem(RerollSkillsButton);
        RerollSkillsButton.gameObject.SetActive(true);
        RerollSkillsButton.Text.text = Loca.TEXT_FORMAT("Reroll Skills ({0})", InventoryManager.Instance.SkillRerolls);
        RerollSkillsButton.SetDisabled(InventoryManager.Instance.SkillRerolls == 0);

        if (hasMaxHealthButton)
        {
            AlternativeBonusButton.gameObject.SetActive(true);
            MenuList.AddMenuItem(AlternativeBonusButton);
            AlternativeBonusButton.Text.text = Loca.TEXT_FORMAT("+{0} Max Health", AlternativeMaxHealthBonus);
        }

        if (!hasMaxHealthButton) 
        {
            AlternativeBonusButton.gameObject.SetActive(false);
        }
        
        RerollSkillsButton.gameObject.SetActive(true);
        RerollSkillsButton.Text.text = Loca.TEXT_FORMAT("Reroll Skills ({0})", InventoryManager.Instance.SkillRerolls);
        RerollSkillsButton.SetDisabled(InventoryManager.Instance.SkillRerolls == 0);
        MenuList.Open();

        // With the bonus button shown, both buttons keep their Awake positions; alone, the reroll
        // button is centred at x = 0, applied at the end of Open.
        Vector3 originalPositionRerollSkillsButton = rerollSkillsButtonPos;
        if (hasMaxHealthButton)
        {
            AlternativeBonusButton.transform.localPosition = alternativeBonusButtonPos;
        }
        else
        {
            originalPositionRerollSkillsButton.x = 0;
        }

        OpeningAnim?.Open();
        // While this layer exists, GameStateManagerCallBackFunction switches list selection as the
        // layer gains or loses focus; Close removes it.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction, false);
        UIController.Instance.SetExplorationHUDVisibility(false);

        // The tutorial is shown only if a rolled skill is a maverick skill and RunCount is above
        // zero.
        if (rolledSkills.Any(x => x.Skill.MaverickSkill) && ProgressManager.Instance.RunCount > 0) DynamicTutorialManager.Instance.ShowTutorial(ETutorial.MaverickSkillsIntroduction);
        RerollSkillsButton.transform.localPosition = originalPositionRerollSkillsButton;
    }

    /// <summary>
    /// Selection is turned off when another layer sits on top and back on when this one is active;
    /// calls while the list is closed and the layer inactive do nothing.
    /// </summary>
    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        if (MenuList.IsOpen || isActiveLayer)
            MenuList.SetSelecting(isActiveLayer);
    }

    /// <summary>
    /// Acts only when the selected item is a skill tooltip with keywords, so the input does nothing
    /// on the reroll and bonus buttons.
    /// </summary>
    public void OnShowTooltipsInput()
    {
        SkillTooltip tooltip = MenuList.CurrentSelected.GetComponent<SkillTooltip>();
        if (tooltip != null && tooltip.Keywords.Count > 0)
        {
            TooltipsEnabled = !TooltipsEnabled;
            if (TooltipsEnabled)
            {
                OpenTooltipList(MenuList.CurrentSelected);
            }
            else
            {
                TooltipList.Close();
            }
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
        }
    }

    public void OpenMonsterInspector()
    {
        List<Monster> monsters = new List<Monster>();
        monsters.AddRange(CombatController.Instance.PlayerMonsters);
        if (CombatStateManager.Instance.IsCombatLoop) { monsters.AddRange(CombatController.Instance.Enemies); }

        // IndexOf gives -1 when the monster is not listed; Max clamps that to the first entry.
        // Enemies follow the player monsters, and only during the combat loop.
        int startingIndex = Mathf.Max(monsters.IndexOf(monster), 0);
        UIController.Instance.SetMonsterInfoVisibility(true, monsters, ExplorationMonsterInfoMenu.EMonsterInfoState.LimitedMonsterInfo, startingIndex, hasQueueAttachment: true);
    }

    /// <summary>
    /// With useAnimation the object stays active for OpeningAnim to close; otherwise it is hidden
    /// at once. The state layer and HUD are restored either way, and the delegate is not invoked
    /// here.
    /// </summary>
    public void Close(bool useAnimation = false)
    {
        MenuList.Close();
        IsOpen = false;
        if (useAnimation)
        {
            OpeningAnim?.Close(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
        GameStateManager.Instance.RemoveStateLayer(this);
        UIController.Instance.SetExplorationHUDVisibility(true);
    }

    /// <summary>
    /// Dispatches by item identity: reroll, health bonus, or else a skill tooltip whose Displayable
    /// must be a SkillInstance.
    /// </summary>
    private void OnMenuItemSelected(MenuListItem menuItem)
    {
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
        if (menuItem == RerollSkillsButton)
        {
            // One reroll is spent and the discarded roll is logged with no picked skill; Open then
            // runs with keepPreviouslyRolledSkills, so the current three join the history.
            InventoryManager.Instance.RemoveSkillReroll(1);
            DataTracker.Instance.OnSkillPicked(monster, null, rolledSkills, wasRerolled: true, maxHealthOffered: hasMaxHealthButton);
            Open(monster, skillSelectDelegate, LevelUpType, true, null);
        }
        else if (menuItem == AlternativeBonusButton)
        {
            monster.Stats.MaxHealthIncrease += AlternativeMaxHealthBonus;
            DataTracker.Instance.OnSkillPicked(monster, null, rolledSkills, wasRerolled: false, maxHealthOffered: hasMaxHealthButton);
            // Close runs before the delegate here and in the other completing branches, so the
            // delegate always finds the menu shut and its layer removed.
            Close();
            skillSelectDelegate();
        }
        else
        {
            SkillInstance skill = menuItem.Displayable as SkillInstance;
            // The limit is checked for the picked skill's own kind: a Trait source counts traits,
            // anything else counts the other kind.
            if (monster.SkillManager.GetSkillTypeCount(skill.Source is Trait) >= MonsterMaxSkillCount)
            {
                // The other items are hidden and the chosen one slides over 0.2 s to
                // SkillReplaceSkillRoot; OnSkillToReplaceSelected later moves it back and shows
                // everything again.
                foreach (MenuListItem listItem in MenuList.List)
                {
                    if (listItem != menuItem)
                    {
                        listItem.gameObject.SetActive(false);
                    }
                }
                replaceSkillOriginalPos = menuItem.transform.localPosition;
                PositionTweenData menuItemMoveData = new PositionTweenData()
                {
                    startPosition = menuItem.transform.localPosition,
                    endPosition = SkillReplaceSkillRoot.localPosition,
                    duration = 0.2f,
                    type = PositionTweenType.Decelerated,
                };
                PositionTween.StartTween(menuItem.gameObject, menuItemMoveData);
                if (TooltipsEnabled) { TooltipList.Close(); }
                SkillReplaceMenu.Open(monster, skill, OnSkillToReplaceSelected);
            }
            else
            {
                LearnNewSkill(skill);
                Close();
                skillSelectDelegate();
            }
            // Runs right after the replace menu opens as well as after a direct learn, so
            // influences are cleared even if the replacement is then cancelled.
            monster.SkillManager.SkillPicker.ClearLevelUpInfluences();
        }
    }

    /// <summary>
    /// Null means the player backed out; any other value is the skill to drop. This relies on
    /// MenuList.CurrentSelected still being the chosen skill.
    /// </summary>
    private void OnSkillToReplaceSelected(SkillInstance replacedSkill)
    {
        MenuList.CurrentSelected.transform.localPosition = replaceSkillOriginalPos;
        foreach (MenuListItem listItem in MenuList.List)
        {
            listItem.gameObject.SetActive(true);
        }
        if (replacedSkill != null)
        {
            SkillInstance skill = MenuList.CurrentSelected.Displayable as SkillInstance;
            // Unlearning first brings the count under the limit before the new skill is added.
            monster.SkillManager.UnlearnSkill(replacedSkill);
            LearnNewSkill(skill);
            Close();
            skillSelectDelegate();
        }
        else
        {
            if (TooltipsEnabled)
            {
                OpenTooltipList(MenuList.CurrentSelected);
            }
        }
    }

    private void LearnNewSkill(SkillInstance newSkill)
    {
        monster.SkillManager.LearnSkill(newSkill);
        DataTracker.Instance.OnSkillPicked(monster, newSkill, rolledSkills, wasRerolled: false, maxHealthOffered: hasMaxHealthButton);
        StatisticsManager.Instance.IncreaseStatistic(EStatistic.SkillTypeLearned, newSkill);
        StatisticsManager.Instance.IncreaseStatistic(EStatistic.MaverickSkillLearned, newSkill);
    }

    /// <summary>
    /// The reroll button closes the keyword list, and any other item tries to open it. Input hints
    /// use the tooltip variant only for skills with keywords.
    /// </summary>
    private void OnMenuItemHovered(MenuListItem menuItem)
    {
        if (TooltipsEnabled)
        {
            if (menuItem == RerollSkillsButton)
            {
                TooltipList.Close();
            }
            else
            {
                OpenTooltipList(menuItem);
            }
        }

        SkillTooltip tooltip = menuItem.GetComponent<SkillTooltip>();
        if (tooltip != null && tooltip.Keywords.Count > 0)
        {
            UIController.Instance.PostCombatMenu.ShowSelectSkillWithTooltipsInputs();
        }
        else
        {
            UIController.Instance.PostCombatMenu.ShowSelectSkillInputs();
        }
    }

    /// <summary>
    /// The keyword list gets the world-space Y distance from the first list item, or zero for that
    /// item. For example, a first item at y = 2 and a hovered one at y = -1.5 give 3.5.
    /// </summary>
    private void OpenTooltipList(MenuListItem menuItem)
    {
        SkillTooltip tooltip = menuItem.GetComponent<SkillTooltip>();
        float distanceFromFirstOption = 0;
        if (menuItem != MenuList.List[0])
        {
            distanceFromFirstOption = Mathf.Abs(menuItem.transform.position.y - MenuList.List[0].transform.position.y);
        }
        if (tooltip != null)
        {
            TooltipList.Open(tooltip.Keywords, distanceFromFirstOption);
        }
    }

    private string GetTitleText(SkillPicker.ELevelUpType levelUpType)
    {
        switch (levelUpType)
        {
            case SkillPicker.ELevelUpType.PickSpell:
                return Loca.TEXT("Choose a new Action");
            case SkillPicker.ELevelUpType.PickTrait:
                return Loca.TEXT("Choose a new Trait");
            default:
                return "Chose a new: How did you get here?";
        }
    }
}
