/*
 * Trigger zone that, while an object tagged Player is inside its 2D collider, pushes its chosen
 * fog settings onto the FogController singleton's player and terrain stacks, and removes those
 * same instances on exit so the controller can blend back.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class FogArea : MonoBehaviour {
    [Header("Settings")]
    public bool OverwritePlayerFog;
    public FogSettings PlayerFogSettings;
    public bool OverwriteTerrainFog;
    public FogSettings TerrainFogSettings;

    private void OnTriggerEnter2D(Collider2D collision) {
        if (!collision.CompareTag("Player")) return;

        if (FogController.Instance == null) return;
        if (OverwritePlayerFog) { FogController.Instance.AddPlayerSettings(PlayerFogSettings); }
        if (OverwriteTerrainFog) { FogController.Instance.AddTerrainSettings(TerrainFogSettings); }
    }

    private void OnTriggerExit2D(Collider2D collision) {
        if (!collision.CompareTag("Player")) return;

        if (FogController.Instance == null) return;
        if (OverwritePlayerFog) { FogController.Instance.RemovePlayerSettings(PlayerFogSettings); }
        if (OverwriteTerrainFog) { FogController.Instance.RemoveTerrainSettings(TerrainFogSettings); }
    }
}
