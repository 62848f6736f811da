/*
 * Lets the cheat menu edit the affixes on the equipment piece held in
 * MonsterSelectMenu.NewEquipmentInstance, or grant an affix as a perk to the current combat
 * monster. The text selected in the main cheat list picks the mode. "Add Affix" and "Gain Perk"
 * list every affix from ItemManager, while "Remove Affix" lists only the affixes already on the
 * equipment. Each row is plain text built by GetDescription, and OnItemSelected finds its target
 * by building that text again and comparing, so both GetDescription overloads must keep the same
 * format.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class CheatAffixMenu : MonoBehaviour
{
	/// <summary>
	/// The object starts at zero scale and inactive, so nothing shows until Open is called.
	/// </summary>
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
		// Any mode other than "Remove Affix" takes this branch, including "Gain Perk".
		if (UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text != "Remove Affix")
		{
			List<PerkInfos> allAffixes = ItemManager.Instance.GetAllAffixes();
			for (int i = 0; i < allAffixes.Count; i++)
			{
				this.MenuList.AddTextItem(this.GetDescription(allAffixes[i]), -1, null, null);
			}
		}
		else
		{
			List<PerkInstance> affixes = UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Affixes;
			for (int j = 0; j < affixes.Count; j++)
			{
				this.MenuList.AddTextItem(this.GetDescription(affixes[j]), -1, null, null);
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
		if (UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text == "Add Affix")
		{
			using (List<PerkInfos>.Enumerator enumerator = ItemManager.Instance.GetAllAffixes().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PerkInfos perkInfos = enumerator.Current;
					// Matching is by display text. If two affixes share a rounded multiplier and a
					// name, the first one in GetAllAffixes order is added.
					if (this.GetDescription(perkInfos) == menuItem.Text.text)
					{
						UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Affixes.Add(new PerkInstance(perkInfos.Perk.GetComponent<Perk>(), UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Owner, perkInfos.Multiplier));
						break;
					}
				}
			}
			UIController.Instance.MonsterSelectMenu.ShowNewEquipment();
			return;
		}
		if (UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text == "Remove Affix")
		{
			using (List<PerkInstance>.Enumerator enumerator = UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Affixes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PerkInstance perkInstance = enumerator.Current;
					// The break right after Remove matters, because calling MoveNext on a list
					// that changed during enumeration throws.
					if (this.GetDescription(perkInstance) == menuItem.Text.text)
					{
						UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Affixes.Remove(perkInstance);
						break;
					}
				}
			}
			UIController.Instance.MonsterSelectMenu.ShowNewEquipment();
			return;
		}
		if (!(UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text == "Gain Perk"))
		{
			return;
		}
		Monster currentMonster = CombatController.Instance.CurrentMonster;
		// Perks are granted only to a monster the player owns; in any other case the menu just
		// closes.
		if (currentMonster == null || !currentMonster.BelongsToPlayer)
		{
			this.Close();
			return;
		}
		foreach (PerkInfos perkInfos2 in ItemManager.Instance.GetAllAffixes())
		{
			// There is no break here, so every affix whose description matches the row is added.
			if (this.GetDescription(perkInfos2) == menuItem.Text.text)
			{
				currentMonster.Stats.AddPerk(perkInfos2);
			}
		}
		// Every player monster and every enemy is recalculated, not only the one that gained the
		// perk.
		using (List<Monster>.Enumerator enumerator = CombatController.Instance.PlayerMonsters.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Stats.Calculate(true);
			}
		}
		using (List<Monster>.Enumerator enumerator = CombatController.Instance.Enemies.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Stats.Calculate(true);
			}
		}
		this.Close();
		UIController.Instance.Cheats.Close();
	}

	private string GetDescription(PerkInfos perkInfos)
	{
		// For example, a multiplier of 1.256 on a perk named Name gives "1.26\tName".
		return string.Format("{0}\t{1}", Math.Round((double)perkInfos.Multiplier, 2), perkInfos.Perk.GetComponent<Perk>().Name);
	}

	private string GetDescription(PerkInstance perkInstance)
	{
		return string.Format("{0}\t{1}", Math.Round((double)perkInstance.Multiplier, 2), perkInstance.Perk.Name);
	}

	/// <summary>
	/// Cancelling returns to the main cheat list; a confirmed selection instead closes the whole
	/// cheat UI.
	/// </summary>
	private void OnSelectionCancelled()
	{
		this.Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	public MenuList MenuList;

	public bool IsOpen { get; private set; }
}
