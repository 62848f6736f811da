// Order matters: CheatValueMenu cycles through the values and wraps back to Set.
public enum EModifyType
{
    Set,
    Add,
    Subtract,
    Multiply,
    Divide
}
