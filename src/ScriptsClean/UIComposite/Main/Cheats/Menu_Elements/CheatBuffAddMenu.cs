/*
 * Adds buffs or debuffs to monsters in combat from the cheat menu. Open lists every buff and then
 * every debuff from Prefabs, and enables an input set whose two actions cycle the add mode (0
 * single, 1 all core buffs, 2 all core debuffs) and raise the stack count. OnItemSelected reads
 * the text selected in the main cheat list to choose the targets: the whole player side, all
 * enemies, or one monster picked earlier in CheatMonsterMenu. The input set is created in Start,
 * so Open relies on Start having run.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ExtensionMethods;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class CheatBuffAddMenu : MonoBehaviour
{
	public bool IsOpen { get; private set; }

	public InputActions Input { get; private set; }

	private void Start()
	{
		base.transform.localScale = new Vector3(0f, 0f, 1f);
		this.MenuList.OnItemSelected = new MenuList.ItemSelectedFunction(this.OnItemSelected);
		this.MenuList.OnSelectionCancelled = new MenuList.SelectionCancelledFunction(this.OnSelectionCancelled);
		base.gameObject.SetActive(false);
		// The actions stay off until Open enables them, and Close disables them again, so the mode
		// and stack keys work only while this menu is shown.
		this.Input = new InputActions();
		this.Input.Main.CheatsUtilityControl.started += delegate(InputAction.CallbackContext _)
		{
			this.InputCheatsUtilityControl();
		};
		this.Input.Main.CheatsUtilityAlt.started += delegate(InputAction.CallbackContext _)
		{
			this.InputCheatsUtilityAlt();
		};
	}

	public void Open()
	{
		this.IsOpen = true;
		ShadeLayer.Instance.Open(base.gameObject, -1f);
		this.Input.Enable();
		this.MenuList.Clear(false, false);
		// Each opening resets the menu to single-add mode with one stack, and both labels are
		// refreshed to match.
		this.currentMode = 0;
		this.currentAmount = 1;
		this.UpdateMenuItemTextControl();
		this.UpdateMenuItemTextAlt();
		foreach (Buff displayable in Prefabs.Instance.AllBuffs)
		{
			this.MenuList.AddDisplayable(displayable, -1, null, null);
		}
		foreach (Buff displayable2 in Prefabs.Instance.AllDebuffs)
		{
			this.MenuList.AddDisplayable(displayable2, -1, null, null);
		}
		this.MenuList.Open(true, 0f);
	}

	public void Close()
	{
		this.IsOpen = false;
		ShadeLayer.Instance.Close(base.gameObject, -1f);
		this.MenuList.Close(true, false);
		this.Input.Disable();
	}

	private void OnItemSelected(MenuListItem menuItem)
	{
		this.MenuList.SetLocked(true, false);
		string text = UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text;
		// flag picks the player side for the shared case below. For "Add (De)Buff(s) To Enemies"
		// it is false, so Enemies is used.
		bool flag = text == "Add (De)Buff(s) To Player";
		switch (text)
		{
		case "Add (De)Buff(s) To Player":
		case "Add (De)Buff(s) To Enemies":
			switch (this.currentMode)
			{
			// Mode 0 adds only the highlighted entry. Modes 1 and 2 ignore which row was picked
			// and add every buff or every debuff.
			case 0:
				this.AddSelectedBuffToMonsterList(flag ? CombatController.Instance.PlayerMonsters : CombatController.Instance.Enemies, menuItem.Displayable as Buff);
				break;
			case 1:
				foreach (Buff buff in GameController.Instance.Prefabs.AllBuffs)
				{
					this.AddSelectedBuffToMonsterList(flag ? CombatController.Instance.PlayerMonsters : CombatController.Instance.Enemies, buff);
				}
				break;
			case 2:
				foreach (Buff buff2 in GameController.Instance.Prefabs.AllDebuffs)
				{
					this.AddSelectedBuffToMonsterList(flag ? CombatController.Instance.PlayerMonsters : CombatController.Instance.Enemies, buff2);
				}
				break;
			}
			break;
		case "Add Buff To Monster":
		{
			// The first run of digits in the monster menu's selected text is read as one index
			// across both sides, player monsters first. With 3 player monsters, "5" gives
			// Enemies[2] and "1" gives PlayerMonsters[1].
			int num = int.Parse(Regex.Match(UIController.Instance.Cheats.CheatMonsterMenu.MenuList.CurrentSelected.Text.text, "\\d+").Value);
			Monster monster = (num >= CombatController.Instance.PlayerMonsters.Count) ? CombatController.Instance.Enemies[num - CombatController.Instance.PlayerMonsters.Count] : CombatController.Instance.PlayerMonsters[num];
			switch (this.currentMode)
			{
			case 0:
				// This branch passes the Aethermancer as the second argument and does not
				// recalculate Stats. AddSelectedBuffToMonsterList passes each monster itself and
				// recalculates.
				monster.BuffManager.AddBuff(menuItem.Displayable as Buff, CombatController.Instance.Aethermancer, null, this.currentAmount);
				break;
			case 1:
				foreach (Buff buff3 in GameController.Instance.Prefabs.AllBuffs)
				{
					monster.BuffManager.AddBuff(buff3, CombatController.Instance.Aethermancer, null, this.currentAmount);
				}
				break;
			case 2:
				foreach (Buff buff4 in GameController.Instance.Prefabs.AllDebuffs)
				{
					monster.BuffManager.AddBuff(buff4, CombatController.Instance.Aethermancer, null, this.currentAmount);
				}
				break;
			}
			break;
		}
		}
		// This runs after every branch, including when the main text matched no case and nothing
		// was added. It then closes both this menu and the cheat UI.
		CombatController.Instance.Timeline.UpdateTimeline();
		this.Close();
		UIController.Instance.Cheats.Close();
	}

	private void OnSelectionCancelled()
	{
		this.Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	/// <summary>
	/// Each monster in the list gets the buff at the current stack count, and its Stats are
	/// recalculated right after.
	/// </summary>
	private void AddSelectedBuffToMonsterList(List<Monster> monsters, Buff buff)
	{
		foreach (Monster monster in monsters)
		{
			monster.BuffManager.AddBuff(buff, monster, null, this.currentAmount);
			monster.Stats.Calculate(true);
		}
	}

	private void InputCheatsUtilityControl()
	{
		this.currentMode++;
		// The mode wraps from 2 back to 0, so it stays within the three cases
		// UpdateMenuItemTextControl handles.
		if (this.currentMode > 2)
		{
			this.currentMode = 0;
		}
		this.UpdateMenuItemTextControl();
	}

	private void InputCheatsUtilityAlt()
	{
		// The stack count only goes up while the menu is open; the next Open resets it to 1.
		int num = this.currentAmount + 1;
		this.currentAmount = num;
		this.UpdateMenuItemTextAlt();
	}

	private void UpdateMenuItemTextControl()
	{
		switch (this.currentMode)
		{
		case 0:
			this.AddMode.text = "Simply Add Buff";
			return;
		case 1:
			this.AddMode.text = "Add All Core Buffs";
			return;
		case 2:
			this.AddMode.text = "Add All Core Debuff's";
			return;
		default:
			this.AddMode.text = "This message shouldn't be shown. Please forward the warning in the log to a Programmer (preferably Robin)!";
			Debug.LogWarning("The current mode is not a value it is supposed to be. Please verify why this is happening");
			return;
		}
	}

	private void UpdateMenuItemTextAlt()
	{
		this.Amount.text = "Stacks: " + this.currentAmount;
	}

	public MenuList MenuList;

	public TextMeshPro AddMode;

	public TextMeshPro Amount;

	private int currentMode;

	private int currentAmount = 1;
}
