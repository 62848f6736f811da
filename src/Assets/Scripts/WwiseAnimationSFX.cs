/*
 * Offers string and no-argument methods that post Wwise events or set switches on this object, or
 * that forward footstep, spawn, teleport, impact and start-of-run sounds to the player's sound
 * component.
 */
using UnityEngine;
using static WwiseAudioController;

public class WwiseAnimationSFX : MonoBehaviour
{

    /// <summary>
    /// Gates only PlayWwiseEventByName and the footstep method; the other forwarding methods play
    /// regardless.
    /// </summary>
    public bool shouldPlay = true;
    public bool checkForSoundbank;
    public ESoundbank soundbank;

    public void PlayWwiseEventByName(string wwiseEvent)
    {
        if(shouldPlay)
        {
            // With checkForSoundbank on, the event is dropped silently when the chosen bank is not
            // loaded.
            if(checkForSoundbank)
            {
                if(WwiseAudioController.Instance.IsSoundBankLoaded(soundbank))
                {
                    AkSoundEngine.PostEvent(wwiseEvent, this.gameObject);
                }
            }
            else
            {
                AkSoundEngine.PostEvent(wwiseEvent, this.gameObject);
            }
        }
    }

    public void SetShouldPlay(bool shoulPlay)
    {
        this.shouldPlay = shoulPlay;
    }

    public void PlayWwiseSFX_Footstep(string footstepEvent)
    {
        if(shouldPlay)
        PlayerMovementController.Instance.WwisePlayerSounds.PlayFootsteps(footstepEvent);
    }
    public void PlayWwiseSFX_Spawn()
    {
        PlayerMovementController.Instance.WwisePlayerSounds.PlaySpawn();
    }

    public void PlayWwiseSFX_AetherBlitzTeleport()
    {
        PlayerMovementController.Instance.WwisePlayerSounds.PlayVoidBlitzTeleport();
    }

    public void PlayWwiseSFX_AetherBlitzImpact()
    {
        PlayerMovementController.Instance.WwisePlayerSounds.PlayAetherBlitzImpact();
    }

    public void PlayWwiseSFX_StartOfRun(string part)
    {
        PlayerMovementController.Instance.WwisePlayerSounds.PlayStartOfRun(part);
    }

    public void SetSwitchForAnimationSFX(string switchGroup, string switchName)
    {
        // The switch is scoped to this object, so it affects events that PlayWwiseEventByName
        // posts here.
        AkSoundEngine.SetSwitch(switchGroup, switchName, this.gameObject);
    }
}
