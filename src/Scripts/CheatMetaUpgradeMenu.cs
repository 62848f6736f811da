using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class tasked with holding references to all meta upgrades included in <see cref="CheatMetaUpgradeMenu"/>
/// </summary>
public class CheatMetaUpgradeMenu : MonoBehaviour
{
	/// <summary>
	/// Others takes every upgrade type that is neither UnlockMonster nor Decor (see
	/// MetaUpgradeMatchesType).
	/// </summary>
	public enum ECheatMetaUpgradeType
	{
		UnlockMonster,
		Decoration,
		Others
	}

	public MenuList MenuList;

	/// <summary>
	/// Keeps track if <see cref="CheatMetaUpgradeMenu"/> is closed or open.
	/// </summary>
	public bool IsOpen { get; private set; }

	/// <summary>
	/// Resets this instances scale, <br />
	/// Adds different methods to <see cref="MenuList.OnItemSelected"/> and <see cref="MenuList.OnSelectionCancelled"/>.
	/// </summary>
	private void Start()
	{
		// Zero x/y scale and an inactive GameObject keep the menu hidden until Open.
		transform.localScale = new Vector3(0f, 0f, 1f);
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Opens the <see cref="CheatMetaUpgradeMenu"/>, <br />
	/// Clears all Meta Upgrades, and then fills the Menu with the Meta Upgrades of the selected type,
	/// skipping any Upgrade that has already been unlocked.
	/// </summary>
	/// <param name="metaUpgradeType">Type of the current <see cref="MetaUpgrade"/> Type.</param>
	public void Open(ECheatMetaUpgradeType metaUpgradeType)
	{
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject, -1f);
		MenuList.Clear();

		// Upgrades that are already unlocked are left out, so every listed entry unlocks something
		// new.
		foreach (var meta in ProgressManager.Instance.MetaUpgrades)
		{
			foreach (var metaUpgrade in meta.MetaUpgrades)
			{
				if (MetaUpgradeMatchesType(metaUpgrade, metaUpgradeType) && !ProgressManager.Instance.UnlockedMetaUpgrades.Any(metaUpgradeInstance => metaUpgradeInstance.MetaUpgrade == metaUpgrade))
				{
					MenuList.AddDisplayable(metaUpgrade);
				}
			}
		}

		MenuList.Open();
	}

	/// <summary>
	/// Checks if the <see cref="CheatMetaUpgradeMenu.MetaUpgradeMatchesType"/> matches the current <paramref name="metaUpgradeType"/>
	/// </summary>
	private bool MetaUpgradeMatchesType(MetaUpgrade metaUpgrade, ECheatMetaUpgradeType metaUpgradeType)
	{
		// The default arm takes whatever the first two exclude, so each upgrade fits exactly one
		// cheat type.
		return metaUpgradeType switch
		{
			ECheatMetaUpgradeType.UnlockMonster => metaUpgrade.UpgradeType == EMetaUpgradeType.UnlockMonster,
			ECheatMetaUpgradeType.Decoration => metaUpgrade.UpgradeType == EMetaUpgradeType.Decor,
			_ => metaUpgrade.UpgradeType != EMetaUpgradeType.UnlockMonster && metaUpgrade.UpgradeType != EMetaUpgradeType.Decor,
		};
	}

	/// <summary>
	/// Closes the current <see cref="CheatMetaUpgradeMenu"/>.
	/// </summary>
	public void Close()
	{
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject, -1f);
		MenuList.Close();
	}

	/// <summary>
	/// If the item selected <see cref="MenuListItem.Displayable"/> is a <see cref="MetaUpgrade"/>
	/// and has <see cref="MetaUpgrade.PrerequirementUpgrades"/> then those that are not unlocked yet will be unlocked,
	/// <br />
	/// Afterwards, the current menu handles the unlocking process by calling <see cref="UnlockAndApplyEffects"/>
	/// with the current <see cref="MetaUpgrade"/> being worked with.
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem)
	{
		MenuList.SetLocked(true);

		var metaUpgrade = menuItem.Displayable as MetaUpgrade;
		if (metaUpgrade != null && metaUpgrade.PrerequirementUpgrades != null)
		{
			// Prerequisites that are still locked are unlocked before the selected upgrade itself.
			foreach (var preRequirementUpgrade in metaUpgrade.PrerequirementUpgrades)
			{
				if (!ProgressManager.Instance.UnlockedMetaUpgrades.Any(instance => instance.MetaUpgrade == preRequirementUpgrade.GetComponent<MetaUpgrade>()))
				{
					UnlockAndApplyEffects(preRequirementUpgrade.GetComponent<MetaUpgrade>());
				}
			}
		}

		// Also reached when Displayable is not a MetaUpgrade; UnlockAndApplyEffects returns at
		// once on null.
		UnlockAndApplyEffects(metaUpgrade);
		Close();
		// Selection closes the parent cheats menu too, while cancelling returns to it.
		UIController.Instance.Cheats.Close();
	}

	/// <summary>
	/// Unlocks the current <see cref="MetaUpgrade"/> provided to us by <paramref name="upgrade"/>, <br />
	/// Checks if we are in <see cref="ESceneType.Exploration"/>, if then: <br />
	/// Call <see cref="PassiveEffect.OnRunStart"/> on every upgrades effects with the upgrade. <br />
	/// Finally, if the current <see cref="MetaUpgrade"/> type is the <see cref="EMetaUpgradeType.UnlockMonster"/> then,
	/// Initialize a monster at <see cref="EMonsterShift.Normal"/> with <see cref="Monster"/>.
	/// </summary>
	private void UnlockAndApplyEffects(MetaUpgrade upgrade)
	{
		if (upgrade == null)
		{
			return;
		}
		var metaUpgradeInstance = ProgressManager.Instance.UnlockMetaUpgrade(upgrade.GetComponent<MetaUpgrade>());

		// OnRunStart only runs when the unlock happens during exploration, and a null instance
		// from UnlockMetaUpgrade skips it.
		if (SceneLoader.Instance.CurrentSceneType == ESceneType.Exploration && metaUpgradeInstance != null)
		{
			foreach(var effect in metaUpgradeInstance.PassiveEffectList)
			{
				effect.OnRunStart(metaUpgradeInstance);
			}
		}

		// Monster unlocks grant the Normal memento in any scene, not only in exploration.
		if (upgrade.GetComponent<MetaUpgrade>().UpgradeType == EMetaUpgradeType.UnlockMonster)
		{
			InventoryManager.Instance.UnlockMonsterMemento(upgrade.GetComponent<MetaUpgrade>().UnlockedMonster.GetComponent<Monster>(), EMonsterShift.Normal);
		}
	}

	/// <summary>
	/// Closes the Current <see cref="CheatMetaUpgradeMenu"/>
	/// </summary>
	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}
}
