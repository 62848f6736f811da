/*
 * Plays the player character's sounds on its own GameObject. Inspector-assigned events are exposed
 * through read-only properties and posted by their string form through AkSoundEngine. Footsteps,
 * jump and land first set the surface-material switch from the terrain that
 * PlayerMovementController reports, so one event can vary by ground. The start-of-run sound picks
 * one of three events by a part string.
 */
using UnityEngine;

public class WwisePlayerSounds : MonoBehaviour
{
	[SerializeField]
	private AK.Wwise.Event spawnSFX;
    [SerializeField]
    private AK.Wwise.Event dashSFX;

    [SerializeField]
    private AK.Wwise.Event voidBlitzTeleportSFX;
    [SerializeField]
    private AK.Wwise.Event voidBlitzImpactSFX;

    [SerializeField]
    private AK.Wwise.Event voidBlitzTargetStartSFX;
    [SerializeField]
    private AK.Wwise.Event voidBlitzTargetSwitchSFX;

    [SerializeField]
    private AK.Wwise.Event jumpSFX;
    [SerializeField]
    private AK.Wwise.Event landSFX;

    [SerializeField]
    private AK.Wwise.Event startOfRunSFX_rise;
    [SerializeField]
    private AK.Wwise.Event startOfRunSFX_impact;
    [SerializeField]
    private AK.Wwise.Event startOfRunSFX_flyby;

    /// <summary>
    /// These read-only accessors over the serialized fields let other code inspect or post the
    /// events directly.
    /// </summary>
    public AK.Wwise.Event SpawnSFX
    {
        get { return spawnSFX; }
    }

    public AK.Wwise.Event DashSFX
    {
        get { return dashSFX; }
    }

    public AK.Wwise.Event VoidBlitzTeleportSFX
    {
        get { return voidBlitzTeleportSFX; }
    }
    public AK.Wwise.Event VoidBlitzImpactSFX
    {
        get { return voidBlitzImpactSFX; }
    }
    public AK.Wwise.Event VoidBlitzTargetStartSFX
    {
        get { return voidBlitzTargetStartSFX; }
    }
    public AK.Wwise.Event VoidBlitzTargetSwitchSFX
    {
        get { return voidBlitzTargetSwitchSFX; }
    }

    public AK.Wwise.Event JumpSFX
    {
        get { return jumpSFX; }
    }
    public AK.Wwise.Event LandSFX
    {
        get { return landSFX; }
    }

    public AK.Wwise.Event StartOfRunSFX_Rise
    {
        get { return startOfRunSFX_rise; }
    }
    public AK.Wwise.Event StartOfRunSFX_Impact
    {
        get { return startOfRunSFX_impact; }
    }
    public AK.Wwise.Event StartOfRunSFX_Flyby
    {
        get { return startOfRunSFX_flyby; }
    }


    /// <summary>
    /// The event arrives as a name string; a null name posts nothing and leaves the surface switch
    /// unchanged.
    /// </summary>
    public void PlayFootsteps(string footstepEvent)
    {
        if (footstepEvent != null)
        {
            SetSurfaceSwitch();
            AkSoundEngine.PostEvent(footstepEvent, gameObject);
        }
    }

    public void PlayCharacterJump()
    {

        // The surface switch is set before posting so the jump uses the current terrain;
        // PlayCharacterLand works the same way.
        if (jumpSFX != null)
        {
            SetSurfaceSwitch();
            AkSoundEngine.PostEvent(jumpSFX.ToString(), gameObject);
        }
    }

    public void PlayCharacterLand()
    {
        if (landSFX != null)
        {
            SetSurfaceSwitch();
            AkSoundEngine.PostEvent(landSFX.ToString(), gameObject);
        }
    }

    /// <summary>
    /// The switch value is chosen by matching the terrain's ToString text, which for a Unity object
    /// is its name followed by its type in parentheses. For example, an object named GD_SandTerrain
    /// gives "GD_SandTerrain (TilemapTerrain)" and sets sw_dirt, so renaming a terrain object
    /// changes which case it hits.
    /// </summary>
    private void SetSurfaceSwitch()
    {
        TilemapTerrain currentTerrain = PlayerMovementController.Instance.GetTerrain();
        // A missing terrain becomes the text "null", which matches no case and falls to the grass
        // default, as any unlisted name does.
        switch (currentTerrain == null ? "null" : currentTerrain.ToString())
        {
            case "PP_GrassTerrain (TilemapTerrain)":
            case "GD_GrassTerrain (TilemapTerrain)":
                AkSoundEngine.SetSwitch("swg_surfaceMaterial", "sw_grass", gameObject);
                break;
            case "SandTerrain (TilemapTerrain)":
            case "AetherSandTerrain (TilemapTerrain)":
            case "PP_SandTerrain (TilemapTerrain)":
            case "GD_SandTerrain (TilemapTerrain)":
                AkSoundEngine.SetSwitch("swg_surfaceMaterial", "sw_dirt", gameObject);
                break;
            case "PR_Wood (TilemapTerrain)":
                AkSoundEngine.SetSwitch("swg_surfaceMaterial", "sw_wood", gameObject);
                break;
            case "PP_PathTerrain (TilemapTerrain)":
            case "WaterTerrain (TilemapTerrain)":
                AkSoundEngine.SetSwitch("swg_surfaceMaterial", "sw_stone", gameObject);
                break;
            case "FF_PathTerrain (TilemapTerrain)":
                AkSoundEngine.SetSwitch("swg_surfaceMaterial", "sw_carpet", gameObject);
                break;
            case "FF_StoneTile_Terrain (TilemapTerrain)":
            case "FF_MarbleTileTerrain (TilemapTerrain)":
            case "FF_FloorFoundationTerrain (TilemapTerrain)":
            case "GD_PathTerrain (TilemapTerrain)":
                AkSoundEngine.SetSwitch("swg_surfaceMaterial", "sw_stone_tile", gameObject);
                break;
            default:
                AkSoundEngine.SetSwitch("swg_surfaceMaterial", "sw_grass", gameObject);
                break;
        }
    }

    public void PlaySpawn()
    {
        // Unlike jump and land, this posts without a null check and without setting the surface
        // switch.
        AkSoundEngine.PostEvent(spawnSFX.ToString(), gameObject);
    }

    public void PlayDash()
    {
        AkSoundEngine.PostEvent(dashSFX.ToString(), gameObject);
    }

    public void PlayStartOfRun(string part)
    {
        // Any part other than "impact" or "flyby", including null, plays the rise event because
        // default shares the rise case.
        switch (part)
        {
            case "rise":
            default:
                AkSoundEngine.PostEvent(startOfRunSFX_rise.ToString(), gameObject);
                break;
            case "impact":
                AkSoundEngine.PostEvent(startOfRunSFX_impact.ToString(), gameObject);
                break;
            case "flyby":
                AkSoundEngine.PostEvent(startOfRunSFX_flyby.ToString(), gameObject);
                break;
        }
    }

    public void PlayVoidBlitzTeleport()
    {
        AkSoundEngine.PostEvent(voidBlitzTeleportSFX.ToString(), gameObject);
    }

    public void PlayAetherBlitzImpact()
    {
        AkSoundEngine.PostEvent(voidBlitzImpactSFX.ToString(), gameObject);
    }

    public void PlayVoidBlitzTargetStart()
    {
        AkSoundEngine.PostEvent(voidBlitzTargetStartSFX.ToString(), gameObject);
    }
    public void PlayVoidBlitzTargetSwitch()
    {
        // This reads through the VoidBlitzTargetSwitchSFX property, which returns the same field.
        AkSoundEngine.PostEvent(VoidBlitzTargetSwitchSFX.ToString(), gameObject);
    }
}
