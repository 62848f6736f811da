/*
 * Fills per-element tome counters from consumed aether, capping each main element at
 * AetherPerElement. The counters are combat variables keyed by the element index as a string, and
 * the LivingTomeView created in InitMonster mirrors them. When every element is full, the owner
 * learns UnleashTomeAction as a temporary skill. Using a temporary action clears the tome and
 * counters. Combat end unlearns all temporary skills.
 */
using UnityEngine;

public class PassiveLivingTome : PassiveEffect
{
	public int AetherPerElement = 3;
	
	public BaseAction UnleashTomeAction;
	public GameObject LivingTomeView;
	public GameObject LearnUnleashTomeVFX;

	protected override float TriggerDuration {
		get {
			return 0.5f;
		}
	}

	public override void OnConsumeAether(PassiveInstance instance, Aether consumedAether, SkillInstance action) {
		if (IsPreview())
			return;
		
		if (action == null)
			return;

		bool addedAether = false;

		for (int element = 0; element < Aether.AetherMainTypes; element++) {
			// Consumed amount plus the skill manager's aether modifier for that element; each unit
			// makes one IncreaseVariable call while the counter is below AetherPerElement, so
			// excess units are dropped.
			int generateAmount = consumedAether.Get(element) + instance.Target.SkillManager.GetTotalAetherModifierForElement(consumedAether, (EElement)element);

			for(int i=0; i < generateAmount; i++) {
				if (CombatVariablesManager.Instance.GetVariable(instance, element.ToString()) < AetherPerElement) {
					addedAether = true;
					CombatVariablesManager.Instance.IncreaseVariable(instance, instance.Owner, element.ToString());
				}
			}
		}
		
		for (int i = 0; i < consumedAether.Get(EElement.Wild); i++) {
			// Each wild unit goes to the unfilled element with the most remaining room; the 0 to
			// 0.1 random term only breaks ties, since room is a whole number, e.g. two elements
			// both at 1 of 3.
			int bestElementToGenerate = -1;
			float bestElementScore = -1;

			for (int element = 0; element < Aether.AetherMainTypes; element++) {
				if (CombatVariablesManager.Instance.GetVariable(instance, element.ToString()) < AetherPerElement) {
					float elementScore = AetherPerElement - CombatVariablesManager.Instance.GetVariable(instance, element.ToString()) + Random.Range(0f, 0.1f);
					if (elementScore > bestElementScore) {
						bestElementScore = elementScore;
						bestElementToGenerate = element;
					}
				}
			}

			// When every element is already full, the wild unit is dropped.
			if (bestElementToGenerate != -1) {
				addedAether = true;
				CombatVariablesManager.Instance.IncreaseVariable(instance, instance.Owner, bestElementToGenerate.ToString());
			}
		}

		// Queued only when some counter changed, so consumption with nothing to add does not
		// refresh the view.
		if (addedAether)
			QueueTrigger(AddConsumedAether, instance, instance.Owner, TriggerPrioLivingTome, 0, 1, false, true);
	}
	
	public void AddConsumedAether(Monster target, PassiveInstance instance, int param) {
		target.LivingTome.UpdateFilledState(instance);
		
		// Queued rather than learned directly; LearnUnleashTome repeats the check, so several
		// queued learn triggers still teach the action at most once.
		if (FullfillsUnleashTomeCondition(instance) && instance.Owner.SkillManager.GetSkill(UnleashTomeAction.ID) == null)
			QueueTrigger(LearnUnleashTome, instance, instance.Owner, TriggerPrioLivingTome, 0, 1, false, true);
		
	}

	public void LearnUnleashTome(Monster target, PassiveInstance instance, int param) {
		if (instance.Owner.SkillManager.GetSkill(UnleashTomeAction.ID) == null) {
			// Marked temporary so OnActionFinished and OnCombatEnd recognise and remove it.
			instance.Owner.SkillManager.LearnSkill(UnleashTomeAction).IsTemporary = true;

			global::VFX.Play(LearnUnleashTomeVFX, target);
		}
	}
	
	private bool FullfillsUnleashTomeCondition(PassiveInstance instance) {
		for (int i=0; i < Aether.AetherMainTypes; i++)
			if (CombatVariablesManager.Instance.GetVariable(instance, i.ToString()) < AetherPerElement)
				return false;
		
		return true;
	}

	public override void OnActionFinished(PassiveInstance instance, BaseAction action) {
		if (IsPreview())
			return;
		
		if (action.Caster != instance.Owner)
			return;

		SkillInstance actionInstance = instance.Owner.State.ActionInstance;
		
		// Only after the owner used a temporary action: a non-player owner forgets it at once, the
		// view is cleared and every counter restarts at 0.
		if (actionInstance != null && actionInstance.IsTemporary) {
			if (!instance.Owner.BelongsToPlayer)
				instance.Owner.SkillManager.UnlearnSkill(instance.Owner.SkillManager.GetSkill(action.ID));

			instance.Owner.LivingTome.ClearFilledState();

			for (int i=0; i < Aether.AetherMainTypes; i++)
				CombatVariablesManager.Instance.SetVariable(instance, i.ToString(), 0);
		}
	}
	
	public override void InitMonster(PassiveInstance instance) {
		if (instance.Owner.LivingTome == null) {
			// Created once per owner as a child of its transform; later calls keep the existing
			// view.
			GameObject livingTome = Instantiate(LivingTomeView, instance.Owner.transform);
			instance.Owner.LivingTome = livingTome.GetComponent<LivingTomeView>();
		}
	}

	public override void OnCombatEnd(PassiveInstance instance) {
		// The index steps back after each unlearn, so the entry that moves into slot i is checked
		// too.
		for (int i=0; i < instance.Owner.SkillManager.Actions.Count; i++) {
			if (instance.Owner.SkillManager.Actions[i].IsTemporary) {
				instance.Owner.SkillManager.UnlearnSkill(instance.Owner.SkillManager.Actions[i]);
				i--;
			}
		}
		
		instance.Owner.LivingTome.ClearFilledState();
	}
}
