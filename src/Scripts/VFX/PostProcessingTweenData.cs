/*
 * Asset describing one post-processing tween: the curve and duration that drive a layer's weight,
 * whether the layer is removed at the end, and override groups for bloom, color lookup and
 * vignette. A group is applied only when its Override flag is set, and its Activate flag becomes
 * the component's active state. Each parameter carries a Value, an OverrideValue flag that chooses
 * that value over the base profile's, and an Activate flag copied to the parameter's
 * overrideState.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu(menuName = "Custom/VFX/Post Processing Tween", fileName = "PPT_Name")]
public class PostProcessingTweenData : ScriptableObject
{
    /// <summary>
    /// Sampled at Timer / Duration each frame; its output is the layer's weight before it is
    /// divided by the number of active layers.
    /// </summary>
    public AnimationCurve TweenCurve;
    /// <summary>
    /// When set, the layer is removed once its timer reaches Duration.
    /// </summary>
    public bool DestroyAfterTween;
    
    [Header("Bloom")]
    public bool OverrideBloom;
    public bool ActivateBloom;
    /// <summary>
    /// Both flags default to true, so a fresh asset overrides and enables each listed parameter.
    /// </summary>
    public FloatParameter BloomThreshold = new (1f, true, true);
    public FloatParameter BloomIntensity = new (1f, true, true);
    public FloatParameter BloomScatter = new (0.8f, true, true);

    [Header("Color Lookup")]
    public bool OverrideColorLookup;
    public bool ActivateColorLookup;
    public TextureParameter ColorLookupTexture = new (null, true, true);
    public FloatParameter ColorLookupContribution = new (1f, true, true);

    [Header("Vignette")]
    public bool OverrideVignette;
    public bool ActivateVignette;
    public ColorParameter VignetteColor = new (Color.black, true, true);
    public Vector2Parameter VignetteCenter = new (new Vector2(0.5f, 0.5f), true, true);
    public FloatParameter VignetteIntensity = new (0.14f, true, true);
    public FloatParameter VignetteSmoothness = new (0.565f, true, true);
    public BoolParameter VignetteRounded = new (true, true, true);
    
    [Header("General")]
    public float Duration = 1f;
    
    /// <summary>
    /// Holder mirroring a volume parameter: Value is used only when OverrideValue is true,
    /// otherwise the base profile's value is kept. The holders below share this shape.
    /// </summary>
    [Serializable]
    public class FloatParameter
    {
        public float Value;
        public bool OverrideValue;
        public bool Activate;
        
        public FloatParameter(float value, bool overrideValue, bool activate)
        {
            Value = value;
            OverrideValue = overrideValue;
            Activate = activate;
        }
    }
    
    [Serializable]
    public class BoolParameter
    {
        public bool Value;
        public bool OverrideValue;
        public bool Activate;
        
        public BoolParameter(bool value, bool overrideValue, bool activate)
        {
            Value = value;
            OverrideValue = overrideValue;
            Activate = activate;
        }
    }
    
    [Serializable]
    public class ColorParameter
    {
        public Color Value;
        public bool OverrideValue;
        public bool Activate;
        
        public ColorParameter(Color value, bool overrideValue, bool activate)
        {
            Value = value;
            OverrideValue = overrideValue;
            Activate = activate;
        }
    }
    
    [Serializable]
    public class TextureParameter
    {
        public Texture2D Value;
        public bool OverrideValue;
        public bool Activate;
        
        public TextureParameter(Texture2D value, bool overrideValue, bool activate)
        {
            Value = value;
            OverrideValue = overrideValue;
            Activate = activate;
        }
    }
    
    [Serializable]
    public class Vector2Parameter
    {
        public Vector2 Value;
        public bool OverrideValue;
        public bool Activate;
        
        public Vector2Parameter(Vector2 value, bool overrideValue, bool activate)
        {
            Value = value;
            OverrideValue = overrideValue;
            Activate = activate;
        }
    }
}
