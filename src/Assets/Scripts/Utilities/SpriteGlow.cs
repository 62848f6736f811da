/*
 * Switches a glow effect on or off by setting shader properties on this object's sprite material.
 * The static helper adds the component on demand but applies the glow only while the combat UI is
 * not in its DisableAll state.
 */
using UnityEngine;

public class SpriteGlow : MonoBehaviour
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
                // Accessing renderer.material creates a per-renderer material instance, so the
                // glow affects only this sprite.
                targetMaterial = GetComponent<SpriteRenderer>().material;
            }
        }
    }

    public void SetGlow(bool useGlowColor, Color color)
    {
        Initialize();

        targetMaterial.SetInt("_UseGlow", 1);
        targetMaterial.SetInt("_UseGlowColor", useGlowColor ? 1 : 0);
        targetMaterial.SetColor("_GlowColor", color);
    }

    /// <summary>
    /// Only turns the glow flag off; the glow color stays set on the material.
    /// </summary>
    public void ClearGlow()
    {
        targetMaterial.SetInt("_UseGlow", 0);
    }

    public static SpriteGlow SetGlow(GameObject gameObject, bool useGlowColor, Color color)
    {
        SpriteGlow glow = gameObject.GetComponent<SpriteGlow>();

        if (glow == null)
        {
            glow = gameObject.AddComponent<SpriteGlow>();
        }

        // we don't want to attach sprite glows if combat has ended
        if (UIController.Instance.CurrentCombatUIState != UIController.CombatUIStates.DisableAll)
            glow.SetGlow(useGlowColor, color);

        return glow;
    }

    public static void ClearGlow(GameObject gameObject)
    {
        SpriteGlow glow = gameObject.GetComponent<SpriteGlow>();
        if (glow != null)
        {
            glow.ClearGlow();
        }
    }
}
