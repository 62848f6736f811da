/*
 * Picks and plays the player's sprite clips from an animation kind and a facing direction, and
 * chains one-shot clips into what follows them. Play sets the direction, resolves a clip through
 * GetAnimationClip and restarts the sprite only when the clip changes. Update watches for a
 * non-looping clip to finish and lets UpdateAnimation start the follow-up, for example a run
 * transition into the run loop or Spawn into Idle. Most clips come from CurrentAnimator, which
 * SwitchActiveCharacter swaps between the player and monster sets. Dash clips always come from
 * PlayerAnimationSet. A placeholder copy of the player can be spawned and destroyed next to the
 * player.
 */
using DigitalRuby.Tween;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    /// <summary>
    /// Reads through PlayerMovementController.Instance, so that object must exist before this is
    /// used.
    /// </summary>
    public static PlayerAnimator Instance => PlayerMovementController.Instance.PlayerAnimator;

    public enum EAnim
    {
        Spawn,
        ActivateAltar,
        Idle,
        Run,
        AetherBlitzStart,
        VoidBlitzArrive,
        Fall,
        Dash,
        DashTransition,
        DashEnd,
        StartOfRun
    }

    // Character Anim data
    public SpriteAnim SpriteAnim;
    public PlayerClassAnimator PlayerAnimationSet;
    public GameObject MonsterAnimationSet;
    public OverworldAnimator CurrentAnimator;

    [Space]
    public AnimationCurve SpawnLightIntensity;
    public float SpawnLightAnimationDuration;

    [Space]
    public StartOfRunAnimator StartOfRunAnimator;

    /// <summary>
    /// Set when Play starts a new clip and cleared when a finished one-shot clip is handled, so
    /// each finished clip is chained only once.
    /// </summary>
    private bool isPlayingAnimation;

    [Space]
    [SerializeField]
    private PlayerMovementController playerMovementController;
    public GameObject Shadow;

    // lighting data
    private float playerLightDefaultIntensity;

    public EAnim CurrentAnimation { get; private set; }

    public PlayerMovementController.EDirection CurrentDirection { get; private set; }

    public GameObject PlaceholderInOverworld;
    [SerializeField]
    private GameObject AethermancerPlaceholderProp;


    private void Awake()
    {
        CurrentDirection = PlayerMovementController.EDirection.Down;
    }

    private void Start()
    {
        Play(EAnim.Spawn);
    }

    private void Update()
    {
        // Only non-looping clips that have reached their end are handled; looping clips such as
        // run or idle keep playing until Play is called again.
        if (isPlayingAnimation && SpriteAnim.GetNormalisedTime() >= 1 && !SpriteAnim.GetCurrentAnimation().isLooping)
        {
            UpdateAnimation();
        }
    }

    private void UpdateAnimation()
    {
        isPlayingAnimation = false;

        // Run transitions go on to the run loop with speed 1, which is above the 0.1 threshold in
        // GetAnimationClip, so the loop clip is picked rather than the transition again.
        if (IsTransitionAnimation(SpriteAnim.Clip, EAnim.Run))
        {
            Play(EAnim.Run, CurrentDirection, 1f);
        }
        else if (SpriteAnim.Clip == PlayerAnimationSet.DashEndRight)
        {
            // DashEnd has only a right-facing clip, so the run that follows is always Horizontal.
            Play(EAnim.Run, PlayerMovementController.EDirection.Horizontal);
        }
        else if (IsTransitionAnimation(SpriteAnim.Clip, EAnim.Dash))
        {
            Play(EAnim.Dash, CurrentDirection, 1f);
        }
        else if (SpriteAnim.Clip == PlayerAnimationSet.Spawn)
        {
            Play(EAnim.Idle, PlayerMovementController.EDirection.Down);
        }
    }

    /// <summary>
    /// speed only matters for Run: 0.1 or less picks the transition clip and anything higher picks
    /// the loop. A non-zero scaleMultiplier replaces localScale.x outright, so -1 mirrors the
    /// sprite and 1 restores it, while 0 keeps the current scale.
    /// </summary>
    public void Play(EAnim anim, PlayerMovementController.EDirection direction = PlayerMovementController.EDirection.None, float speed = 0, int scaleMultiplier = 0)
    {
        // Set before the clip lookup because the direction-based selectors read CurrentDirection;
        // the default None makes the Fall and Dash selectors return null.
        CurrentDirection = direction;

        if (scaleMultiplier != 0)
        {
            var newScale = gameObject.transform.localScale;
            newScale = new(scaleMultiplier, newScale.y, newScale.z);
            gameObject.transform.localScale = newScale;
        }

        var clip = GetAnimationClip(anim, speed);

        // Playing the clip that is already running does nothing, so repeated calls each frame do
        // not restart it.
        if (SpriteAnim.GetCurrentAnimation() != clip)
        {
            float time = 0;

            // From Run to Run, for example a transition to its loop or a change of direction, the
            // current playback time is passed to the new clip instead of starting it at 0.
            if (CurrentAnimation == EAnim.Run
                && anim == EAnim.Run)
            {
                time = SpriteAnim.GetTime();
            }

            // Spawn always faces Down and also starts the light animation, using the intensity
            // curve and duration set on this component.
            if (anim == EAnim.Spawn)
            {
                CurrentDirection = PlayerMovementController.EDirection.Down;

                PlayerLightController.Instance.AnimateLight(SpawnLightIntensity, SpawnLightAnimationDuration);
            }

            CurrentAnimation = anim;
            SpriteAnim.Play(clip);
            isPlayingAnimation = true;
            SpriteAnim.SetTime(time);


            
        }
        // The shadow is told about every Play call, even when the clip did not change.
        playerMovementController.Shadow.GetComponent<PlayerShadow>().AnimationCheck(anim);
    }

    public bool IsPlayingIdleAnimation()
    {
        return CurrentAnimation == EAnim.Idle;
    }

    public bool IsPlayingShrineAnimation()
    {
        return CurrentAnimation == EAnim.ActivateAltar;
    }

    public bool IsPlayingStartRunAnimation()
    {
        return CurrentAnimation == EAnim.StartOfRun;
    }

    public bool IsPlayingSpawnAnimation()
    {
        return CurrentAnimation == EAnim.Spawn;
    }

    public AnimationClip GetAnimationClip(EAnim anim, float speed)
    {
        switch (anim)
        {
            case EAnim.Spawn:             return PlayerAnimationSet.Spawn;
            case EAnim.ActivateAltar:   return PlayerAnimationSet.ActivateAltar;
            case EAnim.Run:
                if (speed <= 0.1f)
                {
                    return CurrentAnimator.SelectTransitionClip(CurrentDirection);
                }
                else
                {
                    return CurrentAnimator.SelectRunClip(CurrentDirection);
                }
            case EAnim.Idle:              return CurrentAnimator.SelectIdleClip(CurrentDirection);

            case EAnim.AetherBlitzStart:    return PlayerAnimationSet.AetherBlitzStart;
            case EAnim.VoidBlitzArrive:   return PlayerAnimationSet.AetherBlitzArrive;

            case EAnim.Fall:              return SelectFallClip();

            // Both dash selectors use PlayerAnimationSet whatever CurrentAnimator is, while Fall
            // goes through CurrentAnimator.
            case EAnim.DashTransition:    return SelectDashTransitionClip();
            case EAnim.Dash:              return SelectDashClip();
            case EAnim.DashEnd:           return PlayerAnimationSet.DashEndRight;
            case EAnim.StartOfRun: return PlayerAnimationSet.StartOfRun;
            default: return null;
        }
    }

    // Player Monster Switch
    public void SwitchActiveCharacter()
    {
        // The clip set follows the player's monster mode.
        if (PlayerController.Instance.IsInMonsterMode)
            CurrentAnimator = MonsterAnimationSet.GetComponent<MonsterAnimator>();
        else
        {
            CurrentAnimator = PlayerAnimationSet;
        }

        // Replays the current kind and direction with the default speed 0, so a Run resolves to
        // the new set's transition clip. Because the new set's clip differs, it restarts, and from
        // Run to Run it keeps the playback time.
        Play(CurrentAnimation, CurrentDirection);
    }


    public void EnablePlaceholder()
    {
        // The prop is placed 5 units below the movement controller and shares its parent; the
        // reference is replaced, so DisablePlaceholder destroys only the last one created.
        PlaceholderInOverworld = Instantiate(AethermancerPlaceholderProp, playerMovementController.transform.position + (5 * Vector3.down),
                                               new Quaternion(), playerMovementController.transform.parent);

        // Copying the scale copies any horizontal mirroring, and the idle clip uses the current
        // direction, so the prop faces the same way as the player.
        PlaceholderInOverworld.transform.localScale = transform.localScale;
        PlaceholderInOverworld.GetComponent<SpriteAnim>().Play(PlayerAnimationSet.SelectIdleClip(CurrentDirection));
    }

    public void DisablePlaceholder()
    {
        Destroy(PlaceholderInOverworld);
    }

    /// <summary>
    /// Run transitions are looked up in CurrentAnimator and dash transitions in PlayerAnimationSet;
    /// any other kind leaves the list empty, so the result is false.
    /// </summary>
    bool IsTransitionAnimation(AnimationClip currentClip, EAnim type)
    {
        var clips = new System.Collections.Generic.List<AnimationClip>();

        if (type == EAnim.Run)
        {
            clips = new()
            {
                CurrentAnimator.RunTransitionDown,
                CurrentAnimator.RunTransitionDownDiagonal,
                CurrentAnimator.RunTransitionHorizontal,
                CurrentAnimator.RunTransitionTopDiagonal,
                CurrentAnimator.RunTransitionTop
            };
        }
        else if (type == EAnim.Dash)
        {
            clips = new()
            {
                PlayerAnimationSet.DashTransitionDown,
                PlayerAnimationSet.DashTransitionDownDiagonal,
                PlayerAnimationSet.DashTransitionHorizontal,
                PlayerAnimationSet.DashTransitionTopDiagonal,
                PlayerAnimationSet.DashTransitionTop
            };
        }

        return clips.Contains(currentClip);
    }




    #region Animation Select by Direction

    AnimationClip SelectFallClip()
    {
        // An unlisted direction such as None gives null.
        return CurrentDirection switch
        {
            PlayerMovementController.EDirection.Top => CurrentAnimator.FallTop,
            PlayerMovementController.EDirection.TopDiagonal => CurrentAnimator.FallTopDiagonal,
            PlayerMovementController.EDirection.Horizontal => CurrentAnimator.FallHorizontal,
            PlayerMovementController.EDirection.DownDiagonal => CurrentAnimator.FallDownDiagonal,
            PlayerMovementController.EDirection.Down => CurrentAnimator.FallDown,
            _ => null,
        };
    }

    AnimationClip SelectDashClip()
    {
        return CurrentDirection switch
        {
            PlayerMovementController.EDirection.Top => PlayerAnimationSet.DashTop,
            PlayerMovementController.EDirection.TopDiagonal => PlayerAnimationSet.DashTopDiagonal,
            PlayerMovementController.EDirection.Horizontal => PlayerAnimationSet.DashHorizontal,
            PlayerMovementController.EDirection.DownDiagonal => PlayerAnimationSet.DashDownDiagonal,
            PlayerMovementController.EDirection.Down => PlayerAnimationSet.DashDown,
            _ => null,
        };
    }

    AnimationClip SelectDashTransitionClip()
    {
        return CurrentDirection switch
        {
            PlayerMovementController.EDirection.Top => PlayerAnimationSet.DashTransitionTop,
            PlayerMovementController.EDirection.TopDiagonal => PlayerAnimationSet.DashTransitionTopDiagonal,
            PlayerMovementController.EDirection.Horizontal => PlayerAnimationSet.DashTransitionHorizontal,
            PlayerMovementController.EDirection.DownDiagonal => PlayerAnimationSet.DashTransitionDownDiagonal,
            PlayerMovementController.EDirection.Down => PlayerAnimationSet.DashTransitionDown,
            _ => null,
        };
    }

    #endregion

    /// <summary>
    /// Hides the Shadow object set on this component.
    /// </summary>
    private void AnimEndShadow()
    {
        Shadow.SetActive(false);
    }

    /// <summary>
    /// Sets the sprite's sorting order to -11, so it draws behind renderers in the same sorting
    /// layer that have a higher order.
    /// </summary>
    private void AnimMoveBack()
    {
        var spriteRenderer = GetComponent<SpriteRenderer>();
        
        spriteRenderer.sortingOrder = -11;
    }
}
