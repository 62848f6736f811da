/// <summary>
/// Item whose info text is its own localized InfoText key.
/// </summary>
public class BlankMemento : BaseItem
{
    [Localisation()]
    public string InfoText;

    public override string GetInfoText()
    {
        return Loca.Localize(InfoText);
    }
}
