/// <summary>
/// Extension method that gets an element's display name through Loca.
/// </summary>
public static class ElementExtensions
{
    public static string GetElementName(this EElement element)
    {
        return Loca.GetElementName(element);
    }
}
