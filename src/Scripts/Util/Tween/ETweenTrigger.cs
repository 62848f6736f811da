/// <summary>
/// When a tween component starts its inspector tween: on its own (Awake, OnEnable) or when triggered through Utils.TriggerTweens.
/// </summary>
public enum ETweenTrigger
{
    None,
    Awake,
    OnEnable,
    OpenBackground,
    CloseBackground,
    OnHoverStart,
    OnHoverEnd,
    OpenMenu,
    StartCombat,
    EndCombat,
    Fadeout,
    NumberValueChanged,
}
