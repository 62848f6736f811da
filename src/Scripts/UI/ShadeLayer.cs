using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Darkens everything behind the topmost opened menu. Menus register themselves when they open
/// and unregister when they close; the shade stays while at least one menu uses it.
/// </summary>
public class ShadeLayer : MonoBehaviour
{
    [Header("Settings")]
    public float DefaultFadeDuration = 0.15f;
    public float ShadeAlpha = 0.6f;
    [Tooltip("Distance on the z axis between the shade and the menu it is placed behind")]
    public float DepthOffset = 1f;

    [Header("References - Self")]
    public SpriteRenderer Shade;

    public static ShadeLayer Instance { get; private set; }

    public bool IsOpen => openedBy.Count > 0;

    private readonly List<GameObject> openedBy = new List<GameObject>();
    private Coroutine fadeRoutine;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        SetAlpha(0f);
        Shade?.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the given menu with the shade behind it.
    /// </summary>
    /// <param name="duration">Fade duration, a negative value uses the default duration</param>
    public void Open(GameObject source, float duration = -1f)
    {
        source.SetActive(true);
        openedBy.Remove(source);
        openedBy.Add(source);

        UpdatePosition();
        Fade(ShadeAlpha, duration);
    }

    /// <summary>
    /// Hides the given menu and removes it from the shade. The shade fades out when no menu uses it anymore.
    /// </summary>
    /// <param name="duration">Fade duration, a negative value uses the default duration</param>
    public void Close(GameObject source, float duration = -1f)
    {
        if (!openedBy.Remove(source))
        {
            return;
        }

        source.SetActive(false);

        openedBy.RemoveAll(menu => menu == null);

        if (openedBy.Count > 0)
        {
            UpdatePosition();
            return;
        }

        Fade(0f, duration);
    }

    private void UpdatePosition()
    {
        if (Shade == null || openedBy.Count == 0)
        {
            return;
        }

        GameObject topMenu = openedBy[openedBy.Count - 1];
        Vector3 position = Shade.transform.position;
        position.z = topMenu.transform.position.z + DepthOffset;
        Shade.transform.position = position;
    }

    private void Fade(float targetAlpha, float duration)
    {
        if (Shade == null)
        {
            return;
        }

        if (duration < 0f)
        {
            duration = DefaultFadeDuration;
        }

        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }

        Shade.gameObject.SetActive(true);

        if (duration <= 0f || !gameObject.activeInHierarchy)
        {
            FinishFade(targetAlpha);
            return;
        }

        fadeRoutine = StartCoroutine(FadeRoutine(targetAlpha, duration));
    }

    private IEnumerator FadeRoutine(float targetAlpha, float duration)
    {
        float startAlpha = Shade.color.a;
        float time = 0f;

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(time / duration)));
            yield return null;
        }

        fadeRoutine = null;
        FinishFade(targetAlpha);
    }

    private void FinishFade(float targetAlpha)
    {
        SetAlpha(targetAlpha);
        Shade.gameObject.SetActive(targetAlpha > 0f);
    }

    private void SetAlpha(float alpha)
    {
        if (Shade == null)
        {
            return;
        }

        Color color = Shade.color;
        color.a = alpha;
        Shade.color = color;
    }
}
