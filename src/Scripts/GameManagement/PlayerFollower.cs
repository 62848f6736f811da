/*
 * Makes a monster companion follow the player through the overworld as a singleton. Each frame,
 * Update feeds PullSources to WeightedNavigation, CheckState switches between Idle and Moving by
 * the distance to the first pull source, and a moving follower either teleports next to the player
 * or takes its velocity from the navigation direction. PullSources is the shared steering state:
 * it normally holds the player, and search commands swap in a secret room target or a temporary
 * empty target. StopSearching stops the tracked coroutines and restores the player as the target.
 * Initialize runs lazily on the first ActivateFollower, and it loads the ground and height
 * colliders from LevelGenerator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PlayerFollower : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static PlayerFollower Instance { get; private set; }

    public bool IsSearching { get => isSearching; }

    [SerializeField] private WeightedNavigation WeightedNavigation;
    [SerializeField] private GameObject CurrentFollowerMonster;
    [SerializeField] private SpriteAnim Animator;
    [SerializeField] private Rigidbody2D Rigidbody;
    /// <summary>
    /// Layer indices written to gameObject.layer in TeleportToPlayer, chosen by whether z is above
    /// zero.
    /// </summary>
    [SerializeField] private int LayerGround;
    [SerializeField] private int LayerHeight;
    [SerializeField] private GameObject AlertIndicator;
    [SerializeField] private GameObject EmptyTarget;
    [Header("Settings")]
    [SerializeField] private LayerMask MovementTargetLayers;
    [SerializeField] private LayerMask MovementTargetLayersOnHeights;
    /// <summary>
    /// Measured against the first pull source. Used with DeactivationDistance as a hysteresis pair:
    /// with 3 and 1, the follower starts moving at 3 units and stops only at 1 or closer.
    /// </summary>
    [SerializeField] private int ActivationDistance;
    [SerializeField] private int DeactivationDistance;
    /// <summary>
    /// Compared to the distance to the player, not to the current pull source.
    /// </summary>
    [SerializeField] private int HurryDistance;
    [SerializeField] private float TeleportDistance;
    [SerializeField] public float Speed;
    [SerializeField] public float HurrySpeed;
    /// <summary>
    /// How far from the player TeleportToPlayer places the follower.
    /// </summary>
    [SerializeField] private float TeleportOffsetFactor;
    /// <summary>
    /// LookConfused uses this as the x component of its offset.
    /// </summary>
    [SerializeField] private float YSearchOffset;
    [SerializeField] private float FailedSearchDuration;
    [SerializeField] private float MaxSearchDistance;
    [SerializeField] private float ReturnToPlayerDelay;
    [Header("References")]
    [SerializeField] private List<GameObject> PullSources = new List<GameObject>();
    private List<Collider2D> groundColliders;
    private List<Collider2D> heightColliders;
    /// <summary>
    /// Search and return coroutines are recorded here so that StopSearching can stop them all at
    /// once.
    /// </summary>
    private List<Coroutine> runningCoroutines = new List<Coroutine>();
    public OverworldAnimator monsterAnimator;
    private StateMachine<Movement> State;
    private Vector3 currentDirection;
    private bool isOnHeight = false;
    private float distanceToPlayer;
    private FollowerMonsterAbility currentFollowerAbility;
    private bool isSearching;

    private enum Movement
    {
        Idle,
        Moving
    }

    private enum EDirection
    {
        None,
        Top,
        Horizontal,
        Down,
    }

    /// <summary>
    /// Always teleports the follower in first. It swaps the monster only if there is none or the
    /// current one has left the active team. An index past the end falls back to 0, so index 3 with
    /// 2 active monsters picks element 0.
    /// </summary>
    public void UpdateActiveFollowerMonster(int index = 0)
    {
        ActivateFollower();

        if (MonsterManager.Instance.Active.Count > 0)
        {
            if (CurrentFollowerMonster == null || MonsterManager.Instance.HasMonster(CurrentFollowerMonster.GetComponent<Monster>()) == false)
            {
                index = index <= MonsterManager.Instance.Active.Count - 1 ? index : 0;
                SetFollower(MonsterManager.Instance.Active[index].gameObject);
            }
        }
    }

    #region Initialization
    private void Initialize()
    {
        // Index 0 holds the ground colliders and index 1 the height colliders; SetColliders
        // chooses between them with isOnHeight.
        groundColliders = LevelGenerator.Instance.GetColliders(0);
        heightColliders = LevelGenerator.Instance.GetColliders(1);

        // The collider radius gets a small margin before it is passed to navigation.
        float followerRadius = GetComponent<CircleCollider2D>().radius + 0.0032f;
        WeightedNavigation.Initialize(followerRadius, MovementTargetLayers, MovementTargetLayersOnHeights, isOnHeight ? heightColliders : groundColliders);

        currentDirection = Vector3.down;
        // With an empty team, the follower keeps the serialized CurrentFollowerMonster.
        SetFollower(MonsterManager.Instance.Active.Count > 0 ? MonsterManager.Instance.Active[0].gameObject : CurrentFollowerMonster, true);
    }

    private void Awake()
    {
        if (Instance != null && this != Instance)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        Rigidbody = GetComponent<Rigidbody2D>();

        State = new StateMachine<Movement>();
        State.SetState(Movement.Idle);
        SetAlertIndicatorVisible(false);
    }

    #endregion

    #region Update
    void Update()
    {
        // A z above zero means the follower is on a height.
        WeightedNavigation.UpdateWeights(PullSources, transform.position.z > 0);

        // The state is checked before moving, so a switch to Idle zeroes the velocity in the same
        // frame.
        CheckState();

        if (State.IsState(Movement.Moving))
        {
            UpdatePlayerDistance();

            // A follower that has fallen behind by TeleportDistance or more jumps back to the
            // player instead of pathing.
            if (distanceToPlayer >= TeleportDistance)
            {
                TeleportToPlayer();
            }
            else
            {
                Move();
            }
        }
        else
        {
            // An idle follower gets zero velocity every frame, so no physics drift remains.
            Rigidbody.linearVelocity = Vector2.zero;
        }
    }
    #endregion
    #region State Management

    private void CheckState()
    {
        if (State.IsState(Movement.Idle))
        {
            // An empty PullSources list keeps the follower idle; WaitAndFollow relies on this
            // during its delay.
            if (PullSources.Count > 0 && Vector3.Distance(PullSources[0].transform.position, transform.position) >= ActivationDistance)
            {
                State.SetState(Movement.Moving);
            }
        }
        else if (State.IsState(Movement.Moving))
        {
            if (PullSources.Count > 0 && Vector3.Distance(PullSources[0].transform.position, transform.position) <= DeactivationDistance)
            {
                this.State.SetState(Movement.Idle);
                StopMovement();
            }
        }

        // The animation is refreshed every frame, whatever the state.
        UpdateAnimation();
        State.Update();
    }

    private void StopMovement()
    {
        Rigidbody.linearVelocity = Vector2.zero;
    }

    #endregion

    #region Movement

    /// <summary>
    /// Activate follower and teleport to player
    /// </summary>
    public void ActivateFollower()
    {
        TeleportToPlayer();

        // A null groundColliders marks the first activation, so Initialize runs only once.
        if (groundColliders == null)
        {
            Initialize();
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Deactivate follower
    /// </summary>
    public void DeactivateFollower()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Cycles the follower through the active team and wraps from the last monster to the first.
    /// With 3 active and the current one at index 2, the next is index 0. A follower no longer in
    /// the team resets to index 0.
    /// </summary>
    public void SwitchFollowerCharacter()
    {
        if (MonsterManager.Instance.Active.Count == 0)
        {
            return;
        }

        if (!MonsterManager.Instance.Active.Contains(CurrentFollowerMonster.GetComponent<Monster>()))
        {
            SetFollower(MonsterManager.Instance.Active[0].gameObject);
            return;
        }

        int index = MonsterManager.Instance.Active.IndexOf(CurrentFollowerMonster.GetComponent<Monster>());
        if (index == MonsterManager.Instance.Active.Count - 1)
        {
            index = 0;
        }
        else
        {
            index++;
        }

        SetFollower(MonsterManager.Instance.Active[index].gameObject);
    }

    /// <summary>
    /// Places the follower TeleportOffsetFactor units from the player, on the side it is already
    /// on. From (3,4,0) with the player at the origin and a factor of 1.5, it lands at (0.9,1.2,0).
    /// The offset has no z, so the follower takes the player's z, and isOnHeight, the layer and the
    /// colliders follow from that.
    /// </summary>
    public void TeleportToPlayer()
    {
        Vector3 difference = (transform.position - PlayerMovementController.Instance.transform.position).normalized;
        difference = new Vector3(difference.x, difference.y, 0);
        transform.position = PlayerMovementController.Instance.transform.position + TeleportOffsetFactor * difference;

        gameObject.SetActive(true);
        isOnHeight = transform.position.z > 0;
        SetColliders();
        gameObject.layer = isOnHeight ? LayerHeight : LayerGround;

        // Any running search ends, and the player becomes the pull source again.
        StopSearching();
    }

    private void Move()
    {
        currentDirection = WeightedNavigation.GetDirectionFollower();
        // The speed tier is chosen from distanceToPlayer, which Update refreshes just before.
        Rigidbody.linearVelocity = currentDirection * GetCurrentSpeed();
    }

    private void UpdatePlayerDistance()
    {
        distanceToPlayer = Vector3.Distance(transform.position, PlayerMovementController.Instance.transform.position);
    }

    /// <summary>
    /// Returns HurrySpeed at HurryDistance or beyond and Speed below it. With HurryDistance 5, a
    /// distance of 5 gives HurrySpeed.
    /// </summary>
    private float GetCurrentSpeed()
    {
        if (distanceToPlayer >= HurryDistance)
        {
            return HurrySpeed;
        }
        else
        {
            return Speed;
        }
    }
    #endregion

    #region Animation
    private void UpdateAnimation()
    {
        AnimationClip clip = GetAnimationClip(State.IsState(Movement.Moving), DetermineDirection(currentDirection));
        if (!Animator.IsPlaying(clip))
        {
            Animator.Play(clip);
        }

        // Child 0 is mirrored by the sign of x. An x of exactly zero keeps the last facing.
        if (currentDirection.x < 0)
        {
            GameObject monsterSprite = transform.GetChild(0).gameObject;
            monsterSprite.transform.localScale = new Vector3(-1, monsterSprite.transform.localScale.y, monsterSprite.transform.localScale.z);
        }
        else if (currentDirection.x > 0)
        {
            GameObject monsterSprite = transform.GetChild(0).gameObject;
            monsterSprite.transform.localScale = new Vector3(1, monsterSprite.transform.localScale.y, monsterSprite.transform.localScale.z);
        }
    }

    /// <summary>
    /// Vector2.Angle gives 0–180 degrees from up. Up to 72 is Top, up to 108 is Horizontal, and the
    /// rest is Down. (1,0) gives 90, Horizontal; (1,-1) gives 135, Down; a zero vector gives None.
    /// </summary>
    private EDirection DetermineDirection(Vector2 input)
    {
        if (input == Vector2.zero)
            return EDirection.None;

        float angle = Vector2.Angle(Vector2.up, input);
        if (angle <= 72)
        {
            return EDirection.Top;
        }
        else if (angle <= 108)
        {
            return EDirection.Horizontal;
        }
        else
        {
            return EDirection.Down;
        }
    }

    /// <summary>
    /// The None direction falls to default and returns a null clip.
    /// </summary>
    private AnimationClip GetAnimationClip(bool isMoving, EDirection direction)
    {
        AnimationClip clip = null;
        switch (direction)
        {
            case EDirection.Top:
                clip = isMoving ? monsterAnimator.RunTop : monsterAnimator.IdleTop;
                break;
            case EDirection.Horizontal:
                clip = isMoving ? monsterAnimator.RunHorizontal : monsterAnimator.IdleHorizontal;
                break;
            case EDirection.Down:
                clip = isMoving ? monsterAnimator.RunDown : monsterAnimator.IdleDown;
                break;
            default:
                break;
        }
        return clip;
    }
    #endregion
    #region Follower Monster
    /// <summary>
    /// Sets layer-based colliders
    /// </summary>
    private void SetColliders()
    {
        WeightedNavigation.UseColliders(isOnHeight ? heightColliders : groundColliders);
    }

    /// <summary>
    /// Sets the follower monster and the resulting animators
    /// </summary>
    /// <param name="isInitialization">Indicates if this method is used in initialization</param>
    private void SetFollower(GameObject follower, bool isInitialization = false)
    {
        // The follower object is shared with PlayerAnimator and used to set up the overworld
        // sprite on the Animator's GameObject.
        CurrentFollowerMonster = follower;
        monsterAnimator = follower.GetComponent<MonsterAnimator>();
        UpdateAnimation();

        PlayerAnimator.Instance.MonsterAnimationSet = follower;
        ShiftedMonsterDisplay.SetupForSprite(Animator.gameObject, CurrentFollowerMonster.GetComponent<Monster>(), ShiftedMonsterDisplay.ESpriteType.Overworld);
    }
    #endregion

    #region Search

    /// <summary>
    /// Returns the follower monster
    /// </summary>
    public GameObject GetFollowerMonster()
    {
        return CurrentFollowerMonster;
    }

    /// <summary>
    /// Returns the fast-mode or normal speed bonus of the follower's ability, or 0 when it has
    /// none.
    /// </summary>
    public float GetMovementIncrease(bool fastMode)
    {
        FollowerMonsterAbility followerAbility = CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>().FollowerAbility;
        if (followerAbility != null)
        {
            if (!fastMode)
            {
                return followerAbility.NormalMovementSpeedIncrease;
            }
            else
            {
                return followerAbility.FastModeMovementSpeedIncrease;
            }
        }
        return 0.0f;
    }

    /// <summary>
    /// Returns 0 when there is no follower, no OverworldMonsterBehaviour or no FollowerAbility.
    /// </summary>
    public float GetAetherBlitzDistanceIncrease()
    {
        if (CurrentFollowerMonster == null || !CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>() || CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>().FollowerAbility == null)
        {
            return 0.0f;
        }

        return CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>().FollowerAbility.VoidBlitzRangeIncrease;
    }

    /// <summary>
    /// Uses the same guards as GetAetherBlitzDistanceIncrease.
    /// </summary>
    public int GetMinimapViewfieldRadiusIncrease()
    {
        if (CurrentFollowerMonster == null || !CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>() || CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>().FollowerAbility == null)
        {
            return 0;
        }

        return CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>().FollowerAbility.MinimapViewfieldRadiusIncrease;
    }

    /// <summary>
    /// Acts as a toggle: a second command during a search cancels it. Without the SearchCommand
    /// meta upgrade, nothing happens and isSearching stays false. A found secret room becomes the
    /// pull source and is asked to check for an interaction with this collider. With none found,
    /// the follower wanders in LookConfused.
    /// </summary>
    public void ReceiveCommand()
    {
        if (isSearching)
        {
            StopSearching();
            return;
        }

        if (ProgressManager.Instance.HasMetaUpgrade(EExplorationAbility.SearchCommand))
        {
            isSearching = true;
            if (IsSecretRoomClose(out GameObject target))
            {
                Follow(target);
                SecretRoomInteractable interactable = target.GetComponent<SecretRoomInteractable>();
                interactable.CheckForInteraction(GetComponent<Collider2D>());
            }
            else
            {
                LookConfused();
            }
        }
    }

    /// <summary>
    /// Candidates must not be used up, must lie in the player's area or an adjacent one, and must
    /// have exactly the follower's z.
    /// </summary>
    private bool IsSecretRoomClose(out GameObject target)
    {
        List<SecretRoomInteractable> targets = new List<SecretRoomInteractable>();
        foreach (SecretRoomInteractable interactable in LevelGenerator.Instance.Map.SecretRoomInteractables)
        {
            if (!interactable.WasUsedUp && interactable.IsInPlayerAreaOrAdjacentArea() && interactable.transform.position.z == transform.position.z)
            {
                targets.Add(interactable);
            }
        }

        target = GetClosestTarget(targets);
        return target != null;
    }

    /// <summary>
    /// Picks the candidate nearest the player, not the follower. On a tie the earlier one wins. If
    /// even the nearest is beyond MaxSearchDistance, it returns null.
    /// </summary>
    private GameObject GetClosestTarget(List<SecretRoomInteractable> interactables)
    {
        if (interactables.Count == 0)
        {
            return null;
        }

        SecretRoomInteractable closestInteractable = interactables[0];
        Vector3 playerPosition = PlayerMovementController.Instance.transform.position;
        float closestDistance = Vector3.Distance(closestInteractable.transform.position, playerPosition);

        for (int i = 1; i < interactables.Count; i++)
        {
            float tempDistance = Vector3.Distance(interactables[i].transform.position, playerPosition);
            if (tempDistance < closestDistance)
            {
                closestDistance = tempDistance;
                closestInteractable = interactables[i];
            }
        }

        if (closestDistance > MaxSearchDistance)
        {
            return null;
        }

        return closestInteractable.gameObject;
    }

    /// <summary>
    /// Returns to the player after the specified delay
    /// </summary>
    public void ReturnToPlayer()
    {
        StopSearching();

        Coroutine coroutine = StartCoroutine(WaitAndFollow(ReturnToPlayerDelay, PlayerMovementController.Instance.gameObject));
        runningCoroutines.Add(coroutine);
    }

    /// <summary>
    /// Shows or hides the AlertIndicator
    /// </summary>
    public void SetAlert(bool isAlert)
    {
        SetAlertIndicatorVisible(isAlert);
    }

    private void SetAlertIndicatorVisible(bool visible)
    {
        AlertIndicator.SetActive(visible);
    }
    #endregion
    #region Follow Targets

    /// <summary>
    /// Follows the specified target
    /// </summary>
    private void Follow(GameObject destination)
    {
        PullSources = new List<GameObject> { destination };
    }

    /// <summary>
    /// Follow the player
    /// </summary>
    private void FollowPlayer()
    {
        PullSources = new List<GameObject> { PlayerMovementController.Instance.gameObject };
    }
    #endregion
    #region Coroutines
    /// <summary>
    /// Looks confused around
    /// </summary>
    private void LookConfused()
    {
        // Puts an empty target YSearchOffset to one side. At half of FailedSearchDuration it moves
        // the target to the mirrored side, and at the full duration it removes the target and
        // calls StopSearching. With a duration of 2, the switch happens at 1s and the end at 2s.
        Vector3 offset = new Vector3(YSearchOffset, 0, 0);
        GameObject target = Instantiate(EmptyTarget, transform.position - offset, new Quaternion(), LevelGenerator.Instance.transform);

        Coroutine coroutineFollowTarget = StartCoroutine(FollowTargetForDuration(target, FailedSearchDuration, true, StopSearching));
        runningCoroutines.Add(coroutineFollowTarget);
        Coroutine coroutineMoveTarget = StartCoroutine(MoveTargetAfterDuration(target, transform.position + offset, FailedSearchDuration / 2));
        runningCoroutines.Add(coroutineMoveTarget);
    }

    /// <summary>
    /// Stops every coroutine in runningCoroutines, then restores the player as the pull source.
    /// </summary>
    private void StopSearching()
    {
        isSearching = false;

        foreach (Coroutine coroutine in runningCoroutines)
        {
            StopCoroutine(coroutine);
        }
        FollowPlayer();
    }

    private IEnumerator FollowTargetForDuration(GameObject target, float duration, bool destroyTargetAfterwards = false, UnityAction callback = null)
    {
        Follow(target);
        yield return new WaitForSeconds(duration);
        // Player following is restored before the target is destroyed, so PullSources holds no
        // destroyed object.
        FollowPlayer();
        Destroy(target);

        callback?.Invoke();
    }

    private IEnumerator WaitAndFollow(float waitDuration, GameObject newTarget)
    {
        PullSources = new List<GameObject>();
        // The follower is set to Idle for waitDuration, with Moving passed as the state that
        // follows.
        State.SetState(Movement.Idle, waitDuration, Movement.Moving);
        yield return new WaitForSeconds(waitDuration);

        // Added to the fresh list made above, so the player becomes the only pull source.
        PullSources.Add(newTarget);
    }

    private IEnumerator MoveTargetAfterDuration(GameObject target, Vector3 newPosition, float duration)
    {
        yield return new WaitForSeconds(duration);
        // Moving the target is what turns the follower around during LookConfused.
        target.transform.position = newPosition;
    }
    #endregion
    #region Helper Methods
    /// <summary>
    /// Activation caches the ability, and deactivation reuses the cache, so the bonus removed is
    /// the one that was added. The factor of 1 or -1 applies or undoes the loot range change.
    /// </summary>
    private void SetFollowerAbilities(bool active)
    {
        if (active)
        {
            currentFollowerAbility = CurrentFollowerMonster.GetComponent<OverworldMonsterBehaviour>().FollowerAbility;
        }
        if (currentFollowerAbility == null)
        {
            return;
        }

        float factor = active ? 1 : -1;
        if (currentFollowerAbility.LootRangeIncrease > 0)
        {
            LevelGenerator.Instance.PropGenerator.ChangeLootRange(factor * currentFollowerAbility.LootRangeIncrease);
        }
        // The HUD loot info is toggled with active when the ability has RevealMapPercentage.
        if (currentFollowerAbility.RevealMapPercentage)
        {
            ExplorationHUD.Instance.SetLootCollectionInfo(active);
        }
    }
    #endregion
}
