using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Cheat menu listing every <see cref="EStat"/>, to modify or clean the buffs of a <see cref="Monster"/>
/// </summary>
public class CheatMonsterStatsMenu : MonoBehaviour
{
	/// <summary>
	/// Modes must stay contiguous from 0 in this order: InputCheatsUtility steps through them by
	/// incrementing, and UpdateMenuItemText wraps using the number of names.
	/// </summary>
	public enum EMonsterStatsSelectMode
	{
		ModifyStat,
		CleanStat,
		CleanAll
	}

	public MenuList MenuList;
	public TextMeshPro CurrentMode;
	private EMonsterStatsSelectMode monsterStatsSelectMode;

	/// <summary>
	/// Stores weather <see cref="CheatMonsterStatsMenu"/> is open or close.
	/// </summary>
	public bool IsOpen { get; private set; }
	public InputActions Input
	{
		get; private set;
	}

	/// <summary>
	/// Adds methods to <see cref="MenuList"/> for selecting an option and cancelling, closes the current instance
	/// and adds inputs to <see cref="InputActions.Main.CheatsUtilityControl"/>.
	/// </summary>
	private void Start()
	{
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		gameObject.SetActive(false);
		Input = new InputActions();
		// The handler only fires while Input is enabled, which is between Open or
		// ReturnFromSubMenu and Close. Open and Close call Input, so they need Start to have run
		// first.
		Input.Main.CheatsUtilityControl.started += (value) => { this.InputCheatsUtility(); };
	}

	/// <summary>
	/// Method that allows for the opening of the <see cref="CheatMonsterStatsMenu"/>.
	/// </summary>
	public void Open()
	{
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);
		Input.Enable();

		MenuList.Clear();

		// Every fresh Open starts back in ModifyStat, whatever mode was last shown.
		monsterStatsSelectMode = EMonsterStatsSelectMode.ModifyStat;
		UpdateMenuItemText();

		foreach (var stat in Enum.GetValues(typeof(EStat)))
		{
			// Item text is the enum name so that OnItemSelected can parse it back into an EStat.
			// If the label changes, parsing fails and the selection does nothing.
			MenuList.AddTextItem(stat.ToString());
		}

		MenuList.Open();
	}

	/// <summary>
	/// Method that allows for the closing of the <see cref="CheatMonsterStatsMenu"/>.
	/// </summary>
	public void Close()
	{
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close();
		Input.Disable();
	}

	/// <summary>
	/// Applies the selected stat according to the current mode, ranging from ModifyStat, CleanStat or CleanAll.
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem)
	{
		// Closing first disables this menu's input before the value menu or the parent close takes
		// over.
		Close();

		if (Enum.TryParse(menuItem.Text.text, out EStat parsedStat))
		{
			switch (monsterStatsSelectMode)
			{
				case EMonsterStatsSelectMode.ModifyStat:
					UIController.Instance.Cheats.ValueMenu.Open(parsedStat);
					break;
				case EMonsterStatsSelectMode.CleanStat:
					UIController.Instance.Cheats.ValueMenu.RemoveBuff(parsedStat);
					UIController.Instance.Cheats.Close();
					break;
				case EMonsterStatsSelectMode.CleanAll:
					// The parsed stat is ignored here, but the label still has to parse for this
					// branch to run.
					UIController.Instance.Cheats.ValueMenu.RemoveAllBuffs();
					UIController.Instance.Cheats.Close();
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Closes the current instance and route access back to the parent <see cref="UIController.Cheats"/> Menu.
	/// </summary>
	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	/// <summary>
	/// When called, reset <see cref="monsterStatsSelectMode"/> back to default <see cref="EMonsterStatsSelectMode.ModifyStat"/>
	/// and then reopen <see cref="MenuList"/>.
	/// </summary>
	public void ReturnFromSubMenu()
	{
		// Unlike Open, this keeps the existing items and only resets the mode.
		monsterStatsSelectMode = EMonsterStatsSelectMode.ModifyStat;
		UpdateMenuItemText();

		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);
		MenuList.Open();
		Input.Enable();

	}

	/// <summary>
	/// Switches <see cref="monsterStatsSelectMode"/> to the next mode and updates the mode text.
	/// </summary>
	private void InputCheatsUtility()
	{
		// This can step one past the last mode. For example, CleanAll (2) + 1 = 3, and
		// UpdateMenuItemText turns that back into ModifyStat.
		monsterStatsSelectMode++;
		UpdateMenuItemText();
	}

	/// <summary>
	/// Check if <see cref="monsterStatsSelectMode"/> is past the last value of its enum type,
	/// If it is, we reset it back to default <see cref="EMonsterStatsSelectMode.ModifyStat"/> then update the monster menu UI with the current state.
	/// </summary>
	private void UpdateMenuItemText()
	{
		if ((int)monsterStatsSelectMode >= Enum.GetNames(typeof(EMonsterStatsSelectMode)).Length)
		{
			monsterStatsSelectMode = EMonsterStatsSelectMode.ModifyStat;
		}

		CurrentMode.text = "Current Mode is: " + monsterStatsSelectMode.ToString();
	}
}
