/*
 * Extends WwiseSFX with one event that is posted with an end-of-event callback, which invokes the
 * inspector-wired CallbackTarget when Wwise reports that the event has finished.
 */
using UnityEngine;
using AK.Wwise;
using UnityEngine.Events;

public class WwiseSFX_WithCallback : WwiseSFX
{
    [SerializeField]
    private AK.Wwise.Event wwiseEventWithCallback;
    [Space]
    public UnityEvent CallbackTarget;

    public void PlayEventWithCallback()
    {
        if (wwiseEventWithCallback.IsValid())
        {
            wwiseEventWithCallback.Post(gameObject, ((uint)AkCallbackType.AK_EndOfEvent),new AkCallbackManager.EventCallback(CallbackFunc));
        }
    }

    private void CallbackFunc(System.Object _cookie, AkCallbackType _type, System.Object _info)
    {
        CallbackTarget.Invoke();
    }
}
