/*
 * Writes frames per second into a UI Text each frame, either from the latest frame alone or as the
 * mean over a queue of recent frame rates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    [SerializeField]
    private Text fpsCounter;
    [SerializeField]
    private bool useRollingAverage;
    [SerializeField]
    [DrawIf(nameof(useRollingAverage), true, DrawIfAttribute.DisablingType.DontDraw)]
    private int framesForAverage = 30;

    private Queue<float> pastFps = new Queue<float>();

    private void Update()
    {
        // Unscaled delta time keeps the reading independent of Time.timeScale; a 0.02 s frame
        // gives 50.
        var currFps = 1 / Time.unscaledDeltaTime;

        if (!useRollingAverage)
        {
            fpsCounter.text = ((int)currFps).ToString();
            return;
        }

        pastFps.Enqueue(currFps);

        // Keeps at most framesForAverage samples by dropping the oldest.
        if (pastFps.Count > framesForAverage)
            pastFps.Dequeue();

        float fpsSum = 0;

        foreach (var fps in pastFps)
            fpsSum += fps;

        fpsCounter.text = ((int)(fpsSum / pastFps.Count)).ToString();
    }
}
