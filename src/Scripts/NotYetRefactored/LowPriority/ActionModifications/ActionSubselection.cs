/*
 * Lets an action offer a list of sub-actions to choose from. GetSubSkills builds temporary
 * SkillInstances for the player once and caches them on the owner's instance of this action.
 * GetAISubaction picks one at random for the current monster. When ActionsCanBeChosenOnce is set,
 * a started sub-action is marked through a combat variable that CanActionBeUsed checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionSubselection : ActionModifier
{
	public List<GameObject> SubSkillList;
	
	public bool ActionsCanBeChosenOnce;
	
	public virtual List<SkillInstance> GetSubSkills(Monster owner) {
		SkillInstance instanceForAction = owner.SkillManager.GetAction(Action, false);
		// Built only on first request; later calls return the same cached list.
		if (instanceForAction.SubSkills == null) {
			instanceForAction.SubSkills = new List<SkillInstance>();
			foreach (var gameObject in SubSkillList) {
				SkillInstance skillInstance = new SkillInstance(gameObject.GetComponent<BaseAction>(), owner);
				skillInstance.IsTemporary = true;
				instanceForAction.SubSkills.Add(skillInstance);
			}
		}
		return instanceForAction.SubSkills;
	}

	public virtual SkillInstance GetAISubaction() {
		// The int Range excludes its upper bound, so any entry can be picked; the list must not be
		// empty.
		GameObject action = SubSkillList[UnityEngine.Random.Range(0, SubSkillList.Count)];
		// Learns the pick on the current combat monster rather than a passed owner.
		SkillInstance skillInstance = CombatController.Instance.CurrentMonster.SkillManager.LearnSkill(action.GetComponent<BaseAction>(), notifyOthers: false);
		skillInstance.IsTemporary = true;
		SubActionStarted(skillInstance);
		return skillInstance;
	}

	public bool CanActionBeUsed(SkillInstance subAction) {
		// 0 means the sub-action is unused; SubActionStarted sets it to 1.
		return CombatVariablesManager.Instance.GetVariable(subAction, "subActionUsed") == 0;
	}

	public virtual void SubActionStarted(SkillInstance subAction) {
		if (ActionsCanBeChosenOnce) {
			CombatVariablesManager.Instance.SetVariable(subAction, "subActionUsed", 1);
		}
	}
}
