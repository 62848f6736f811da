using UnityEngine;

/// <summary>
/// A short white flash on the monster's sprite when it starts casting an action.
/// </summary>
public class ActionStartEffect : MonoBehaviour
{
    public float Duration = 0.3f;

    private float timer;
    private bool playing;

    public void StartAction()
    {
        timer = 0f;
        playing = true;
        Utils.SetOverlayColor(gameObject, Color.white);
    }

    private void Update()
    {
        if (!playing)
        {
            return;
        }

        timer += Time.deltaTime;
        float alpha = 1f - Mathf.Clamp01(timer / Duration);
        Utils.SetOverlayColor(gameObject, new Color(1f, 1f, 1f, alpha));
        if (alpha <= 0f)
        {
            playing = false;
        }
    }
}
