/// <summary>
/// One floating number or text queued above a monster (damage, heal, shield, buff names...), also kept as preview numbers.
/// </summary>
public class ShowNumberData
{
    public int Number;
    public string Text;
    public bool IsCritical;
    public bool ShowMiss;
    public EDamageNumberType NumberType;
    public Referenceable Source;
    public Buff Buff;
}
