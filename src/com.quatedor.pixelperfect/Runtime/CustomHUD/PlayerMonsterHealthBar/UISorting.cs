using UnityEngine;

/// <summary>
/// Puts every renderer of this UI element (sprites, texts) on one sorting layer, given by its index in the project's sorting layers.
/// A world-space UI element is sorted again every frame, as it moves with the world and its children change.
/// </summary>
public class UISorting : MonoBehaviour
{
    public int sortingLayerIndex;
    public bool isWorldSpaceUI;

    private void Start()
    {
        ApplySorting();
    }

    private void LateUpdate()
    {
        if (isWorldSpaceUI)
        {
            ApplySorting();
        }
    }

    private void ApplySorting()
    {
        int layerId = SortingLayer.layers[sortingLayerIndex].id;
        foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>(true))
        {
            childRenderer.sortingLayerID = layerId;
        }
    }
}
