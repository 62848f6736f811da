/*
 * Builds the main menu scene: a MainMenu object holds the MainMenuManager, and child objects hold
 * the opening animator, its three Animators and a title text. The manager and the animator get
 * references to each other here, before Unity calls their Start.
 */
using TMPro;
using UnityEngine;

namespace Host
{
    /// <summary>The main menu scene: the MainMenuManager and its opening animation, with the menu's title text.</summary>
    public static class MainMenuSceneSetup
    {
        public static void Create()
        {
            GameObject menu = new GameObject("MainMenu");
            MainMenuManager manager = GameScenes.Add<MainMenuManager>(menu);

            MainMenuAnimator animator = GameScenes.Add<MainMenuAnimator>(GameScenes.Child(menu, "MenuAnimator"));
            animator.MainMenu = manager;
            animator.BootSequenceAnimator = GameScenes.Add<Animator>(GameScenes.Child(menu, "BootSequence"));
            animator.MenuBackgroundAnimator = GameScenes.Add<Animator>(GameScenes.Child(menu, "Background"));
            animator.LogoAnimator = GameScenes.Add<Animator>(GameScenes.Child(menu, "Logo"));
            // Each particle list is set to an empty array, so the animator is given no particles
            // to play.
            animator.BackgroundIdleParticles = new ParticleSystem[0];
            animator.LogoFadeInParticles = new ParticleSystem[0];
            animator.LogoIdleParticles = new ParticleSystem[0];
            animator.musicDelay = 0.5f;
            animator.logoAnimationDelay = 1f;
            animator.backgroundAnimationDelay = 0.5f;
            animator.openMenuDelay = 0.5f;
            // MainMenuManager.Start plays this animator's opening animation; if this reference
            // were left null, the menu would open at once without any animation.
            manager.MenuAnimator = animator;

            TextMeshPro title = GameScenes.Add<TextMeshPro>(GameScenes.Child(menu, "Title"));
            title.text = "Aethermancer - press Confirm";
        }
    }
}
