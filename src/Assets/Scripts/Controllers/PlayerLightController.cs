/*
 * Applies a biome's player-light settings to a Light2D and can scale its intensity over time with
 * a curve. SetLightSettings stores the biome so that ResetLighting can stop any running animation
 * and restore it. AnimateLight runs one coroutine at a time, and each curve value is multiplied by
 * BaseIntensity, the biome's intensity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class PlayerLightController : MonoBehaviour
{
    public Light2D PlayerLight;

    public float BaseIntensity;

    private Coroutine animationRoutine;

    private TilemapLevelBiome currentSettings;

    public static PlayerLightController Instance { get; private set; }

    /// <summary>
    /// Singleton setup: a duplicate destroys itself, and Initialize runs only for the instance that
    /// is kept.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        Initialize();
    }

    private void Initialize()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The light order is recomputed every frame rather than once.
        PlayerLight.lightOrder = LightingUtility.GetPlayerLightOrder(PlayerLight);
    }

    public void SetLightSettings(TilemapLevelBiome biomeSettings)
    {
        // A null biome leaves the light and the stored settings unchanged, so ResetLighting before
        // any settings only stops the animation.
        if (biomeSettings == null)
        {
            return;
        }

        currentSettings = biomeSettings;

        this.PlayerLight.enabled = biomeSettings.PlayerLightEnabled;
        this.PlayerLight.color = biomeSettings.PlayerLightColor;
        this.PlayerLight.intensity = biomeSettings.PlayerLightIntensity;
        this.BaseIntensity = biomeSettings.PlayerLightIntensity;
        // Radius x is the inner radius and y is the outer radius.
        this.PlayerLight.pointLightInnerRadius = biomeSettings.PlayerLightRadius.x;
        this.PlayerLight.pointLightOuterRadius = biomeSettings.PlayerLightRadius.y;
        this.PlayerLight.falloffIntensity = biomeSettings.PlayerLightFalloff;
    }

    public void ResetLighting()
    {
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
            animationRoutine = null;
        }
        SetLightSettings(currentSettings);
    }

    /// <summary>
    /// Stops the previous animation so only one coroutine writes to the intensity.
    /// </summary>
    public void AnimateLight(AnimationCurve intensityCurve, float duration)
    {
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
        }
        animationRoutine = StartCoroutine(HandleLightAnimation(intensityCurve, duration));
    }

    private IEnumerator HandleLightAnimation(AnimationCurve intensityCurve, float duration)
    {
        // With duration 0.5 and steps of 0.1, the curve is sampled at 0, 0.2 … 0.8. A duration of
        // 0 skips the loop entirely.
        for (float timer = 0; timer < duration; timer += Time.deltaTime)
        {
            this.PlayerLight.intensity = intensityCurve.Evaluate(timer / duration) * this.BaseIntensity;
            yield return null;
        }
        // Ends on exactly curve(1), since the loop's last sample is usually below 1.
        this.PlayerLight.intensity = intensityCurve.Evaluate(1) * this.BaseIntensity;

        // Clearing the handle when finished means ResetLighting and AnimateLight do not try to
        // stop a coroutine that has already ended.
        animationRoutine = null;
    }
}
