/*
 * Adds one copy of a chosen consumable to the inventory. Open caches the list from ItemManager so
 * that OnItemSelected can find the item by matching the row text against consumable names. The
 * first name that matches wins.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class CheatConsumableMenu : MonoBehaviour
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
		this.allConsumables = ItemManager.Instance.GetAllConsumables();
		foreach (Consumable consumable in this.allConsumables)
		{
			this.MenuList.AddTextItem(consumable.Name, -1, null, null);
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
		// If no name matches, consumable stays null and is passed on unchanged.
		Consumable consumable = null;
		foreach (Consumable consumable2 in this.allConsumables)
		{
			if (consumable2.Name == menuItem.Text.text)
			{
				consumable = consumable2;
				break;
			}
		}
		try
		{
			ConsumableInstance consumable3 = new ConsumableInstance(consumable);
			InventoryManager.Instance.AddConsumable(consumable3);
		}
		catch (Exception ex)
		{
			Console.WriteLine("Selected Consumable could not be found! Exception: " + ((ex != null) ? ex.ToString() : null));
			throw;
		}
		this.Close();
		UIController.Instance.Cheats.Close();
		// In combat, the combat menu is closed and opened afresh after the inventory changes, with
		// null passed to Open.
		if (SceneLoader.Instance.CurrentSceneType == ESceneType.Combat)
		{
			UIController.Instance.CombatUI.Menu.Close();
			UIController.Instance.CombatUI.Menu.Open(null);
		}
	}

	private void OnSelectionCancelled()
	{
		this.Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	public MenuList MenuList;

	private List<Consumable> allConsumables;

	public bool IsOpen { get; private set; }
}
