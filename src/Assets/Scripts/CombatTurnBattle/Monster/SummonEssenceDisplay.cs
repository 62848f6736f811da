using TMPro;
using UnityEngine;

/// <summary>
/// The essence count shown next to a summon while its owner is selected.
/// </summary>
public class SummonEssenceDisplay : MonoBehaviour
{
    public TextMeshPro EssenceTextDisplay;

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
