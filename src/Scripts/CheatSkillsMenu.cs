using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Cheat variant of <see cref="SkillsMenu"/>, which instead of letting the player learl it, adds the selected skill to a <see cref="Monster"/> skills
/// </summary>
public class CheatSkillsMenu : MonoBehaviour
{
	/// <summary>
	/// Action lists the monster type's actions, Traits its traits.
	/// </summary>
	public enum ESkillType
	{
		Action,
		Traits
	}

	public MenuList MenuList;
	public TextMeshPro EnhancedSwitchText;
	public SkillTooltip SkillTooltip;

	/// <summary>
	/// Stores types of skill, <see cref="ESkillType.Action"/> or <see cref="ESkillType.Traits"/>
	/// </summary>
	public ESkillType SkillType { get; private set; }

	/// <summary>
	/// Keeps track whether this instance of <see cref="CheatSkillsMenu"/> is open or close.
	/// </summary>
	public bool IsOpen { get; private set; }

	/// <summary>
	/// Keeps track whether the selected skill is taught in its enhanced form.
	/// </summary>
	private bool isEnhanced;

	/// <summary>
	/// <see cref="PassiveEffect"/> referenced tied to <see cref="EPassiveTrigger.StartCombat"/>, stored temporarily in <see cref="OnItemSelected(MenuListItem)"/>
	/// </summary>
	private PassiveEffect triggerStartCombatCurrentEffect;

	/// <summary>
	/// Stores reference to <see cref="InputActions"/> cheats inputs <see cref="InputActions.Main.CheatsUtilityControl"/>.
	/// </summary>
	public InputActions Input
	{
		get; private set;
	}

	/// <summary>
	/// Adds specific methods towards <see cref="MenuList.OnItemSelected"/>, <see cref="MenuList.OnSelectionCancelled"/>, <see cref="MenuList.OnItemHovered"/>
	/// as well as adding unique inputs towards <see cref="InputActions.Main.CheatsUtilityControl"/>
	/// </summary>
	private void Start()
	{
		transform.localScale = new Vector3(0f, 0f, 1f);
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;
		MenuList.OnItemHovered = OnMenuItemHovered;
		gameObject.SetActive(false);
		Input = new InputActions();
		// The enhanced toggle only fires while Input is enabled, between Open and Close.
		Input.Main.CheatsUtilityControl.started += (value) => { this.InputCheatsUtility(); };
	}

	/// <summary>
	/// Allow to open specific type  via the <paramref name="type"/> of <see cref="MonsterType"/> while <paramref name="skillType"/> sets the skillType that is given to
	/// the current instance of the skill.
	/// <br />
	/// If the given <paramref name="skillType"/> is of type <see cref="ESkillType.Action"/>, it will add a display a new <see cref="MenuListItem"/>
	/// of <see cref="BaseAction"/> towards <see cref="MenuList"/> based for <see cref="BaseAction.MaverickSkill"/>, same for <see cref="ESkillType.Traits"/>,
	/// Afterwards open it.
	/// </summary>
	/// <param name="type">What type of monster the current skill is given to</param>
	/// <param name="skillType">Sets what type of skill it is, <see cref="ESkillType.Action"/> or <see cref="ESkillType.Traits"/></param>
	public void Open(MonsterType type, ESkillType skillType)
	{
		IsOpen = true;
		// Every opening starts with the plain form; the enhanced toggle does not carry over
		// between openings.
		isEnhanced = false;
		SkillType = skillType;
		ShadeLayer.Instance.Open(gameObject);
		Input.Enable();

		MenuList.Clear();
		if (skillType == ESkillType.Action)
		{
			// Two passes list the non-maverick skills first in white, then the maverick skills in
			// ColorInfo.
			foreach (var action in type.Actions)
			{
				if (!action.MaverickSkill)
				{
					MenuList.AddDisplayable(action).Text.gameObject.SetColor(Color.white, this);
				}
			}

			foreach (var action in type.Actions)
			{
				if (action.MaverickSkill)
				{
					MenuList.AddDisplayable(action).Text.gameObject.SetColor(ColorCodes.Instance.ColorInfo, this);
				}
			}
		} else if (skillType == ESkillType.Traits)
		{
			foreach (var trait in type.Traits)
			{
				if (!trait.MaverickSkill)
				{
					MenuList.AddDisplayable(trait).Text.gameObject.SetColor(Color.white, this);
				}
			}

			foreach (var trait in type.Traits)
			{
				if (trait.MaverickSkill)
				{
					MenuList.AddDisplayable(trait).Text.gameObject.SetColor(ColorCodes.Instance.ColorInfo, this);
				}
			}
		}

		MenuList.Open();
	}

	/// <summary>
	/// Closes the current <see cref="CheatSkillsMenu"/> as well as closing <see cref="InputActions.Main.CheatsUtilityControl"/>
	/// and setting it as false within <see cref="IsOpen"/>.
	/// </summary>
	public void Close()
	{
		MenuList.Close();
		ShadeLayer.Instance.Close(gameObject);
		Input.Disable();
		IsOpen = false;
	}

	/// <summary>
	/// If there is no <see cref="CombatController.CurrentMonster"/>, close the <see cref="CheatSkillsMenu"/>.
	/// <br />
	/// Otherwise, for a monster of the player, teach the selected skill first.
	/// If it is a <see cref="BaseAction"/> grant it with <see cref="BaseAction"/> and then <see cref="CombatController.GetAether(Monster)"/> with the cost of the selected action.
	/// Finally, if the skillType is of type <see cref="ESkillType.Action"/> then close and open the <see cref="CombatUIController.Menu"/>.
	/// <br />
	/// If the taught <see cref="SkillInstance"/> is a <see cref="PassiveInstance"/>
	/// loop over the current list of <see cref="PassiveInstance.PassiveEffectList"/> and call <see cref="PassiveTriggerStartCombat(PassiveInstance, Monster)"/>,
	/// which then is attributed to <see cref="triggerStartCombatCurrentEffect"/>.
	/// <br />
	/// For "Perform Action", the skill is taught and performed through <see cref="PerformAction"/>.
	/// <br />
	/// For "Change Target Enemy Action", the skill is taught to the enemy selected in <see cref="CheatMonsterMenu.GetMonsterID"/>,
	/// which then picks it as its next action.
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem)
	{
		// Without a current monster nothing can be taught, so only this menu closes; the parent
		// menus stay open.
		var currentMonster = CombatController.Instance.CurrentMonster;
		if (currentMonster == null)
		{
			Close();
			return;
		}

		// When the current monster is an enemy nothing is taught, but stats are still recalculated
		// and all menus closed.
		if (currentMonster.BelongsToPlayer)
		{
			// Dispatches on the parent cheats menu label; any label not listed falls through to
			// the Grant Action path.
			switch (UIController.Instance.Cheats.MenuList.CurrentSelected.Text.text)
			{
				case "Grant Action":
				default:
					var skillInstance = TeachSkill(currentMonster, menuItem.Displayable as BaseSkill, isEnhanced);
					// A granted action also generates its cost as aether for the current monster's
					// side.
					if (menuItem.Displayable as BaseAction)
					{
						var cost = new Aether(((BaseAction)menuItem.Displayable).Cost);
						CombatController.Instance.GetAether(currentMonster).GenerateAether(currentMonster, cost, 0f);
					}

					// Actions only rebuild the combat menu; the break skips the start-of-combat
					// step below, which only traits reach.
					if (SkillType == ESkillType.Action)
					{
						UIController.Instance.CombatUI.Menu.Close();
						UIController.Instance.CombatUI.Menu.Open();
						break;
					}

					if (skillInstance is PassiveInstance passiveInstance)
					{
						foreach (PassiveEffect effect in passiveInstance.PassiveEffectList)
						{
							// The target is reset for each effect because
							// PassiveTriggerStartCombat overwrites it per aura target.
							passiveInstance.Target = currentMonster;
							// The callback only gets instance and target, so the effect travels
							// through this field and has to be set before ApplyPerAuraType.
							triggerStartCombatCurrentEffect = effect;
							effect.ApplyPerAuraType(passiveInstance, PassiveTriggerStartCombat);
						}
					}
					break;
				case "Perform Action":
					PerformAction(currentMonster, menuItem.Displayable as BaseSkill, isEnhanced);
					break;
				case "Change Target Enemy Action":
					// The enemy index is the CheatMonsterMenu id minus the player monster count,
					// e.g. id 4 with 3 players gives Enemies[1].
					var enemyInstance = TeachSkill(CombatController.Instance.Enemies[UIController.Instance.Cheats.CheatMonsterMenu.GetMonsterID() - CombatController.Instance.PlayerMonsters.Count], menuItem.Displayable as BaseSkill, isEnhanced);
					// Overwrites the first picked action with the taught skill and an AI-picked
					// target, so PickedActionList must hold at least one entry.
					CombatController.Instance.Enemies[UIController.Instance.Cheats.CheatMonsterMenu.GetMonsterID() - CombatController.Instance.PlayerMonsters.Count].AI.PickedActionList[0] = new MonsterAI.PickedActionEntry(
							enemyInstance, CombatController.Instance.Enemies[UIController.Instance.Cheats.CheatMonsterMenu.GetMonsterID() - CombatController.Instance.PlayerMonsters.Count].AI.PickTarget(enemyInstance.Action, null));
					// Adds the skill's cost to the enemy aether.
					CombatController.Instance.EnemyAether.GenerateAether(CombatController.Instance.Enemies[UIController.Instance.Cheats.CheatMonsterMenu.GetMonsterID() - CombatController.Instance.PlayerMonsters.Count],
								new Aether(enemyInstance.Action.Cost), 0f);
					CombatController.Instance.Enemies[UIController.Instance.Cheats.CheatMonsterMenu.GetMonsterID() - CombatController.Instance.PlayerMonsters.Count].EnemyMonsterHUD.Show();

					break;
			}
		}
		// All monsters on both sides are recalculated whichever path ran above.
		foreach (var monster in CombatController.Instance.PlayerMonsters)
		{
			monster.Stats.Calculate(true);
		}

		foreach (var monster in CombatController.Instance.Enemies)
		{
			monster.Stats.Calculate(true);
		}

		// Closes the whole chain: this menu, the monster type menu and the cheats menu.
		Close();
		UIController.Instance.Cheats.MonsterTypeMenu.Close();
		UIController.Instance.Cheats.Close();
	}

	/// <summary>
	/// If the hovered item is a <see cref="Trait"/> then proceed to set a
	/// new <see cref="SkillTooltip.Open(SkillInstance)"/> with a preview <see cref="PassiveInstance"/> instance,
	/// if it is a <see cref="BaseAction"/>, proceed to do the same but with a preview <see cref="SkillInstance"/>
	/// </summary>
	private void OnMenuItemHovered(MenuListItem menuItem)
	{
		SkillInstance skillInstance = null;

		if (menuItem.Displayable is Trait trait)
		{
			// Preview instances are only handed to the tooltip; nothing here teaches them.
			skillInstance = new PassiveInstance(trait, CombatController.Instance.CurrentMonster);
		}
		else if (menuItem.Displayable is BaseAction action)
		{
			skillInstance = new SkillInstance(action, CombatController.Instance.CurrentMonster);
		}

		if (skillInstance != null)
		{
			SkillTooltip?.Open(skillInstance);
		}
	}

	/// <summary>
	/// Prepare <see cref="PassiveInstance"/> to be referenced after <see cref="PassiveInstance.Target"/> has been set by <paramref name="target"/>
	/// and then proceed to call <see cref="PassiveEffect.OnCombatStart(PassiveInstance)"/>
	/// </summary>
	private void PassiveTriggerStartCombat(PassiveInstance instance, Monster target)
	{
		instance.Target = target;
		// Uses the effect stored by OnItemSelected, so this is only valid while that loop runs.
		triggerStartCombatCurrentEffect.OnCombatStart(instance);
	}

	/// <summary>
	/// This method is called when we want to leave the current instance of <see cref="CheatSkillsMenu"/> and return to the parent
	/// <see cref="CheatMonsterTypeMenu"/>.
	/// </summary>
	private void OnSelectionCancelled()
	{
		Close();
		UIController.Instance.Cheats.MonsterTypeMenu.ReturnFromSubMenu();
	}

	/// <summary>
	/// Takes a reference to a <see cref="Monster"/> and a <see cref="BaseSkill"/> to return a new instance of <see cref="SkillInstance"/>
	/// </summary>
	private SkillInstance TeachSkill(Monster currentMonster, BaseSkill skill, bool isEnhanced = false)
	{
		// The monster's GameObject must carry a SkillManager.
		return currentMonster.gameObject.GetComponent<SkillManager>().LearnSkill(skill, isEnhanced);
	}

	/// <summary>
	/// Teach the selected skill and check the current skill type, afterwards to add the cost of the action into the <see cref="CombatController.PlayerAether"/>
	/// <see cref="Aether"/> and reopen the <see cref="CombatUIController.Menu"/>
	/// <br />
	/// finally, select the second to last entry of the combat menu, if the current monster is controlled by the player.
	/// </summary>
	private void PerformAction(Monster currentMonster, BaseSkill action, bool isEnhanced = false)
	{
		// The skill is taught in every case, but only player actions go on to run; traits stop
		// here.
		TeachSkill(currentMonster, action, isEnhanced);
		if (SkillType != ESkillType.Action || !currentMonster.BelongsToPlayer)
		{
			return;
		}

		// The cast holds because SkillType is Action at this point, so the list held only actions.
		CombatController.Instance.PlayerAether.Aether.Add(((BaseAction)action).Cost);
		UIController.Instance.CombatUI.Menu.Close();
		UIController.Instance.CombatUI.Menu.Open();
		// With N combat menu entries this selects index N - 2, e.g. 6 entries select index 4, and
		// then runs it as a player choice.
		var actionCount = UIController.Instance.CombatUI.Menu.MenuList.MenuItemCount - 2;
		UIController.Instance.CombatUI.Menu.MenuList.SelectByIndex(actionCount);
		UIController.Instance.CombatUI.Menu.MenuList.ItemSelected(UIController.Instance.CombatUI.Menu.MenuList.CurrentSelected);
	}

	/// <summary>
	/// Sets <see cref="isEnhanced"/> as true if it was false or false if it was true; <br />
	/// Finally being updated with a call to <see cref="UpdateMenuItemText"/>.
	/// </summary>
	private void InputCheatsUtility()
	{
		isEnhanced = !isEnhanced;
		UpdateMenuItemText();
	}

	/// <summary>
	/// Colors every <see cref="MenuListItem"/> inside <see cref="MenuList"/> with <see cref="ColorCodes.ColorInfo"/> when enhanced,
	/// else resorts back to the white set by default
	/// </summary>
	private void UpdateMenuItemText()
	{
        // Every entry gets the same color, so the maverick coloring from Open stays gone until the
        // next Open.
        MenuList.List.ForEach(item => item.Text.gameObject.SetColor(isEnhanced ? ColorCodes.Instance.ColorInfo : Color.white, this));
    }
}
