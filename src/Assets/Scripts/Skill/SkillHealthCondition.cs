/// <summary>
/// Checks the target's current over max health against Percent, both comparisons strict, so a ratio
/// equal to Percent passes neither.
/// </summary>
[System.Serializable]
public class SkillHealthCondition
{
    public enum EConditionType
    {
        Above,
        Below
    }

    public float Percent;
    public EConditionType ConditionType;

    public bool Evaluate(PassiveInstance instance)
    {
        switch (ConditionType)
        {
            case EConditionType.Above: return instance.Target.CurrentHealth / instance.Target.MaxHealth > Percent;
            case EConditionType.Below: return instance.Target.CurrentHealth / instance.Target.MaxHealth < Percent;
            default: return true;
        }
    }
}
