/*
 * Plays death effects for a monster through one scene-wide instance, with a short path for summons
 * and enemies and a fuller one for the player. Each effect runs as its own coroutine started in
 * the same call, and delays line them up: particles at once, more particles and a shader dissolve
 * after a wait, and for the player an overlay flash, lighting change, camera zoom and slow motion.
 * ClearEffects puts the overlay, lighting and camera back at once.
 */
using System.Collections;
using UnityEngine;

public class DeathAnimator : MonoBehaviour
{
    public static DeathAnimator Instance
    {
        get;
        private set;
    }

    public Gradient lightingGradient;
    public AnimationCurve lightingIntensity;
    [Header("Lighting")]
    public float lightingAnimationTime = 2.5f;

    public float overlayTime = 0.1333f;
    [Space, Header("Zoom")]
    public float zoomInTime = 0.2f;
    public float zoomOutTime = 0.5f;
    public float zoomScale = 0.93f;
    public float playerDeathSlowedDownTime = 0.75f;
    [Space, Header("Color Flash")]
    public Gradient overlayGradient;
    [Space, Header("Slow Motion")]
    public AnimationCurve playerDeathTimeScale;
    [Space, Header("Particles")]
    public ParticleSystem[] commonDeathParticlesPreDissolve;
    public ParticleSystem[] playerDeathParticlesPreDissolve;
    public ParticleSystem[] commonDeathParticlesWithDissolve;
    public ParticleSystem[] playerDeathParticlesWithDissolve;
    public float summonWaitTime = 0.125f;
    public float enemyWaitTime = 0.375f;
    public float playerWaitTime = 1.5f;
    [Space, Header("Dissolve")]
    public Material deathMaterial;
    public float summonDissolveTime = 0.375f;
    public float dissolveTime = 0.75f;
    [Space, Header("Sound Effects")]
    public AudioClip playerDeathSound;
    public AudioClip dissolveSound;
    public float volume = 1f;
    public float pitch = 1f;

    /// <summary>
    /// Keeps the first instance and destroys the GameObject of any later one, so Instance points to
    /// a single object.
    /// </summary>
    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Returns the wait plus the dissolve time for enemies and for the player: 0.375 + 0.75 = 1.125
    /// and 1.5 + 0.75 = 2.25 with the defaults.
    /// </summary>
    public float GetDeathAnimationDuration(bool isEnemy)
    {
        if (isEnemy)
        {
            return dissolveTime + enemyWaitTime;
        }
        else
        {
            return dissolveTime + playerWaitTime;
        }
    }

    /// <summary>
    /// Summons and enemies differ only in timing. Pre-dissolve particles start at once, and the
    /// dissolve particles and the dissolve itself start after the wait.
    /// </summary>
    public void PlayDeathAnimation(MonsterAnimator target, bool isEnemy, bool isSummon)
    {
        if (isSummon)
        {
            StartCoroutine(PlayParticleSystems(target, commonDeathParticlesPreDissolve, 0f, isEnemy));
            StartCoroutine(PlayParticleSystems(target, commonDeathParticlesWithDissolve, summonWaitTime, isEnemy));
            StartCoroutine(DissolveMonster(target, summonDissolveTime, summonWaitTime));
            return;
        }
        if (isEnemy)
        {
            StartCoroutine(PlayParticleSystems(target, commonDeathParticlesPreDissolve, 0f, isEnemy));
            StartCoroutine(PlayParticleSystems(target, commonDeathParticlesWithDissolve, enemyWaitTime, isEnemy));
            StartCoroutine(DissolveMonster(target, dissolveTime, enemyWaitTime));
            return;
        }
        // Start Overlay Flash
        ColorOverlayController.Instance.ShowOverlay(overlayGradient, overlayTime);

        GameController.Instance.CombatLighting.SetLightAnimation(lightingGradient, lightingIntensity, lightingAnimationTime, true);

        // Zoom in and reduce intensity of lighting
        StartCoroutine(HandleZoom(target));

        // Slow Animation
        StartCoroutine(SlowDownAfterOverlay());

        // Play particles directly
        StartCoroutine(PlayParticleSystems(target, commonDeathParticlesPreDissolve, 0f, isEnemy));
        StartCoroutine(PlayParticleSystems(target, playerDeathParticlesPreDissolve, 0f, isEnemy));

        // Particles that are visible for the duration of the dissolve
        StartCoroutine(PlayParticleSystems(target, commonDeathParticlesWithDissolve, playerWaitTime, isEnemy));
        StartCoroutine(PlayParticleSystems(target, playerDeathParticlesWithDissolve, playerWaitTime, isEnemy));

        // Play Dissolve
        StartCoroutine(DissolveMonster(target, dissolveTime, playerWaitTime));
    }
    public void ClearEffects()
    {
        ColorOverlayController.Instance.ClearOverlay();
        GameController.Instance.CombatLighting.ReturnToDefault();
        // A duration of 0 moves the camera back to the origin and resets the zoom instantly.
        CameraController.Instance.MoveToPosition(Vector3.zero, 0f, false, false);
        CameraController.Instance.Zoom(1f, 0f, true);
    }

    /// <summary>
    /// The copies are parented to the target so they follow it. Shapes that emit from a sprite
    /// renderer take the target's renderer and texture. Enemy copies are mirrored by negating the x
    /// scale.
    /// </summary>
    private IEnumerator PlayParticleSystems(MonsterAnimator target, ParticleSystem[] particleSystems, float waitTime, bool isEnemy)
    {
        yield return new WaitForSeconds(waitTime);
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            ParticleSystem instantiatedSystem = Instantiate(particleSystem, target.transform.position, Quaternion.identity, target.transform);
            if (instantiatedSystem.shape.shapeType == ParticleSystemShapeType.SpriteRenderer)
            {
                var shape = instantiatedSystem.shape;
                shape.spriteRenderer = target.Renderer;
                shape.texture = target.Texture;
            }
            if (isEnemy)
            {
                var scale = instantiatedSystem.transform.localScale;
                scale.x *= -1;
                instantiatedSystem.transform.localScale = scale;
            }
            instantiatedSystem.Play();
        }
    }

    /// <summary>
    /// Setting the material first shows the monster undissolved during the wait. Unity's
    /// Renderer.material gives this renderer its own material copy, so the dissolve amount does not
    /// affect other monsters.
    /// </summary>
    private IEnumerator DissolveMonster(MonsterAnimator target, float time, float waitTime)
    {
        target.Renderer.material = deathMaterial;
        target.Renderer.material.SetFloat("_DissolvedAmount", 0);
        yield return new WaitForSeconds(waitTime);
        for (float passedTime = 0.0f; passedTime < time; passedTime += Time.deltaTime)
        {
            // Unity's null check is true once the target is destroyed, which ends the dissolve
            // early.
            if (target == null)
            {
                yield break;
            }
            // This goes from 0 toward 1 over the dissolve time, for example 0.375 / 0.75 = 0.5
            // halfway through.
            float dissolveAmount = passedTime / time;
            target.Renderer.material.SetFloat("_DissolvedAmount", dissolveAmount);
            yield return null;
        }
        if (target == null)
        {
            yield break;
        }
        // The loop stops before reaching exactly 1, so the last value is set here.
        target.Renderer.material.SetFloat("_DissolvedAmount", 1);
        if (target.Monster.ChampionVFX != null)
        {
            Destroy(target.Monster.ChampionVFX.gameObject);
        }
    }

    private IEnumerator SlowDownAfterOverlay()
    {
        // Slow motion starts only after the overlay flash has finished.
        yield return new WaitForSeconds(overlayTime);

        TimeScaleManager.Instance.AddTimeModifier(playerDeathTimeScale, playerDeathSlowedDownTime);
    }

    /// <summary>
    /// Moves the camera to the target position scaled by (1 - zoomScale), for example (5, 2)
    /// becomes (0.35, 0.14). With the defaults it waits 1.5 + 0.75 - 0.5 = 1.75 seconds, so the
    /// zoom out ends as the dissolve does. WaitForSeconds uses scaled time, so slow motion
    /// stretches these delays.
    /// </summary>
    private IEnumerator HandleZoom(MonsterAnimator target)
    {
        CameraController.Instance.MoveToPosition(target.transform.position * (1 - zoomScale), zoomInTime, false);
        CameraController.Instance.Zoom(zoomScale, zoomInTime, true);
        yield return new WaitForSeconds(playerWaitTime + dissolveTime - zoomOutTime);
        // If combat has already ended, the zoom out is skipped and the camera is left as it is.
        if (GameStateManager.Instance.BaseState != GameStateManager.EGameState.InCombat)
        {
            yield break;
        }
        CameraController.Instance.MoveToPosition(Vector3.zero, zoomOutTime, false);
        CameraController.Instance.Zoom(1f, zoomOutTime, true);
    }

}
