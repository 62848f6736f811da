/*
 * Blends URP post-processing by stacking extra Volume layers on a base Volume and rebalancing all
 * their weights every frame. AddPostProcessingTween clones the base profile into a fresh profile,
 * applies a PostProcessingTweenData's overrides and returns an id. Update then advances each
 * layer's timer, samples its curve and normalizes the weights so that the base and the layers
 * together sum to one. AdjustPostProcessingTween restarts a layer by id, and layers flagged for
 * destruction are removed after their duration. SetBaseProfile swaps the base profile at once or
 * crossfades to it in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PostProcessingController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject in Awake.
    /// </summary>
    public static PostProcessingController Instance { get; private set; }
    
    [Header("References - Self")]
    public Volume BaseVolume;

    [Header("References - Assets")]
    public VolumeProfile DefaultProfile;
    public Material CustomVignetteMaterial;
    public Material GodRayMaterial;
    
    /// <summary>
    /// Active layers keyed by the id that AddPostProcessingTween returns. Entries are
    /// PostProcessingTween objects, so edits made through a looked-up reference change the stored
    /// entry.
    /// </summary>
    private Dictionary<int, PostProcessingTween> additionalLayers = new();
    private VolumeProfile baseProfile;
    /// <summary>
    /// Next id to hand out. It is only ever incremented, so an id is not reused after its layer is
    /// removed.
    /// </summary>
    private int nextId;
    
    /// <summary>
    /// Material settings captured in Initialize and written back to the materials in OnDisable.
    /// Each is null when its material is not assigned, and then nothing is restored.
    /// </summary>
    private CustomVignetteSettings baseVignetteSettings;
    private GodRaySettings baseGodRaySettings;

    /// <summary>
    /// The running crossfade and its two volumes, kept so that a newer SetBaseProfile call can
    /// complete the current crossfade before starting its own.
    /// </summary>
    private Coroutine baseTransition;
    private Volume baseTransitionOld;
    private Volume baseTransitionNew;
    
    private void Awake()
    {
        // A second controller removes its whole GameObject and skips Initialize, so only the first
        // one applies DefaultProfile.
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
        // No transition time is passed, so the default profile is applied at once rather than
        // crossfaded.
        SetBaseProfile(DefaultProfile);
        
        baseVignetteSettings = CustomVignetteMaterial != null ? CustomVignetteSettings.CreateFromMaterial(CustomVignetteMaterial) : null;
        baseGodRaySettings = GodRayMaterial != null ? GodRaySettings.CreateFromMaterial(GodRayMaterial) : null;
    }

    private void Update()
    {
        UpdateTweens();
    }

    private void OnDisable()
    {
        // Runs both when the component is disabled and when it is destroyed, writing the captured
        // settings back to the assigned materials.
        baseVignetteSettings?.ApplyTo(CustomVignetteMaterial);
        baseGodRaySettings?.ApplyTo(GodRayMaterial);
    }

    /// <summary>
    /// Replaces the base profile immediately when transitionTime is zero or negative (the default
    /// is -1). Otherwise it crossfades from the current BaseVolume to a new child Volume over
    /// transitionTime seconds. Does nothing when BaseVolume is unassigned.
    /// </summary>
    public void SetBaseProfile(VolumeProfile profile, float transitionTime = -1f)
    {
        if (BaseVolume == null)
        {
            return;
        }

        if (transitionTime < 0 || transitionTime == 0)
        {
            baseProfile = profile;
            BaseVolume.profile = profile;
        }
        else
        {
            // A crossfade that is already running is completed instantly, so its target becomes
            // BaseVolume and is the volume faded out by the new transition.
            if (baseTransition != null)
            {
                StopCoroutine(baseTransition);
                FinishBaseTransition(baseTransitionOld, baseTransitionNew);
                baseTransition = null;
            }

            // The incoming profile gets its own Volume on a new child object; both volumes stay
            // active while their weights are crossfaded.
            var layerObject = new GameObject("Base Volume");
            layerObject.transform.SetParent(transform, false);
            var newBase = layerObject.AddComponent<Volume>();
            newBase.profile  = profile;
            
            baseTransitionOld = BaseVolume;
            baseTransitionNew = newBase;
            baseTransition = StartCoroutine(TransitionBaseProfiles(BaseVolume, newBase, transitionTime));
        }
    }

    /// <summary>
    /// Shifts weight linearly from oldBase to newBase each frame. With transitionTime 2 and timer
    /// 0.5, the old volume has weight 0.75 and the new one 0.25. Time.deltaTime is scaled, so this
    /// crossfade slows or stops with Time.timeScale, unlike the tweens.
    /// </summary>
    private IEnumerator TransitionBaseProfiles(Volume oldBase, Volume newBase, float transitionTime)
    {
        float timer = 0f;

        while (timer < transitionTime)
        {
            float progress = Mathf.Clamp01(timer / transitionTime);
            oldBase.weight = 1 - progress;
            newBase.weight = progress;

            yield return null;
            timer += Time.deltaTime;
        }
        
        // Reached once timer is at least transitionTime. The last in-loop weight was below 1, so
        // FinishBaseTransition sets the new weight to exactly 1.
        FinishBaseTransition(oldBase, newBase);
        baseTransition = null;
    }

    /// <summary>
    /// Removes the outgoing Volume component and promotes newBase. Later tweens then copy from, and
    /// rebalance against, the new base.
    /// </summary>
    private void FinishBaseTransition(Volume oldBase, Volume newBase)
    {
        Destroy(oldBase);
        BaseVolume = newBase;
        baseProfile = newBase.profile;
        newBase.weight = 1;
    }
    
    /// <summary>
    /// Creates a layer at weight 0 whose profile starts as a copy of the current base profile's
    /// supported effects, then applies the tween's overrides on top. Returns the id used by
    /// AdjustPostProcessingTween. The layer becomes visible from the next UpdateTweens call, which
    /// sets its weight from its curve.
    /// </summary>
    public int AddPostProcessingTween(PostProcessingTweenData tween)
    {
        // The name uses nextId before AddTweenInternal increments it, so the object name matches
        // the returned id.
        var layerObject = new GameObject($"AdditionalPostProcessingLayer_{nextId}");
        layerObject.transform.SetParent(transform, false);
        var layer = layerObject.AddComponent<Volume>();

        // A new profile is created per layer, so the copied and overridden components live on
        // their own objects rather than on the base profile's.
        layer.profile = new VolumeProfile();
        layer.profile.name = $"Additional Post Processing Layer {nextId}";
        layer.weight = 0.0f;
        
        // Copying first gives the layer the base values for every supported effect, so
        // ApplyTweenValues only has to change the overridden ones.
        CopyComponents(BaseVolume.profile, layer.profile);
        ApplyTweenValues(layer.profile, tween);

        return AddTweenInternal(layer, tween);
    }
    
    /// <summary>
    /// Restarts an existing layer from time zero with a new duration, curve and destroy flag, for
    /// example to fade a layer back out and then remove it. An unknown or already removed id only
    /// logs a warning.
    /// </summary>
    public void AdjustPostProcessingTween(int id, float duration, AnimationCurve animation, bool destroyAfterTween = false)
    {
        if (!additionalLayers.ContainsKey(id))
        {
            Debug.LogWarning($"WARNING - You're trying to adjust a post-processing tween, that does not exist (anymore). ID: {id}");
            return;
        }

        // PostProcessingTween is a class, so assigning through this reference updates the stored
        // entry without writing it back.
        var tween = additionalLayers[id];
        
        tween.Timer = 0f;
        tween.Duration = duration;
        tween.TweenCurve = animation;
        tween.DestroyAfterTween = destroyAfterTween;
    }
    
    /// <summary>
    /// For each effect group whose Override flag is set, this ensures the layer profile has that
    /// component and sets its active flag. Each listed parameter takes the tween's Value when
    /// OverrideValue is set, or else the base profile's value, and its overrideState follows
    /// Activate. The profile argument is the layer's profile, not BaseVolume's.
    /// </summary>
    private void ApplyTweenValues(VolumeProfile volume, PostProcessingTweenData tween)
    {
        if (tween.OverrideBloom)
        {
            BaseVolume.profile.TryGet<Bloom>(out var baseBloom);
            if (!volume.TryGet(out Bloom bloom))
            {
                bloom = volume.Add<Bloom>();
            }
            
            bloom.active = tween.ActivateBloom;
            // When the base profile has no Bloom, the fallback reads from the layer's own
            // component, so parameters that are not overridden keep what that component already
            // holds. The same holds for the two groups below.
            if (baseBloom == null)
            {
                baseBloom = bloom;
            }
            
            bloom.threshold.value = tween.BloomThreshold.OverrideValue ? tween.BloomThreshold.Value : baseBloom.threshold.value;
            bloom.threshold.overrideState = tween.BloomThreshold.Activate;

            bloom.intensity.value = tween.BloomIntensity.OverrideValue ? tween.BloomIntensity.Value : baseBloom.intensity.value;
            bloom.intensity.overrideState = tween.BloomIntensity.Activate;
            
            bloom.scatter.value = tween.BloomScatter.OverrideValue ? tween.BloomScatter.Value : baseBloom.scatter.value;
            bloom.scatter.overrideState = tween.BloomScatter.Activate;
        }

        if (tween.OverrideColorLookup)
        {
            BaseVolume.profile.TryGet<ColorLookup>(out var baseColorLookup);
            if (!volume.TryGet(out ColorLookup colorLookup))
            {
                colorLookup = volume.Add<ColorLookup>();
            }
            
            colorLookup.active = tween.ActivateColorLookup;
            if (baseColorLookup == null)
            {
                baseColorLookup = colorLookup;
            }
            
            colorLookup.texture.value = tween.ColorLookupTexture.OverrideValue ? tween.ColorLookupTexture.Value : baseColorLookup.texture.value;
            colorLookup.texture.overrideState = tween.ColorLookupTexture.Activate;
            
            colorLookup.contribution.value = tween.ColorLookupContribution.OverrideValue ? tween.ColorLookupContribution.Value : baseColorLookup.contribution.value;
            colorLookup.contribution.overrideState = tween.ColorLookupContribution.Activate;
        }

        if (tween.OverrideVignette)
        {
            BaseVolume.profile.TryGet<Vignette>(out var baseVignette);
            if (!volume.TryGet(out Vignette vignette))
            {
                vignette = volume.Add<Vignette>();
            }
            
            vignette.active = tween.ActivateVignette;
            if (baseVignette == null)
            {
                baseVignette = vignette;
            }
            
            vignette.color.value = tween.VignetteColor.OverrideValue ? tween.VignetteColor.Value : baseVignette.color.value;
            vignette.color.overrideState = tween.VignetteColor.Activate;
            
            vignette.center.value = tween.VignetteCenter.OverrideValue ? tween.VignetteCenter.Value : baseVignette.center.value;
            vignette.center.overrideState = tween.VignetteCenter.Activate;
            
            vignette.intensity.value = tween.VignetteIntensity.OverrideValue ? tween.VignetteIntensity.Value : baseVignette.intensity.value;
            vignette.intensity.overrideState = tween.VignetteIntensity.Activate;
            
            vignette.smoothness.value = tween.VignetteSmoothness.OverrideValue ? tween.VignetteSmoothness.Value : baseVignette.smoothness.value;
            vignette.smoothness.overrideState = tween.VignetteSmoothness.Activate;
        }
    }
    
    /// <summary>
    /// Wraps the layer in its runtime state and registers it. The post-increment returns the
    /// current id: the first call returns 0 and leaves nextId at 1.
    /// </summary>
    private int AddTweenInternal(Volume volume, PostProcessingTweenData data)
    {
        var tween = new PostProcessingTween
        {
            Timer = 0f,
            Duration = data.Duration,
            TweenCurve = data.TweenCurve,
            DestroyAfterTween = data.DestroyAfterTween,
            Volume = volume
        };
        additionalLayers.Add(nextId, tween);

        return nextId++;
    }

    /// <summary>
    /// Normalizes the weights so that the base and the layers always sum to 1. Each layer gets its
    /// curve value divided by the layer count, and the base gets the average of (1 - curve value).
    /// With curve values 0.6 and 0.2, the layers get 0.3 and 0.1 and the base gets (0.4 + 0.8) / 2
    /// = 0.6.
    /// </summary>
    private void UpdateTweens()
    {
        int tweenCount = 0;
        float inverseWeight = 0;
        float weightSum = 0f;
        
        for (int i = 0; i < additionalLayers.Count; i++)
        {
            // Keys are fetched by index because the loop removes entries. After a removal, i is
            // stepped back so the index follows the smaller Count.
            int id = additionalLayers.Keys.ElementAt(i);
            PostProcessingTween tween = additionalLayers[id];
            
            // Unscaled time keeps tweens running when Time.timeScale is zero or changed.
            tween.Timer += Time.unscaledDeltaTime;

            // Layers without DestroyAfterTween stay after their duration. They are evaluated at
            // Timer / Duration past 1, so the curve's post-wrap mode governs their weight.
            if (tween.Timer >= tween.Duration && tween.DestroyAfterTween)
            {
                additionalLayers.Remove(id);
                Destroy(tween.Volume.gameObject);
                i--;
            }
            else
            {
                tweenCount++;
                float weight = tween.TweenCurve.Evaluate(tween.Timer / tween.Duration);
                weightSum += weight;
                inverseWeight += 1 - weight;

                // This is the raw curve value for now; it is divided by tweenCount after the loop,
                // once the count is known.
                tween.Volume.weight = weight;
            }
        }

        // With no layers, the base volume takes full weight.
        if (tweenCount <= 0)
        {
            BaseVolume.weight = 1f;
            return;
        }
        
        BaseVolume.weight = inverseWeight / tweenCount;
        
        foreach (var tween in additionalLayers.Values)
        {
            tween.Volume.weight /= tweenCount;
        }
    }
    
    /// <summary>
    /// Dispatches on the component's short type name to a per-type copier. Each copier looks the
    /// effect up again by type, so the case strings must match the URP class names. Effects outside
    /// these five are logged and not copied to the layer.
    /// </summary>
    private void CopyComponents(VolumeProfile from, VolumeProfile to)
    {
        foreach (VolumeComponent component in from.components)
        {
            switch (component.GetType().Name)
            {
                case "Bloom":
                    CopyBloomComponent(from, to);
                    break;
                case "ColorCurves":
                    CopyColorCurves(from, to);
                    break;
                case "ColorLookup":
                    CopyColorLookup(from, to);
                    break;
                case "ShadowsMidtonesHighlights":
                    CopyShadowsMidtonesHighlights(from, to);
                    break;
                case "Vignette":
                    CopyVignette(from, to);
                    break;
                default:
                    Debug.LogWarning("WARNING - You're using a post-processing effect, that is not yet supported by the PostProcessing Controller: " + component.GetType().Name);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Reuses the target's Bloom or adds one, then copies the active flag plus each parameter's
    /// value and overrideState. Nothing happens when the source has no Bloom. The copiers below
    /// follow the same pattern.
    /// </summary>
    private void CopyBloomComponent(VolumeProfile from, VolumeProfile to)
    {
        to.TryGet(out Bloom toBloom);
        
        if (from.TryGet(out Bloom fromBloom))
        {
            if (toBloom == null)
            {
                toBloom = to.Add<Bloom>();
            }
            
            toBloom.active = fromBloom.active;
            
            toBloom.threshold.value = fromBloom.threshold.value;
            toBloom.threshold.overrideState = fromBloom.threshold.overrideState;
            
            toBloom.intensity.value = fromBloom.intensity.value;
            toBloom.intensity.overrideState = fromBloom.intensity.overrideState;
            
            toBloom.scatter.value = fromBloom.scatter.value;
            toBloom.scatter.overrideState = fromBloom.scatter.overrideState;
            
            toBloom.tint.value = fromBloom.tint.value;
            toBloom.tint.overrideState = fromBloom.tint.overrideState;
            
            toBloom.clamp.value = fromBloom.clamp.value;
            toBloom.clamp.overrideState = fromBloom.clamp.overrideState;
            
            toBloom.highQualityFiltering.value = fromBloom.highQualityFiltering.value;
            toBloom.highQualityFiltering.overrideState = fromBloom.highQualityFiltering.overrideState;
            
            toBloom.downscale.value = fromBloom.downscale.value;
            toBloom.downscale.overrideState = fromBloom.downscale.overrideState;
            
            toBloom.maxIterations.value = fromBloom.maxIterations.value;
            toBloom.maxIterations.overrideState = fromBloom.maxIterations.overrideState;
            
            toBloom.dirtTexture.value = fromBloom.dirtTexture.value;
            toBloom.dirtTexture.overrideState = fromBloom.dirtTexture.overrideState;
            
            toBloom.dirtIntensity.value = fromBloom.dirtIntensity.value;
            toBloom.dirtIntensity.overrideState = fromBloom.dirtIntensity.overrideState;
        }
    }
    
    /// <summary>
    /// Same pattern for ColorCurves: the master and three channel curves plus the four hue,
    /// saturation and luminance curves.
    /// </summary>
    private void CopyColorCurves(VolumeProfile from, VolumeProfile to)
    {
        to.TryGet(out ColorCurves toColorCurves);
        
        if (from.TryGet(out ColorCurves fromColorCurves))
        {
            if (toColorCurves == null)
            {
                toColorCurves = to.Add<ColorCurves>();
            }
            
            toColorCurves.active = fromColorCurves.active;
            
            toColorCurves.master.value = fromColorCurves.master.value;
            toColorCurves.master.overrideState = fromColorCurves.master.overrideState;
            
            toColorCurves.red.value = fromColorCurves.red.value;
            toColorCurves.red.overrideState = fromColorCurves.red.overrideState;
            
            toColorCurves.green.value = fromColorCurves.green.value;
            toColorCurves.green.overrideState = fromColorCurves.green.overrideState;
            
            toColorCurves.blue.value = fromColorCurves.blue.value;
            toColorCurves.blue.overrideState = fromColorCurves.blue.overrideState;
            
            toColorCurves.hueVsHue.value = fromColorCurves.hueVsHue.value;
            toColorCurves.hueVsHue.overrideState = fromColorCurves.hueVsHue.overrideState;
            
            toColorCurves.hueVsSat.value = fromColorCurves.hueVsSat.value;
            toColorCurves.hueVsSat.overrideState = fromColorCurves.hueVsSat.overrideState;
            
            toColorCurves.satVsSat.value = fromColorCurves.satVsSat.value;
            toColorCurves.satVsSat.overrideState = fromColorCurves.satVsSat.overrideState;
            
            toColorCurves.lumVsSat.value = fromColorCurves.lumVsSat.value;
            toColorCurves.lumVsSat.overrideState = fromColorCurves.lumVsSat.overrideState;
        }
    }
    
    private void CopyColorLookup(VolumeProfile from, VolumeProfile to)
    {
        to.TryGet(out ColorLookup toColorLookup);
        
        if (from.TryGet(out ColorLookup fromColorLookup))
        {
            if (toColorLookup == null)
            {
                toColorLookup = to.Add<ColorLookup>();
            }
            
            toColorLookup.active = fromColorLookup.active;
            
            toColorLookup.texture.value = fromColorLookup.texture.value;
            toColorLookup.texture.overrideState = fromColorLookup.texture.overrideState;
            
            toColorLookup.contribution.value = fromColorLookup.contribution.value;
            toColorLookup.contribution.overrideState = fromColorLookup.contribution.overrideState;
        }
    }
    
    /// <summary>
    /// Same pattern for shadows, midtones and highlights, including the start and end values that
    /// bound the shadow and highlight ranges.
    /// </summary>
    private void CopyShadowsMidtonesHighlights(VolumeProfile from, VolumeProfile to)
    {
        to.TryGet(out ShadowsMidtonesHighlights toSmh);
        
        if (from.TryGet(out ShadowsMidtonesHighlights fromSmh))
        {
            if (toSmh == null)
            {
                toSmh = to.Add<ShadowsMidtonesHighlights>();
            }
            
            toSmh.active = fromSmh.active;
            
            toSmh.shadows.value = fromSmh.shadows.value;
            toSmh.shadows.overrideState = fromSmh.shadows.overrideState;
            
            toSmh.midtones.value = fromSmh.midtones.value;
            toSmh.midtones.overrideState = fromSmh.midtones.overrideState;
            
            toSmh.highlights.value = fromSmh.highlights.value;
            toSmh.highlights.overrideState = fromSmh.highlights.overrideState;
            
            toSmh.shadowsStart.value = fromSmh.shadowsStart.value;
            toSmh.shadowsStart.overrideState = fromSmh.shadowsStart.overrideState;
            
            toSmh.shadowsEnd.value = fromSmh.shadowsEnd.value;
            toSmh.shadowsEnd.overrideState = fromSmh.shadowsEnd.overrideState;
            
            toSmh.highlightsStart.value = fromSmh.highlightsStart.value;
            toSmh.highlightsStart.overrideState = fromSmh.highlightsStart.overrideState;
            
            toSmh.highlightsEnd.value = fromSmh.highlightsEnd.value;
            toSmh.highlightsEnd.overrideState = fromSmh.highlightsEnd.overrideState;
        }
    }
    
    /// <summary>
    /// Same pattern for Vignette, including the rounded flag.
    /// </summary>
    private void CopyVignette(VolumeProfile from, VolumeProfile to)
    {
        to.TryGet(out Vignette toVignette);
        
        if (from.TryGet(out Vignette fromVignette))
        {
            if (toVignette == null)
            {
                toVignette = to.Add<Vignette>();
            }
            
            toVignette.active = fromVignette.active;
            
            toVignette.color.value = fromVignette.color.value;
            toVignette.color.overrideState = fromVignette.color.overrideState;
            
            toVignette.center.value = fromVignette.center.value;
            toVignette.center.overrideState = fromVignette.center.overrideState;
            
            toVignette.intensity.value = fromVignette.intensity.value;
            toVignette.intensity.overrideState = fromVignette.intensity.overrideState;
            
            toVignette.smoothness.value = fromVignette.smoothness.value;
            toVignette.smoothness.overrideState = fromVignette.smoothness.overrideState;
            
            toVignette.rounded.value = fromVignette.rounded.value;
            toVignette.rounded.overrideState = fromVignette.rounded.overrideState;
        }
    }
}
