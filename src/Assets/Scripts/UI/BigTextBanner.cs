using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Big text shown across the screen for a moment (area names, victory and defeat).
/// The callback is called once the banner is gone again.
/// </summary>
public class BigTextBanner : MonoBehaviour
{
    [Header("Settings")]
    public float DisplayDuration = 2f;

    [Header("References - Self")]
    public GameObject BannerRoot;
    public TextMeshPro Text;

    public bool IsOpen { get; private set; }

    private Coroutine bannerRoutine;

    private void Awake()
    {
        BannerRoot.SetActive(false);
    }

    /// <param name="delay">Seconds before the banner appears</param>
    public void Open(string text, UnityAction finishedCallback = null, float delay = 0f)
    {
        Cancel();

        IsOpen = true;
        gameObject.SetActive(true);
        bannerRoutine = StartCoroutine(ShowBanner(text, finishedCallback, delay));
    }

    /// <summary>
    /// Hides the banner right away, without calling its callback.
    /// </summary>
    public void Cancel()
    {
        if (bannerRoutine != null)
        {
            StopCoroutine(bannerRoutine);
            bannerRoutine = null;
        }

        IsOpen = false;
        BannerRoot.SetActive(false);
    }

    private IEnumerator ShowBanner(string text, UnityAction finishedCallback, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        Text.text = text;
        BannerRoot.SetActive(true);
        Utils.TriggerTweens(BannerRoot, ETweenTrigger.OpenMenu);

        yield return new WaitForSeconds(DisplayDuration);

        BannerRoot.SetActive(false);
        IsOpen = false;
        bannerRoutine = null;

        finishedCallback?.Invoke();
    }
}
