/*
 * Draws or hides an outline on this object's sprite by setting shader properties on its material.
 * The static helper adds the component on demand but applies the outline only while the combat UI
 * is not in its DisableAll state.
 */
using UnityEngine;

public class SpriteOutline : MonoBehaviour
{
    private Material targetMaterial;

    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (targetMaterial == null)
        {
            if (GetComponent<SpriteRenderer>() != null)
            {
                // Accessing renderer.material yields a per-renderer instance, so outline settings
                // do not spread to other sprites sharing the material.
                targetMaterial = GetComponent<SpriteRenderer>().material;
            }
        }
    }

    /// <summary>
    /// Thickness, color and the fuzzy flag are written together with the visibility flag, so each
    /// call fully redefines the outline.
    /// </summary>
    public void SetOutline(float thickness, Color color, bool useFuzzyOutline)
    {
        Initialize();

        targetMaterial.SetInt("_ShowOutline", 1);
        targetMaterial.SetFloat("_OutlineThickness", thickness);
        targetMaterial.SetColor("_OutlineColor", color);
        targetMaterial.SetInt("_FuzzyOutline", useFuzzyOutline ? 1 : 0);
    }

    public void ClearOutline()
    {
        targetMaterial.SetInt("_ShowOutline", 0);
    }

    /// <summary>
    /// Returns the component even when the combat state prevented the outline from being shown.
    /// </summary>
    public static SpriteOutline SetOutline(GameObject gameObject, float thickness, Color color, bool useFuzzyOutline = false)
    {
        SpriteOutline outline = gameObject.GetComponent<SpriteOutline>();

        if (outline == null)
        {
            outline = gameObject.AddComponent<SpriteOutline>();
        }

        // we don't want to attach sprite outline if combat has ended
        if (UIController.Instance.CurrentCombatUIState != UIController.CombatUIStates.DisableAll)
            outline.SetOutline(thickness, color, useFuzzyOutline);

        return outline;
    }

    public static void ClearOutline(GameObject gameObject)
    {
        SpriteOutline outline = gameObject.GetComponent<SpriteOutline>();
        if (outline != null)
        {
            outline.ClearOutline();
        }
    }
}
