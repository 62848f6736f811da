/*
 * Fills one boon card with a title, an element label and a description, hiding the details behind
 * placeholders while the boon is still undiscovered.
 */
using TMPro;
using UnityEngine;

public class AetherSpringBoonDisplay : MonoBehaviour
{
    [Header("References - Self")]
    public TextMeshPro BoonTitle;
    public TextMeshPro BoonElements;
    public TextMeshPro BoonDescription;

    [Header("Settings")]
    public float DescriptionSizeNormal = 50;
    public float DescriptionSizeUnknown = 100;

    public void SetBoon(GameObject boonGO)
    {
        Boon boon = boonGO.GetComponent<Boon>();
        // Falls back to the enum default when the object has no Boon, so the element label still
        // gets a value.
        EElement element = boon != null ? boon.Element : default(EElement);
        if (boon == null || boon.IsDiscovered == false)
        {
            BoonTitle.text = Loca.TEXT("Unknown Boon");
            BoonElements.text = ColorCodes.ElementString(element) ?? "";
            BoonDescription.text = "?";
        }
        else
        {
            BoonTitle.text = Loca.TEXT(boon.Name);
            BoonElements.text = ColorCodes.ElementString(element) ?? "";

            // The description is computed for an instance bound to MonsterManager's aethermancer
            // monster, which must exist when a discovered boon is shown.
            BoonInstance boonInstance = new BoonInstance(boonGO.GetComponent<Boon>(), MonsterManager.Instance.AethermancerMonster);

            BoonDescription.text =
              ColorCodes.ReplaceTextHighlights(boon.GetDescription(boonInstance))
              + Loca.Space
              + ColorCodes.Sidenote(Loca.TEXT("Lasts until the end of the run."));
        }
    }
}
