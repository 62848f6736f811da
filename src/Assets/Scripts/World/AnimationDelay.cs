/*
 * Pauses this object's SpriteAnim for a random time drawn from the configured range, then resumes
 * it.
 */
using UnityEngine;
using System.Collections; 

public class AnimationDelay : MonoBehaviour
{
    [SerializeField] private FloatRange delayInSeconds;
    public void DelayAnimation()
    {
        StartCoroutine(PauseAnimation(delayInSeconds.Random()));
    }

    IEnumerator PauseAnimation(float duration)
    {
        var animator = GetComponent<SpriteAnim>();
        animator.Pause();
        // WaitForSeconds uses scaled time, so the pause stretches with Time.timeScale.
        yield return new WaitForSeconds(duration);
        animator.Resume();
    }
}
