/*
 * Creates a fresh equipment instance from a chosen equipment entry and hands it to
 * MonsterSelectMenu as NewEquipmentInstance, which CheatAffixMenu then edits. Open caches the list
 * from GetEquipmentWithRarities. The selection is matched back by comparing GetName text, and the
 * first match wins.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class CheatEquipmentMenu : MonoBehaviour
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
		this.allEquipment = ItemManager.Instance.GetEquipmentWithRarities();
		foreach (Equipment equipment in this.allEquipment)
		{
			this.MenuList.AddTextItem(equipment.GetName(), -1, null, null);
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
		Equipment equipment = null;
		foreach (Equipment equipment2 in this.allEquipment)
		{
			if (equipment2.GetName() == menuItem.Text.text)
			{
				equipment = equipment2;
				break;
			}
		}
		try
		{
			// The instance is created with no owner. The other constructor values are the same for
			// every piece made here.
			EquipmentInstance equipmentInstance = new EquipmentInstance(equipment, null, 1f, true, 0f);
			UIController.Instance.MonsterSelectMenu.NewEquipmentInstance = equipmentInstance;
			UIController.Instance.MonsterSelectMenu.ShowNewEquipment();
		}
		catch (Exception ex)
		{
			Console.WriteLine("Selected Equipment could not be found! Exception: " + ((ex != null) ? ex.ToString() : null));
			throw;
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

	private List<Equipment> allEquipment;

	public bool IsOpen { get; private set; }
}
