/*
 * Treats the text a TextMeshPro shows at start as a key and replaces it with Loca.Localize's
 * result.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshPro))]
public class LocalizedText : MonoBehaviour
{
    public bool IsStaticText = true;

    TextMeshPro localizedText;
    private string initialText;
    void Start()
    {
        if (!IsStaticText) return;

        localizedText = GetComponent<TextMeshPro>();
        initialText = localizedText.text;

        UpdateText();
    }

    public void UpdateText()
    {
        // Does nothing for non-static text, or before Start has captured the key.
        if (!IsStaticText || initialText == null) return;

        localizedText.text = Loca.Localize(initialText);
    }
}
