/*
 * Plays the main menu intro as one coroutine: an optional boot animation, the start of the menu
 * music, the logo fade-in, the logo move together with the background fade-in, and finally the
 * opening of the menu. Each step waits for one of the delay settings before the next begins.
 */
using System.Collections;
using UnityEngine;

public class MainMenuAnimator : MonoBehaviour
{
    [Header("References - Scene")]
    public MainMenuManager MainMenu;
    public Animator BootSequenceAnimator;
    public Animator MenuBackgroundAnimator;
    public ParticleSystem[] BackgroundIdleParticles;
    public Animator LogoAnimator;
    public ParticleSystem[] LogoFadeInParticles;
    public ParticleSystem[] LogoIdleParticles;
    public UIOpeningAnim MenuOpeningAnimator;

    [Header("Settings")]
    public float logoAnimationDelay;
    public float musicDelay;
    public float backgroundAnimationDelay;
    public float openMenuDelay;

    public void PlayOpeningAnimation(bool playBootSequence)
    {
        StartCoroutine(HandleOpeningAnimation(playBootSequence));
    }

    /// <summary>
    /// With the boot sequence, the music starts at musicDelay and the logo at logoAnimationDelay,
    /// both counted from the start; with values of 2 and 5, that is 2 and 5 seconds. Without the
    /// boot sequence, the music and logo start at once.
    /// </summary>
    private IEnumerator HandleOpeningAnimation(bool playBootSequence)
    {
        if (playBootSequence)
        {
            BootSequenceAnimator.Play("Anim_Bootsequence");
            yield return new WaitForSeconds(musicDelay);
            WwiseAudioController.Instance.StartMainMenu();
            yield return new WaitForSeconds(logoAnimationDelay - musicDelay);
        }
        else
            WwiseAudioController.Instance.StartMainMenu();

        // The boot animator is turned off on both paths before the logo plays.
        BootSequenceAnimator.gameObject.SetActive(false);
        LogoAnimator.Play("Anim_LogoFadeIn");
        foreach (var logoFadeInParticle in LogoFadeInParticles)
            logoFadeInParticle.Play();
        yield return new WaitForSeconds(backgroundAnimationDelay);
        LogoAnimator.Play("Anim_LogoMoveToPosition");
        foreach (var logoParticle in LogoIdleParticles)
            logoParticle.Play();
        MenuBackgroundAnimator.Play("Anim_BackgroundFadeIn");
        foreach (var backgroundParticle in BackgroundIdleParticles)
            backgroundParticle.Play();
        // The menu opens openMenuDelay after the background starts, and the background starts
        // backgroundAnimationDelay after the logo fade-in began.
        yield return new WaitForSeconds(openMenuDelay);
        MainMenu.OpenMainMenu();
        MenuOpeningAnimator?.Open(false, false, 10, 10);
    }
}
