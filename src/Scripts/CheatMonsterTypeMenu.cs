using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cheat Version of <see cref="MonsterTypeMenu"/>, utilizes the same logic as the normal <see cref="MonsterTypeMenu"/> minus Animations
/// </summary>
public class CheatMonsterTypeMenu : MonoBehaviour
{

	public MenuList MenuList;

	/// <summary>
	/// Keeps track if <see cref="CheatMonsterTypeMenu"/> is open or close
	/// </summary>
	public bool IsOpen { get; private set; }

	/// <summary>
	/// Resets this instances scale,
	/// Add methods for <see cref="MenuList.OnItemSelected"/> and <see cref="MenuList.OnSelectionCancelled"/>
	/// before closing this <see cref="GameObject"/>.
	/// </summary>
	private void Start()
	{
		// Only X and Y are zeroed. Z stays at 1.
		transform.localScale = new Vector3(0f, 0f, 1f);
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Open the <see cref="CheatMonsterTypeMenu"/> and fill the <see cref="MenuList"/> with all of the current <see cref="Monster"/>s
	/// </summary>
	public void Open()
	{
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);

		MenuList.Clear();

		// Item i matches MonsterTypes[i], including null entries, which get a null label.
		// OnItemSelected relies on this alignment when it indexes by CurrentIndex.
		var monsterTypes = GetAllMonsterTypes();
		for (int i = 0; i < monsterTypes.Count; i++)
		{
			MenuList.AddTextItem(monsterTypes[i]?.GetName());
		}

		MenuList.Open();
	}

	/// <summary>
	/// Closes the current <see cref="CheatMonsterTypeMenu"/>.
	/// </summary>
	public void Close()
	{
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close();
	}

	/// <summary>
	/// Unlocks the current <see cref="MenuList"/>.
	/// </summary>
	public void ReturnFromSubMenu()
	{
		MenuList.SetLocked(false);
	}

	/// <summary>
	/// Returns a new list of <see cref="MonsterType"/> from <see cref="GameController.Instance"/> <see cref="GameController.MonsterTypes"/>
	/// </summary>
	private List<MonsterType> GetAllMonsterTypes()
	{
		// Each call takes a new shallow copy. The selection indexes a fresh copy, so
		// GameController.MonsterTypes must keep its order and count while this menu is open.
		return new List<MonsterType>(GameController.Instance.MonsterTypes);
	}

	/// <summary>
	/// Locks the current <see cref="MenuList"/> and opens the skills menu with the selected <see cref="MonsterType"/> and the current <see cref="CheatSkillsMenu.ESkillType"/>
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem)
	{
		// The menu stays open but locked while the skills menu is shown. ReturnFromSubMenu unlocks
		// it.
		MenuList.SetLocked(true);
		var type = GetCurrentSkillType();
		UIController.Instance.Cheats.SkillsMenu.Open(GetAllMonsterTypes()[MenuList.CurrentIndex], type);
	}

	/// <summary>
	/// Checks the text label from the currently active skill that is the same as <see cref="CheatSkillsMenu.ESkillType.Action"/>, else returns <see cref="CheatSkillsMenu.ESkillType.Traits"/>
	/// </summary>
	private CheatSkillsMenu.ESkillType GetCurrentSkillType()
	{
		// We need to differentiate between grant and perform action, as well as enemy target action (the third param)
		switch(UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text)
        {
			// These must match the parent cheats menu labels exactly. Any other label, or a
			// renamed one, falls through to Traits.
			case "Grant Action":
            case "Change Target Enemy Action":
            case "Perform Action":
				return CheatSkillsMenu.ESkillType.Action;
		}
        return CheatSkillsMenu.ESkillType.Traits;
    }

	/// <summary>
	/// Allows for the going back process to the parent <see cref="UIController.Cheats"/> menu and close the current menu
	/// </summary>
	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}
}
