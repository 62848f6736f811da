/*
 * Keyword asset holding localisation keys for its name, description and identifiers, plus a
 * highlight color; the getters localize through Loca.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Keyword", menuName = "Scriptable Objects/Keyword")]
public class Keyword : ScriptableObject
{
    [Localisation]
    public string Name;
    [Localisation]
    public System.Collections.Generic.List<string> Identifier;
    [TextArea(2, 5), Localisation] public string Description;
    public Color Color = Color.white;

    public string GetName()
    {
        return Loca.Localize(Name);
    }

    public string GetDescription()
    {
        return Loca.Localize(Description);
    }
}
