/*
 * Grants shields through queued ShieldQueueItems that call ShieldMonster when they run. Normally
 * shields are queued at StartAction. The OnCancel type on player-owned casters waits for
 * OnCancelEnemyAction instead. For the buff-based types, AddShieldToQueue decides when queuing
 * whether a target qualifies, while the per-stack multiplier is applied only at execution. An
 * optional extra shield equal to the caster's total current Aether is queued once per target
 * alongside the regular ones.
 */
using UnityEngine;

public class ActionShield : ActionModifier {
	public enum EShieldType	{
		Normal,
		OnCancel,
		IfTargetHasBuff,
		PerBuffStack
	} 

	public enum EAdditionalShieldType {
		None,
		PerAether
	} 

	public class ShieldQueueItem : ActionQueueItem {
		public float shieldAmount;

		public override void Execute(BaseAction action) {
			action.GetComponent<ActionShield>().ShieldMonster(Target, shieldAmount);
		}
	}

	public int ShieldAmount = 1;

	public int ShieldCount = 1;

	public EShieldType ShieldType;

	public float ApplyDelay;

	public bool OverrideTarget;

	[DrawIf("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public ETargetType Target;

	[DrawIfMulti("ShieldType", EShieldType.IfTargetHasBuff, EShieldType.PerBuffStack)]
	public GameObject Buff;

	public EAdditionalShieldType AdditionalShield;

	private float timer;

	/// <summary>
	/// Counts the executions that the target did not block, including those that end with a zero
	/// amount.
	/// </summary>
	public int CurrentShield { get; protected set; }

	public override void StartAction() {
		// The OnCancel type on an enemy-owned caster behaves like Normal and shields at start.
		if (!TriggersOnInterrupt(Action.Caster)) {
			AddShieldsForTargets();
		}
	}

	public bool TriggersOnInterrupt(Monster caster) {
		return ShieldType == EShieldType.OnCancel && caster.BelongsToPlayer;
	}

	public override void OnCancelEnemyAction(Monster target) {
		if (TriggersOnInterrupt(action.Caster)) {
			AddShieldsForTargets();
		}
	}

	private void AddShieldsForTargets() {
		// Example: ShieldCount 3 queues three separate entries per target, each worth
		// ShieldAmount.
		for (int i = 0; i < ShieldCount; i++) {
			if (OverrideTarget) {
				AddQueueEntryPerTarget(AddShieldsForMonster, Target, ApplyDelay);
			} else {
				AddQueueEntryPerTarget(AddShieldsForMonster, action.Target, ApplyDelay);
			}
		}
		// The additional shield is queued once per target, whatever ShieldCount is.
		if (AdditionalShield != EAdditionalShieldType.None) {
			if (OverrideTarget) {
				AddQueueEntryPerTarget(AddAdditionalShieldsForMonster, Target, ApplyDelay);
				return;
			}
			AddQueueEntryPerTarget(AddAdditionalShieldsForMonster, action.Target, ApplyDelay);
		}
	}

	public void AddShieldsForMonster(Monster target, float delay) {
		AddShieldToQueue(target, ShieldAmount, action.GetActionQueueTime(target, delay));
	}

	public void AddShieldToQueue(Monster target, float shieldAmount, float shieldTime) {
		if (ShieldType == EShieldType.IfTargetHasBuff || ShieldType == EShieldType.PerBuffStack) {
			ActionApplyBuff component = GetComponent<ActionApplyBuff>();
			// A target is skipped only when no sibling ActionApplyBuff applies the buff to it and
			// it currently has zero stacks.
			if (component == null || !component.AppliesBuffToTarget(Buff, GetTarget(component.OverrideTarget ? component.Target : action.TargetType, target), target)) {
				if (target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) == 0) {
					return;
				}
			}
		}
		var actionQueueItem = new ShieldQueueItem();
		actionQueueItem.Target = target;
		actionQueueItem.shieldAmount = shieldAmount;
		action.AddToActionQueue(actionQueueItem, shieldTime);
	}

	public void AddAdditionalShieldsForMonster(Monster target, float delay) {
		AddAdditionalShieldToQueue(target, action.GetActionQueueTime(target, delay));
	}

	public void AddAdditionalShieldToQueue(Monster target, float shieldTime) {
		float shieldAmount = 0f;
		if (AdditionalShield == EAdditionalShieldType.PerAether) {
			// The Aether total is read when this method runs, not when the shield is applied; with
			// None the amount stays 0.
			shieldAmount = CombatController.Instance.GetAether(action.Caster).Aether.TotalCurrentAether;
		}
		var actionQueueItem = new ShieldQueueItem();
		actionQueueItem.Target = target;
		actionQueueItem.shieldAmount = shieldAmount;
		action.AddToActionQueue(actionQueueItem, shieldTime);
	}

	private void ShieldMonster(Monster monster, float shieldAmount) {
		if (!monster.SkillManager.BlocksActionEffect(Action)) {
			CurrentShield++;
			if (ShieldType == EShieldType.PerBuffStack) {
				// The stack count is read at execution, so stacks applied earlier by the same
				// action count. Example: 2 × 3 stacks = 6. This also scales the Aether shield.
				shieldAmount *= monster.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>());
			}
			// Amounts that round to zero or less add no shield, but CurrentShield has already been
			// incremented.
			if (shieldAmount > 0f) {
				monster.AddShield(action.Caster, action, new CombinedStat(action.Caster, action, Mathf.RoundToInt(shieldAmount), EVariableResetType.Never), true);
			}
		}
	}

	public override string GetDescription(SkillInstance skillInstance) {
		// The shown amount includes the owner's shield bonus, for example 3 + 2 = 5.
		string text = ColorCodes.InfoText((skillInstance.Owner.Stats.ShieldBonus.ValueInt + ShieldAmount).ToString());
		string text2 = GetTargetString(OverrideTarget ? Target : skillInstance.Action.TargetType, skillInstance.Owner.IsSummon);
		string empty = string.Empty;
		if (TriggersOnInterrupt(skillInstance.Owner)) {
			empty = ColorCodes.InfoText(Loca.TEXT("{On Interrupt:}")) + Loca.Space;
		}
		string empty2 = string.Empty;
		if (AdditionalShield == EAdditionalShieldType.PerAether) {
			empty2 = Loca.Space + Loca.TEXT("Applies an additional Shield equal to the remaining Aether.");
		}
		if (ShieldType == EShieldType.IfTargetHasBuff) {
			text2 = Loca.TEXT_FORMAT("{0} with {1}", text2, Buff.GetComponent<Buff>().GetName(true));
		}
		if (ShieldType == EShieldType.PerBuffStack) {
			// A PerBuffStack shield without a sibling ActionApplyBuff falls through and returns an
			// empty description.
			if (GetComponent<ActionApplyBuff>() != null) {
				if (skillInstance.Action.IsMassAction) {
					return empty + Loca.TEXT_FORMAT("Then apply {0} {{Shield}} for each {1} stack on them.", ColorCodes.InfoText(ShieldAmount), Buff.GetComponent<Buff>().GetName(true)) + empty2;
				}
				return empty + Loca.TEXT_FORMAT("Then apply {0} {{Shield}} for each {1} stack.", ColorCodes.InfoText(ShieldAmount), Buff.GetComponent<Buff>().GetName(true)) + empty2;
			}
		}
		else {
			if (ShieldCount > 1) {
				return empty + Loca.TEXT_FORMAT("{{Shields}} {0} for {1} x {2}.", text2, ColorCodes.InfoText(ShieldCount.ToString()), text) + empty2;
			}
			return empty + Loca.TEXT_FORMAT("{{Shields}} {0} for {1}.", text2, text) + empty2;
		}
		return string.Empty;
	}
}
