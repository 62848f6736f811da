/// <summary>
/// Consumable whose charges are not held per instance but are read from and written to the
/// inventory's blank memento count, so spending a charge changes that inventory value.
/// </summary>
public class ConsumableCaptureAction : Consumable
{
    public override bool UseCustomMethodInsteadOfCharges()
    {
        return true;
    }

    public override int GetCurrentCharges()
    {
        return InventoryManager.Instance.BlankMemento;
    }

    public override void SetCurrentCharges(int value)
    {
        InventoryManager.Instance.SetBlankMemento(value);
    }
}
