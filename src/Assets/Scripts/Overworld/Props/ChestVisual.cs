/*
 * Drives a chest's appearance and disappearance. PlayUnlockChestAnimation starts the appearance
 * light coroutines, plays the unlock clip and a spawn sound, then schedules the looping clip.
 * PlayDissolveAnimation swaps in a dissolve sprite, stops the sprite animator and ramps the
 * material's _DissolvedAmount while the dissolve lights play. Each light entry runs in its own
 * coroutine, so lights with different delays overlap freely. When the dissolve ends, the parent
 * object is deactivated rather than this one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ChestVisual : MonoBehaviour
{
    [Header("References - Self")]
    public SpriteAnim Animator;
    public SpriteRenderer SpriteRenderer;

    [Header("References - Assets")]
    public AnimationClip UnlockChestAnimation;
    public AnimationClip LoopAnimation;
    public Sprite DissolveSprite;

    [Header("Settings")]
    public List<LightAnimationData> AppearanceLightAnimations;
    public List<LightAnimationData> DissolveLightAnimations;
    public float DissolveDuration;
    public AnimationCurve DissolveCurve;

    /// <summary>
    /// One timed light effect: after Delay seconds, Intensity and Color are sampled over normalized
    /// time 0 to 1 across Duration.
    /// </summary>
    [System.Serializable]
    public class LightAnimationData
    {
        public Light2D Light;
        public AnimationCurve Intensity;
        public Gradient Color;
        public float Delay;
        public float Duration;
        public bool DeactivateAfterAnimation;
    }

    public void PlayUnlockChestAnimation()
    {
        // Light animations
        foreach (var anim in AppearanceLightAnimations)
        {
            StartCoroutine(HandleLightAnimation(anim));

        }

        // Open chest animation
        Animator.Play(UnlockChestAnimation, 1f);
        AkSoundEngine.PostEvent("Play_sfx_env_int_reward_spawn", this.gameObject);

        // Wait until animation finishes playing to play loop animation
        float animationTime = Animator.GetCurrentAnimation().length;
        // Schedules the loop clip after the reported length of the current animation, so it takes
        // over once the unlock clip has had time to finish.
        Timer.StartTimer(this.gameObject, animationTime, PlayLoopAnimation);
    }

    IEnumerator HandleLightAnimation(LightAnimationData animData)
    {
        if (animData.Delay > 0f)
        {
            yield return new WaitForSeconds(animData.Delay);
        }

        // Handle light animation
        float timer = 0f;
        animData.Light.enabled = true;

        // With a Duration of zero or less the loop is skipped and only the final values below are
        // applied.
        while (timer < animData.Duration)
        {
            float percent = timer / animData.Duration;
            animData.Light.color = animData.Color.Evaluate(percent);
            animData.Light.intensity = animData.Intensity.Evaluate(percent);

            timer += Time.deltaTime;
            yield return null;
        }

        // Last frame
        animData.Light.color = animData.Color.Evaluate(1);
        animData.Light.intensity = animData.Intensity.Evaluate(1);
        // The light stays on unless DeactivateAfterAnimation is set; either way it ends on the
        // curve and gradient values at 1.
        animData.Light.enabled = !animData.DeactivateAfterAnimation;

        // Light order
        animData.Light.lightOrder = LightingUtility.GetLightOrder(animData.Light, GameController.Instance.ExplorationLighting.SunIntensity);
    }

    public void PlayLoopAnimation()
    {
        Animator.Play(LoopAnimation, 1f);
    }

    public void PlayDissolveAnimation()
    {
        // Resets the dissolve amount to 0 before the sprite swap, so a material left dissolved by
        // an earlier run starts fully visible.
        SpriteRenderer.material.SetFloat("_DissolvedAmount", 0f);
        SpriteRenderer.sprite = DissolveSprite;
        Animator.Stop();

        // Dissolve visuals
        StartCoroutine(DissolveVisuals());

        AkSoundEngine.PostEvent("Play_sfx_env_int_reward_despawn", this.gameObject);
    }

    IEnumerator DissolveVisuals()
    {
        // Light animations
        foreach (var anim in DissolveLightAnimations)
        {
            StartCoroutine(HandleLightAnimation(anim));

        }

        // Animation
        float timer = 0f;
        float value = 0f;
        // timer advances after the yield, so the first frame samples the curve at 0 and the value
        // at exactly 1 is never applied before the parent is hidden; with DissolveDuration 1 at 60
        // fps about 60 samples run from 0 to just under 1.
        while (timer < DissolveDuration)
        {
            value = DissolveCurve.Evaluate(timer / DissolveDuration);
            SpriteRenderer.material.SetFloat("_DissolvedAmount", value);
            yield return null;
            timer += Time.deltaTime;
        }

        // Deactivates the parent object, hiding the whole chest prop including this visual.
        transform.parent.gameObject.SetActive(false);
    }
}
