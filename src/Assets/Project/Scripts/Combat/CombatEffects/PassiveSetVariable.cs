/// <summary>
/// Sets VariableName to Value on the target at combat start, and sets it back to 0 when the owner
/// dies. AppliedBuff reports the age buff only for the name HasAging.
/// </summary>
public class PassiveSetVariable : PassiveEffect
{
	public string VariableName;

	public int Value = 1;

	public override UnityEngine.GameObject AppliedBuff
	{
		get
		{
			if (VariableName == "HasAging")
			{
				return Prefabs.Instance.AgeBuff;
			}

			return null;
		}
	}

	public override void OnCombatStart(PassiveInstance instance)
	{
		CombatVariablesManager.Instance.SetVariable(instance.Target, VariableName, Value);
	}

	public override void OnAllyDeath(PassiveInstance instance, Monster ally)
	{
		if (ally == instance.Owner)
		{
			CombatVariablesManager.Instance.SetVariable(instance.Target, VariableName, 0);
		}
	}
}
