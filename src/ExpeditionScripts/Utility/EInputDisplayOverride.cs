/// <summary>
/// Shows only a part of an action's bindings in a button prompt (e.g. only one direction of the movement).
/// </summary>
public enum EInputDisplayOverride
{
    /// <summary>
    /// None is value 0, the default of any unset field of this type.
    /// </summary>
    None,
    BothTriggers,
    MoveLeft,
    MoveRight,
    MoveUp,
    MoveDown,
    MoveLeftRight,
    MoveUpDown,
    MoveAllDirections
}
