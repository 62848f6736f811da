/*
 * Adds Corruption to resolved targets or removes it from them. StartAction resolves targets and
 * queues one trigger item per monster. ModifyCorruption then applies the change when that item
 * runs. RemoveOnce stores a combat variable against the caster's action instance, so later uses in
 * the same combat are skipped and the description is struck through.
 */
using System;
using UnityEngine;

public class ActionModifyCorruption : ActionModifier
{
	public int CorruptionAmount = 1;

	public float ApplyDelay;

	public ActionModifyCorruption.EModifyType ModifyType;

	public bool OverrideTarget;

	[DrawIfAttribute("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public ETargetType Target;

    public override void StartAction()
	{
		// RemoveOnce stops once the combat variable for this action instance has been set.
		if (this.ModifyType == ActionModifyCorruption.EModifyType.RemoveOnce && CombatVariablesManager.Instance.GetVariable(base.Action.Caster.State.ActionInstance, null, string.Empty) > 0)
		{
			return;
		}
		// RemoveOnce does nothing for enemy casters.
		if (this.ModifyType == ActionModifyCorruption.EModifyType.RemoveOnce && !base.Action.Caster.BelongsToPlayer)
		{
			return;
		}
		if (this.OverrideTarget)
		{
			base.AddQueueEntryPerTarget(new ActionModifier.AddQueueEntryFunction(this.AddModifyCorruptionToQueue), this.Target, this.ApplyDelay, 0f);
			return;
		}
		base.AddQueueEntryPerTarget(new ActionModifier.AddQueueEntryFunction(this.AddModifyCorruptionToQueue), base.Action.Target, this.ApplyDelay, 0f);
	}

	public void AddModifyCorruptionToQueue(Monster target, float delay)
	{
		base.Action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(this.ModifyCorruption), target, base.Action.GetActionQueueTime(target, delay, 0.4f, 0.15f));
	}

	private void ModifyCorruption(BaseAction action, Monster target)
	{
		// Removal is skipped for targets that have no Corruption, so the once-only flag is not
		// spent on them.
		if (this.ModifyType != ActionModifyCorruption.EModifyType.Apply && target.Stats.CurrentCorruption <= 0)
		{
			return;
		}
		// Apply adds CorruptionAmount, and both remove types subtract it.
		int amount = (this.ModifyType != ActionModifyCorruption.EModifyType.Apply) ? -this.CorruptionAmount : this.CorruptionAmount;
		target.ModifyCorruption(amount, ECorruptionSource.Any, false);
		if (this.ModifyType == ActionModifyCorruption.EModifyType.RemoveOnce)
		{
			// The flag is set only after an actual removal, and stays set for the rest of the
			// combat.
			CombatVariablesManager.Instance.SetVariable(base.Action.Caster.State.ActionInstance, 1);
		}
	}

	public override string GetDescription(SkillInstance skillInstance)
	{
		string text = this.GetTargetString(this.OverrideTarget ? this.Target : skillInstance.Action.TargetType, false);
		if (this.ModifyType == ActionModifyCorruption.EModifyType.Apply)
		{
			return Loca.TEXT_FORMAT("Applies {0} {{Corruption}} to {1}.", new object[]
			{
				ColorCodes.InfoText(this.CorruptionAmount),
				text
			});
		}
		if (this.ModifyType == ActionModifyCorruption.EModifyType.RemoveOnce)
		{
			string text2 = Loca.TEXT_FORMAT("Cleanses {0} {{Corruption}} from {1} on first use each combat.", new object[]
			{
				ColorCodes.InfoText(this.CorruptionAmount),
				text
			});
			if (CombatVariablesManager.Instance.GetVariable(skillInstance, null, string.Empty) > 0)
			{
				// Once used, the text is wrapped in strike-through tags.
				text2 = "<s>" + text2 + "</s>";
			}
			return text2;
		}
		return Loca.TEXT_FORMAT("Cleanses {0} {{Corruption}} from {1}.", new object[]
		{
			ColorCodes.InfoText(this.CorruptionAmount),
			text
		});
	}
	/// <summary>
	/// Unity serializes enum fields as their integer values, so the explicit numbers keep stored
	/// settings stable.
	/// </summary>
	public enum EModifyType
	{
		Remove,
		RemoveOnce = 2,
		Apply = 1
	}
}
