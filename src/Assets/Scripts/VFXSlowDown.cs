/*
 * Waits Delay seconds of scaled time, then asks TimeScaleManager once for a slowdown at TimeScale
 * lasting Duration, and disables itself so Update stops running.
 */
using UnityEngine;

public class VFXSlowDown : MonoBehaviour
{
    public float Duration = 0.25f;
    public float TimeScale = 0.1f;
    public float Delay;

    protected float scaleBeforeSlowdown;
    protected bool isSlowedDown;
    protected float dTimeAcc;

    void Start()
    {
    }


    void Update()
    {
        dTimeAcc += Time.deltaTime;
        if (!isSlowedDown && dTimeAcc >= Delay)
            SlowDown();
    }

    void SlowDown()
    {
        TimeScaleManager.Instance.AddTimeModifier(TimeScale, Duration);
        isSlowedDown = true;
        enabled = false;
    }
}
