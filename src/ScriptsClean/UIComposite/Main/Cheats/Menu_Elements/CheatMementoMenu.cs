/*
 * Lists two mementos for every monster in MonsterManager, one for each of the first two
 * EMonsterShift values, and unlocks the chosen monster's memento in the inventory. Confirming a
 * choice closes the whole cheat UI, while cancelling returns to the main cheat list.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class CheatMementoMenu : MonoBehaviour
{
	private void Start()
	{
		base.transform.localScale = new Vector3(0f, 0f, 1f);
		this.MenuList.OnItemSelected = new MenuList.ItemSelectedFunction(this.OnItemSelected);
		this.MenuList.OnSelectionCancelled = new MenuList.SelectionCancelledFunction(this.OnSelectionCancelled);
		base.gameObject.SetActive(false);
	}

	public void Open()
	{
		this.IsOpen = true;
		ShadeLayer.Instance.Open(base.gameObject, -1f);
		this.MenuList.Clear(false, false);
		foreach (KeyValuePair<int, Monster> keyValuePair in MonsterManager.Instance.AllMonsters)
		{
			// The values 0 and 1 are cast to EMonsterShift, so each monster gets two rows next to
			// each other.
			for (int i = 0; i < 2; i++)
			{
				MonsterMemento mementoForMonster = ItemManager.Instance.GetMementoForMonster(keyValuePair.Value, (EMonsterShift)i);
				this.MenuList.AddDisplayable(mementoForMonster, -1, null, null);
			}
		}
		this.MenuList.Open(true, 0f);
	}

	public void Close()
	{
		this.IsOpen = false;
		ShadeLayer.Instance.Close(base.gameObject, -1f);
		this.MenuList.Close(true, false);
	}

	private void OnItemSelected(MenuListItem menuItem)
	{
		this.MenuList.SetLocked(true, false);
		// A monster that already has its memento is skipped. Either row for a monster unlocks it
		// with the Normal shift.
		if (!((MonsterMemento)menuItem.Displayable).Monster.HasMemento)
		{
			InventoryManager.Instance.UnlockMonsterMemento(((MonsterMemento)menuItem.Displayable).Monster, EMonsterShift.Normal);
		}
		this.Close();
		UIController.Instance.Cheats.Close();
	}

	private void OnSelectionCancelled()
	{
		this.Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	public MenuList MenuList;

	private List<GameObject> mementos;

	public bool IsOpen { get; private set; }
}
