/*
 * Keeps one child sprite per light, created and removed through calls from
 * DynamicShadowController, which this component registers with on Start and leaves on destroy.
 * Each shadow copies the caster's sprite, is tinted with shadowColor and sorted one step behind
 * the caster. On every LateUpdate it turns each shadow to point away from its light and copies the
 * current sprite again, so animated sprites stay matched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Casts one shadow of its sprite per light source the DynamicShadowController says reaches it; each shadow points away from its light.
/// </summary>
[AddComponentMenu("Shadows/Dynamic Shadow Caster (deprecated, don't use)")]
[RequireComponent(typeof(SpriteRenderer))]
public class DynamicShadowCaster : MonoBehaviour
{
    [Header("Dynamic Shadows are deprecated. Do not use them.")]
    [SerializeField] private Color shadowColor = new Color(0f, 0f, 0f, 0.5f);

    private SpriteRenderer spriteRenderer;
    private readonly Dictionary<Light2D, SpriteRenderer> shadows = new();

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        DynamicShadowController.Instance?.AddShadowCaster(this);
    }

    private void OnDestroy()
    {
        DynamicShadowController.Instance?.RemoveShadowCaster(this);
    }

    public void AddShadow(Light2D light)
    {
        // A repeated call for the same light does nothing, so one light never gets two shadows.
        if (shadows.ContainsKey(light)) return;

        GameObject shadowObject = new GameObject("Shadow_" + light.name);
        shadowObject.transform.SetParent(transform, false);

        SpriteRenderer shadow = shadowObject.AddComponent<SpriteRenderer>();
        shadow.sprite = spriteRenderer.sprite;
        shadow.color = shadowColor;
        shadow.sortingOrder = spriteRenderer.sortingOrder - 1;

        shadows.Add(light, shadow);
    }

    public void RemoveShadow(Light2D light)
    {
        if (!shadows.TryGetValue(light, out SpriteRenderer shadow)) return;

        shadows.Remove(light);
        if (shadow != null)
        {
            Destroy(shadow.gameObject);
        }
    }

    private void LateUpdate()
    {
        foreach (KeyValuePair<Light2D, SpriteRenderer> pair in shadows)
        {
            if (pair.Key == null || pair.Value == null) continue;

            Vector3 awayFromLight = transform.position - pair.Key.transform.position;
            // Atan2 measures from +x, so subtracting 90 turns the shadow's up axis away from the
            // light. For a light directly below, awayFromLight is (0,1), giving 90° and a rotation
            // of 0.
            float angle = Mathf.Atan2(awayFromLight.y, awayFromLight.x) * Mathf.Rad2Deg - 90f;
            pair.Value.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            pair.Value.sprite = spriteRenderer.sprite;
        }
    }
}
