/*
 * Moves every stack of one buff from the caster's allies and from every enemy except the target
 * onto the target. StartAction queues one removal per monster with rising delays, then one
 * application at ApplyDelay. Removed stacks add up in RemovedBuffs, and ApplyBuff grants that
 * total when it runs. Only ClearPreview resets the total.
 */
using UnityEngine;

public class ActionTormentNexus : ActionModifier
	{
		public GameObject TransferredBuff;
		
		public float RemoveDelay;
		
		public float PerRemoveMonsterDelay = 0.1f;
		
		public float ApplyDelay = 1f;
		
		protected int RemovedBuffs { get; set; }

		public override void StartAction() {
			int num = 0;
			foreach (Monster alliedMonster in CombatController.Instance.GetAlliedMonsters(action.Caster)) {
				// One counter spans allies and enemies, so with RemoveDelay 0 the removals fall at
				// 0, 0.1, 0.2 and so on.
				action.AddToActionQueue(RemoveBuff, alliedMonster, RemoveDelay + PerRemoveMonsterDelay * (float)num);
				num++;
			}
			foreach (Monster oppositeMonster in CombatController.Instance.GetOppositeMonsters(action.Caster)) {
				// The target is skipped so its own stacks stay and the transferred ones add to
				// them.
				if (oppositeMonster != (Monster)action.Target) {
					action.AddToActionQueue(RemoveBuff, oppositeMonster, RemoveDelay + PerRemoveMonsterDelay * (float)num);
					num++;
				}
			}
			// RemovedBuffs is read when this runs, so only removals that have already executed
			// count toward the stacks applied.
			action.AddToActionQueue(ApplyBuff, (Monster)action.Target, ApplyDelay);
		}

		private void RemoveBuff(BaseAction action, Monster target) {
			Buff component = TransferredBuff.GetComponent<Buff>();
			int buffStacks = target.BuffManager.GetBuffStacks(component);
			RemovedBuffs += buffStacks;
			target.BuffManager.RemoveBuff(component, buffStacks, false);
			// Cleanse hooks fire once per removed stack, so 3 stacks give 3 calls.
			for (int i = 0; i < buffStacks; i++) {
				target.SkillManager.OnCleanseBuff(component);
			}
		}

		private void ApplyBuff(BaseAction action, Monster target) {
			target.BuffManager.AddBuff(TransferredBuff.GetComponent<Buff>(), Action.Caster, Action, RemovedBuffs);
		}

		public override bool CanUseAction(Monster target) {
			Buff component = TransferredBuff.GetComponent<Buff>();
			foreach (Monster allMonster in CombatController.Instance.AllMonsters) {
				// Usable if any monster other than the one passed in has at least one stack.
				if (allMonster != target && allMonster.BuffManager.GetBuffStacks(component) > 0) {
					return true;
				}
			}
			return false;
		}

		public override string GetDescription(SkillInstance skillInstance) {
			string text = TransferredBuff.GetComponent<Buff>().GetName(true);
			return Loca.TEXT_FORMAT("Transfers the {0} stacks of all allies and enemies onto target enemy.", text) + "\n" + ColorCodes.Sidenote(Loca.TEXT("Transferring triggers Cleansing effects"));
		}

		public override void ClearPreview() {
			RemovedBuffs = 0;
		}
	}
