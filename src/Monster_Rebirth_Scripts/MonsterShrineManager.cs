/*
 * Runs a monster rebirth at the shrine as a chain of coroutines, each waiting out a configured
 * time and then starting the next. The stages are spin-up, pillars detaching and the centre
 * rising, the centre exploding, beam and wind starting, the rebirth VFX spawning, beam time, and
 * finally pillars reattaching, lights fading and the centre piece hiding. Along the way it
 * animates the centre point light with gradient and curve pairs and drives the scene light through
 * ExplorationLighting. It keeps one post-processing tween whose id is reused by the later stages.
 * IsIdle goes false in StartSpinning and true again in StopSpinning or at the very end of
 * ReturnToIdle; the trigger will not allow use while it is false. SetInactive gives a used shrine
 * its end look without running the sequence.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The idle state is mislabelled as the animation for it is used for the Beam ball animation too.
/// </summary>
public class MonsterShrineManager : MonoBehaviour
{
    public bool IsIdle { get; private set; }

    /// <summary>
    /// Sum of the stage times: with the defaults, 1.5 + 0.5 + 0.5 + 1 + 0.5 = 4 seconds.
    /// </summary>
    public float TimeUntilPopup { get { return CenterSpinUpTime + CenterRiseUpTime + StartBeamDelay + BeamStartUpTime + BeamTime; } }
    /// <summary>
    /// With the defaults, 0.5 + 3.5 = 4 seconds.
    /// </summary>
    public float TimeFromRebirthToIdle { get { return BeamTime + CenterFallDownTime; } }


    [Header("Idle")]
    public ParticleSystem[] ParticleSystemsIdle;

    [Header("Center Piece Spin Up")]
    public float CenterSpinUpTime = 1.5f;
    public Gradient SpinUpLightColor;
    public AnimationCurve SpinUpLightIntensity;
    public AnimationCurve SpinUpLightRadius;

    [Space]
    [Header("Active and transition to Active")]
    public float CenterRiseUpTime = 0.5f;
    public ParticleSystem[] ParticleSystemsActive;
    public Gradient ActiveLightColor;
    public AnimationCurve ActiveLightIntensity;
    public AnimationCurve ActiveLightRadius;
    public Gradient ActiveMainLightColor;
    public AnimationCurve ActiveMainLightIntensity;
    public PostProcessingTweenData PostProcessingTween;
    public float StartBeamDelay = 0.5f;
    public float BeamStartUpTime = 1f;

    [Space]
    [Header("Center Piece Explosion")]
    public float CenterExplosionDelay = 0.25f;
    public float CenterExplosionLightTime = 0.3f;
    public Gradient ExplosionLightColor;
    public AnimationCurve ExplosionLightIntensity;
    public AnimationCurve ExplosionLightRadius;

    [Space]
    [Header("Beam Time")]
    public float BeamTime = 0.5f;
    public Gradient BeamTimeMainLightColor;
    public AnimationCurve BeamTimeMainLightIntensity;
    public AnimationCurve PostProcessingBeamTime;

    [Space]
    [Header("Transition to Idle")]
    public float CenterFallDownTime = 3.5f;

    public Gradient IdleTransitionLightColor;
    public AnimationCurve IdleTransitionLightIntensity;
    public AnimationCurve IdleTransitionLightRadius;

    public Gradient IdleTransitionMainLightColor;
    public AnimationCurve IdleTransitionMainLightIntensity;

    public Gradient IdleTransitionVignetteColor;
    public ColorTweenData PillarColorTween;
    public AnimationCurve PostProcessingFadeOut; 



    [Space]
    [Header("References - Self")]
    public List<MonsterShrineAnimator> AltarPieces;
    public MonsterShrineCenterPieceManager CenterPiece;
    public MonsterShrineAnimator Beam;
    public MonsterShrineAnimator Wind;
    public Light2D CenterPieceLight;
    public Wwise_MonsterShrineSFX_Player WwiseSFXPlayer;

    public Transform MonsterSpawnPoint;

    [Space]
    [Header("References - Assets")]
    public ExplorationRebirthVFX RebirthVfxPrefab;


    private Monster rebirthedMonster = null;
    private ExplorationRebirthVFX rebirthedVFX = null;

    /// <summary>
    /// Stays -1 until TransitionToActive registers the tween. StartBeam and ReturnToIdle pass this
    /// id back to reshape that same tween.
    /// </summary>
    private int postProcessingId = -1;

    private void Start()
    {
        // Starts in the idle look regardless of how the particle systems are set up in the scene.
        foreach(var particle in ParticleSystemsIdle)
        {
            particle.Play();
        }

        foreach (var particle in ParticleSystemsActive)
        {
            particle.Stop();
        }

        IsIdle = true;
    }

    public void StartSpinning()
    {
        IsIdle = false;
        CenterPiece.SpinUp(CenterSpinUpTime);
        WwiseSFXPlayer.PlayAccessSFX();
    }

    public void StopSpinning()
    {
        IsIdle = true;
        // The spin-down reuses CenterSpinUpTime as its duration; there is no separate spin-down
        // setting.
        CenterPiece.StopSpinning(CenterSpinUpTime);
        WwiseSFXPlayer.PlayCancelSFX();
    }

    /// <summary>
    /// Does not change IsIdle itself. It stores the monster for SpawnRebirthedMonster, which runs
    /// later in the chain, and records the revive statistic.
    /// </summary>
    public void Activate(Monster monster)
    {
        rebirthedMonster = monster;

        //Track monster revive statistic
        StatisticsManager.Instance.IncreaseStatistic(EStatistic.MonstersRevived, monster.ID);

        StartCoroutine(AnimateCenterPieceLight(SpinUpLightColor, SpinUpLightIntensity, SpinUpLightRadius, CenterSpinUpTime));
        // The light animation and this first wait both last CenterSpinUpTime, so the spin-up light
        // ends just as the pillars start to detach.
        StartCoroutine(TransitionToActive(CenterSpinUpTime));
    }

    private IEnumerator TransitionToActive(float delay)
    {
        yield return new WaitForSeconds(delay);

        foreach (var pillarAnimator in AltarPieces)
        {
            pillarAnimator.Play( MonsterShrineAnimator.EAnim.TransitionToActive);
        }

        foreach (var particle in ParticleSystemsIdle)
        {
            particle.Stop();
        }

        foreach (var particle in ParticleSystemsActive)
        {
            particle.Play();
        }

        WwiseSFXPlayer.PlayPillarsDetachSFX();
        WwiseSFXPlayer.PlaySelectedSFX();
        CenterPiece.Rise(CenterRiseUpTime);
        // Lasts for the rise plus the explosion delay, 0.5 + 0.25 = 0.75 s by default, which is
        // when HandleCenterPieceExplosion starts the explosion light.
        StartCoroutine(AnimateCenterPieceLight(ActiveLightColor, ActiveLightIntensity, ActiveLightRadius, CenterRiseUpTime + CenterExplosionDelay));
        // Covers rise, explosion delay, beam delay and beam start-up: 0.5 + 0.25 + 0.5 + 1 = 2.25
        // s by default. That is the moment StartBeam switches the scene light to its beam-time
        // animation.
        GameController.Instance.ExplorationLighting.SetLightAnimation(ActiveMainLightColor, ActiveMainLightIntensity, CenterRiseUpTime + CenterExplosionDelay + StartBeamDelay + BeamStartUpTime);

        postProcessingId = PostProcessingController.Instance.AddPostProcessingTween(PostProcessingTween);

        yield return new WaitForSeconds(CenterRiseUpTime);
        // Each stage starts the next as its own coroutine instead of yielding on it, so this
        // coroutine ends here.
        StartCoroutine(HandleCenterPieceExplosion());
    }

    private IEnumerator HandleCenterPieceExplosion()
    {
        yield return new WaitForSeconds(CenterExplosionDelay);

        // Reuses the rise-plus-delay duration, 0.75 s by default, so the explosion light is still
        // running when the beam appears 0.5 s later.
        StartCoroutine(AnimateCenterPieceLight(ExplosionLightColor, ExplosionLightIntensity, ExplosionLightRadius, CenterRiseUpTime + CenterExplosionDelay));
        CenterPiece.StartExplosion();

        StartCoroutine(StartBeam());
    }

    private IEnumerator StartBeam()
    {
        yield return new WaitForSeconds(StartBeamDelay);

        // Beam and Wind are enabled here and disabled again by one-shot OnAnimationFinished
        // listeners in ReturnToIdle once their Disperse clip ends.
        Beam.gameObject.SetActive(true);
        Beam.Play(MonsterShrineAnimator.EAnim.TransitionToActive);
        WwiseSFXPlayer.PlayBeamSFX();

        Wind.gameObject.SetActive(true);
        // The wind's animator follows TransitionToIdle with Idle once the clip ends, and it stays
        // there until ReturnToIdle plays Disperse.
        Wind.Play(MonsterShrineAnimator.EAnim.TransitionToIdle);

        yield return new WaitForSeconds(BeamStartUpTime);

        // Does nothing when Activate stored no monster.
        SpawnRebirthedMonster();

        GameController.Instance.ExplorationLighting.SetLightAnimation(BeamTimeMainLightColor, BeamTimeMainLightIntensity, BeamTime);

        // Retimes the same post-processing tween to BeamTime using the beam-time curve.
        PostProcessingController.Instance.AdjustPostProcessingTween(postProcessingId, BeamTime, PostProcessingBeamTime, false);

        StartCoroutine(ReturnToIdle(BeamTime));
    }

    private IEnumerator ReturnToIdle(float delay)
    {
        yield return new WaitForSeconds(delay);

        foreach (var pillarAnimator in AltarPieces)
        {
            pillarAnimator.Play(MonsterShrineAnimator.EAnim.TransitionToIdle);
            // Stop sets CurrentAnimation to Idle inside the invoke. The animator's follow-up check
            // then no longer sees TransitionToIdle and does not chain into Idle, so the pillar
            // stays on StoppedSprite.
            pillarAnimator.OnAnimationFinished.AddListener((anim) =>
            {
                pillarAnimator.Stop();
            });

            ColorTween.StartTween(pillarAnimator.gameObject, PillarColorTween);
        }

        foreach (var particle in ParticleSystemsActive)
        {
            particle.Stop();
        }

        WwiseSFXPlayer.PlayPillarsAttachSFX();

        Beam.Play(MonsterShrineAnimator.EAnim.Disperse);
        Beam.OnAnimationFinished.AddListener((anim) =>
        {
            Beam.gameObject.SetActive(false);
        });

        Wind.Play(MonsterShrineAnimator.EAnim.Disperse);
        Wind.OnAnimationFinished.AddListener((anim) =>
        {
            Wind.gameObject.SetActive(false);
        });

        // The fade to idle lasts CenterSpinUpTime, the same wait as before the centre piece is
        // hidden below.
        StartCoroutine(AnimateCenterPieceLight(IdleTransitionLightColor, IdleTransitionLightIntensity, IdleTransitionLightRadius, CenterSpinUpTime));
        GameController.Instance.ExplorationLighting.SetLightAnimation(IdleTransitionMainLightColor, IdleTransitionMainLightIntensity, CenterSpinUpTime, true);

        PostProcessingController.Instance.AdjustPostProcessingTween(postProcessingId, CenterSpinUpTime, PostProcessingFadeOut, true);

        yield return new WaitForSeconds(CenterSpinUpTime);

        // The centre piece is hidden after CenterSpinUpTime. IsIdle turns true only after a
        // further CenterFallDownTime, so by default 1.5 + 3.5 = 5 s after this coroutine's first
        // wait.
        CenterPiece.gameObject.SetActive(false);

        yield return new WaitForSeconds(CenterFallDownTime);

        IsIdle = true;
    }

    private IEnumerator AnimateCenterPieceLight(Gradient gradient, AnimationCurve intensity, AnimationCurve radius, float duration)
    {
        // Samples at timer/duration, which stays in [0,1) during the loop. The values at 1 are
        // then set after the loop, so the end state is reached even when frame steps overshoot.
        // With a duration of 0 the loop is skipped, no division happens, and the end values apply
        // at once.
        for (float timer = 0; timer < duration; timer += Time.deltaTime)
        {
            CenterPieceLight.color = gradient.Evaluate(timer / duration);
            CenterPieceLight.intensity = intensity.Evaluate(timer / duration);
            CenterPieceLight.pointLightOuterRadius = radius.Evaluate(timer / duration);

            yield return null;
        }

        CenterPieceLight.color = gradient.Evaluate(1);
        CenterPieceLight.intensity = intensity.Evaluate(1);
        CenterPieceLight.pointLightOuterRadius = radius.Evaluate(1);
    }

    private void SpawnRebirthedMonster()
    {
        // Without a stored monster no VFX is created, and DissolveRebirthedMonster then has
        // nothing to dissolve.
        if (rebirthedMonster == null) return;

        rebirthedVFX = Instantiate(RebirthVfxPrefab, MonsterSpawnPoint.position, Quaternion.identity);

        rebirthedVFX.SetMonster(rebirthedMonster);
        rebirthedVFX.SetPlayer(PlayerMovementController.Instance.transform); //Special switch for the shrine, as it is pseudo modular
    }

    public void DissolveRebirthedMonster()
    {
        if (rebirthedVFX == null) return;

        rebirthedVFX.StartDissolve();
        // Cleared so that a second call returns early.
        rebirthedVFX = null;
    }

    public void SetInactive()
    {
        CenterPiece.gameObject.SetActive(false);
        // Differs from PillarColorTween only in having zero duration and zero delay.
        ColorTweenData inactiveColor = new ColorTweenData()
        {
            startColor = PillarColorTween.startColor,
            endColor = PillarColorTween.endColor,
            gradient = PillarColorTween.gradient,
            duration = 0,
            type = PillarColorTween.type,
            customTween = PillarColorTween.customTween,
            delay = 0,
        };
        foreach ( var pillar in AltarPieces )
        {
            // Stop puts StoppedSprite on each pillar, the same end look that ReturnToIdle reaches
            // through its finish listeners.
            pillar.Stop();
            ColorTween.StartTween(pillar.gameObject, inactiveColor);
        }
        foreach ( var particle in ParticleSystemsActive )
        {
            particle.Stop( );
        }
    }

}
