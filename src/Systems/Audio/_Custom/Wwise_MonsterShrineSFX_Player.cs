/*
 * Plays a monster shrine's sounds on its GameObject from inspector-assigned events, each exposed
 * through a read-only property. The idle loop depends on the SBExplorationGeneral bank:
 * PlayIdleSFX waits for it in a coroutine, and StopIdle does nothing until it is loaded. The beam
 * sound reports its end through a Wwise callback that invokes CallbackTarget, while the other
 * one-shots only check that their event is valid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Wwise_MonsterShrineSFX_Player : MonoBehaviour
{
    [SerializeField]
    private AK.Wwise.Event idleSFX;
    public AK.Wwise.Event IdleSFX { get { return idleSFX; } }

    [SerializeField]
    private AK.Wwise.Event stopIdleSFX;
    public AK.Wwise.Event StopIdleSFX { get { return stopIdleSFX; } }

    [SerializeField]
    private AK.Wwise.Event accessSFX;
    public AK.Wwise.Event AccessSFX { get { return accessSFX; } }

    [SerializeField]
    private AK.Wwise.Event cancelSFX;
    public AK.Wwise.Event CancelSFX { get { return cancelSFX; } }

    [SerializeField]
    private AK.Wwise.Event selectedSFX;
    public AK.Wwise.Event SelectedSFX { get { return selectedSFX; } }

    [SerializeField]
    private AK.Wwise.Event pillarsDetachSFX;
    public AK.Wwise.Event PillarsDetachSFX { get { return pillarsDetachSFX; } }

    [SerializeField]
    private AK.Wwise.Event pillarsAttachSFX;
    public AK.Wwise.Event PillarsAttachSFX { get { return pillarsAttachSFX; } }

    [SerializeField]
    private AK.Wwise.Event beamSFX;
    public AK.Wwise.Event BeamSFX { get { return beamSFX; } }
    [Space]
    public UnityEvent CallbackTarget;
    /// <summary>
    /// Holds the playing ID returned by the beam post; only PlayBeamSFX writes it.
    /// </summary>
    uint eventID;
    public MonsterShrineTrigger monsterShrineTrigger;

    public void PlayIdleSFX()
    {
        if (WwiseAudioController.Instance.IsSoundBankLoaded(WwiseAudioController.ESoundbank.SBExplorationGeneral))
        {
            if (idleSFX.IsValid())
                AkSoundEngine.PostEvent(idleSFX.ToString(), gameObject);
            else
                Debug.Log("No event assigned to Idle SFX");
                    }
        else
        {
            // Each call made while the bank is unloaded starts its own waiting coroutine, so
            // repeated calls post the idle event that many times once the bank loads.
            StartCoroutine(PostEventIfSoundbankLoaded());
        }
    }

    IEnumerator PostEventIfSoundbankLoaded()
    {
        Debug.LogError("Shrine sfx waiting for General Soundbank to be loaded.");

        // WaitUntil checks the condition every frame, and the coroutine ends if this GameObject is
        // destroyed or deactivated first.
        yield return new WaitUntil(() => WwiseAudioController.Instance.IsSoundBankLoaded(WwiseAudioController.ESoundbank.SBExplorationGeneral));

        // Re-enters PlayIdleSFX, which now passes the bank check and either posts the event or
        // logs that it is missing.
        PlayIdleSFX();
    }

    public void StopIdle()
    {
        // While the bank is unloaded, the stop is dropped with no log and no retry.
        if (WwiseAudioController.Instance.IsSoundBankLoaded(WwiseAudioController.ESoundbank.SBExplorationGeneral))
        {
            if (stopIdleSFX.IsValid())
                AkSoundEngine.PostEvent(stopIdleSFX.ToString(), gameObject);
            else
                Debug.Log("No event assigned to Stop Idle SFX");
        }
    }

    /// <summary>
    /// Unlike the idle sound, these one-shots post without checking the bank.
    /// </summary>
    public void PlayAccessSFX()
    {
        if (accessSFX.IsValid())
            AkSoundEngine.PostEvent(accessSFX.ToString(), gameObject);
        else
            Debug.Log("No event assigned to Access SFX");
    }

    public void PlayCancelSFX()
    {
        if (cancelSFX.IsValid())
            AkSoundEngine.PostEvent(cancelSFX.ToString(), gameObject);
        else
            Debug.Log("No event assigned to Cancel SFX");
    }

    public void PlaySelectedSFX()
    {
        if (selectedSFX.IsValid())
            AkSoundEngine.PostEvent(selectedSFX.ToString(), gameObject);
        else
            Debug.Log("No event assigned to Selected SFX");
    }

    public void PlayPillarsDetachSFX()
    {
        if (pillarsDetachSFX.IsValid())
            AkSoundEngine.PostEvent(pillarsDetachSFX.ToString(), gameObject);
        else
            Debug.Log("No event assigned to Pillars Detach SFX");
    }

    public void PlayPillarsAttachSFX()
    {
        if (pillarsAttachSFX.IsValid())
            AkSoundEngine.PostEvent(pillarsAttachSFX.ToString(), gameObject);
        else
            Debug.Log("No event assigned to Pillars Attach SFX");
    }
    
    public void PlayBeamSFX()
    {
        // Posts with an end-of-event callback so that CallbackFunc, and through it CallbackTarget,
        // runs when the beam sound finishes.
        if (beamSFX.IsValid())
            eventID = beamSFX.Post(gameObject, (uint)AkCallbackType.AK_EndOfEvent, new AkCallbackManager.EventCallback(CallbackFunc));
        else
            Debug.Log("No event assigned to Beam SFX");
    }

    void CallbackFunc(System.Object _cookie, AkCallbackType _type, System.Object _info)
    {
        CallbackTarget.Invoke();
    }
}
