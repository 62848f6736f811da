using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cheat menu that lists the weights with which a <see cref="Monster"/> picks its skills
/// </summary>
public class CheatSkillWeightMenu : MonoBehaviour
{
	public MenuList MenuList;
	/// <summary>
	/// Becomes true whenever it is a trait (<see cref="MenuListItem.Displayable"/> is <see cref="Trait"/>), false for action tooltips
	/// </summary>
	public bool isTrait;
	/// <summary>
	/// The monster whose skills we're checking the weights of
	/// </summary>
	public Monster monster { get; set; }

	/// <summary>
	/// Keeps track whether this instance of <see cref="CheatSkillWeightMenu"/> is open or close.
	/// </summary>
	public bool IsOpen { get; private set; }

	private void Start()
	{
		transform.localScale = new Vector3(0f, 0f, 1f);
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The weights are recomputed on every Open, so the list reflects the monster's state at that
	/// moment.
	/// </summary>
	public void Open()
	{
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);

		MenuList.Clear();
		var skillList = GetAllBaseSkills();
		for (int i = 0; i < skillList.Count; i++)
		{
			// Weight rounded to 2 decimal places
			MenuList.AddTextItem($"{Math.Round(skillList[i].Weight, 2)}\t{skillList[i].Skill.Name}");
		}

		MenuList.Open();
	}

	private List<SkillPicker.WeightedSkill> GetAllBaseSkills()
	{
		if (isTrait)
		{
			return monster.SkillManager.SkillPicker.DetermineWeightedTraits();
		}
		return monster.SkillManager.SkillPicker.DetermineWeightedActions(false);
	}

	public void Close()
	{
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close();
	}

	private void OnItemSelected(MenuListItem menuItem)
	{

	}

	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}
}
