/*
 * Turns an action into Aether income for the caster's Aether pool. StartAction, or
 * OnCancelEnemyAction for interrupt skills, queues AetherQueueItem entries through the base
 * per-target helpers. Each item works out its amount only when it executes, by scaling
 * GetGeneratedAether according to GenerateType. GetPreviewAether and GetDescription reuse
 * GetGeneratedAether so that previews and tooltips follow the same base amount.
 */
using System;
using UnityEngine;

public class ActionGenerateAether : ActionModifier
{
	/// <summary>
	/// Chooses both when generation fires and how the base Aether is multiplied when a queued item
	/// executes.
	/// </summary>
	public ActionGenerateAether.EGenerateType GenerateType;

	[DrawIfAttribute("GenerateType", ActionGenerateAether.EGenerateType.PerBuffOnTarget, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public int GenerateCap = 5;

	[DrawIfAttribute("GenerateType", ActionGenerateAether.EGenerateType.PerTotalDebuffsAllMonsters, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public int PerDebuffs = 8;

	/// <summary>
	/// When set, and a target is known, the target's default attack Aether is used instead of the
	/// Aether field.
	/// </summary>
	public bool GenerateTargetsElementAether;

	public Aether Aether;

	public float Delay;

	/// <summary>
	/// Queues an item that empties the caster's whole pool, placed ahead of the generation items.
	/// </summary>
	public bool ConsumeAllAetherFirst;

	public bool OverrideTarget;

	[DrawIfAttribute("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public ETargetType Target;

	[DrawIfMultiAttribute("GenerateType", new object[]
	{
		ActionGenerateAether.EGenerateType.PerBuffOnTarget,
		ActionGenerateAether.EGenerateType.IfTargetHasMoreBuffsThan
	})]
	public GameObject Buff;

	[DrawIfAttribute("GenerateType", ActionGenerateAether.EGenerateType.IfTargetHasMoreBuffsThan, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public int BuffCount;

    public override void StartAction()
	{
		// Only player-owned OnCancel skills wait for an interrupt; an enemy caster with OnCancel
		// generates right away.
		if (!this.TriggersOnInterrupt(base.Action.Caster))
		{
			this.AddAetherGenerationToQueue();
		}
	}

	public bool TriggersOnInterrupt(Monster caster)
	{
		return this.GenerateType == ActionGenerateAether.EGenerateType.OnCancel && caster.BelongsToPlayer;
	}

	public override void OnCancelEnemyAction(Monster target)
	{
		// Same test as StartAction, so a player's OnCancel skill generates only here, once an
		// enemy action is cancelled.
		if (this.TriggersOnInterrupt(base.Action.Caster))
		{
			this.AddAetherGenerationToQueue();
		}
	}

	private void AddAetherGenerationToQueue()
	{
		// The consume step is skipped in preview, so previews do not show the pool being emptied.
		if (this.ConsumeAllAetherFirst && !CombatStateManager.Instance.IsPreview)
		{
			base.Action.AddToActionQueue(new ActionGenerateAether.AetherQueueItem(base.Action.Caster, true), base.Action.GetActionQueueTime(base.Action.Caster, this.Delay, 0.4f, 0.15f));
		}
		// Only Any-type Aether or target-element Aether is queued once per resolved target;
		// fixed-element Aether is queued once, on the caster.
		if (this.Aether.Any > 0 || this.GenerateTargetsElementAether)
		{
			if (this.OverrideTarget)
			{
				base.AddQueueEntryPerTarget(new ActionModifier.AddQueueEntryFunction(this.AddAetherGenerationForTarget), this.Target, this.Delay, 0f);
			}
			else
			{
				base.AddQueueEntryPerTarget(new ActionModifier.AddQueueEntryFunction(this.AddAetherGenerationForTarget), base.Action.Target, this.Delay, 0f);
			}
		}
		else
		{
			this.AddAetherGenerationForTarget(base.Action.Caster, this.Delay);
		}
	}

	private void AddAetherGenerationForTarget(Monster target, float delay)
	{
		// Skips targets whose stack count is not above BuffCount: with BuffCount 2, a target
		// holding 2 stacks gets nothing and one holding 3 gets an item.
		if (this.GenerateType == ActionGenerateAether.EGenerateType.IfTargetHasMoreBuffsThan && target.BuffManager.GetBuffStacks(this.Buff.GetComponent<Buff>()) <= this.BuffCount)
		{
			return;
		}
		base.Action.AddToActionQueue(new ActionGenerateAether.AetherQueueItem(target, false), base.Action.GetActionQueueTime(target, delay, 0.4f, 0.15f));
	}

	public override string GetDescription(SkillInstance skillInstance)
	{
		string text = string.Empty;
		string text2 = string.Empty;
		if (this.GenerateTargetsElementAether)
		{
			// Early return, so target-element skills never show an interrupt prefix or a per-stack
			// wording.
			return Loca.TEXT_FORMAT("Generates {0} Aether based on target's elements.", new object[]
			{
				ColorCodes.InfoText("2")
			});
		}
		if (this.TriggersOnInterrupt(skillInstance.Owner))
		{
			text2 = ColorCodes.InfoText(Loca.TEXT("{On Interrupt:}")) + Loca.Space;
		}
		// No target is passed, so the description uses the Aether field, or the caster's default
		// attack Aether for default attacks.
		Aether generatedAether = this.GetGeneratedAether(skillInstance.Owner, null);
		if (generatedAether.Get(EElement.Any) > 0)
		{
			text = generatedAether.Get(EElement.Any) + Loca.Space + "{" + Loca.TEXT("random Aether") + "}";
		}
		else
		{
			// Lists one colored element name per point, joined by slashes: 2 of element 0 and 1 of
			// element 1 read as E0/E0/E1.
			for (int i = 0; i < Aether.AetherTypes; i++)
			{
				for (int j = 0; j < generatedAether.Get((EElement)i); j++)
				{
					if (text != string.Empty)
					{
						text += "/";
					}
					text += ColorCodes.ElementString((EElement)i, true);
				}
			}
			text = Loca.TEXT_FORMAT("{0} Aether", new object[]
			{
				text
			});
		}
		if (this.GenerateType == ActionGenerateAether.EGenerateType.PerConsumedBuff)
		{
			return text2 + Loca.TEXT_FORMAT("Generates {0} Aether for each consumed stack.", new object[]
			{
				text
			});
		}
		if (this.GenerateType == ActionGenerateAether.EGenerateType.PerBuffOnTarget)
		{
			return text2 + Loca.TEXT_FORMAT("Generates {0} Aether for each {1} stack on the target.", new object[]
			{
				text,
				ColorCodes.InfoText(this.Buff.GetComponent<Buff>().GetName())
			}) + Loca.Space + ColorCodes.Sidenote(Loca.TEXT_FORMAT("(up to {0})", new object[]
			{
				this.GenerateCap
			}));
		}
		if (this.GenerateType == ActionGenerateAether.EGenerateType.PerTotalDebuffsAllMonsters)
		{
			return text2 + Loca.TEXT_FORMAT("Generates {0} for every {1} debuff stacks among all monsters in combat.", new object[]
			{
				text,
				ColorCodes.InfoText(this.PerDebuffs)
			});
		}
		// Any-type Aether reads as produced by the target, unless the target is overridden to
		// SelfOrOwner.
		if (generatedAether.Get(EElement.Any) > 0 && (!this.OverrideTarget || this.Target != ETargetType.SelfOrOwner))
		{
			return text2 + Loca.TEXT_FORMAT("Target generates {0}.", new object[]
			{
				text
			});
		}
		return text2 + Loca.TEXT_FORMAT("Generates {0} Aether.", new object[]
		{
			text
		});
	}

	/// <summary>
	/// Returns the target's default attack Aether only when GenerateTargetsElementAether is set and
	/// a target is given; otherwise the Aether field, or the caster's default attack Aether when
	/// the action is a default attack.
	/// </summary>
	public Aether GetGeneratedAether(Monster caster, Monster target)
	{
		if (this.GenerateTargetsElementAether && target != null)
		{
			return target.SkillManager.DefaultAttackAether;
		}
		if (base.Action.ActionType != EActionType.DefaultAttack)
		{
			return this.Aether;
		}
		return caster.SkillManager.GetDefaultAttackAether();
	}

	public Aether GetPreviewAether(Monster caster, Monster target)
	{
		if (this.GenerateType == ActionGenerateAether.EGenerateType.PerBuffOnTarget)
		{
			if (target == null)
			{
				return Aether.Empty;
			}
			Aether generatedAether = this.GetGeneratedAether(caster, target);
			// The preview multiplies by the target's current stack count, without applying
			// GenerateCap.
			generatedAether.MultiplyAllAether(target.BuffManager.GetBuffStacks(this.Buff.GetComponent<Buff>()));
			return generatedAether;
		}
		else if (this.GenerateType == ActionGenerateAether.EGenerateType.PerConsumedBuff)
		{
			if (target == null)
			{
				return Aether.Empty;
			}
			Aether generatedAether2 = this.GetGeneratedAether(caster, target);
			ActionConsumeBuff component = base.GetComponent<ActionConsumeBuff>();
			// The multiplier is the smaller of the stacks ActionConsumeBuff will take and the
			// stacks the target holds: 3 to consume with 2 present gives 2.
			int num = Mathf.Min(component.StacksConsumed, target.BuffManager.GetBuffStacks(component.ConsumeBuff.GetComponent<Buff>()));
			generatedAether2.MultiplyAllAether(num);
			return generatedAether2;
		}
		else
		{
			return this.GetGeneratedAether(caster, target);
		}
	}

	public enum EGenerateType
	{
		Default,
		OnCancel,
		PerConsumedBuff,
		PerBuffOnTarget,
		PerTotalDebuffsAllMonsters,
		IfTargetHasMoreBuffsThan
	}

	public class AetherQueueItem : ActionQueueItem
	{
		/// <summary>
		/// When true, Execute empties the caster's pool instead of generating.
		/// </summary>
		private bool consumeAllAether;

		public AetherQueueItem(Monster target, bool consumeAllAether = false)
		{
			this.consumeAllAether = consumeAllAether;
			base.Target = target;
		}

		public override void Execute(BaseAction action)
		{
			ActionGenerateAether component = action.GetComponent<ActionGenerateAether>();
			if (this.consumeAllAether)
			{
				// The amount consumed is built from the caster's current pool, so the whole
				// balance is spent.
				CombatController.Instance.GetAether(action.Caster).ConsumeAether(new Aether(CombatController.Instance.GetAether(action.Caster).Aether), action.Caster, null);
				return;
			}
			// Amounts come from the action's own target, not from this item's Target; the item's
			// Target is only passed on to GenerateAether.
			Aether aether = new Aether(component.GetGeneratedAether(action.Caster, action.Target as Monster));
			if (component.GenerateType == ActionGenerateAether.EGenerateType.PerConsumedBuff)
			{
				// Uses ActionConsumeBuff.StacksConsumed as read when this item runs.
				aether.MultiplyAllAether(action.GetComponent<ActionConsumeBuff>().StacksConsumed);
			}
			else if (component.GenerateType == ActionGenerateAether.EGenerateType.PerBuffOnTarget)
			{
				int num = Mathf.Min(component.GenerateCap, (action.Target as Monster).BuffManager.GetBuffStacks(component.Buff.GetComponent<Buff>()));
				aether.MultiplyAllAether(num);
			}
			else if (component.GenerateType == ActionGenerateAether.EGenerateType.PerTotalDebuffsAllMonsters)
			{
				int num2 = 0;
				// Sums debuff stacks over every monster in combat, on both sides.
				foreach (Monster monster in CombatController.Instance.AllMonsters)
				{
					num2 += monster.BuffManager.TotalDebuffCount;
				}
				aether.MultiplyAllAether(num2 / component.PerDebuffs);
			}
			CombatController.Instance.GetAether(action.Caster).GenerateAether(this.Target, aether, 0.15f, null);
		}
	}
}
