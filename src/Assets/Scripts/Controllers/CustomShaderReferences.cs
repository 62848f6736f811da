/*
 * Static int IDs from Shader.PropertyToID for the custom shader properties, grouped by effect. The
 * lookup returns an int that stays the same for the whole session, and passing that int to setters
 * such as Material.SetInt avoids hashing the string on every call. The fields are initialized when
 * the class is first used, so callers such as LightingUtility just read them. Each string must
 * exactly match the property name in the shader, or the setter writes a property the shader never
 * reads.
 */
using UnityEngine;

/// <summary>
/// Property IDs of the game's custom shaders, looked up once.
/// </summary>
public static class CustomShaderReferences
{
    #region Global

    public static readonly int TileSize = Shader.PropertyToID("_TileSize");
    public static readonly int ReferenceScreenSize = Shader.PropertyToID("_ReferenceScreenSize");

    #endregion

    #region Custom Depth

    /// <summary>
    /// These two are set together by LightingUtility.SetupRendererForCustomDepth: the first always
    /// to 0, the second to 0 when the renderer should write custom depth and to 1 otherwise.
    /// </summary>
    public static readonly int IgnoreCustomDepth = Shader.PropertyToID("_IgnoreCustomDepth");
    public static readonly int IgnoreForCustomDepth = Shader.PropertyToID("_IgnoreForCustomDepth");

    #endregion

    #region Vignette

    public static readonly int CustomVignetteBlendRange = Shader.PropertyToID("_CustomVignetteBlendRange");
    public static readonly int CustomVignetteColor = Shader.PropertyToID("_CustomVignetteColor");
    public static readonly int CustomVignetteGradientRange = Shader.PropertyToID("_CustomVignetteGradientRange");

    #endregion

    #region Fog

    public static readonly int FogColor = Shader.PropertyToID("_FogColor");
    public static readonly int FogHeightMax = Shader.PropertyToID("_FogHeightMax");
    public static readonly int FogHeightMin = Shader.PropertyToID("_FogHeightMin");
    public static readonly int FogInnerRadius = Shader.PropertyToID("_FogInnerRadius");
    public static readonly int FogNoiseScale = Shader.PropertyToID("_FogNoiseScale");
    public static readonly int FogOuterRadius = Shader.PropertyToID("_FogOuterRadius");
    public static readonly int FogPlayerPosition = Shader.PropertyToID("_FogPlayerPosition");
    public static readonly int FogSpeed = Shader.PropertyToID("_FogSpeed");
    public static readonly int FogThickness = Shader.PropertyToID("_FogThickness");

    #endregion

    #region Minimap

    public static readonly int MinimapBounds = Shader.PropertyToID("_MinimapBounds");
    public static readonly int MinimapDisplayTexture = Shader.PropertyToID("_MinimapDisplayTexture");
    public static readonly int MinimapMaskTexture = Shader.PropertyToID("_MinimapMaskTexture");
    public static readonly int MinimapTexture = Shader.PropertyToID("_MinimapTexture");

    #endregion
}
