/*
 * Represents one selectable side of the element choice: it holds a boon object, shows that boon's
 * element name and toggles its own selection marker.
 */
using TMPro;
using UnityEngine;

public class AetherSpringElementOption : MonoBehaviour
{
    [Header("References - Self")]
    public TextMeshPro ElementName;
    public GameObject SelectionIndicator;

    public EElement Element { get; private set; }

    public GameObject Boon { get; private set; }

    private void Awake()
    {
        SetSelected(false);
    }

    public void SetElement(GameObject boon)
    {
        Boon = boon;
        // The object must carry a Boon component; its element drives both Element and the label.
        Element = boon.GetComponent<Boon>().Element;
        ElementName.text = ColorCodes.ElementString(Element);
    }

    public void SetSelected(bool isSelected)
    {
        SelectionIndicator.SetActive(isSelected);
    }
}
