/*
 * Defines a purchasable meta upgrade: its cost, memento requirements, prerequisite upgrades and
 * what it unlocks, plus the checks and texts a menu shows for it. CanUnlockMetaUpgrade tests each
 * requirement against ProgressManager, InventoryManager and MonsterManager. CanBeAfforded compares
 * Cost with the chosen currency. GetLockedDescription explains the first requirement it finds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MetaUpgrade : Referenceable, IMenuListDisplayable
{
	[Localisation]
	public string Name;
	[TextArea(2, 5), Localisation]
	public string Description;
	[TextArea(2, 5), Localisation]
	public string Sidenote;

	public int Cost;
	public ECollectibleLoot CostCurrency = ECollectibleLoot.Aether;

	public int RequiredMementos;
	public bool RequiresMementosFromArea;
	/// <summary>
	/// Shown in the inspector only while its condition holds.
	/// </summary>
	[DrawIf(nameof(RequiresMementosFromArea), true, DrawIfAttribute.DisablingType.DontDraw)]
	public EArea RequiredArea;
	public MonsterMemento RequiredSpecificMemento;

	public EMetaUpgradeType UpgradeType;
	[DrawIf(nameof(UpgradeType), EMetaUpgradeType.UnlockMonster, DrawIfAttribute.DisablingType.DontDraw)]
	public GameObject UnlockedMonster;
	/// <summary>
	/// GameObjects that carry a MetaUpgrade component. All of them must be owned before this
	/// upgrade can be unlocked.
	/// </summary>
	public List<GameObject> PrerequirementUpgrades;

	[DrawIf(nameof(UpgradeType), EMetaUpgradeType.UnlockExplorationAbility, DrawIfAttribute.DisablingType.DontDraw)]
	public EExplorationAbility UnlockedExplorationAbility;

	/// <summary>
	/// The soulbond prefix depends on UnlockedMonster being set, not on UpgradeType.
	/// </summary>
	public virtual string GetName()
	{
		if (UnlockedMonster != null)
		{
			return Loca.TEXT_FORMAT("Soulbond with: {0}", Loca.Localize(Name));
		}
		else
		{
			return Loca.Localize(Name);
		}
	}

	public Sprite GetIcon()
	{
		return null;
	}

	public void Display(MenuListItem menuItem)
	{

	}

	/// <summary>
	/// Monster unlocks use a fixed sentence with the monster's name. Other upgrades use the
	/// description with its parameters filled in, followed by the sidenote.
	/// </summary>
	public string GetInfoText()
	{
		if (UpgradeType == EMetaUpgradeType.UnlockMonster)
		{
			return Loca.TEXT_FORMAT("Allows you to start runs with {0}", UnlockedMonster.GetComponent<Monster>().GetName());
		}
		return (Utils.ReplaceDescriptionParameters(Loca.Localize(Description), this, null) + Loca.Space + ColorCodes.Sidenote(Loca.Localize(Sidenote)));
	}

	/// <summary>
	/// Returns a line for the first matching requirement in this order: missing prerequisites,
	/// mementos from an area, any mementos, a specific memento, then a monster unlock. It returns
	/// an empty string if none apply. Memento lines appear whenever a count is set, whether it is
	/// met or not, and show the current count.
	/// </summary>
	public string GetLockedDescription()
	{
		if (PrerequirementUpgrades.Count > 0 && HasPrerequisiteUpgrades() == false)
		{
			return Loca.TEXT("Requires previous upgrade.") + Loca.NewLine;
		}
		if (RequiresMementosFromArea && RequiredMementos > 0)
		{
			return ColorCodes.ReplaceTextHighlights(Loca.TEXT_FORMAT("Requires {0} different [unique] mementos from the {1} Biome.\nCurrent count: {2}", ColorCodes.InfoText(RequiredMementos), ColorCodes.InfoText(Loca.GetAreaName(RequiredArea)), ColorCodes.InfoText(InventoryManager.Instance.GetDifferentMementoCountForArea(RequiredArea)))) + Loca.NewLine;
		}
		if (RequiredMementos > 0)
		{
			return ColorCodes.ReplaceTextHighlights(Loca.TEXT_FORMAT("Requires {0} different [unique] mementos.\nCurrent count: {1}", ColorCodes.InfoText(RequiredMementos), ColorCodes.InfoText(InventoryManager.Instance.GetDifferentMementoCount()))) + Loca.NewLine;
		}
		if (RequiredSpecificMemento != null)
		{
			return Loca.TEXT_FORMAT("Requires the memento of {0}.", ColorCodes.InfoText(RequiredSpecificMemento.Monster.GetName()));
		}
		if (UpgradeType == EMetaUpgradeType.UnlockMonster)
		{
			return Loca.TEXT("Requires memento of a monster.");
		}
		return "";
	}

	/// <summary>
	/// Every check must pass. The area count replaces the overall count when
	/// RequiresMementosFromArea is set, and a RequiredMementos of 0 passes either check. Example:
	/// RequiredMementos 3 with 2 different mementos owned fails.
	/// </summary>
	public bool CanUnlockMetaUpgrade()
	{
		if (HasPrerequisiteUpgrades() == false)
		{
			return false;
		}
		if (RequiresMementosFromArea)
		{
			if (RequiredMementos > InventoryManager.Instance.GetDifferentMementoCountForArea(RequiredArea))
			{
				return false;
			}
		}
		else if (RequiredMementos > InventoryManager.Instance.GetDifferentMementoCount())
		{
			return false;
		}
		if (RequiredSpecificMemento != null && InventoryManager.Instance.GetMonsterMemento(RequiredSpecificMemento.Monster) == null)
		{
			return false;
		}
		// A monster unlock also needs that monster, looked up by its prefab's ID, to be known to
		// MonsterManager and to have its memento.
		if (UpgradeType == EMetaUpgradeType.UnlockMonster)
		{
			Monster monster = MonsterManager.Instance.GetMonster(UnlockedMonster.GetComponent<Monster>().ID);
			return monster != null && monster.HasMemento;
		}
		return true;
	}

	/// <summary>
	/// An empty list passes.
	/// </summary>
	private bool HasPrerequisiteUpgrades()
	{
		foreach (GameObject obj in PrerequirementUpgrades)
		{
			if (!ProgressManager.Instance.HasMetaUpgrade(obj.GetComponent<MetaUpgrade>()))
			{
				return false;
			}
		}
		return true;
	}

	public bool IsUnlocked()
	{
		return ProgressManager.Instance.HasMetaUpgrade(this);
	}

	/// <summary>
	/// Only Aether and LurkerTeeth are accepted; any other currency returns false. Example: a Cost
	/// of 50 with exactly 50 crystals is affordable.
	/// </summary>
	public bool CanBeAfforded()
	{
		if (CostCurrency == ECollectibleLoot.Aether)
		{
			return ProgressManager.Instance.AetherCrystals >= Cost;
		}
		else if (CostCurrency == ECollectibleLoot.LurkerTeeth && ProgressManager.Instance.LurkerTeeth >= Cost)
		{
			return true;
		}
		return false;
	}
}
