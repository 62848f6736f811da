/*
 * Tints one sprite over time by sampling a gradient each frame, through a single shared instance.
 * ShowOverlay cancels any running fade before starting a new one, and the sprite is hidden when
 * the fade ends or when ClearOverlay is called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class ColorOverlayController : MonoBehaviour
{
    public static ColorOverlayController Instance { get; private set; }

    public SpriteRenderer sprite;

    private Coroutine overlayRoutine;

    void Awake()
    {
        // A later copy destroys its own GameObject, so Instance keeps the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void ShowOverlay(Gradient gradient, float time)
    {
        if (overlayRoutine != null)
        {
            StopCoroutine(overlayRoutine);
        }
        overlayRoutine = StartCoroutine(UpdateOverlay(gradient, time));
    }

    public void ClearOverlay()
    {
        if (overlayRoutine != null)
        {
            StopCoroutine(overlayRoutine);
            overlayRoutine = null;
        }
        sprite.gameObject.SetActive(false);
    }

    IEnumerator UpdateOverlay(Gradient gradient, float duration)
    {
        float timer = 0;
        sprite.gameObject.SetActive(true);
        // Progress is timer divided by duration: with duration 2 and timer 0.5, the gradient is
        // sampled at 0.25. A duration of zero or less skips the loop, so the sprite is shown and
        // hidden again in the same frame.
        while (timer < duration)
        {
            sprite.color = gradient.Evaluate(timer / duration);
            yield return null;
            timer += Time.deltaTime;
        }
        sprite.gameObject.SetActive(false);
        // Reset so that a later ShowOverlay or ClearOverlay does not try to stop a coroutine that
        // has already finished.
        overlayRoutine = null;
    }
}
