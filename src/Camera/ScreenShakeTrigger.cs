/*
 * Requests camera shakes from CameraController at this object's position, using either a
 * ShakeEventData asset or inline values. Start fires an undelayed PlayOnce shake immediately.
 * Otherwise Update fires shakes on the schedule chosen by Type, with timing measured from when the
 * component began updating. playCounter counts the shakes that were sent and sets when the next
 * one is due. It advances only inside ApplyShake, and only for the Asset or Custom source.
 */
using UnityEngine;

public class ScreenShakeTrigger : MonoBehaviour
{
    [Header("Shake Data")]
    public EVFXScreenShakeSource Source;
    [DrawIf("Source", EVFXScreenShakeSource.Asset,
            DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public ShakeEventData ShakeData;
    [DrawIf("Source", EVFXScreenShakeSource.Custom,
            DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float Amplitude;
    [DrawIf("Source", EVFXScreenShakeSource.Custom,
            DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float Frequency;
    [DrawIf("Source", EVFXScreenShakeSource.Custom,
            DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float Duration;
    [DrawIf("Source", EVFXScreenShakeSource.Custom,
            DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public AnimationCurve BlendOverLifetime;

    [Header("VFX Settings")]
    public float Delay;
    public EVFXScreenShakeType Type;
    [DrawIf("Type", EVFXScreenShakeType.Repeat,
            DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float RepeatInterval;
    [DrawIf("Type", EVFXScreenShakeType.TimingList,
            DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public PlaySFX.TimingsList Timings;

    /// <summary>
    /// Seconds accumulated over Updates; Delay and every schedule time are compared against it.
    /// </summary>
    private float timer = 0.0f;
    private int playCounter = 0;

    protected virtual void Start()
    {
        // An undelayed one-shot fires here. Update's PlayOnce branch skips Delay 0, so the shake
        // does not fire twice.
        if (Delay == 0.0f && Type == EVFXScreenShakeType.PlayOnce)
        {
            ApplyShake();
        }
    }

    protected virtual void Update()
    {
        timer += Time.deltaTime;

        switch (Type)
        {
            case EVFXScreenShakeType.PlayOnce:
                // The playCounter check limits this to a single shake after a nonzero Delay.
                if (Delay != 0.0f && playCounter == 0 && timer >= Delay)
                {
                    ApplyShake();
                }
                break;

            case EVFXScreenShakeType.Repeat:
                // Due times are Delay, Delay + RepeatInterval, Delay + 2 * RepeatInterval and so
                // on. For example, Delay 1 and interval 0.5 shake at 1, 1.5 and 2. At most one
                // shake fires per frame, so a long frame is caught up over the frames that follow.
                // An interval of 0 shakes every frame.
                if (timer >= Delay + (playCounter * RepeatInterval))
                {
                    ApplyShake();
                }
                break;

            case EVFXScreenShakeType.TimingList:
                // Entries are offsets added to Delay and are used in list order. An entry smaller
                // than the one before it fires on the next frame, and nothing fires after the last
                // entry.
                if (Timings != null &&
                    playCounter < Timings.Timings.Count &&
                    timer >= Delay + Timings.Timings[playCounter])
                {
                    ApplyShake();
                }
                break;
        }
    }

    private void ApplyShake()
    {
        switch (Source)
        {
            case EVFXScreenShakeSource.Asset:
                CameraController.Instance.AddShakeEvent(ShakeData, transform.position);
                playCounter++;
                break;

            case EVFXScreenShakeSource.Custom:
                CameraController.Instance.AddShakeEvent(Amplitude, Frequency, Duration,
                                                        BlendOverLifetime, transform.position);
                playCounter++;
                break;
        }
    }
}
