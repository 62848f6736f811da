/// <summary>
/// Applies a buff whose stack count is computed instead of fixed. For ForEveryBuffConsumedByParty
/// it sums, over the caster's allies, the combat variable named after StackCountBuff's name
/// followed by "Consumed", and any other type gives zero. Descriptions show the live count only
/// during combat while the post-combat menu is closed and show X otherwise, and the affix explains
/// the counting rule.
/// </summary>
public class ActionApplyBuffVariableStacks : ActionApplyBuff
{
	public enum EStackType
	{
		ForEveryBuffConsumedByParty
	}

	public EStackType StackType;

	[DrawIf("StackType", EStackType.ForEveryBuffConsumedByParty, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public Buff StackCountBuff;

	protected override int GetStacks(BuffDefine buffDefine, Monster caster)
	{
		switch (StackType)
		{
		case EStackType.ForEveryBuffConsumedByParty:
		{
			int num = 0;
			foreach (Monster alliedMonster in CombatController.Instance.GetAlliedMonsters(caster))
			{
				num += CombatVariablesManager.Instance.GetVariable(alliedMonster, StackCountBuff.Name + "Consumed");
			}
			return num;
		}
		default:
			return 0;
		}
	}

	protected override string GetStacksForDescription(BuffDefine buff, Monster caster, bool forceStackCount)
	{
		if (GameStateManager.Instance.IsCombat && !UIController.Instance.PostCombatMenu.IsOpen)
		{
			return GetStacks(buff, caster).ToString() + Loca.Space;
		}
		return "X" + Loca.Space;
	}

	protected override string GetAffix()
	{
		switch (StackType)
		{
		case EStackType.ForEveryBuffConsumedByParty:
			return Loca.Space + Loca.TEXT_FORMAT("(1 for each {0} stack consumed by allies in this combat)", StackCountBuff.GetName(true));
		default:
			return string.Empty;
		}
	}
}
