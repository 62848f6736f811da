using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cheat menu that allows the player to choose the next <see cref="MapBubble"/>, skipping read and events.
/// </summary>
public class CheatNextBubbleMenu : MonoBehaviour
{
	public MenuList MenuList;

	/// <summary>
	/// Stores whenever <see cref="CheatNextBubbleMenu"/> is Open or Close.
	/// </summary>
	public bool IsOpen { get; private set; }

	/// <summary>
	/// Initialize <see cref="transform"/> <see cref="Vector3"/> reference, and adds an specification method towards <see cref="MenuList.OnItemSelected"/>
	/// and <see cref="MenuList.OnSelectionCancelled"/>;
	/// </summary>
	private void Start()
	{
		transform.localScale = new Vector3(0f, 0f, 1f);
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Stores the reference to clear the active <see cref="MenuList"/>, and fill it afterwards with the <see cref="LevelGenerator"/> that contains all the next available
	/// <see cref="LevelGenerator.NextMabBubbles"/> for the current exploration run.
	/// </summary>
	public void Open()
	{
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);

		MenuList.Clear();
		// Items are added in NextMabBubbles order, so an item's list position maps back to its
		// bubble.
		for (var i = 0; i < LevelGenerator.Instance.NextMabBubbles.Count; i++)
		{
			MapBubble mapBubble = LevelGenerator.Instance.NextMabBubbles[i];
			MenuList.AddTextItem(mapBubble.name, i);
		}


		MenuList.Open();
	}

	/// <summary>
	/// Closes the current active <see cref="CheatNextBubbleMenu"/>
	/// </summary>
	public void Close()
	{
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close();
	}

	/// <summary>
	/// After locking the current <see cref="MenuList"/>, we increase event counter if we have not reached the end of the map,
	/// <br />
	/// Generate the new <see cref="MapBubble"/>, close the menu and the parent menu <see cref="UIController.Cheats"/>.
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem)
	{
		MenuList.SetLocked(true);

		// The counter rises unless the current bubble is in the last zone. With ZoneCount 3,
		// sections 0 and 1 increment it and section 2 does not.
		if ((int)LevelGenerator.Instance.Map.MapBubble.BubbleSection != LevelGenerator.Instance.Map.LevelBiome.ZoneCount - 1)
		{
			LevelGenerator.Instance.PropGenerator.IncreaseSmallEventCounter();
		}

		// IndexOf relies on NextMabBubbles keeping the order and count it had when Open filled the
		// list.
		LevelGenerator.Instance.GenerateNextMapBubble(LevelGenerator.Instance.NextMabBubbles[MenuList.List.IndexOf(menuItem)]);
		Close();
		// A successful pick closes the parent cheats menu as well, instead of returning to it.
		UIController.Instance.Cheats.Close();
	}

	/// <summary>
	/// Closes the current instance.
	/// </summary>
	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}
}
