/*
 * Lets the player pick one of a monster's skills to give up for a new skill. Open fills the list
 * according to the new skill's kind. For a trait, that means every trait except the signature
 * trait; for an action, every action that is neither temporary nor a default attack. Those skills
 * are bound to the preset tooltips, whose MenuListItems become the menu entries. Both selecting
 * and cancelling go through FinishSelection, which clears the stored callback, closes the menu and
 * removes its state layer, then invokes the callback once with the chosen skill or null.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Opened from the <see cref="SkillSelectMenu"/> when the monster already has the maximum number of skills of the new skill's type:
/// the player picks the skill that is forgotten for the new one, or cancels (the callback then gets null).
/// </summary>
public class SkillReplaceMenu : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject UiParent;
    public TextMeshPro Title;
    public MenuList MenuList;
    [Tooltip("One tooltip per replaceable skill, in the order of the monster's skills")]
    public List<SkillTooltip> SkillTooltips;

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Held only between Open and FinishSelection.
    /// </summary>
    private Action<SkillInstance> replaceCallback;
    /// <summary>
    /// Parallel to the menu entries: entry i is replaceableSkills[i], which lets OnMenuItemSelected
    /// turn an entry's index into a skill.
    /// </summary>
    private readonly List<SkillInstance> replaceableSkills = new List<SkillInstance>();

    private void Awake()
    {
        MenuList.OnItemSelected = OnMenuItemSelected;
        MenuList.OnSelectionCancelled = OnCancel;
        UiParent.SetActive(false);
    }

    public void Open(Monster monster, SkillInstance newSkill, Action<SkillInstance> replaceCallback)
    {
        this.replaceCallback = replaceCallback;
        IsOpen = true;
        UiParent.SetActive(true);

        bool isTrait = newSkill.Source is Trait;
        Title.text = isTrait ? Loca.TEXT("Choose a Trait to replace") : Loca.TEXT("Choose an Action to replace");

        replaceableSkills.Clear();
        if (isTrait)
        {
            // Traits are compared by ID, so the signature trait is never offered for replacement.
            int signatureTraitId = monster.SkillManager.GetSignatureTrait().GetComponent<Trait>().ID;
            foreach (SkillInstance skill in monster.SkillManager.Traits)
            {
                if (skill.Trait.ID != signatureTraitId)
                {
                    replaceableSkills.Add(skill);
                }
            }
        }
        else
        {
            foreach (SkillInstance skill in monster.SkillManager.Actions)
            {
                if (!skill.IsTemporary && !skill.Action.IsActionType(EActionType.DefaultAttack))
                {
                    replaceableSkills.Add(skill);
                }
            }
        }

        MenuList.Clear(false);
        // Tooltips beyond the number of replaceable skills are hidden, and skills beyond the
        // number of tooltips get no entry. Example: with 4 tooltips and 3 skills, the fourth
        // tooltip is hidden and the menu has 3 entries.
        for (int i = 0; i < SkillTooltips.Count; i++)
        {
            bool isUsed = i < replaceableSkills.Count;
            SkillTooltips[i].gameObject.SetActive(isUsed);

            if (isUsed)
            {
                SkillTooltips[i].Open(replaceableSkills[i]);
                MenuListItem item = SkillTooltips[i].GetComponent<MenuListItem>();
                item.SetDisplayable(replaceableSkills[i]);
                MenuList.AddMenuItem(item);
            }
        }

        MenuList.Open();
        // Registered with this menu as key; Close removes the same layer.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, MenuList.SetSelecting);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }

    public void Close()
    {
        IsOpen = false;
        MenuList.Close(true, false);
        UiParent.SetActive(false);
        GameStateManager.Instance.RemoveStateLayer(this);
    }

    private void OnMenuItemSelected(MenuListItem menuItem)
    {
        SkillInstance replacedSkill = replaceableSkills[MenuList.List.IndexOf(menuItem)];
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
        FinishSelection(replacedSkill);
    }

    private void OnCancel()
    {
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");
        FinishSelection(null);
    }

    private void FinishSelection(SkillInstance replacedSkill)
    {
        Action<SkillInstance> callback = replaceCallback;
        // Cleared before Close and the call, so the callback runs at most once and may reopen this
        // menu with a new callback without it being overwritten.
        replaceCallback = null;
        Close();
        callback?.Invoke(replacedSkill);
    }
}
