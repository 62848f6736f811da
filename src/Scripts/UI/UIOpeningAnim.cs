using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scales UI elements in when opened and out when closed. Animates the added <see cref="Elements"/>,
/// or this object itself if it has none. Closed elements are deactivated at the end of the animation.
/// </summary>
public class UIOpeningAnim : MonoBehaviour
{
    [Header("Settings")]
    public float Duration = 0.1f;
    public Vector3 ClosedScale = new Vector3(0.9f, 0.9f, 1f);

    [Header("References")]
    public List<GameObject> Elements = new List<GameObject>();

    private readonly Dictionary<GameObject, Vector3> originalScales = new Dictionary<GameObject, Vector3>();
    private Vector3 openOffset;
    private Vector3 appliedOffset;
    private Coroutine runningAnimation;
    private bool usesElements;

    public bool IsOpen { get; private set; }

    private void Awake()
    {
        usesElements = Elements.Count > 0;
    }

    private void OnDisable()
    {
        IsOpen = false; // a menu hidden without the animation (SetActive(false)) is closed: its next Open shows it again
    }

    public void Add(GameObject element)
    {
        usesElements = true;

        if (!Elements.Contains(element))
        {
            Elements.Add(element);
        }
    }

    public void Remove(GameObject element)
    {
        Elements.Remove(element);
        originalScales.Remove(element);
    }

    /// <summary>
    /// Activates the elements and scales them in.
    /// </summary>
    /// <param name="restart">Starts the animation from the closed scale even if it is already open</param>
    /// <param name="playSound">Plays the menu opening sound</param>
    /// <param name="offsetX">The elements move in from this far right of their place</param>
    /// <param name="offsetY">The elements move in from this far up of their place</param>
    public void Open(bool restart = false, bool playSound = true, int offsetX = 0, int offsetY = 0)
    {
        if (IsOpen && !restart)
        {
            return;
        }

        IsOpen = true;
        CleanupTweens();
        openOffset = new Vector3(offsetX, offsetY, 0f);

        List<GameObject> targets = GetTargets();
        foreach (GameObject target in targets)
        {
            StoreOriginalScale(target);
            target.SetActive(true);
            target.transform.localScale = Vector3.Scale(originalScales[target], ClosedScale);
        }
        ApplyOffset(targets, openOffset);

        if (playSound)
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
        }

        if (gameObject.activeInHierarchy && Duration > 0f)
        {
            runningAnimation = StartCoroutine(Animate(targets, ClosedScale, Vector3.one, false));
        }
        else
        {
            FinishAnimation(targets, false);
        }
    }

    /// <summary>
    /// Scales the elements out and deactivates them afterwards.
    /// </summary>
    /// <param name="playSound">Plays the menu closing sound</param>
    public void Close(bool playSound = true)
    {
        IsOpen = false;
        CleanupTweens();
        openOffset = Vector3.zero;

        List<GameObject> targets = GetTargets();
        foreach (GameObject target in targets)
        {
            StoreOriginalScale(target);
        }

        if (playSound)
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_close");
        }

        if (gameObject.activeInHierarchy && Duration > 0f)
        {
            runningAnimation = StartCoroutine(Animate(targets, Vector3.one, ClosedScale, true));
        }
        else
        {
            FinishAnimation(targets, true);
        }
    }

    /// <summary>
    /// Stops a running animation and restores the original scale of all elements.
    /// </summary>
    public void CleanupTweens()
    {
        if (runningAnimation != null)
        {
            StopCoroutine(runningAnimation);
            runningAnimation = null;
        }

        foreach (KeyValuePair<GameObject, Vector3> entry in originalScales)
        {
            if (entry.Key != null)
            {
                entry.Key.transform.localScale = entry.Value;
            }
        }
        ApplyOffset(GetTargets(), Vector3.zero);
    }

    /// <summary>
    /// Moves the elements by the offset, less the one they were moved by before.
    /// </summary>
    private void ApplyOffset(List<GameObject> targets, Vector3 offset)
    {
        foreach (GameObject target in targets)
        {
            if (target != null)
            {
                target.transform.localPosition += offset - appliedOffset;
            }
        }
        appliedOffset = offset;
    }

    private List<GameObject> GetTargets()
    {
        List<GameObject> targets = new List<GameObject>();

        if (!usesElements)
        {
            targets.Add(gameObject);
            return targets;
        }

        foreach (GameObject element in Elements)
        {
            if (element != null)
            {
                targets.Add(element);
            }
        }

        return targets;
    }

    private void StoreOriginalScale(GameObject target)
    {
        if (!originalScales.ContainsKey(target))
        {
            originalScales.Add(target, target.transform.localScale);
        }
    }

    private IEnumerator Animate(List<GameObject> targets, Vector3 fromFactor, Vector3 toFactor, bool deactivate)
    {
        float time = 0f;

        while (time < Duration)
        {
            time += Time.unscaledDeltaTime;
            Vector3 factor = Vector3.Lerp(fromFactor, toFactor, Mathf.Clamp01(time / Duration));

            foreach (GameObject target in targets)
            {
                if (target != null)
                {
                    target.transform.localScale = Vector3.Scale(originalScales[target], factor);
                }
            }
            ApplyOffset(targets, openOffset * (1f - Mathf.Clamp01(time / Duration)));

            yield return null;
        }

        runningAnimation = null;
        FinishAnimation(targets, deactivate);
    }

    private void FinishAnimation(List<GameObject> targets, bool deactivate)
    {
        ApplyOffset(targets, Vector3.zero);
        foreach (GameObject target in targets)
        {
            if (target == null)
            {
                continue;
            }

            target.transform.localScale = originalScales[target];

            if (deactivate)
            {
                target.SetActive(false);
            }
        }
    }
}
