/// <summary>
/// Defines when a combat variable is reset, and defines CombatVariable, an integer counter tied to
/// a skill and a target that keeps a separate copy for previews. Writes made in preview touch only
/// the preview copy, ClearPreview copies the real value back, and SetDisabled has no effect in
/// preview.
/// </summary>
public enum EVariableResetType
{
    OnCombatEnd,
    OnRoundStart,
    OnActionEnd,
    OnActionStart,
    OnMonsterTurn,
    EndOfCurrentMonsterAction,
    Never
}

public class CombatVariable
{
    public SkillInstance Skill { get; set; }

    public Monster Target { get; set; }

    public bool IsDisplayed { get; set; }

    public EVariableResetType ResetType { get; set; }

    public string Identifier { get; set; }

    public bool IsDisabled { get; set; }

    public bool MakeDisplayedAtRoundStart { get; set; }

    int previewValue;
    int value;
    /// <summary>
    /// Example: with a real value of 3, a preview write of 5 reads 5 in preview and 3 outside it;
    /// ClearPreview then resets the preview copy to 3.
    /// </summary>
    public int Value
    {
        get
        {
            if (CombatStateManager.Instance.IsPreview)
            {
                return previewValue;
            }
            else
            {
                return value;
            }

        }
        set
        {
            previewValue = value;
            if (!CombatStateManager.Instance.IsPreview)
            {
                this.value = value;
            }
        }
    }

    public CombatVariable(SkillInstance skill, Monster target, int startValue, string identifier = "", bool isDisplayed = false, EVariableResetType resetType = EVariableResetType.OnCombatEnd)
    {
        Skill = skill;
        Target = target;
        // Assigned through Value, so a variable built during preview holds startValue only in its
        // preview copy.
        Value = startValue;
        IsDisplayed = isDisplayed;
        ResetType = resetType;
        Identifier = identifier;
    }

    public void SetDisabled(bool disabled)
    {
        if (!CombatStateManager.Instance.IsPreview)
        {
            IsDisplayed = !disabled;
            IsDisabled = disabled;
        }
    }

    public void ClearPreview()
    {
        previewValue = value;
    }
}
