/*
 * Shows a combat title and can hide it by itself: Show sets a countdown, Update lowers it each
 * frame, and Hide runs when it reaches zero. A negative timer means no countdown.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The banner at the top of the combat screen naming the current action or round.
/// </summary>
public class ActionTitle : MonoBehaviour
{
    public GameObject Content;
    public TextMeshPro Title;
    [Tooltip("Seconds an automatically hidden title (e.g. 'Round 2') stays visible.")]
    public float AutoHideDelay = 1.5f;

    private float hideTimer;

    public bool IsVisible { get; private set; }

    public void Show(string title, bool autoHide = false)
    {
        Title.text = title;
        Content.SetActive(true);
        IsVisible = true;
        // With the default AutoHideDelay of 1.5, the title hides after about 1.5 seconds. An
        // AutoHideDelay of zero or less never hides it, because Update only counts positive
        // timers.
        hideTimer = autoHide ? AutoHideDelay : -1f;
    }

    public void Hide()
    {
        Content.SetActive(false);
        IsVisible = false;
        hideTimer = -1f;
    }

    private void Update()
    {
        if (hideTimer > 0f)
        {
            hideTimer -= Time.deltaTime;
            if (hideTimer <= 0f)
            {
                Hide();
            }
        }
    }
}
