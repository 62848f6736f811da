/*
 * Lists the combat backgrounds by name and applies the chosen one through CombatRecorder.
 * Confirming a choice closes the whole cheat UI, while cancelling returns to the main cheat list.
 */
using ExtensionMethods;
using UnityEngine;

public class CheatCombatBackgroundMenu : MonoBehaviour
{
	private void Start()
	{
		this.MenuList.OnItemSelected = new MenuList.ItemSelectedFunction(this.OnItemSelected);
		this.MenuList.OnSelectionCancelled = new MenuList.SelectionCancelledFunction(this.OnSelectionCancelled);
		base.gameObject.SetActive(false);
	}

	public void Open()
	{
		this.IsOpen = true;
		ShadeLayer.Instance.Open(base.gameObject, -1f);
		this.MenuList.Clear(false, false);
		foreach (string text in CombatController.Instance.Backgrounds.GetAvailableBackgroundNames())
		{
			this.MenuList.AddTextItem(text, -1, null, null);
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
		// The background is identified by the row index, not its text, so the list order must
		// match GetAvailableBackgroundNames exactly.
		CombatRecorder.Instance.SetBackground(this.MenuList.CurrentIndex);
		this.Close();
		UIController.Instance.Cheats.Close();
	}

	private void OnSelectionCancelled()
	{
		this.Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	public MenuList MenuList;

	public bool IsOpen { get; private set; }
}
