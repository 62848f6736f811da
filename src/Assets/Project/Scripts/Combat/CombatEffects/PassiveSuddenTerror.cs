/// <summary>
/// Holds a fixed variable name, a stack count and a debuff prefab, and defines no hooks of its own.
/// </summary>
public class PassiveSuddenTerror : PassiveEffect
{
	protected string VariableName
	{
		get
		{
			return "SuddenTerror";
		}
	}

	public int Stacks = 2;

	public UnityEngine.GameObject Debuff;
}
