/*
 * Builds the candidate skills a monster can be offered when it levels up, and rolls picks from
 * them. RollThreeSkills first sets up four condition lists (cost, type, element, maverick) and
 * fills weightedSkills with the actions the monster's types allow. It then asks PickSkill three
 * times, which goes to either RollAction or RollTrait. Each roll filters the shared pool against
 * the conditions still in the lists, loosening the filter when nothing fits. It then removes the
 * conditions the chosen skill satisfied, so each later pick aims at the ones left. Level-up
 * influences scale weights and guarantee maverick slots until ClearLevelUpInfluences is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkillPicker : MonoBehaviour
{
	/// <summary>
	/// Caches the Monster on the same GameObject; every roll reads its SkillManager, so rolling
	/// before Awake has run finds Monster null.
	/// </summary>
	private void Awake()
	{
		this.Monster = GetComponent<Monster>();
	}

	public Monster Monster { get; set; }

	/// <summary>
	/// Linear search of the shared pool, used by DetermineWeightedActions so an action listed by
	/// two monster types enters the pool once.
	/// </summary>
	private bool ContainsWeightedSkill(BaseSkill skill)
	{
		for (int i = 0; i < this.weightedSkills.Count; i++)
		{
			if (this.weightedSkills[i].Skill == skill)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Tries the strictest filter first, then drops conditions one at a time: first element, then
	/// cost, then type, then the previously-rolled exclusion. Only if all of these fail does it
	/// pick any pooled skill the monster does not know. The condition lists are owned by the caller
	/// and are changed in place: one entry of each list that the chosen skill matched is removed.
	/// </summary>
	public SkillInstance RollAction(List<SkillInstance> otherRolledActions, List<SkillPicker.EMaverickCondition> maverickConditions, List<SkillPicker.ECostCondition> costConditions, List<SkillPicker.ETypeCondition> typeConditions, List<EElement> elementConditions, List<SkillInstance> previouslyRolledActions = null, bool useWeights = true, bool canBeFreeAction = true)
	{
		// FillTempWeightedSkills only appends, so the filtered list must be emptied before each
		// roll.
		this.tempWeightedSkills.Clear();
		this.FillTempWeightedSkills(otherRolledActions, previouslyRolledActions, maverickConditions, costConditions, typeConditions, elementConditions, canBeFreeAction);
		// Any non-null list that has been used up counts as a failed filter. For example, once
		// elementConditions is empty every candidate fails the element check, and the next call
		// runs without it.
		if (this.tempWeightedSkills.Count == 0)
		{
			this.FillTempWeightedSkills(otherRolledActions, previouslyRolledActions, maverickConditions, costConditions, typeConditions, null, canBeFreeAction);
		}
		if (this.tempWeightedSkills.Count == 0)
		{
			this.FillTempWeightedSkills(otherRolledActions, previouslyRolledActions, maverickConditions, null, typeConditions, null, canBeFreeAction);
		}
		if (this.tempWeightedSkills.Count == 0)
		{
			this.FillTempWeightedSkills(otherRolledActions, previouslyRolledActions, maverickConditions, null, null, null, canBeFreeAction);
		}
		if (this.tempWeightedSkills.Count == 0)
		{
			this.FillTempWeightedSkills(otherRolledActions, null, maverickConditions, null, null, null, canBeFreeAction);
		}
		SkillPicker.WeightedSkill weightedSkill;
		if (this.tempWeightedSkills.Count == 0)
		{
			// In this last resort the condition lists are left untouched, and previously rolled
			// skills are not excluded.
			weightedSkill = Utils.DetermineRandom<SkillPicker.WeightedSkill>(this.weightedSkills, ((SkillPicker.WeightedSkill skill) => !this.ContainsSkill(this.Monster.SkillManager.Actions, skill.Action) && this.CanRollSkill(skill.Skill, otherRolledActions, null)));
			Debug.Log("WARNING - No suitable Action has been found for the Monster " + this.Monster.Name + ". A Random Action will be selected.");
		}
		else
		{
			if (useWeights)
			{
				// Weighted roulette: with weights 1, 3 and 2 the total is 6, so a roll of 3.5
				// passes cumulative sums 1 and 4 and lands on the second skill.
				float totalWeight = this.GetTotalWeight(this.tempWeightedSkills);
				float num = UnityEngine.Random.Range(0f, totalWeight);
				weightedSkill = this.GetWeightedSkill(this.tempWeightedSkills, num);
			}
			else
			{
				weightedSkill = this.tempWeightedSkills[UnityEngine.Random.Range(0, this.tempWeightedSkills.Count)];
			}
			// A skill matches exactly one of the two maverick values, so the matching entry is
			// always the one removed. If the list holds no matching value, the default is removed
			// only if present.
			SkillPicker.EMaverickCondition emaverickCondition = SkillPicker.EMaverickCondition.NonMaverickSkill;
			if (maverickConditions != null)
			{
				foreach (SkillPicker.EMaverickCondition emaverickCondition2 in maverickConditions)
				{
					if (this.MatchesMaverickType(weightedSkill.Action, emaverickCondition2))
					{
						emaverickCondition = emaverickCondition2;
					}
				}
			}
			// The last matching cost bucket wins. A cost-2 action matches AetherCost12,
			// AetherCost23 and AetherCost2Plus, so whichever of these appears latest in the list
			// is consumed.
			SkillPicker.ECostCondition costCondition = SkillPicker.ECostCondition.AetherCost12;
			if (costConditions != null)
			{
				foreach (SkillPicker.ECostCondition costCondition2 in costConditions)
				{
					if (this.MatchesCost(weightedSkill.Action, costCondition2))
					{
						costCondition = costCondition2;
					}
				}
			}
			// Each matching element draws a fresh random value and the highest draw wins, so one
			// matching element is chosen at random rather than by list order. EElement.None is the
			// fallback when nothing matches.
			EElement eelement = EElement.None;
			float num2 = -1f;
			if (elementConditions != null)
			{
				foreach (EElement eelement2 in elementConditions)
				{
					if (this.MatchesElement(weightedSkill.Action, eelement2))
					{
						float value = UnityEngine.Random.value;
						if (value > num2)
						{
							eelement = eelement2;
							num2 = value;
						}
					}
				}
			}
			// Unlike maverick and cost, the type loop breaks on the first match, so list order
			// decides. Any matches every action, so it is consumed only if it comes before a
			// concrete type that also matches.
			SkillPicker.ETypeCondition typeCondition = SkillPicker.ETypeCondition.DamageAction;
			if (typeConditions != null)
			{
				foreach (SkillPicker.ETypeCondition typeCondition2 in typeConditions)
				{
					if (this.MatchesType(weightedSkill.Action, typeCondition2))
					{
						typeCondition = typeCondition2;
						break;
					}
				}
			}
			// List.Remove deletes only the first equal entry and does nothing when the value is
			// absent. With [DamageAction, DamageAction, NonDamageAction], one damage pick leaves
			// [DamageAction, NonDamageAction].
			if (costConditions != null)
			{
				costConditions.Remove(costCondition);
			}
			if (typeConditions != null)
			{
				typeConditions.Remove(typeCondition);
			}
			if (elementConditions != null)
			{
				elementConditions.Remove(eelement);
			}
			if (maverickConditions != null)
			{
				maverickConditions.Remove(emaverickCondition);
			}
		}
		// The returned instance is always unenhanced and carries the pool weight, so menus can
		// show it.
		SkillInstance result = new SkillInstance(weightedSkill.Action, this.Monster);
		result.SetEnhanced(false);
		result.Weight = weightedSkill.Weight;
		return result;
	}

	/// <summary>
	/// Appends every pooled skill that passes all filters: within one condition list a single match
	/// is enough, and across lists every non-null list must have a match. A null list passes. An
	/// empty list fails, except the maverick list, where empty also passes. The matchers read
	/// weightedSkill.Action, so this expects the pool to have been filled by
	/// DetermineWeightedActions.
	/// </summary>
	private void FillTempWeightedSkills(List<SkillInstance> otherRolledActions, List<SkillInstance> previouslyRolledActions, List<SkillPicker.EMaverickCondition> maverickConditions, List<SkillPicker.ECostCondition> costConditions, List<SkillPicker.ETypeCondition> typeConditions, List<EElement> elementConditions, bool canBeFreeAction = true)
	{
		foreach (SkillPicker.WeightedSkill weightedSkill in this.weightedSkills)
		{
			// Skills the monster already knows are skipped. When canBeFreeAction is false, free
			// actions are excluded too.
			if (this.CanRollSkill(weightedSkill.Skill, otherRolledActions, previouslyRolledActions) && !this.ContainsSkill(this.Monster.SkillManager.Actions, weightedSkill.Skill) && (canBeFreeAction || !(weightedSkill.Action != null) || !weightedSkill.Action.IsFreeAction()))
			{
				bool flag = maverickConditions == null || maverickConditions.Count == 0;
				if (maverickConditions != null)
				{
					foreach (SkillPicker.EMaverickCondition maverickCondition in maverickConditions)
					{
						if (this.MatchesMaverickType(weightedSkill.Action, maverickCondition))
						{
							flag = true;
							break;
						}
					}
				}
				bool flag2 = costConditions == null;
				if (costConditions != null)
				{
					foreach (SkillPicker.ECostCondition costCondition in costConditions)
					{
						if (this.MatchesCost(weightedSkill.Action, costCondition))
						{
							flag2 = true;
							break;
						}
					}
				}
				bool flag3 = typeConditions == null;
				if (typeConditions != null)
				{
					foreach (SkillPicker.ETypeCondition typeCondition in typeConditions)
					{
						if (this.MatchesType(weightedSkill.Action, typeCondition))
						{
							flag3 = true;
							break;
						}
					}
				}
				bool flag4 = elementConditions == null;
				if (elementConditions != null)
				{
					foreach (EElement elementCondition in elementConditions)
					{
						if (this.MatchesElement(weightedSkill.Action, elementCondition))
						{
							flag4 = true;
							break;
						}
					}
				}
				if (flag3 && flag4 && flag2 && flag)
				{
					this.tempWeightedSkills.Add(weightedSkill);
				}
			}
		}
	}

	/// <summary>
	/// Searches every monster type in the game, not just this monster's own. It keeps distinct
	/// actions whose total aether equals the requested cost and that match both type and subtype.
	/// It then lets Utils.DetermineRandom pick one the monster does not already have.
	/// </summary>
	public BaseAction RollRandomAction(int TotalAetherCost, EActionType actionType, EActionSubType actionSubType)
	{
		List<BaseAction> list = new List<BaseAction>();
		foreach (MonsterType monsterType in GameController.Instance.MonsterTypes)
		{
			foreach (BaseAction baseAction in monsterType.Actions)
			{
				if (!(baseAction == null) && !list.Contains(baseAction) && baseAction.Cost.TotalCurrentAether == TotalAetherCost && baseAction.IsActionType(actionType) && baseAction.IsActionSubType(actionSubType, null))
				{
					list.Add(baseAction);
				}
			}
		}
		return Utils.DetermineRandom<BaseAction>(list, ((BaseAction action) => !this.ContainsSkill(this.Monster.SkillManager.Actions, action)));
	}

	/// <summary>
	/// A null list counts as containing nothing.
	/// </summary>
	private bool ContainsSkill(List<SkillInstance> otherRolledActions, BaseSkill skill)
	{
		if (otherRolledActions != null)
		{
			for (int i = 0; i < otherRolledActions.Count; i++)
			{
				if (otherRolledActions[i].Skill == skill)
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool MatchesMaverickType(BaseAction action, SkillPicker.EMaverickCondition maverickCondition)
	{
		return (maverickCondition == SkillPicker.EMaverickCondition.MaverickSkill) ? action.MaverickSkill : (!action.MaverickSkill);
	}

	/// <summary>
	/// Buckets overlap on purpose in the comparisons below: cost 3 fits AetherCost23, AetherCost34
	/// and AetherCost2Plus, while cost 5 fits only AetherCost4Plus and AetherCost2Plus. Cost 0 fits
	/// no bucket.
	/// </summary>
	private bool MatchesCost(BaseAction action, SkillPicker.ECostCondition condition)
	{
		int totalCurrentAether = action.Cost.TotalCurrentAether;
		if (condition == SkillPicker.ECostCondition.AetherCost12)
		{
			return totalCurrentAether == 1 || totalCurrentAether == 2;
		}
		if (condition == SkillPicker.ECostCondition.AetherCost23)
		{
			return totalCurrentAether == 2 || totalCurrentAether == 3;
		}
		if (condition == SkillPicker.ECostCondition.AetherCost34)
		{
			return totalCurrentAether == 3 || totalCurrentAether == 4;
		}
		return condition == SkillPicker.ECostCondition.AetherCost4Plus ? (totalCurrentAether >= 4) : (condition == SkillPicker.ECostCondition.AetherCost2Plus && totalCurrentAether >= 2);
	}

	/// <summary>
	/// Damage is defined by having an ActionDamage component. Any (and any other value) falls
	/// through the second test and matches every action.
	/// </summary>
	private bool MatchesType(BaseAction action, SkillPicker.ETypeCondition condition)
	{
		if (condition == SkillPicker.ETypeCondition.DamageAction)
		{
			return action.GetComponent<ActionDamage>() != null;
		}
		return condition != SkillPicker.ETypeCondition.NonDamageAction || action.GetComponent<ActionDamage>() == null;
	}

	/// <summary>
	/// EElement.Any matches all actions, including ones with no elements.
	/// </summary>
	private bool MatchesElement(BaseAction action, EElement elementCondition)
	{
		return elementCondition == EElement.Any || action.Elements.Contains(elementCondition);
	}

	private bool CanRollAction(BaseAction action)
	{
		return true;
	}

	private float GetTotalWeight(List<SkillPicker.WeightedSkill> skills)
	{
		float num = 0f;
		foreach (SkillPicker.WeightedSkill weightedSkill in skills)
		{
			num += weightedSkill.Weight;
		}
		return num;
	}

	/// <summary>
	/// A roll equal to the total, which Random.Range with float bounds can return, finds no
	/// strictly greater cumulative sum and falls through to the last skill. With an empty list that
	/// fallback index is -1 and indexing throws.
	/// </summary>
	private SkillPicker.WeightedSkill GetWeightedSkill(List<SkillPicker.WeightedSkill> skills, float rngNumber)
	{
		float num = 0f;
		foreach (SkillPicker.WeightedSkill weightedSkill in skills)
		{
			num += weightedSkill.Weight;
			if (rngNumber < num)
			{
				return weightedSkill;
			}
		}
		return skills[skills.Count - 1];
	}

	/// <summary>
	/// True when any element of the action is one of the monster's current elements. If the monster
	/// has Wild, any action with at least one element passes. An action with no elements never
	/// passes.
	/// </summary>
	protected bool CanUseElement(BaseAction action, bool isMaverick)
	{
		using (List<EElement>.Enumerator enumerator = action.Elements.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (this.Monster.SkillManager.GetElements(EMonsterShift.Auto).Contains(enumerator.Current) || this.Monster.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A skill is blocked if it, or a skill whose GameObject is its EnhancedVersion, is already
	/// among the other rolls. The previous rolls are checked only when otherSkills is non-null.
	/// After that the monster's SkillManager and the skill itself get the final say.
	/// </summary>
	protected bool CanRollSkill(BaseSkill skill, List<SkillInstance> otherSkills, List<SkillInstance> previousSkills)
	{
		if (otherSkills != null)
		{
			foreach (SkillInstance skillInstance in otherSkills)
			{
				if (skillInstance.Skill == skill || skillInstance.Skill.gameObject == skill.EnhancedVersion)
				{
					return false;
				}
			}
			if (previousSkills != null)
			{
				foreach (SkillInstance skillInstance2 in previousSkills)
				{
					if (skillInstance2.Skill == skill || skillInstance2.Skill.gameObject == skill.EnhancedVersion)
					{
						return false;
					}
				}
			}
		}
		return this.Monster.SkillManager.CanRollSkill(skill) && skill.CanMonsterLearnSkill(this.Monster);
	}

	/// <summary>
	/// Only checks that the monster does not already own the trait as a passive.
	/// </summary>
	protected bool CanRollTrait(Trait trait, List<PassiveInstance> otherSkills)
	{
		if (otherSkills != null)
		{
			foreach (PassiveInstance passiveInstance in otherSkills)
			{
				if (passiveInstance.Skill == trait)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the internal rolledSkills list itself, so the next call clears and refills what an
	/// earlier caller is holding. Cost conditions are cleared but never filled here, and PickSkill
	/// passes null for them, so cost does not filter level-up picks.
	/// </summary>
	public List<SkillInstance> RollThreeSkills(bool forceOverride = false, SkillPicker.ELevelUpType levelUpOverride = SkillPicker.ELevelUpType.PickSpell, List<SkillInstance> previouslyRolledSkills = null)
	{
		this.rolledSkills.Clear();
		this.costConditions.Clear();
		this.typeConditions.Clear();
		this.maverickConditions.Clear();
		// Coin flip that can turn the third maverick slot into a guaranteed maverick skill.
		bool flag = UnityEngine.Random.Range(0f, 1f) > 0.5f;
		this.previouslyRolledSkills = previouslyRolledSkills;
		this.elementConditions.Clear();
		// A Wild monster gets three Any slots. Otherwise it gets one slot per element plus one
		// Any; a fire-only monster, for example, gets [Fire, Any], and once those are used the
		// element filter is dropped.
		if (this.Monster.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild))
		{
			this.elementConditions.Add(EElement.Any);
			this.elementConditions.Add(EElement.Any);
			this.elementConditions.Add(EElement.Any);
		}
		else
		{
			foreach (EElement item in this.Monster.SkillManager.GetElements(EMonsterShift.Auto))
			{
				this.elementConditions.Add(item);
			}
			this.elementConditions.Add(EElement.Any);
		}
		// Three type slots, one per pick, set by the monster's main role.
		if (this.Monster.SkillManager.GetMainType(EMonsterShift.Auto) == EMonsterMainType.Attacker)
		{
			this.typeConditions.Add(SkillPicker.ETypeCondition.DamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.DamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.NonDamageAction);
		}
		else if (this.Monster.SkillManager.GetMainType(EMonsterShift.Auto) == EMonsterMainType.Support)
		{
			this.typeConditions.Add(SkillPicker.ETypeCondition.DamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.NonDamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.NonDamageAction);
		}
		else if (this.Monster.SkillManager.GetMainType(EMonsterShift.Auto) == EMonsterMainType.FullSupport)
		{
			this.typeConditions.Add(SkillPicker.ETypeCondition.NonDamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.NonDamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.NonDamageAction);
		}
		else
		{
			this.typeConditions.Add(SkillPicker.ETypeCondition.DamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.NonDamageAction);
			this.typeConditions.Add(SkillPicker.ETypeCondition.Any);
		}
		// Guaranteed maverick counts add up across influences. A total of 1 gives [Maverick,
		// NonMaverick, coin-flip], and a total of 3 or more makes all three slots maverick.
		int num = this.levelUpInfluences.Sum((SkillPicker.LevelUpInfluence x) => x.GuaranteedMaverickSkillCount);
		this.maverickConditions.Add((num >= 1) ? SkillPicker.EMaverickCondition.MaverickSkill : SkillPicker.EMaverickCondition.NonMaverickSkill);
		this.maverickConditions.Add((num >= 2) ? SkillPicker.EMaverickCondition.MaverickSkill : SkillPicker.EMaverickCondition.NonMaverickSkill);
		this.maverickConditions.Add((flag || num >= 3) ? SkillPicker.EMaverickCondition.MaverickSkill : SkillPicker.EMaverickCondition.NonMaverickSkill);
		// Fills the pool once for all three picks. A trait roll rebuilds the same list with
		// traits, so what later picks see depends on which branch earlier picks took.
		this.DetermineWeightedActions(true);
		// Each pick is added to rolledSkills before the next one, and rolledSkills is passed as
		// otherRolledActions, so no skill is offered twice.
		for (int i = 0; i < 3; i++)
		{
			SkillInstance item2 = this.PickSkill(this.Monster, forceOverride, levelUpOverride, true);
			item2.showWeight = true;
			this.rolledSkills.Add(item2);
		}
		return this.rolledSkills;
	}

	/// <summary>
	/// Without an override, the level-up type is read from LevelUpDefine indexed by level minus 2,
	/// so a level-2 monster reads entry 0. Levels beyond the table fall back to PickTrait. A level
	/// below 2 would produce a negative index, so this expects Level of at least 2.
	/// </summary>
	private SkillInstance PickSkill(Monster monster, bool overrideLevelUpType = false, SkillPicker.ELevelUpType levelUpOverride = SkillPicker.ELevelUpType.PickSpell, bool considerLevelUpInfluence = false)
	{
		SkillPicker.ELevelUpType elevelUpType = SkillPicker.ELevelUpType.PickTrait;
		if (overrideLevelUpType)
		{
			elevelUpType = levelUpOverride;
		}
		else if (monster.Level - 2 < GameController.Instance.LevelUpDefine.Count)
		{
			elevelUpType = GameController.Instance.LevelUpDefine[monster.Level - 2];
		}
		// Points the cheat skill-weight menu at the monster being rolled and tells it whether it
		// is showing traits.
		UIController.Instance.Cheats.SkillWeightMenu.monster = monster;
		UIController.Instance.Cheats.SkillWeightMenu.isTrait = (elevelUpType == SkillPicker.ELevelUpType.PickTrait);
		SkillInstance result;
		if (elevelUpType == SkillPicker.ELevelUpType.PickSpell)
		{
			// Previous rolls are excluded only when there is exactly one of them; any other count
			// is ignored.
			if (this.previouslyRolledSkills != null && this.previouslyRolledSkills.Count == 1)
			{
				result = monster.SkillManager.SkillPicker.RollAction(this.rolledSkills, this.maverickConditions, null, this.typeConditions, this.elementConditions, this.previouslyRolledSkills, true, true);
			}
			else
			{
				result = monster.SkillManager.SkillPicker.RollAction(this.rolledSkills, this.maverickConditions, null, this.typeConditions, this.elementConditions, null, true, true);
			}
		}
		else
		{
			result = monster.SkillManager.SkillPicker.RollTrait(true, this.rolledSkills, this.previouslyRolledSkills, this.maverickConditions, true);
		}
		return result;
	}

	/// <summary>
	/// Needs a non-null, non-empty maverickConditions list, because it indexes into the list and
	/// removes one random entry from it. The result is always unenhanced whatever canBeEnhanced
	/// says. If neither maverick flavour yields a trait, the weighted pick runs on an empty list.
	/// </summary>
	public SkillInstance RollTrait(bool canBeEnhanced, List<SkillInstance> otherRolledTraits = null, List<SkillInstance> previouslyRolledTraits = null, List<SkillPicker.EMaverickCondition> maverickConditions = null, bool considerLevelUpInfluence = true)
	{
		bool isEnhanced = false;
		int index = UnityEngine.Random.Range(0, maverickConditions.Count);
		this.DetermineWeightedTraits(otherRolledTraits, previouslyRolledTraits, maverickConditions[index] == SkillPicker.EMaverickCondition.MaverickSkill, true);
		// If no trait with the drawn maverick flag exists, the opposite flag is tried, but the
		// drawn slot is still removed.
		if (this.weightedSkills.Count == 0)
		{
			this.DetermineWeightedTraits(otherRolledTraits, previouslyRolledTraits, maverickConditions[index] != SkillPicker.EMaverickCondition.MaverickSkill, true);
		}
		maverickConditions.RemoveAt(index);
		float totalWeight = this.GetTotalWeight(this.weightedSkills);
		float rngNumber = UnityEngine.Random.Range(0f, totalWeight);
		SkillPicker.WeightedSkill weightedSkill = this.GetWeightedSkill(this.weightedSkills, rngNumber);
		PassiveInstance passiveInstance = new PassiveInstance(weightedSkill.Skill, this.Monster);
		passiveInstance.Weight = weightedSkill.Weight;
		passiveInstance.SetEnhanced(isEnhanced);
		return passiveInstance;
	}

	/// <summary>
	/// Rebuilds the shared pool from every current monster type. If the previous-roll exclusion
	/// empties it, the pool is rebuilt without that exclusion.
	/// </summary>
	public List<SkillPicker.WeightedSkill> DetermineWeightedTraits(List<SkillInstance> otherRolledTraits = null, List<SkillInstance> previouslyRolledTraits = null, bool isMaverick = false, bool considerLevelUpInfluence = false)
	{
		this.weightedSkills.Clear();
		foreach (GameObject gameObject in this.Monster.SkillManager.GetMonsterTypes(EMonsterShift.Auto))
		{
			this.GetWeightedTraits(gameObject.GetComponent<MonsterType>(), otherRolledTraits, previouslyRolledTraits, isMaverick, considerLevelUpInfluence);
		}
		if (this.weightedSkills.Count == 0)
		{
			foreach (GameObject gameObject2 in this.Monster.SkillManager.GetMonsterTypes(EMonsterShift.Auto))
			{
				this.GetWeightedTraits(gameObject2.GetComponent<MonsterType>(), otherRolledTraits, null, isMaverick, considerLevelUpInfluence);
			}
		}
		return this.weightedSkills;
	}

	/// <summary>
	/// Collects each distinct, non-null action of the monster's current types that uses one of its
	/// elements. With influence on, the base weight is multiplied by each influence whose favoured
	/// type is among the action's types: two matching influences of 2 and 1.5 give three times the
	/// base weight.
	/// </summary>
	public List<SkillPicker.WeightedSkill> DetermineWeightedActions(bool considerLevelUpInfluence = false)
	{
		this.weightedSkills.Clear();
		foreach (GameObject gameObject in this.Monster.SkillManager.GetMonsterTypes(EMonsterShift.Auto))
		{
			using (List<BaseAction>.Enumerator enumerator2 = gameObject.GetComponent<MonsterType>().Actions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					BaseAction baseAction = enumerator2.Current;
					float weightMultiplier = 1f;
					if (!(baseAction == null) && !this.ContainsWeightedSkill(baseAction) && this.CanRollAction(baseAction) && this.CanUseElement(baseAction, false))
					{
						if (considerLevelUpInfluence)
						{
							(from x in this.levelUpInfluences
							where baseAction.Types.Contains(x.FavouredType)
							select x).ToList<SkillPicker.LevelUpInfluence>().ForEach(delegate(SkillPicker.LevelUpInfluence x)
							{
								weightMultiplier *= x.FavouredTypeMultiplier;
							});
						}
						this.weightedSkills.Add(new SkillPicker.WeightedSkill(baseAction, weightMultiplier * baseAction.GetSkillWeight(this.Monster, false)));
					}
				}
			}
		}
		return this.weightedSkills;
	}

	public void AddLevelUpInfluence(GameObject favouredType, float favouredTypeMultiplier, int guaranteedMaverickSkills)
	{
		this.levelUpInfluences.Add(new SkillPicker.LevelUpInfluence(favouredType, favouredTypeMultiplier, guaranteedMaverickSkills));
	}

	/// <summary>
	/// Returns a new list, so callers can change it without touching the stored influences.
	/// </summary>
	public List<SkillPicker.LevelUpInfluence> GetLevelUpInfluence()
	{
		return new List<SkillPicker.LevelUpInfluence>(this.levelUpInfluences);
	}

	public void ClearLevelUpInfluences()
	{
		this.levelUpInfluences.Clear();
	}

	/// <summary>
	/// The multiplier depends only on whether an influence favours this monster type's GameObject,
	/// so all traits of one type get the same boost. Null entries, owned traits, blocked traits and
	/// traits whose maverick flag differs from isMaverick are left out.
	/// </summary>
	protected void GetWeightedTraits(MonsterType monsterType, List<SkillInstance> otherRolledTraits, List<SkillInstance> previouslyRolledTraits, bool isMaverick, bool considerLevelUpInfluence)
	{
		float weightMultiplier = 1f;
		if (considerLevelUpInfluence)
		{
			foreach (SkillPicker.LevelUpInfluence levelUpInfluence in this.levelUpInfluences)
			{
				if (levelUpInfluence.FavouredType == monsterType.gameObject)
				{
					weightMultiplier *= levelUpInfluence.FavouredTypeMultiplier;
				}
			}
		}
		foreach (Trait trait in monsterType.Traits)
		{
			if (!(trait == null))
			{
				Trait trait2 = trait.GetComponent<Trait>();
				if (!(trait2 == null) && this.CanRollTrait(trait2, this.Monster.SkillManager.Traits) && this.CanRollSkill(trait2, otherRolledTraits, previouslyRolledTraits) && trait2.MaverickSkill == isMaverick)
				{
					this.weightedSkills.Add(new SkillPicker.WeightedSkill(trait2, weightMultiplier * trait2.GetSkillWeight(this.Monster, false)));
				}
			}
		}
	}

	/// <summary>
	/// With the Protean passive this is true only when exactly one other skill has been rolled;
	/// otherwise it is a 10% chance.
	/// </summary>
	protected bool RollEnhanced(List<SkillInstance> otherRolledSkills)
	{
		if (this.Monster.SkillManager.HasPassiveEffect(typeof(PassiveProtean)))
		{
			return otherRolledSkills.Count == 1;
		}
		return UnityEngine.Random.Range(0f, 1f) < 0.1f;
	}

	/// <summary>
	/// Same Protean rule as RollEnhanced; otherwise it is a 3% chance.
	/// </summary>
	protected bool RollMaverick(List<SkillInstance> otherRolledSkills)
	{
		if (this.Monster.SkillManager.HasPassiveEffect(typeof(PassiveProtean)))
		{
			return otherRolledSkills.Count == 1;
		}
		return UnityEngine.Random.Range(0f, 1f) < 0.03f;
	}

	/// <summary>
	/// Shared pool that holds either actions or traits, depending on which Determine method ran
	/// last.
	/// </summary>
	private List<SkillPicker.WeightedSkill> weightedSkills = new List<SkillPicker.WeightedSkill>();

	/// <summary>
	/// Subset of weightedSkills that passes the current filters; refilled on every RollAction.
	/// </summary>
	private List<SkillPicker.WeightedSkill> tempWeightedSkills = new List<SkillPicker.WeightedSkill>();

	/// <summary>
	/// Picks made so far in the current RollThreeSkills call; also serves as the exclusion list for
	/// each later pick.
	/// </summary>
	private List<SkillInstance> rolledSkills = new List<SkillInstance>();

	private List<SkillInstance> previouslyRolledSkills = new List<SkillInstance>();

	private List<SkillPicker.ECostCondition> costConditions = new List<SkillPicker.ECostCondition>();

	private List<SkillPicker.ETypeCondition> typeConditions = new List<SkillPicker.ETypeCondition>();

	private List<EElement> elementConditions = new List<EElement>();

	/// <summary>
	/// Each condition list holds one slot per pick and shrinks as picks use slots up.
	/// </summary>
	private List<SkillPicker.EMaverickCondition> maverickConditions = new List<SkillPicker.EMaverickCondition>();

	/// <summary>
	/// Kept until ClearLevelUpInfluences; AddLevelUpInfluence only appends.
	/// </summary>
	private List<SkillPicker.LevelUpInfluence> levelUpInfluences = new List<SkillPicker.LevelUpInfluence>();

	public enum EMaverickCondition
	{
		MaverickSkill,
		NonMaverickSkill
	}

	public enum ELevelUpType
	{
		PickSpell,
		PickTrait
	}

	public enum ETypeCondition
	{
		DamageAction,
		NonDamageAction,
		Any
	}

	public enum ECostCondition
	{
		AetherCost12,
		AetherCost23,
		AetherCost34,
		AetherCost4Plus,
		AetherCost2Plus
	}

	public struct WeightedSkill
	{
		public BaseSkill Skill;

		public float Weight;

		/// <summary>
		/// Null when Skill is not a BaseAction, for example when the pool holds traits.
		/// </summary>
		public BaseAction Action
		{
			get
			{
				return this.Skill as BaseAction;
			}
		}

		public WeightedSkill(BaseSkill skill, float weight)
		{
			this.Skill = skill;
			this.Weight = weight;
		}
	}

	/// <summary>
	/// FavouredType is compared with monster-type GameObjects for traits and with an action's Types
	/// list for actions.
	/// </summary>
	public struct LevelUpInfluence
	{
		public LevelUpInfluence(GameObject favouredType, float favouredTypeMultiplier, int guaranteedMaverickSkills)
		{
			this.FavouredType = favouredType;
			this.FavouredTypeMultiplier = favouredTypeMultiplier;
			this.GuaranteedMaverickSkillCount = guaranteedMaverickSkills;
		}

		public GameObject FavouredType;

		public float FavouredTypeMultiplier;

		public int GuaranteedMaverickSkillCount;
	}
}
