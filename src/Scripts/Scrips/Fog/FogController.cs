/*
 * Keeps two fog materials, one on a sprite that follows the main camera and one on a terrain
 * tilemap, and changes their shader values through stacked FogSettings. Each layer has a base
 * setting applied instantly and a list of extra settings whose last entry is the visible one.
 * Adding an entry blends toward it, and removing the last one blends back to the new last entry or
 * to the base. Blends run as coroutines that start from the material's current values, and at most
 * one runs per layer because a new blend stops the previous one. The player position is written to
 * both materials by outside callers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plain serializable value set for one fog layer; the controller compares instances by reference,
/// so the same object must be used to add it and to remove it.
/// </summary>
[System.Serializable]
public class FogSettings {
    public Color FogColor;
    public float FogHeightMin;
    /// <summary>
    /// Values saved under the field name FogHeight are loaded into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("FogHeight")]
    public float FogHeightMax;
    public float FogThickness;
    public float FogScale;
    public Vector2 FogClearRadius;
    public Vector2 FogSpeed;
    /// <summary>
    /// Seconds a blend toward or away from this setting takes. The constructor leaves it at 0, so
    /// the blend loop is skipped and the target values are written at once.
    /// </summary>
    public float TransitionTime;

    /// <summary>
    /// The height vector is split, with x becoming FogHeightMin and y becoming FogHeightMax.
    /// </summary>
    public FogSettings(Color fogColor, Vector2 fogHeight, float fogThickness, float fogScale, Vector2 fogClearRadius, Vector2 fogSpeed) {
        FogColor = fogColor;
        FogHeightMin = fogHeight.x;
        FogHeightMax = fogHeight.y;
        FogThickness = fogThickness;
        FogScale = fogScale;
        FogClearRadius = fogClearRadius;
        FogSpeed = fogSpeed;
    }
}

public class FogController : MonoBehaviour {
    public SpriteRenderer PlayerFogRenderer;
    public UnityEngine.Tilemaps.TilemapRenderer TerrainFogRenderer;

    private Material playerFogMaterial;
    private Material terrainFogMaterial;

    private FogSettings baseSettingsPlayer;
    private FogSettings baseSettingsTerrain;
    /// <summary>
    /// Stacks of temporary settings whose last element is the one shown; the same instance can
    /// appear more than once if it is added twice.
    /// </summary>
    private List<FogSettings> additionalSettingsPlayer;
    private List<FogSettings> additionalSettingsTerrain;

    /// <summary>
    /// Handle of the running blend for each layer, kept so a new blend can stop it before starting;
    /// it is null when no blend is running.
    /// </summary>
    private Coroutine playerBlendRoutine;
    private Coroutine terrainBlendRoutine;

    public static FogController Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes Instance, and any later one destroys its whole GameObject
    /// before Initialize runs.
    /// </summary>
    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        Initialize();
    }

    /// <summary>
    /// Both renderers must be assigned in the inspector. The lists created here must exist before
    /// any Add or Remove call, so callers depend on Awake having run.
    /// </summary>
    private void Initialize() {
        playerFogMaterial = PlayerFogRenderer.material;
        terrainFogMaterial = TerrainFogRenderer.material;
        additionalSettingsPlayer = new List<FogSettings>();
        additionalSettingsTerrain = new List<FogSettings>();
    }

    private void Update() {
        // Moves the player fog sprite to the main camera's x and y while keeping its own z, so it
        // stays centered on the view without changing its depth.
        Vector3 cameraPosition = Camera.main.transform.position;
        cameraPosition.z = PlayerFogRenderer.transform.position.z;
        PlayerFogRenderer.transform.position = cameraPosition;
    }

    /// <summary>
    /// Stores the fallback used when the stack empties and writes its values straight to the
    /// material without blending; a blend that is already running keeps writing its own values over
    /// these on later frames.
    /// </summary>
    public void SetBaseSettingsPlayer(FogSettings settings) {
        baseSettingsPlayer = settings;
        playerFogMaterial.SetColor(CustomShaderReferences.FogColor, settings.FogColor);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogHeightMin, settings.FogHeightMin);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogHeightMax, settings.FogHeightMax);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogThickness, settings.FogThickness);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogNoiseScale, settings.FogScale);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogInnerRadius, settings.FogClearRadius.x);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogOuterRadius, settings.FogClearRadius.y);
        playerFogMaterial.SetVector(CustomShaderReferences.FogSpeed, settings.FogSpeed);
    }

    /// <summary>
    /// Pushes the setting onto the top of the stack and blends to it over its own TransitionTime.
    /// An unfinished blend is stopped, and the new one starts from whatever in-between values the
    /// material holds.
    /// </summary>
    public void AddPlayerSettings(FogSettings settings) {
        additionalSettingsPlayer.Add(settings);
        if (playerBlendRoutine != null) StopCoroutine(playerBlendRoutine);
        playerBlendRoutine = StartCoroutine(BlendPlayerSettings(settings, settings.TransitionTime));
    }

    /// <summary>
    /// Entries not in the stack are ignored, and removing a lower entry causes no visible change.
    /// Only removing the top entry blends, using the removed entry's TransitionTime. For a stack
    /// [A, B], removing A leaves [B] unchanged on screen, and then removing B blends to the base.
    /// </summary>
    public void RemovePlayerSettings(FogSettings settings) {
        if (!additionalSettingsPlayer.Contains(settings)) return;

        if (settings != additionalSettingsPlayer.Last()) {
            additionalSettingsPlayer.Remove(settings);
            return;
        }

        additionalSettingsPlayer.Remove(settings);
        // If the stack is now empty the target is the base, so SetBaseSettingsPlayer must have
        // been called first or the blend reads a null target.
        FogSettings transitionTo = baseSettingsPlayer;
        if (additionalSettingsPlayer.Count > 0) {
            transitionTo = additionalSettingsPlayer.Last();
        }

        if (playerBlendRoutine != null) StopCoroutine(playerBlendRoutine);
        playerBlendRoutine = StartCoroutine(BlendPlayerSettings(transitionTo, settings.TransitionTime));
    }

    /// <summary>
    /// Captures the start values from the material rather than from a stored setting, so an
    /// interrupted blend continues from where it stopped.
    /// </summary>
    private IEnumerator BlendPlayerSettings(FogSettings transitionTo, float transitionTime) {
        Color startColor = playerFogMaterial.GetColor(CustomShaderReferences.FogColor);
        float startHeightMin = playerFogMaterial.GetFloat(CustomShaderReferences.FogHeightMin);
        float startHeightMax = playerFogMaterial.GetFloat(CustomShaderReferences.FogHeightMax);
        float startThickness = playerFogMaterial.GetFloat(CustomShaderReferences.FogThickness);
        float startScale = playerFogMaterial.GetFloat(CustomShaderReferences.FogNoiseScale);
        float startInnerRadius = playerFogMaterial.GetFloat(CustomShaderReferences.FogInnerRadius);
        float startOuterRadius = playerFogMaterial.GetFloat(CustomShaderReferences.FogOuterRadius);
        Vector4 startSpeed = playerFogMaterial.GetVector(CustomShaderReferences.FogSpeed);

        float timer = 0;
        float interpolator = 0;
        while (timer < transitionTime) {
            playerFogMaterial.SetColor(CustomShaderReferences.FogColor, Color.Lerp(startColor, transitionTo.FogColor, interpolator));
            playerFogMaterial.SetFloat(CustomShaderReferences.FogHeightMin, Mathf.Lerp(startHeightMin, transitionTo.FogHeightMin, interpolator));
            playerFogMaterial.SetFloat(CustomShaderReferences.FogHeightMax, Mathf.Lerp(startHeightMax, transitionTo.FogHeightMax, interpolator));
            playerFogMaterial.SetFloat(CustomShaderReferences.FogThickness, Mathf.Lerp(startThickness, transitionTo.FogThickness, interpolator));
            playerFogMaterial.SetFloat(CustomShaderReferences.FogNoiseScale, Mathf.Lerp(startScale, transitionTo.FogScale, interpolator));
            playerFogMaterial.SetFloat(CustomShaderReferences.FogInnerRadius, Mathf.Lerp(startInnerRadius, transitionTo.FogClearRadius.x, interpolator));
            playerFogMaterial.SetFloat(CustomShaderReferences.FogOuterRadius, Mathf.Lerp(startOuterRadius, transitionTo.FogClearRadius.y, interpolator));
            // FogSpeed is a Vector2, which converts to a Vector4 with z and w set to 0.
            playerFogMaterial.SetVector(CustomShaderReferences.FogSpeed, Vector4.Lerp(startSpeed, transitionTo.FogSpeed, interpolator));

            // The fraction is updated after the yield, so the first frame writes the start values.
            // With transitionTime 0.5 and frames of 0.2 seconds, the frames write fractions 0, 0.4
            // and 0.8, then timer reaches 0.6 and the loop ends.
            yield return null;
            timer += Time.deltaTime;
            interpolator = timer / transitionTime;
        }

        // Writes the exact target after the loop, because the last value written inside the loop
        // had a fraction below 1.
        playerFogMaterial.SetColor(CustomShaderReferences.FogColor, transitionTo.FogColor);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogHeightMin, transitionTo.FogHeightMin);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogHeightMax, transitionTo.FogHeightMax);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogThickness, transitionTo.FogThickness);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogNoiseScale, transitionTo.FogScale);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogInnerRadius, transitionTo.FogClearRadius.x);
        playerFogMaterial.SetFloat(CustomShaderReferences.FogOuterRadius, transitionTo.FogClearRadius.y);
        playerFogMaterial.SetVector(CustomShaderReferences.FogSpeed, transitionTo.FogSpeed);

        // Cleared only when the blend finishes; a stopped blend never reaches this line, and the
        // caller that stopped it has already stored the new handle.
        playerBlendRoutine = null;
    }

    /// <summary>
    /// The terrain methods mirror the player ones on the tilemap material, with their own base,
    /// stack and blend handle, so the two layers change independently.
    /// </summary>
    public void SetBaseSettingsTerrain(FogSettings settings) {
        baseSettingsTerrain = settings;
        terrainFogMaterial.SetColor(CustomShaderReferences.FogColor, settings.FogColor);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogHeightMin, settings.FogHeightMin);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogHeightMax, settings.FogHeightMax);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogThickness, settings.FogThickness);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogNoiseScale, settings.FogScale);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogInnerRadius, settings.FogClearRadius.x);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogOuterRadius, settings.FogClearRadius.y);
        terrainFogMaterial.SetVector(CustomShaderReferences.FogSpeed, settings.FogSpeed);
    }

    public void AddTerrainSettings(FogSettings settings) {
        additionalSettingsTerrain.Add(settings);
        if (terrainBlendRoutine != null) StopCoroutine(terrainBlendRoutine);
        terrainBlendRoutine = StartCoroutine(BlendTerrainSettings(settings, settings.TransitionTime));
    }

    /// <summary>
    /// Same rules as RemovePlayerSettings: only removing the top entry blends, and an empty stack
    /// needs the terrain base to have been set.
    /// </summary>
    public void RemoveTerrainSettings(FogSettings settings) {
        if (!additionalSettingsTerrain.Contains(settings)) return;

        if (settings != additionalSettingsTerrain.Last()) {
            additionalSettingsTerrain.Remove(settings);
            return;
        }

        additionalSettingsTerrain.Remove(settings);
        FogSettings transitionTo = baseSettingsTerrain;
        if (additionalSettingsTerrain.Count > 0) {
            transitionTo = additionalSettingsTerrain.Last();
        }

        if (terrainBlendRoutine != null) StopCoroutine(terrainBlendRoutine);
        terrainBlendRoutine = StartCoroutine(BlendTerrainSettings(transitionTo, settings.TransitionTime));
    }

    private IEnumerator BlendTerrainSettings(FogSettings transitionTo, float transitionTime) {
        Color startColor = terrainFogMaterial.GetColor(CustomShaderReferences.FogColor);
        float startHeightMin = terrainFogMaterial.GetFloat(CustomShaderReferences.FogHeightMin);
        float startHeightMax = terrainFogMaterial.GetFloat(CustomShaderReferences.FogHeightMax);
        float startThickness = terrainFogMaterial.GetFloat(CustomShaderReferences.FogThickness);
        float startScale = terrainFogMaterial.GetFloat(CustomShaderReferences.FogNoiseScale);
        float startInnerRadius = terrainFogMaterial.GetFloat(CustomShaderReferences.FogInnerRadius);
        float startOuterRadius = terrainFogMaterial.GetFloat(CustomShaderReferences.FogOuterRadius);
        Vector4 startSpeed = terrainFogMaterial.GetVector(CustomShaderReferences.FogSpeed);

        float timer = 0;
        float interpolator = 0;
        while (timer < transitionTime) {
            terrainFogMaterial.SetColor(CustomShaderReferences.FogColor, Color.Lerp(startColor, transitionTo.FogColor, interpolator));
            terrainFogMaterial.SetFloat(CustomShaderReferences.FogHeightMin, Mathf.Lerp(startHeightMin, transitionTo.FogHeightMin, interpolator));
            terrainFogMaterial.SetFloat(CustomShaderReferences.FogHeightMax, Mathf.Lerp(startHeightMax, transitionTo.FogHeightMax, interpolator));
            terrainFogMaterial.SetFloat(CustomShaderReferences.FogThickness, Mathf.Lerp(startThickness, transitionTo.FogThickness, interpolator));
            terrainFogMaterial.SetFloat(CustomShaderReferences.FogNoiseScale, Mathf.Lerp(startScale, transitionTo.FogScale, interpolator));
            terrainFogMaterial.SetFloat(CustomShaderReferences.FogInnerRadius, Mathf.Lerp(startInnerRadius, transitionTo.FogClearRadius.x, interpolator));
            terrainFogMaterial.SetFloat(CustomShaderReferences.FogOuterRadius, Mathf.Lerp(startOuterRadius, transitionTo.FogClearRadius.y, interpolator));
            terrainFogMaterial.SetVector(CustomShaderReferences.FogSpeed, Vector4.Lerp(startSpeed, transitionTo.FogSpeed, interpolator));

            yield return null;
            timer += Time.deltaTime;
            interpolator = timer / transitionTime;
        }

        terrainFogMaterial.SetColor(CustomShaderReferences.FogColor, transitionTo.FogColor);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogHeightMin, transitionTo.FogHeightMin);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogHeightMax, transitionTo.FogHeightMax);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogThickness, transitionTo.FogThickness);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogNoiseScale, transitionTo.FogScale);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogInnerRadius, transitionTo.FogClearRadius.x);
        terrainFogMaterial.SetFloat(CustomShaderReferences.FogOuterRadius, transitionTo.FogClearRadius.y);
        terrainFogMaterial.SetVector(CustomShaderReferences.FogSpeed, transitionTo.FogSpeed);

        terrainBlendRoutine = null;
    }

    /// <summary>
    /// Writes the same position to both materials on each call. FogPlayerSource sends it every
    /// frame and sends the zero vector when it is disabled.
    /// </summary>
    public void SetPlayerPosition(Vector3 position) {
        playerFogMaterial.SetVector(CustomShaderReferences.FogPlayerPosition, position);
        terrainFogMaterial.SetVector(CustomShaderReferences.FogPlayerPosition, position);
    }
}
