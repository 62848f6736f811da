/*
 * Plays a looping or one-shot sound on its GameObject from inspector-assigned events once the bank
 * selected by InSoundbank is loaded. While WwiseAudioController reports that bank unloaded, Play
 * and PlayOneshot retry every 0.1 seconds through coroutines and give up after maxCounter
 * attempts. The isPlaying flag pairs start with stop: a started sound blocks further starts until
 * Stop posts the stop event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;
using AK.Wwise;

public class WwiseSFX : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("wwiseEvent")]
    internal AK.Wwise.Event startEvent;
    [SerializeField]
    internal AK.Wwise.Event stopEvent;
    [SerializeField] 
    private AK.Wwise.Event oneshotEvent;
    [SerializeField]
    internal bool playOnStart = true;

    [SerializeField]
    private WwiseAudioController.ESoundbank InSoundbank;

    /// <summary>
    /// Play and PlayOneshot share this retry budget, and counter only grows, so the two together
    /// get at most ten retries over the component's lifetime.
    /// </summary>
    private int maxCounter = 10;
    private int counter;

    internal bool isPlaying;

    protected virtual void Start()
    {
        // Posts startEvent directly, without the bank check that the parameterless Play performs.
        if (playOnStart)
        {
            Play(startEvent);
        }
    }

    public void Play(AK.Wwise.Event wwiseEvent)
    {
        // An invalid event is logged and ignored before isPlaying is touched, so it cannot block a
        // later valid start.
        if (!wwiseEvent.IsValid())
        {
            Debug.Log(gameObject.name + " has no Start Event assigned to it");
            return;
        }
        if (isPlaying)
            return;

        isPlaying = true;
        AkSoundEngine.PostEvent(wwiseEvent.Name, gameObject);
    }

    public virtual void Play()
    {
        // For example, while the bank is still loading, each call schedules one retry 0.1 s later
        // and bumps counter; the eleventh unloaded attempt only logs.
        if (WwiseAudioController.Instance.IsSoundBankLoaded(InSoundbank))
        {
            Play(startEvent);
        }
        else if (counter < maxCounter)
        {
            StartCoroutine(RetryIfBankNotLoaded(0.1f));
            counter++;
        }
        else
            Debug.Log(gameObject.name + " sfx can not play because Soundbank was not loaded");
    }

    IEnumerator RetryIfBankNotLoaded(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

		Play();
	}

    private IEnumerator RetryOneshotIfBankNotLoaded(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        PlayOneshot();
    }

    public void PlayOneshot()
    {
        if (WwiseAudioController.Instance.IsSoundBankLoaded(InSoundbank))
        {
            oneshotEvent.Post(gameObject);
        }
        else if (counter < maxCounter)
        {
            StartCoroutine(RetryOneshotIfBankNotLoaded(0.1f));
            counter++;
        }
        else
            Debug.Log(gameObject.name + " sfx can not play because Soundbank was not loaded");
    }

    public void Stop()
    {
        // If the bank is not loaded, nothing is posted and isPlaying stays set.
        if (WwiseAudioController.Instance.IsSoundBankLoaded(InSoundbank))
        {
            Stop(stopEvent);
        }
    }

    public void Stop(AK.Wwise.Event wwiseEvent)
    {
        if (!wwiseEvent.IsValid())
        {
            Debug.Log(gameObject.name + " has no Stop Event assigned to it");
            return;
        }

        isPlaying = false;
        AkSoundEngine.PostEvent(wwiseEvent.Name, gameObject);
    }

    public void PlayEventByName(string eventName)
    {
        // Posts only outside combat, and in combat the call is dropped silently; the bank here is
        // looked up through GetSoundBank instead of by the enum directly.
        if (GameStateManager.Instance.CurrentState != GameStateManager.EGameState.InCombat)
        {
            if (WwiseAudioController.Instance.IsSoundBankLoaded(WwiseAudioController.Instance.GetSoundBank(InSoundbank)))
            {
                AkSoundEngine.PostEvent(eventName, gameObject);
            }
            else
            {
                Debug.Log("Cannot post Wwise event in " + transform.parent.parent.parent.name + ". Check if Soundbank ist loaded and if the correct Sounbank is selected in the inspector!");
            }
        }
    }

    public void PrintDebugMessage(string message)
    {
        Debug.Log(message);
    }
}
