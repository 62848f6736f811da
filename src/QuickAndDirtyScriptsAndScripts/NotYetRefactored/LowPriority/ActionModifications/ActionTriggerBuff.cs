/*
 * Fires the effect of a buff that targets already carry, or are about to get, instead of applying
 * new stacks. StartAction schedules triggers by TriggerType, and the on-crit type goes through
 * OnCriticalHit instead. AddTriggerBuffIntoQueue turns each scheduled entry into one or more
 * queued TriggerBuff calls. TriggerBuff may redirect to the lowest-health ally carrying the buff.
 */
using UnityEngine;

public class ActionTriggerBuff : ActionModifier
	{
		public enum ETriggerType {
			TriggerBuff,
			TriggerBuffOnCrit,
			TriggerAllStacksOfBuff,
			TriggerBuffPerDebuffOnSelf
		}
		
		public ETriggerType TriggerType;

		public GameObject Buff;

		public float ApplyDelay;

		public bool OverrideTarget;

		[DrawIf("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
		public ETargetType Target;

		public bool TriggerOnLowestHealthAlly;

		[DrawIf("TriggerType", ETriggerType.TriggerBuffPerDebuffOnSelf, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
		public int PerDebuffOnSelf;

		[DrawIf("TriggerType", ETriggerType.TriggerBuffPerDebuffOnSelf, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
		public float PerTriggerDelay = 0.5f;

		public int TriggerCap;

		public override void StartAction() {
			// TriggerBuffOnCrit queues nothing here; it only fires from OnCriticalHit.
			if (TriggerType == ETriggerType.TriggerBuff || TriggerType == ETriggerType.TriggerAllStacksOfBuff) {
				AddToQueue(ApplyDelay);
				return;
			}
			if (TriggerType == ETriggerType.TriggerBuffPerDebuffOnSelf) {
				// Integer division, so PerDebuffOnSelf must be nonzero. Example: 7 debuffs / 2 =
				// 3, capped by TriggerCap 5, gives 3 triggers. A TriggerCap of 0 gives none.
				int stacksOnSelf = Mathf.Min(TriggerCap, action.Caster.BuffManager.TotalDebuffCount / PerDebuffOnSelf);
				for (int k = 0; k < stacksOnSelf; k++) {
					// Staggers the triggers: with ApplyDelay 0 and the default 0.5 step they fall
					// at 0, 0.5 and 1.0.
					AddToQueue(ApplyDelay + (float)k * PerTriggerDelay);
				}
			}
		}

		private void AddToQueue(float applyDelay) {
			if (OverrideTarget) {
				AddQueueEntryPerTarget(AddTriggerBuffIntoQueue, Target, applyDelay);
			}
			else {
				AddQueueEntryPerTarget(AddTriggerBuffIntoQueue, action.Target, applyDelay);
			}
		}

		public override void OnCriticalHit(Monster target) {
			if (TriggerType == ETriggerType.TriggerBuffOnCrit) {
				// A critical hit triggers at once on the struck monster, with no delay.
				AddTriggerBuffIntoQueue(target, 0f);
			}
		}

		private void AddTriggerBuffIntoQueue(Monster monster, float delay) {
			if (TriggerType == ETriggerType.TriggerAllStacksOfBuff) {
				// Counts the stacks already on the monster plus those a sibling ActionApplyBuff
				// adds with this buff. Example: 2 present + 3 applied queues 5 separate triggers.
				int buffStacks = monster.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>());
				ActionApplyBuff component = GetComponent<ActionApplyBuff>();
				if (component != null && component.AppliesBuff(Buff)) {
					buffStacks += component.GetBuffStacks(Buff);
				}
				for (int i = 0; i < buffStacks; i++) {
					action.AddToActionQueue(TriggerBuff, monster, action.GetActionQueueTime(monster, delay, 0.25f));
				}
			}
			else {
				action.AddToActionQueue(TriggerBuff, monster, action.GetActionQueueTime(monster, delay));
			}
		}

		private void TriggerBuff(BaseAction action, Monster target) {
			// The queued target can be replaced here, so the buff may fire on a different monster
			// than the one queued.
			target = GetTarget(target);
			if (target != null) {
				target.SkillManager.TriggerBuffEffect(Buff, action.Caster.State.ActionInstance);
			}
		}

		private Monster GetTarget(Monster defaultTarget) {
			if (TriggerOnLowestHealthAlly) {
				// Candidates come from the caster's allies and are scored by
				// GetLowestHealthRating.
				return Utils.DetermineRated<Monster>(CombatController.Instance.GetAlliedMonsters(action.Caster), GetLowestHealthRating);
			}
			return defaultTarget;
		}

		private float GetLowestHealthRating(Monster monster) {
			if (monster.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) > 0) {
				// Only allies carrying the buff score positively, and lower health scores higher:
				// 30 health gives 970, 80 gives 920, and allies without the buff get -1.
				return 1000f - (float)monster.CurrentHealth;
			}
			return -1f;
		}

		public override string GetDescription(SkillInstance skillInstance) {
			string text;
			if (TriggerOnLowestHealthAlly) {
				text = Loca.TEXT("Lowest health ally");
			}
			else if (TriggerType == ETriggerType.TriggerBuffOnCrit) {
				text = Loca.TEXT("target enemy");
			}
			else {
				// The target phrase is only used by the plain trigger text at the end; the two
				// stack-based types return their own sentences below.
				text = GetTargetString(OverrideTarget ? Target : skillInstance.Action.TargetType);
			}

			string text2 = string.Empty;
			if (TriggerType == ETriggerType.TriggerBuffOnCrit) {
				text2 = Loca.TEXT("{On Crit:}") + Loca.Space;
			}

			if (TriggerType == ETriggerType.TriggerAllStacksOfBuff) {
				return text2 + Loca.TEXT_FORMAT("Then trigger all {0} stacks on them at once.", Buff.GetComponent<Buff>().GetName(true));
			}
			if (TriggerType == ETriggerType.TriggerBuffPerDebuffOnSelf) {
				string name = Buff.GetComponent<Buff>().GetName(true);
				string arg = ColorCodes.InfoText(PerDebuffOnSelf);
				string arg2 = ColorCodes.InfoText(TriggerCap);
				return Loca.TEXT_FORMAT("For every {0} debuff stacks on this Monster, trigger {1} on the enemy.", arg, name) + Loca.Space + ColorCodes.Sidenote(Loca.TEXT_FORMAT("Up to {0} times.", arg2));
			}

			return text2 + Loca.TEXT_FORMAT("Triggers {0} on {1}.", Buff.GetComponent<Buff>().GetName(true), text); ;
		}
	}
