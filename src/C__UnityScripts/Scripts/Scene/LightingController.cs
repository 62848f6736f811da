/*
 * Drives the scene's global 2D light from three sources: base settings, a stack of area settings,
 * and one-off timed animations. Start registers the instance with GameController as exploration or
 * combat lighting and creates the area list, so area calls must come after Start. The most
 * recently added area entry wins, and pushing or popping the top entry starts a blend from
 * whatever the light currently shows. While an animation coroutine runs, blends keep counting time
 * but stop writing to the light, so the animation takes precedence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A colour and intensity pair. TransitionTime is only read when the pair is used as area settings.
/// The constructor leaves it at 0, which makes a blend apply the target at once.
/// </summary>
[System.Serializable]
public class SunLightSettings
{
    public Color LightColor;
    public float LightIntensity;
    public float TransitionTime;

    public SunLightSettings(Color lightColor, float lightIntensity)
    {
        LightColor = lightColor;
        LightIntensity = lightIntensity;
    }
}
public class LightingController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Light2D globalLight;

    [Header("Settings")]
    [SerializeField] private bool isExplorationLighting;
    [SerializeField] private SunLightSettings fallbackSettings;

    Coroutine animationRoutine;
    Coroutine settingsBlendRoutine;

    SunLightSettings baseSettings;
    List<SunLightSettings> additionalSettings;

    void Start()
    {
        if (IsExplorationLighting)
        {
            GameController.Instance.ExplorationLighting = this;
        }
        else
        {
            GameController.Instance.CombatLighting = this;
        }

        additionalSettings = new List<SunLightSettings>();
    }

    public bool IsExplorationLighting => isExplorationLighting;
    public float SunIntensity => globalLight.intensity;
    /// <summary>
    /// Falls back to the inspector value until SetBaseSettings has been called.
    /// </summary>
    public SunLightSettings BaseSettings => baseSettings ?? fallbackSettings;

    public void ReturnToDefault()
    {
        globalLight.color = BaseSettings.LightColor;
        globalLight.intensity = BaseSettings.LightIntensity;
    }

    public void SetLightAnimation(Gradient gradient, AnimationCurve intensity, float time, bool returnToDefault = true)
    {
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
        }

        // Only one animation runs at a time. Starting another stops the old one without restoring
        // defaults.
        animationRoutine = StartCoroutine(AnimateLight(gradient, intensity, time, returnToDefault));
    }

    IEnumerator AnimateLight(Gradient gradient, AnimationCurve intensity, float duration, bool returnToDefault)
    {
        var timer = 0f;

        while (timer < duration)
        {
            // timer is below duration inside the loop, so the gradient and curve are sampled from
            // 0 up to just under 1.
            var lerpAmount = timer / duration;

            globalLight.color = gradient.Evaluate(lerpAmount);
            globalLight.intensity = intensity.Evaluate(lerpAmount);

            yield return null;

            // Time advances after the yield, so the first frame always samples the start of the
            // gradient and curve.
            timer += Time.deltaTime;
        }

        if (returnToDefault)
        {
            ReturnToDefault();
        }

        // Clearing the handle lets any running blend resume writing to the light.
        animationRoutine = null;
    }

    public void SetBaseSettings(SunLightSettings settings)
    {
        // Applied instantly without a blend. A blend already in progress keeps moving toward its
        // own target and overwrites this on its next frame.
        baseSettings = settings;

        globalLight.color = settings.LightColor;
        globalLight.intensity = settings.LightIntensity;
    }

    public void AddAreaSettings(SunLightSettings areaSettings)
    {
        // The same settings can be added more than once. List.Remove later drops only the first
        // match.
        additionalSettings.Add(areaSettings);

        if (settingsBlendRoutine != null)
        {
            StopCoroutine(settingsBlendRoutine);
        }

        // The blend starts from the light's current values, so interrupting a blend continues
        // smoothly from mid-way.
        settingsBlendRoutine = StartCoroutine(BlendSettings(areaSettings, areaSettings.TransitionTime));
    }

    public void RemoveAreaSettings(SunLightSettings areaSettings)
    {
        if (!additionalSettings.Contains(areaSettings))
        {
            return;
        }

        // Only the top entry affects the light, so removing a lower entry needs no visual change.
        if (additionalSettings.Last() == areaSettings) // If it's the last entry
        {
            // Fetch previous settings that have priority
            additionalSettings.Remove(areaSettings);
            // Example: with stack [A, B], removing B blends back to A; with stack [B], removing it
            // blends to BaseSettings.
            SunLightSettings newSettings = additionalSettings.Count > 0 ? additionalSettings.Last() : BaseSettings;

            if (settingsBlendRoutine != null)
            {
                StopCoroutine(settingsBlendRoutine);
            }

            // The blend uses the removed entry's TransitionTime, not the target's.
            settingsBlendRoutine = StartCoroutine(BlendSettings(newSettings, areaSettings.TransitionTime));
        }
        else // Otherwise just remove it
        {
            additionalSettings.Remove(areaSettings);
        }
    }
    IEnumerator BlendSettings(SunLightSettings transitionTo, float transitionTime)
    {
        var startColor = globalLight.color;
        var startIntensity = globalLight.intensity;

        var timer = 0f;
        var lerpValue = 0f;

        while (timer < transitionTime)
        {
            // Frames are skipped while an animation runs, but the timer still advances. A blend
            // can therefore end unseen, and the final snap below is skipped as well.
            if (animationRoutine == null)
            {
                globalLight.color = Color.Lerp(startColor, transitionTo.LightColor, lerpValue);
                globalLight.intensity = Mathf.Lerp(startIntensity, transitionTo.LightIntensity, lerpValue);
            }


            yield return null;

            timer += Time.deltaTime;
            // Example: with transitionTime 0.5, after 0.25 s lerpValue is 0.5.
            lerpValue = timer / transitionTime;
        }

        // Snaps to the exact target, since lerpValue can stop just short of 1 when the loop ends.
        if (animationRoutine == null)
        {
            globalLight.color = transitionTo.LightColor;
            globalLight.intensity = transitionTo.LightIntensity;
        }
    }
}
