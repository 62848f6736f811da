using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Menu for inflicting damage, healing or killing monsters.
/// </summary>
public class CheatMonsterMenu : MonoBehaviour
{
	/// <summary>
	/// Allies lists only player monsters, Enemies only enemies, All both.
	/// </summary>
	public enum MonsterType
	{
		All, Allies, Enemies
	}

	public MenuList MenuList;
	public TextMeshPro DelayText;

	/// <summary>
	/// Whether a delay is used before the monster is killed, for cinematic effect. Toggle using the cheats utility input.
	/// </summary>
	private bool withDelay;
	/// <summary>
	/// Time delayed before the monster dies, in seconds.
	/// </summary>
	public float Delay = 4f;
	private MenuListItem menuItem;

	/// <summary>
	/// Stores if <see cref="CheatMonsterMenu"/> is Open or Close;
	/// </summary>
	public bool IsOpen { get; private set; }
	public InputActions Input
	{
		get; private set;
	}

	/// <summary>
	/// Initialize this instances scale and <see cref="MenuList.OnItemSelected"/> and <see cref="MenuList.OnSelectionCancelled"/>,
	/// and then close this GameObject.
	/// Lastly, initialize a new instance of <see cref="InputActions"/> and add inputs to <see cref="InputActions.Main.CheatsUtilityControl"/>
	/// </summary>
	private void Start()
	{
		transform.localScale = new Vector3(0f, 0f, 1f);
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		gameObject.SetActive(false);
		Input = new InputActions();
		// The toggle only fires while Input is enabled, which Open turns on and Close turns off.
		Input.Main.CheatsUtilityControl.started += (value) => { this.InputCheatsUtility(); };
	}

	/// <summary>
	/// Open the <see cref="CheatMonsterMenu"/> based on the desired <paramref name="monsterType"/>, <br />
	/// After that, activate the more detailed <see cref="TextMeshPro"/> from <see cref="DelayText"/> if the current <see cref="UIController.Cheats"/>
	/// current selected text <see cref="TMP_Text"/> is the same as "Kill Monster", and then update the entry.
	/// </summary>
	/// <param name="monsterType">Type of monster - All, Allies or Enemies</param>
	public void Open(MonsterType monsterType = MonsterType.All)
	{
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);

		MenuList.Clear();
		// Ids index one combined list, player monsters first and enemies after. E.g. 3 player
		// monsters and 2 enemies give players 0-2 and enemies 3 and 4. GetMonsterID reads the id
		// back from the label.
		var id = 0;
		if (monsterType != MonsterType.Enemies)
		{
			foreach (var monster in CombatController.Instance.PlayerMonsters)
			{
				MenuList.AddTextItem($"{monster.Name} - Player - {id}");
				id++;
			}
		}
		else
		{
			// Enemy ids still start after the player monsters, so they match the numbering of the
			// full list.
			id += MonsterManager.Instance.Active.Count;
		}
		if (monsterType != MonsterType.Allies)
		{
			foreach (var monster in CombatController.Instance.Enemies)
			{
				MenuList.AddTextItem($"{monster.Name} - Enemy - {id}");
				id++;
			}
		}

		// The delay label is only shown for Kill Monster, the only action that uses the delay.
		DelayText.gameObject.SetActive(UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text == "Kill Monster");

		Input.Enable();
		MenuList.Open();
		UpdateMenuItemText();
	}

	/// <summary>
	/// Closes the current <see cref="CheatMonsterMenu"/>.
	/// </summary>
	public void Close()
	{
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close();
		Input.Disable();
	}

	/// <summary>
	/// When selecting a monster, perform the behavior chosen in <see cref="UIController.Cheats"/> on it, whether being:
	/// <br /> - Kill:	will activate <see cref="StartKill()"/> (after <see cref="Delay"/> if <see cref="withDelay"/> is set), and close <see cref="UIController.Cheats"/>
	/// <br /> - SetHP:	open <see cref="UIController.Cheats"/> value menu
	/// <br /> - AddBuff:	open <see cref="UIController.Cheats"/> buff add menu
	/// <br /> - ChangeTargetEnemyAction:	open <see cref="UIController.Cheats"/> monster type menu
	/// <br /> - ForceEnemyTarget:	make all enemy actions target the selected monster, then close <see cref="UIController.Cheats"/>
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem)
	{
		// menuItem is kept after Close so GetMonsterID can read its label later, also from the
		// value, buff and skill menus.
		Close();
		this.menuItem = menuItem;
		// Dispatches on the entry chosen in the parent cheats menu; these strings must match its
		// labels exactly.
		switch(UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text)
		{
			case "Kill Monster":
				UIController.Instance.Cheats.Close();
				if (withDelay)
				{
					// The cheats menu is already closed; the kill happens Delay seconds later.
					Timer.StartTimer(gameObject, Delay, StartKill);
				} else
				{
					StartKill();
				}
				break;
			case "Set HP for Monster":
				UIController.Instance.Cheats.ValueMenu.Open(false);
				break;
			case "Add Buff To Monster":
				UIController.Instance.Cheats.BuffAddMenu.Open();
				break;
			case "Change Target Enemy Action":
				UIController.Instance.Cheats.MonsterTypeMenu.Open();
				break;
			case "Force Enemies to Target":
				foreach (var monster in CombatController.Instance.Enemies)
				{
					// Only ids below the player monster count can become forced targets; an enemy
					// id leaves the actions as they are.
					var id = GetMonsterID();
					for (var i = 0; i < monster.AI.PickedActionList.Count; i++)
					{
						var entry = monster.AI.PickedActionList[i];
						if (entry.Action.Action.TargetType == ETargetType.SingleEnemy && id < CombatController.Instance.PlayerMonsters.Count)
						{
							entry.Action.Action.Target = MonsterManager.Instance.Active[id];
							// The list entry is rebuilt as well as the action's target, so both
							// point at the chosen monster.
							monster.AI.PickedActionList[i] = new MonsterAI.PickedActionEntry(entry.Action, MonsterManager.Instance.Active[id]);
						}
					}

					if (monster.AI.PickedAction != null && monster.AI.PickedAction.Action != null && monster.AI.PickedAction.Action.TargetType == ETargetType.SingleEnemy && id < MonsterManager.Instance.Active.Count)
					{
						monster.AI.PickedAction.Action.Target = MonsterManager.Instance.Active[id];
					}
				}

				UIController.Instance.Cheats.Close();
				Close();
				break;
		}
	}

	/// <summary>
	/// Hits the selected monster with a base value of 999.
	/// <br />
	/// Checks if the selected id belongs to the player's active monsters or to the enemies and hits that monster accordingly,
	/// then checks for its death, checks for the end of combat with <see cref="CombatStateManager.CheckEndCombat()"/> and reopens the combat menu.
	/// </summary>
	private void StartKill()
	{
		var combinedstat = new CombinedStat();
		combinedstat.BaseValue = 999;
		var id = GetMonsterID();
		// Ids past the active player monsters are shifted by the player count, e.g. id 4 with 3
		// players hits Enemies[1].
		if (id < MonsterManager.Instance.Active.Count)
		{
			MonsterManager.Instance.Active[id].GetHit(combinedstat, false, null, new System.Collections.Generic.List<EElement>(), null);
			// Death is checked right after the hit and combat end after that, so killing the last
			// monster can end combat.
			MonsterManager.Instance.Active[id].State.CheckDeath();
		} else
		{
			CombatController.Instance.Enemies[id - CombatController.Instance.PlayerMonsters.Count].GetHit(combinedstat, false, null, new System.Collections.Generic.List<EElement>(), null);
			CombatController.Instance.Enemies[id - CombatController.Instance.PlayerMonsters.Count].State.CheckDeath();
		}
		CombatStateManager.Instance.CheckEndCombat();
		CombatUIController.Instance.Menu.Close();
		CombatUIController.Instance.Menu.Open();
	}

	/// <summary>
	/// Using the current active <see cref="menuItem"/> we retrieve the first number in its label with a regular expression and return that as an int.
	/// </summary>
	public int GetMonsterID()
	{
		// The first run of digits in the label is taken, e.g. "X - Enemy - 4" gives 4, so a
		// monster name must hold no digits.
		return int.Parse(Regex.Match(menuItem.Text.text, @"\d+").Value);
	}

	/// <summary>
	/// Label that returns us to <see cref="UIController.Cheats"/> and close the current instance of <see cref="CheatMonsterMenu"/>
	/// </summary>
	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	/// <summary>
	/// Sets <see cref="withDelay"/> as true if it was false or false if it was true. <br />
	/// Finally being updated with a call to <see cref="UpdateMenuItemText"/>.
	/// </summary>
	private void InputCheatsUtility()
	{
		withDelay = !withDelay;
		UpdateMenuItemText();
	}

	/// <summary>
	/// Update the current menu's text <see cref="DelayText"/> with the updated value.
	/// </summary>
	private void UpdateMenuItemText()
	{
		// Produces e.g. "Use Delay: True (Delay: 4)".
		DelayText.text = $"Use Delay: {withDelay} (Delay: {Delay})";
	}
}
