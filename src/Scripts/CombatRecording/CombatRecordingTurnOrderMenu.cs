/*
 * Lets a cheat menu edit each team's turn order, which team acts first and which monsters can
 * still act, then writes the result to the combat recorder. Open copies the given monster data
 * into the player and enemy list items. Selecting a monster moves it to the front of its team's
 * order, and the Interact action toggles whether it can still act. Every change ends in
 * UpdateButtons, which redraws the labels. Close reads the data back from the items in slot order
 * and passes it to CombatRecorder.SetTurnOrder. Cancelling the menu closes it and returns to the
 * cheats menu.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static MenuList;

public class CombatRecordingTurnOrderMenu : MonoBehaviour
{
	public bool IsOpen { get; private set; }

	public MenuList MenuList;

	[Space]
	public MenuListItem StartingTeamToggleItem;
	[Space]
	public TurnOrderListItem[] PlayerMonsterItems;
	[Space]
	public TurnOrderListItem[] EnemyMonsterItems;

	public InputActions Input { get; private set; }

	/// <summary>
	/// Which team opens the round. Open seeds it, the toggle item flips it and Close passes it on.
	/// </summary>
	private bool playerGoesFirst = true;

	private void Start()
	{
		// Set once here so that MenuList routes select, cancel and hover back into this menu.
		MenuList.OnItemSelected = new(OnItemSelected);
		MenuList.OnSelectionCancelled = new(OnSelectionCancelled);
		MenuList.OnItemHovered = new(OnItemHovered);

		// The menu starts hidden.
		gameObject.SetActive(false);

		Input = new();
		// Interact is separate from selection: it toggles the acting state of the highlighted
		// monster instead of reordering it. The action map stays disabled until Open enables it.
		Input.Main.Interact.started += value => OnSpecialItemInteraction();
	}

	public void Open(CombatRecordingMonsterData[] playerMonsters, CombatRecordingMonsterData[] enemyMonsters, bool playerGoesFirst)
	{
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject, -1f);
		UIController.Instance.CombatUI.Menu.Close();

		// Both item arrays and both data arrays are indexed up to the player item count, so each
		// needs at least that many entries. Slot i of each team shows monster i.
		for (int i = 0; i < PlayerMonsterItems.Length; i++)
		{
			PlayerMonsterItems[i].MonsterData = playerMonsters[i];
			EnemyMonsterItems[i].MonsterData = enemyMonsters[i];
		}

		this.playerGoesFirst = playerGoesFirst;

		// Labels are refreshed before the list opens so that it shows the new data at once.
		// Monsters with no turn index yet get their defaults here.
		UpdateButtons();
		
		MenuList.Open();
		Input.Enable();
	}

	public void Close()
	{
		IsOpen = false;

		// Arrays are rebuilt in slot order from the items, whose data carries the edited
		// TurnOrderIndex and CanStillAct values.
		CombatRecordingMonsterData[] player = new CombatRecordingMonsterData[PlayerMonsterItems.Length];
		for (int i = 0; i < PlayerMonsterItems.Length; i++)
		{
			player[i] = PlayerMonsterItems[i].MonsterData;
		}

		CombatRecordingMonsterData[] enemy = new CombatRecordingMonsterData[EnemyMonsterItems.Length];
		for (int i = 0; i < EnemyMonsterItems.Length; i++)
		{
			enemy[i] = EnemyMonsterItems[i].MonsterData;
		}

		CombatRecorder.Instance.SetTurnOrder(player, enemy, playerGoesFirst);

		ShadeLayer.Instance.Close(gameObject, -1f);
		MenuList.Close();
		Input.Disable();
	}

	/// <summary>
	/// Redraws the toggle text and every monster label. Each monster whose TurnOrderIndex is still
	/// -1 gets its slot position as its default order.
	/// </summary>
	private void UpdateButtons()
	{
		StartingTeamToggleItem.Text.text = playerGoesFirst ? "Player Goes First" : "Enemy Goes First";

		for (int i = 0; i < PlayerMonsterItems.Length; i++)
		{
			CombatRecordingMonsterData monsterData = PlayerMonsterItems[i].MonsterData;

			// Null data or an ID of zero or below counts as an empty slot. It shows a fixed label
			// and is disabled so it can't be picked.
			if (monsterData == null || monsterData.ID <= 0)
			{
				PlayerMonsterItems[i].SetText("0 - Empty Slot");
				PlayerMonsterItems[i].SetDisabled(true);
			}
			else
			{
				if (monsterData.TurnOrderIndex == -1)
				{
					monsterData.TurnOrderIndex = i;
				}

				// Only the prefab's Monster component is read, for its display name.
				Monster monster = GameController.Instance.GetMonsterPrefab(monsterData.ID).GetComponent<Monster>();

				if (monster != null)
				{
					string actingState = monsterData.CanStillAct ? "Active" : "Inactive";
					// The label shows the order 1-based, so TurnOrderIndex 0 reads as 1.
					PlayerMonsterItems[i].SetText($"{monsterData.TurnOrderIndex + 1} - {actingState} - {monster.GetName()}");
					PlayerMonsterItems[i].SetDisabled(false);
				}
			}
		}

		// Same rules as the player loop, applied to the enemy slots.
		for (int i = 0; i < EnemyMonsterItems.Length; i++)
		{
			CombatRecordingMonsterData monsterData = EnemyMonsterItems[i].MonsterData;

			if (monsterData == null || monsterData.ID <= 0)
			{
				EnemyMonsterItems[i].SetText("0 - Empty Slot");
				EnemyMonsterItems[i].SetDisabled(true);
			}
			else
			{
				if (monsterData.TurnOrderIndex == -1)
				{
					monsterData.TurnOrderIndex = i;
				}

				Monster monster = GameController.Instance.GetMonsterPrefab(monsterData.ID).GetComponent<Monster>();

				if (monster != null)
				{
					string actingState = monsterData.CanStillAct ? "Active" : "Inactive";
					EnemyMonsterItems[i].SetText($"{monsterData.TurnOrderIndex + 1} - {actingState} - {monster.GetName()}");
					EnemyMonsterItems[i].SetDisabled(false);
				}
			}
		}
	}

	/// <summary>
	/// Flips the starting team for the toggle item, or moves a selected monster to the front of its
	/// team's order, then redraws.
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem)
	{
		if (menuItem == StartingTeamToggleItem)
		{
			playerGoesFirst = !playerGoesFirst;
		}

		// The selected monster gets order 0 and each monster ahead of it moves back by one, so
		// indexes that were distinct stay distinct. Example: with A=0, B=1, C=2, selecting C gives
		// C=0, A=1, B=2, while selecting A changes nothing.
		if (PlayerMonsterItems.Contains(menuItem))
		{
			int index = Array.IndexOf<MenuListItem>(PlayerMonsterItems, menuItem);

			if (PlayerMonsterItems[index].MonsterData == null)
			{
				return;
			}

			int newIndexForSelected = PlayerMonsterItems[index].MonsterData.TurnOrderIndex;

			for (int i = 0; i < PlayerMonsterItems.Length; i++)
			{
				if (i == index)
				{
					PlayerMonsterItems[i].MonsterData.TurnOrderIndex = 0;
				}
				else
				{
					// Empty slots have no data and take no part in the order.
					if (PlayerMonsterItems[i].MonsterData != null)
					{
						if (PlayerMonsterItems[i].MonsterData.TurnOrderIndex < newIndexForSelected)
						{
							PlayerMonsterItems[i].MonsterData.TurnOrderIndex += 1;
						}
					}
				}
			}
		}

		// Same reordering for the enemy team.
		if (EnemyMonsterItems.Contains(menuItem))
		{
			int index = Array.IndexOf<MenuListItem>(EnemyMonsterItems, menuItem);

			if (EnemyMonsterItems[index].MonsterData == null)
			{
				return;
			}

			int newIndexForSelected = EnemyMonsterItems[index].MonsterData.TurnOrderIndex;

			for (int i = 0; i < EnemyMonsterItems.Length; i++)
			{
				if (i == index)
				{
					EnemyMonsterItems[i].MonsterData.TurnOrderIndex = 0;
				}
				else
				{
					if (EnemyMonsterItems[i].MonsterData != null)
					{
						if (EnemyMonsterItems[i].MonsterData.TurnOrderIndex < newIndexForSelected)
						{
							EnemyMonsterItems[i].MonsterData.TurnOrderIndex += 1;
						}
					}
				}
			}
		}

		UpdateButtons();
	}

	/// <summary>
	/// Cancelling commits the current edits through Close before returning to the cheats menu.
	/// </summary>
	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	private void OnItemHovered(MenuListItem menuItem)
	{

	}

	/// <summary>
	/// Interact handler: flips CanStillAct for the highlighted monster. The toggle item and empty
	/// slots are ignored.
	/// </summary>
	private void OnSpecialItemInteraction()
	{
		MenuListItem selectedItem = MenuList.CurrentSelected;

		if (selectedItem == null || selectedItem == StartingTeamToggleItem)
		{
			return;
		}

		if (PlayerMonsterItems.Contains(selectedItem))
		{
			int index = Array.IndexOf<MenuListItem>(PlayerMonsterItems, selectedItem);

			if (PlayerMonsterItems[index].MonsterData == null)
			{
				return;
			}

			PlayerMonsterItems[index].MonsterData.CanStillAct = !PlayerMonsterItems[index].MonsterData.CanStillAct;
		}

		if (EnemyMonsterItems.Contains(selectedItem))
		{
			int index = Array.IndexOf<MenuListItem>(EnemyMonsterItems, selectedItem);

			if (EnemyMonsterItems[index].MonsterData == null)
			{
				return;
			}

			EnemyMonsterItems[index].MonsterData.CanStillAct = !EnemyMonsterItems[index].MonsterData.CanStillAct;
		}

		UpdateButtons();
	}
}
