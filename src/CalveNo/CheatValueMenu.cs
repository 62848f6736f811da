/*
 * A Unity popup lists numeric values and applies the chosen one to whichever cheat is highlighted
 * in the parent cheats menu: stat changes for player or enemy monsters, the next combat level, XP,
 * worthiness, aether crystals, or one monster's health. Open fills the list and enables input, and
 * choosing a value or cancelling closes it again. Stat changes go through one buff prefab whose
 * first passive effect, a PassiveStatChanger, holds the per-stat changes, and each monster's stats
 * are recalculated after every change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class CheatValueMenu : MonoBehaviour
{
	public EStat Stat { get; private set; }

	public InputActions Input { get; private set; }

	public GameObject StatChangerBuff;

	public MenuList MenuList;

	public bool IsOpen { get; private set; }

	public TextMeshPro CurrentMode;

	private EModifyType modifyType;
	private bool useFloatNumbers;

	private void Start()
	{
		// Starts with zero width and height and inactive; Open hands the object to ShadeLayer to
		// show it.
		transform.localScale = new Vector3(0, 0, 1);
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		gameObject.SetActive(false);

		Input = new InputActions();
		// The actions are enabled only between Open and Close, so the mode can be cycled only
		// while the menu is open.
		Input.Main.CheatsUtilityControl.started += value => InputCheatsUtility();
	}

	public void Open(EStat stat)
	{
		CurrentMode.gameObject.SetActive(true);

		IsOpen = true;
		this.Stat = stat;
		ShadeLayer.Instance.Open(gameObject, -1f);
		Input.Enable();

		MenuList.Clear(false, false);

		// Each stat-based open starts again in Add mode, whatever mode was used last time.
		modifyType = EModifyType.Add;
		UpdateMenuItemText();
		
		// Float stats get fractional choices as well as whole numbers.
		useFloatNumbers = CombinedStat.IsFloatStat(stat);
		AddNumbers();
		
		UpdateMenuItemText();

		MenuList.Open(true, 0f);
	}

	public void Open(bool useFloatNumbers = false)
	{
		// Used by cheats that have no modify mode, so the mode label is hidden and modifyType is
		// left as it was.
		CurrentMode.gameObject.SetActive(false);
		
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject, -1f);
		Input.Enable();

		MenuList.Clear(false, false);

		this.useFloatNumbers = useFloatNumbers;
		AddNumbers();

		UpdateMenuItemText();
		
		MenuList.Open(true, 0f);
	}

	private void AddNumbers()
	{
		if(useFloatNumbers)
			AddFloatNumbers();
		
		AddIntNumbers();
	}

	private void AddFloatNumbers()
	{
		// Rounding to two places removes the error that builds up from adding 0.05f, so a value
		// like 0.15000001 is listed as 0.15.
		for (float i = 0.0f; i < 1f; i += 0.05f)
		{
			MenuList.AddTextItem(Math.Round(i, 2).ToString(CultureInfo.CreateSpecificCulture("en-GB")));
		} 
		
		for (int i = 1; i <= 10; i++)
		{
			MenuList.AddTextItem(i.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
		}
	}

	private void AddIntNumbers()
	{
		for (int i = 0; i <= 9; i++) 
			MenuList.AddTextItem(i.ToString(CultureInfo.CreateSpecificCulture("en-GB")));

		// The step is 10 for float stats (10, 20 … 90) and 5 otherwise (10, 15 … 90, 17 entries).
		for (int i = 10; i <= 90; i += useFloatNumbers ? 10 : 5)
			MenuList.AddTextItem(i.ToString(CultureInfo.CreateSpecificCulture("en-GB")));

		for (int i = 100; i <= 600; i += 50)
			MenuList.AddTextItem(i.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
	}

	public void RemoveBuff(EStat stat)
	{
		// Picks the target by the exact text of the parent menu's selection, and any other text
		// goes to the enemies.
		if (UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text == "Change Stat(s) for Player")
		{
			RemoveBuff(CombatController.Instance.PlayerMonsters, stat);
		}
		else
		{
			RemoveBuff(CombatController.Instance.Enemies, stat);
		}
	}
	
	public void RemoveAllBuffs()
	{
		if (UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text == "Change Stat(s) for Player")
		{
			RemoveAllBuffs(CombatController.Instance.PlayerMonsters);
		}
		else
		{
			RemoveAllBuffs(CombatController.Instance.Enemies);
		}
	}

	public void Close()
	{
		MenuList.Close(true, false);
		ShadeLayer.Instance.Close(gameObject, -1f);
		Input.Disable();

		IsOpen = false;
	}

	private void OnItemSelected(MenuListItem menuItem)
	{
		// The cheat is chosen by its label text; a label that matches no case changes nothing, but
		// both menus still close.
		string subMenuCheat = UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text;
		switch (subMenuCheat)
		{
			case "Change Stat(s) for Player":
				// Parsing with en-GB reads the dot in values such as "0.05" as a decimal point.
				ModifyBuff(CombatController.Instance.PlayerMonsters, float.Parse(menuItem.Text.text, CultureInfo.CreateSpecificCulture("en-GB")));
				UIController.Instance.Cheats.MonsterStatsMenu.Close();
				break;
			case "Change Stat(s) for Enemies":
				ModifyBuff(CombatController.Instance.Enemies, float.Parse(menuItem.Text.text, CultureInfo.CreateSpecificCulture("en-GB")));
				UIController.Instance.Cheats.MonsterStatsMenu.Close();
				break;
			case "Set Next Combat Level":
				UIController.Instance.Cheats.PrototypeScript.CurrentLevel = int.Parse(menuItem.Text.text);
				break;
			case "Gain XP":
				UIController.Instance.PostCombatMenu.Open(int.Parse(menuItem.Text.text), 0, null);
				break;
			case "Gain Worthiness":
				UIController.Instance.PostCombatMenu.Open(0, int.Parse(menuItem.Text.text), null);
				break;
			case "Gain Aether Crystals":
				ProgressManager.Instance.AddAetherCrystals(int.Parse(menuItem.Text.text));
				break;
			case "Set HP for Monster":
				{
					// The index is the first run of digits in the highlighted monster label;
					// indexes past the player list go to Enemies, so with 3 player monsters, 4
					// becomes Enemies[1]. Only the player branch refreshes a health bar.
					int playerIndex = int.Parse(Regex.Match(UIController.Instance.Cheats.CheatMonsterMenu.MenuList.CurrentSelected.Text.text, @"\d+").Value);
					if (playerIndex < CombatController.Instance.PlayerMonsters.Count)
					{
						CombatController.Instance.PlayerMonsters[playerIndex].Stats.CurrentHealth = int.Parse(menuItem.Text.text);
						CombatController.Instance.PlayerMonsters[playerIndex].PlayerMonsterHUD.HealthBar.UpdateHealthBar();
					}
					else
					{
						CombatController.Instance.Enemies[playerIndex - CombatController.Instance.PlayerMonsters.Count].Stats.CurrentHealth = int.Parse(menuItem.Text.text);
					}

					break;
				}
		}
		
		Close();
		UIController.Instance.Cheats.Close();
	}

	private void ModifyBuff(List<Monster> monsters, float value)
	{
		foreach (Monster monster in monsters)
		{
			// The stat-changer buff is added only once per monster, and later changes reuse the
			// same instance.
			if (monster.BuffManager.GetBuff(StatChangerBuff.GetComponent<Buff>()) == null)
			{
				monster.BuffManager.AddBuff(StatChangerBuff.GetComponent<Buff>(), monster, null, 1);
			}

			PassiveStatChanger passive = (PassiveStatChanger)monster.BuffManager.GetBuff(StatChangerBuff.GetComponent<Buff>()).PassiveEffectList[0];

			// The stat comes from the text highlighted in the stats menu, not from Stat; if that
			// text is not an EStat name, nothing is changed but stats are still recalculated.
			if (Enum.TryParse(UIController.Instance.Cheats.MonsterStatsMenu.MenuList.CurrentSelected.Text.text,
				    out EStat stat))
			{
				passive.ModifyStat(modifyType, stat , value);
			}
			
			monster.Stats.Calculate(true);
		}
	}

	private void RemoveBuff(List<Monster> monsters, EStat stat)
	{
		foreach (Monster monster in monsters)
		{
			if (monster.BuffManager.GetBuff(StatChangerBuff.GetComponent<Buff>()) == null)
			{
				return;
			}

			BuffInstance buff = monster.BuffManager.GetBuff(StatChangerBuff.GetComponent<Buff>());

			PassiveStatChanger passive = (PassiveStatChanger)buff.PassiveEffectList[0];
			passive.RemoveStatModification(buff, stat);
			
			monster.Stats.Calculate(true);
		}
	}
	
	private void RemoveAllBuffs(List<Monster> monsters)
	{
		foreach (Monster monster in monsters)
		{
			if (monster.BuffManager.GetBuff(StatChangerBuff.GetComponent<Buff>()) == null)
			{
				return;
			}

			BuffInstance buff = monster.BuffManager.GetBuff(StatChangerBuff.GetComponent<Buff>());

			PassiveStatChanger passive = (PassiveStatChanger)buff.PassiveEffectList[0];
			passive.Clear(buff);
			
			monster.Stats.Calculate(true);
		}
	}

	private void OnSelectionCancelled()
	{
		Close();
		// Cancelling goes back to the stats submenu instead of closing the whole cheats menu.
		UIController.Instance.Cheats.MonsterStatsMenu.ReturnFromSubMenu();
	}

	private void InputCheatsUtility()
	{
		modifyType++;
		UpdateMenuItemText();
	}

	private void UpdateMenuItemText()
	{
		// Cycling wraps to Set once the numeric value reaches the number of declared names.
		if ((int)modifyType >= Enum.GetNames(typeof(EModifyType)).Length)
		{
			modifyType = EModifyType.Set;
		}

		CurrentMode.text = "Current Mode is: " + modifyType;
	}
}
