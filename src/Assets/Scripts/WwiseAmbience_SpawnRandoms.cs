/*
 * Posts a Wwise event on this object at random intervals between minTimeInSeconds and
 * maxTimeInSeconds, beginning after one random wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AK.Wwise;
using UnityEngine.UIElements;

public class WwiseAmbience_SpawnRandoms : MonoBehaviour
{

    [SerializeField] private bool onStart = true;

    [Header("Event to spawn")]
    [SerializeField] private AK.Wwise.Event wwiseEvent;

    public AK.Wwise.Event WwiseEvent { get { return wwiseEvent; } }

    public float minTimeInSeconds = 1.0f;
    public float maxTimeInSeconds = 2.0f;
    public bool repeat = true;


    void Start()
    {
        if (maxTimeInSeconds < minTimeInSeconds)
        {
            // A reversed range is repaired, so min 3 and max 2 become 3 to 3.1.
            maxTimeInSeconds = minTimeInSeconds + 0.1f;
        }

        if (onStart)
        {
            StartCoroutine(StartPostingWwiseEvent());
        }
    }

    private IEnumerator StartPostingWwiseEvent()
    {
        yield return new WaitForSeconds(Random.Range(minTimeInSeconds, maxTimeInSeconds));
        StartCoroutine(PostEventInRandomIntervals());
    }

    private IEnumerator PostEventInRandomIntervals()
    {
        // repeat is checked only after each wait, so stopping takes effect at the end of the
        // current interval without another post.
        do {
            if (wwiseEvent.IsValid())
            {
                wwiseEvent.Post(this.gameObject);
            }

            yield return new WaitForSeconds(Random.Range(minTimeInSeconds, maxTimeInSeconds));
        }
        while (repeat);
        
    }

    public void StopRepeating(bool stop)
    {
        // Passing false does nothing, so repeating can only be turned off here.
        if (stop)
        {
            repeat = !stop;
        }
    }
}
