/*
 * A passive skill built from the PassiveEffect components on its own GameObject. Setup gathers
 * those effects and their buffs. The description and the crit, purge and summon queries then read
 * that list, so InitializeReferenceable must run before any of them. An aura trait can be learned
 * only if no active monster already has it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trait : BaseSkill
{
	public List<PassiveEffect> PassiveEffectList { get; set; }

	/// <summary>
	/// Adds both the single AppliedBuff and the AppliedBuffs list of each effect to the inherited
	/// AppliedBuffs, so buffs build up across every effect on the trait.
	/// </summary>
	public override void InitializeReferenceable()
	{
		base.InitializeReferenceable();
		this.PassiveEffectList = new List<PassiveEffect>();
		this.PassiveEffectList.AddRange(base.GetComponents<PassiveEffect>());
		foreach (PassiveEffect passiveEffect in this.PassiveEffectList)
		{
			if (passiveEffect.AppliedBuff != null)
			{
				this.AppliedBuffs.Add(passiveEffect.AppliedBuff);
			}
			if (passiveEffect.AppliedBuffs != null)
			{
				this.AppliedBuffs.AddRange(passiveEffect.AppliedBuffs);
			}
		}
	}

	public override string GetName()
	{
		if (this.IsShiftedTrait)
		{
			return base.GetName() + Loca.Space + "(" + Loca.TEXT("Shifted") + ")";
		}
		return base.GetName();
	}

	public override string GetDescription(SkillInstance instance)
	{
		return this.GetDescription(instance, instance.Source);
	}

	/// <summary>
	/// Built in order: prefix lines, aura tag, localized description with parameters filled from
	/// referenceable, then the localized sidenote.
	/// </summary>
	public string GetDescription(SkillInstance instance, Referenceable referenceable)
	{
		return this.GetPrefix(instance) + this.GetAuraString() + Utils.ReplaceDescriptionParameters(Loca.Localize(this.Description), referenceable, instance) + Loca.Space + ColorCodes.Sidenote(Loca.Localize(this.Sidenote));
	}

	private string GetAuraString()
	{
		if (this.IsAura())
		{
			return Loca.TEXT("{Aura:}") + Loca.Space;
		}
		return string.Empty;
	}

	/// <summary>
	/// Prefix text comes from stat modifiers marked DisplayAsTraitPrefix and from corruption
	/// cleanses that trigger at combat end; other effects add nothing.
	/// </summary>
	private string GetPrefix(SkillInstance instance)
	{
		string text = string.Empty;
		foreach (PassiveEffect passiveEffect in this.PassiveEffectList)
		{
			PassiveStatModifier passiveStatModifier = passiveEffect as PassiveStatModifier;
			if (passiveStatModifier != null)
			{
				if (passiveStatModifier.DisplayAsTraitPrefix)
				{
					text = text + passiveStatModifier.GetDescription(instance as PassiveInstance) + Loca.Point + Loca.Space;
				}
			}
			else
			{
				PassiveRemoveCorruption passiveRemoveCorruption = passiveEffect as PassiveRemoveCorruption;
				if (passiveRemoveCorruption != null && passiveRemoveCorruption.Trigger == PassiveTriggeredEffect.ETriggerType.CombatEnd)
				{
					text += Loca.TEXT_FORMAT("{{Corruption Cleanse}} +{0}", new object[]
					{
						passiveRemoveCorruption.CorruptionAmount
					});
				}
			}
		}
		// A newline is added only when there is prefix text, so traits without one start directly
		// with the description.
		if (text != string.Empty)
		{
			text += "\n";
		}
		return text;
	}

	public bool IsAura()
	{
		return this.Aura;
	}

	/// <summary>
	/// An aura is refused if any active monster already owns this trait; otherwise, and for
	/// non-aura traits, the base rules decide.
	/// </summary>
	public override bool CanMonsterLearnSkill(Monster monster)
	{
		if (this.IsAura())
		{
			foreach (Monster monster2 in MonsterManager.Instance.Active)
			{
				if (monster2.SkillManager.GetTrait(this) != null)
				{
					return false;
				}
			}
		}
		return base.CanMonsterLearnSkill(monster);
	}

	/// <summary>
	/// True if any passive effect on the trait reports it; the purge and summon checks below work
	/// the same way.
	/// </summary>
	public override bool IsCritEnabler()
	{
		foreach (PassiveEffect passiveEffect in this.PassiveEffectList)
		{
			if (passiveEffect.IsCritEnabler())
			{
				return true;
			}
		}
		return false;
	}

	public override bool IsPurgeEnabler()
	{
		foreach (PassiveEffect passiveEffect in this.PassiveEffectList)
		{
			if (passiveEffect.IsPurgeEnabler())
			{
				return true;
			}
		}
		return false;
	}

	public override bool IsSummonEnabler(ESummonType summonType)
	{
		foreach (PassiveEffect passiveEffect in this.PassiveEffectList)
		{
			if (passiveEffect.IsSummonEnabler(summonType))
			{
				return true;
			}
		}
		return false;
	}

	public bool Aura;

	[Localisation]
	[TextArea(2, 5)]
	public string Description;

	[Localisation]
	[TextArea(2, 5)]
	public string Sidenote;

	public bool IsShiftedTrait;

	public bool HideInInspections;

	public enum ERequirementType
	{
		None,
		AnySkillFromList,
		AllSkillsFromList,
		MonsterElement
	}
}
