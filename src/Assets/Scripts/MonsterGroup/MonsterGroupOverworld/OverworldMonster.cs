/*
 * Drives one monster on the overworld map: it wanders between destinations its group picks, idles,
 * watches the player through a sneak meter, and chases once that meter fills. Update runs every
 * frame but does nothing until AssignMonster has set OverworldBehaviour, the group, speeds and
 * navigation. Each frame it ticks the state machine, ramps speed, then CheckState picks movement
 * for the current state and ends by running the spotting check that raises or lowers
 * currentDetectionLevel. Movement flows through WeightedNavigation: weights are set toward the
 * chase pull sources or MovingPullSpot, ChooseDirection samples a direction, and
 * AssignMonsterSpeed turns it into rigidbody velocity. Animation and sprite flipping read the
 * short direction histories that ChooseDirection and CheckForAnimationUpdate keep.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aethermancer.Rendering;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;

public class OverworldMonster : MonoBehaviour
{
    /// <summary>
    /// AssignMonster puts both collider objects on this layer when the monster is placed on
    /// heights.
    /// </summary>
    private const int LAYER_ON_HEIGHTS = 18;

    [Header("Reference Self")]
    public CircleCollider2D MonsterCollider;
    public CircleCollider2D InteractCollider;
    public Rigidbody2D Rigidbody;
    public Light2D MonsterShadow;

    public WindSource MonsterWindSource;

    public StateMachine<EOverworldMonsterState> State { get; set; }
    public MonsterGroup MonsterGroup { get; set; }
    public SpriteAnim Animator;
    public GameObject PivotGO;
    public GameObject SpriteGO => Animator.gameObject;
    public GameObject Sneakmeter;
    public SpriteRenderer SneakmeterFill;
    public SpriteRenderer SneakmeterBG;
    public TextMeshPro LevelText;
    public PoiseDamagePreview Poise;
    public MonsterGroupTrigger MonsterGroupTrigger;

    [Header("Reference Other")]
    public Monster Monster;
    public EMonsterShift Shift;

    [Header("Push & Pull")]
    public List<GameObject> ChasePullSources = new List<GameObject>();
    public List<GameObject> PushSources = new List<GameObject>();

    [Header("Settings")]
    [SerializeField] private float TimeBetweenCurrentDirectionChanges = 0.2f;
    /// <summary>
    /// GetAnimatorSpeed divides the current speed by map scale times this value, so a speed of
    /// three times the map scale plays the run clip at normal speed.
    /// </summary>
    [SerializeField] private float AnimationSpeedDivider = 3f;
    /// <summary>
    /// PlayerSpotted multiplies the top of the movement speed range by this value.
    /// </summary>
    [SerializeField] private float MultiplierOfSpeedWhenSpotted = 1.5f;
    /// <summary>
    /// ObservingPlayer is true while currentDetectionLevel is at or above this value.
    /// </summary>
    public float StayObservingPlayerThreshold = 0.25f;
    /// <summary>
    /// Above this detection level, and when within the group's max chase distance, the monster
    /// walks toward the first chase pull source instead of standing still.
    /// </summary>
    public float StartMovingTowardsPlayerThreshold = 0.5f;
    public float PercentageOfMovementSpeedWhenWalkingTowardsPlayer = 0.6f;
    
    [Header("To be replaced")]
    public float DetectionZoneRadius = 1f;
    public Vector3 MovingPullSpot;
    public LayerMask MovementTargetLayers;
    public LayerMask MovementTargetLayersOnHeights;
    [SerializeField] public LayerMask RayCastLayerMaskForCheckingIfPlayerIsVisible;
    [SerializeField] public LayerMask RayCastLayerMaskForCheckingIfPlayerIsVisibleOnHeights;
    /// <summary>
    /// Sneak meter value, clamped to 0..1. Reaching exactly 1 calls PlayerSpotted.
    /// </summary>
    private float currentDetectionLevel;
    
    [Header("Sneak meter")]
    public float SneakIncrease = 3f;
    public float SneakDecrease = 1f;
    /// <summary>
    /// Cap on the combined per-second gain, so even a player right in front of the monster fills
    /// the meter in no less than 1 / this value seconds.
    /// </summary>
    public float MaximumSneakMeterIncreasePerSecond = 1.5f;
    /// <summary>
    /// Duration handed to the state machine for the PlayerSpotted state before CheckState switches
    /// to Chasing.
    /// </summary>
    public float PlayerSpottedTime = 0.25f;

    public OverworldMonsterBehaviour OverworldBehaviour { get; private set; }
    
    protected MonsterAnimator monsterAnimator;
    protected float currentDirectionTimepoint;
    protected Vector3 currentDirectionVector;
    protected enum EDirection { None, Top, Horizontal, Down }
    protected EDirection currentDirection = EDirection.Horizontal;
    protected bool willIdleAtDestination;
    [SerializeField] private SpriteRenderer monsterRenderer;
    /// <summary>
    /// Radius around MovingPullSpot that counts as arrived. UpdateSpeed also stops accelerating
    /// inside it unless the monster is chasing.
    /// </summary>
    protected float DistanceToDestination = 32f;
    /// <summary>
    /// Speed change per second for both acceleration and braking; at 60 fps the default changes
    /// speed by 5 per frame.
    /// </summary>
    protected float smoothing = 300f;
    protected float currentSpeed;
    protected float MaxSpeed = 1f;
    protected float colliderSize;
    /// <summary>
    /// Sliding window of 15 positions, one per frame, that CheckForStuckPosition uses.
    /// </summary>
    Queue<Vector3> previousPositions = new Queue<Vector3>();
    /// <summary>
    /// Last directions seen while moving, up to four, used to avoid animation flicker.
    /// </summary>
    protected Queue<EDirection> previousDirections = new Queue<EDirection>();
    /// <summary>
    /// Last direction vectors, up to five, that ChooseDirection records and NeedsFlip reads.
    /// </summary>
    protected Queue<Vector3> previousMovement = new Queue<Vector3>();
    
    /// <summary>
    /// Seconds left in which spotting and observing are skipped. StopChasing sets it to 3 and
    /// Update counts it down.
    /// </summary>
    protected float PlayerSpottedCooldown;
    protected float AmbushMonsterTriggerMultiplier;

    /// <summary>
    /// Handle of the running Idle coroutine, or null. SetIdle, OnEnable and PlayerSpotted rely on
    /// it being cleared whenever the coroutine ends or is stopped.
    /// </summary>
    protected Coroutine idle;
    /// <summary>
    /// Direction that the last UpdateAnimation call chose its clip for.
    /// </summary>
    protected EDirection currentAnimationDirection;
    
    public bool IsAmbushMonster => OverworldBehaviour != null && OverworldBehaviour.IsAmbushMonster;
    public bool IsOnHeight { get; set; }

    private WeightedNavigation weightedNavigation;
    
    /// <summary>
    /// The state machine starts in Idle before any monster is assigned, and the poise preview stays
    /// hidden until ShowPoise turns it on.
    /// </summary>
    private void Awake() {
        State = new StateMachine<EOverworldMonsterState>();
        State.SetState(EOverworldMonsterState.Idle, 0, null);
        Poise.gameObject.SetActive(false);
        weightedNavigation = GetComponent<WeightedNavigation>();
    }
    
    /// <summary>
    /// Unity stops coroutines when the object is disabled, but the idle handle stays non-null.
    /// Re-enabling therefore replaces that stale handle with a fresh Idle run using a new random
    /// duration.
    /// </summary>
    private void OnEnable()
    {
        if (State.CurrentState.ID == EOverworldMonsterState.Idle && idle != null)
        {
            previousDirections.Clear();
            idle = StartCoroutine(Idle(OverworldBehaviour.IdleTime.Random()));
            UpdateAnimation(false);
        }
    }

    /// <summary>
    /// When the game is not exploring and the active state layer belongs to another source, only
    /// the velocity is zeroed. Ambush monsters only tick the state machine. UpdateSpeed runs before
    /// CheckState so the ramped currentSpeed is the value CheckState applies.
    /// </summary>
    protected virtual void Update()
    {
        if (!GameStateManager.Instance.IsExploring && GameStateManager.Instance.CurrentStateLayer.Source != MonsterGroup)
        {
            AssignMonsterSpeed(0);
            return;
        }

        if (OverworldBehaviour == null) return;

        State.Update();

        if (IsAmbushMonster) return;

        if (PlayerSpottedCooldown > 0) PlayerSpottedCooldown -= Time.deltaTime;
        
        UpdateSpeed();
        CheckState();
        CheckForAnimationUpdate();
        CheckForStuckPosition();
        CheckForUtilityFunctions();
    }

    /// <summary>
    /// Branches in priority order: chasing, then spotted once the cooldown is over, then observing,
    /// then plain Moving or Idle. Observing therefore overrides a Moving or Idle state. After that,
    /// detection runs unless the monster is chasing, spotted, being void blitzed or part of a
    /// champion group.
    /// </summary>
    protected virtual void CheckState()
    {
        if (State.IsState(EOverworldMonsterState.Chasing))
        {
            weightedNavigation.UpdateWeights(ChasePullSources, IsOnHeight);
            
            AssignMonsterSpeed(MaxSpeed);
            UpdateAnimation(true);
        }
        else if (State.IsState(EOverworldMonsterState.PlayerSpotted) && PlayerSpottedCooldown <= 0)
        {
            // Runs every frame of the spotted state so the group can react. Chasing begins only
            // when the state machine reports the timed state finished.
            MonsterGroup.MonstersEngagePlayerWitTimer(this);
            UpdateAnimation(false);
            
            if (State.IsStateFinished(EOverworldMonsterState.PlayerSpotted))
            {
                //Start chasing
                State.SetState(EOverworldMonsterState.Chasing);
                UpdateAnimation(true);
            }
        }
        else if (ObservingPlayer() && PlayerSpottedCooldown <= 0)
        {
            // Uses the first chase pull source, so the list must hold at least one entry whenever
            // the monster is observing.
            if (currentDetectionLevel > StartMovingTowardsPlayerThreshold &&
                Vector3.Distance(transform.position, ChasePullSources[0].transform.position) <
                MonsterGroup.MaxChaseDistanceToPlayer)
            {
                weightedNavigation.UpdateWeights(ChasePullSources, IsOnHeight);
                
                AssignMonsterSpeed(MaxSpeed * PercentageOfMovementSpeedWhenWalkingTowardsPlayer);
                State.SetState(EOverworldMonsterState.Moving);
            }
            else
            {
                // Passes false so no idle timer starts: the monster stands and watches. Once
                // detection drops below the observe threshold, the Idle branch then starts a
                // timer.
                SetIdle(false);
                State.SetState(EOverworldMonsterState.Idle);
            }
        }
        else if (State.IsState(EOverworldMonsterState.Moving))
        {
            
            weightedNavigation.UpdateWeights(new List<Vector3> { MovingPullSpot }, IsOnHeight);
            
            // Inside the arrival radius, a monster that idles at its destination brakes by
            // smoothing each frame. When speed reaches 0 it picks its next spot and goes Idle.
            // Other monsters retarget immediately and keep moving.
            if (Vector2.Distance(transform.position, MovingPullSpot) < DistanceToDestination)
            {
                if (willIdleAtDestination)
                {
                    if (currentSpeed > 0)
                    {
                        AssignMonsterSpeed(Mathf.Clamp(currentSpeed - smoothing * Time.deltaTime, 0, MaxSpeed));
                    }
                    else
                    {
                        MovingPullSpot = ChooseNewDestination();
                        State.SetState(EOverworldMonsterState.Idle);
                    }
                }
                else
                {
                    MovingPullSpot = ChooseNewDestination();
                }
            }
            else
            {
                // Away from the destination, the speed ramped by UpdateSpeed is applied again
                // along a fresh direction.
                AssignMonsterSpeed(currentSpeed);
            }
        }
        else if (State.IsState(EOverworldMonsterState.Idle))
        {
            SetIdle();
        }

        // The last sampled navigation direction serves as the monster's facing for the view cone.
        if ((!State.IsState(EOverworldMonsterState.Chasing)) && (!State.IsState(EOverworldMonsterState.PlayerSpotted)) && !MonsterGroup.IsBeingVoidBlitzed && !MonsterGroup.IsChampion)
            CheckPlayerSpotted(currentDirectionVector);
    }

    /// <summary>
    /// Called at the end of AssignMonster. It picks the starting clip, sets colliderSize and the
    /// first destination, so Monster and the colliders must already be set up.
    /// </summary>
    private void Instantiate()
    {
        monsterAnimator = Monster.GetComponent<MonsterAnimator>();
        if (IsAmbushMonster)
        {
            Animator.Play(monsterAnimator.Hidden);
        }
        else
        {
            Animator.Play(monsterAnimator.IdleHorizontal);
        }

        // colliderSize feeds navigation and shrinks the sneak distance range in
        // IncreaseSneakMeter. It is read after any ambush scaling of the radius.
        colliderSize = InteractCollider.radius + 0.0032f;
        MovingPullSpot = ChooseNewDestination();
    }
    
    /// <summary>
    /// Each call goes through ChooseDirection, so applying a speed also updates currentDirection
    /// and the movement history.
    /// </summary>
    private void AssignMonsterSpeed(float speed)
    {
        currentSpeed = speed;

        Rigidbody.linearVelocity = ChooseDirection() * speed;
    }

    /// <summary>
    /// With no idle coroutine, clears the direction history, optionally starts a timer, zeroes
    /// velocity and plays the idle clip. If a coroutine exists but a reset is asked for, or the
    /// playing clip is not the idle clip for the current direction, the coroutine is stopped and
    /// the method runs once more with the handle null.
    /// </summary>
    protected void SetIdle(bool startCoroutine = true, bool resetIdleIfExisting = false)
    {
        if (idle == null)
        {
            previousDirections.Clear();
            if (startCoroutine)
            {
                idle = StartCoroutine(Idle(OverworldBehaviour.IdleTime.Random()));
            }
            Rigidbody.linearVelocity = Vector2.zero;
            UpdateAnimation(false);
        }
        else if (resetIdleIfExisting || Animator.Clip != GetAnimationClip(false, currentDirection))
        {
            StopCoroutine(idle);
            idle = null;
            SetIdle(startCoroutine, false);
        }
    }

    /// <summary>
    /// Registers this monster as the void blitz target only while the player is aiming one.
    /// </summary>
    public void OnMouseHovered()
    {
        if (PlayerMovementController.Instance.IsTargetingForVoidBlitz())
        {
            PlayerMovementController.Instance.SetVoidBlitzTarget(this);
        }
    }

    /// <summary>
    /// An ambush by this monster's group takes priority: the click is marked consumed and confirms
    /// it. Otherwise an aether blitz starts only if this group is the player's current blitz
    /// target.
    /// </summary>
    public void OnMouseClicked()
    {
        if (PlayerController.Instance.IsBeingAmbushed && PlayerController.Instance.AmbushGroup == MonsterGroup)
        {
            MouseInputController.Instance.ClickInputConsumedThisFrame = true;
            PlayerController.Instance.OnConfirm();
            return;
        }
        
        if (GameStateManager.Instance.IsExploring || GameStateManager.Instance.IsTargetingForVoidBlitz)
        {
            if (PlayerController.Instance.AetherBlitzTargetGroup == MonsterGroup)
            {
                MouseInputController.Instance.ClickInputConsumedThisFrame = true;
                PlayerController.Instance.TryToStartAetherBlitz(this);
            }
        }
    }

    /// <summary>
    /// Poise is recalculated even when the preview is being hidden.
    /// </summary>
    public void ShowPoise(bool showPoise, int damageAmount = 2, bool hasHighGround = false)
    {
        SetPoise(damageAmount, hasHighGround);
        Poise.gameObject.SetActive(showPoise);
    }
    
    /// <summary>
    /// Champion groups never show the sneak meter.
    /// </summary>
    public void ShowWorldUI(bool visible)
    {
        Sneakmeter.gameObject.SetActive(visible && !MonsterGroup.IsChampion);
        LevelText.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Delays the ambush clip so its "AnimHit" event lands at the end of the parry window. For
    /// example, with a 1.0 s parry duration and the event at 0.3 s, the clip starts after 0.7 s.
    /// </summary>
    public void StartAmbush()
    {
        Timer.StartTimer(gameObject, PlayerController.Instance.AetherParryDuration - Utils.GetAnimationEventTime(monsterAnimator.Ambush, "AnimHit", true), StartAmbushAnimation );
    }
    
    /// <summary>
    /// The camera moves to the player. The monster is placed above the player by
    /// AmbushTeleportHeightIncrease on y and keeps its own z.
    /// </summary>
    public void TeleportAmbushingMonsterToPlayer()
    {
        CameraController.Instance.MoveToPosition(PlayerMovementController.Instance.transform.transform.position, OverworldBehaviour.CameraZoomBackDuration);
        transform.position = new Vector3(PlayerMovementController.Instance.transform.position.x, PlayerMovementController.Instance.transform.position.y + OverworldBehaviour.AmbushTeleportHeightIncrease, transform.position.z);
    }
    
    private void StartAmbushAnimation()
    {
        Animator.Play(monsterAnimator.Ambush);
    }
    
    public void StartMovement()
    {
        State.SetState(EOverworldMonsterState.Moving);
        CheckForAnimationUpdate();
    }

    /// <summary>
    /// Does nothing before a monster is assigned. Otherwise it clears speed, velocity and
    /// accumulated forces so the body stops at once.
    /// </summary>
    public void StopMovement()
    {
        if (Monster == null) return;

        State.SetState(EOverworldMonsterState.Idle);
        currentSpeed = 0;
        Rigidbody.linearVelocity = Vector2.zero;
        Rigidbody.totalForce = Vector2.zero;
        CheckForAnimationUpdate();
    }

    /// <summary>
    /// True only when every recorded direction agrees in horizontal sign with the oldest one; zero
    /// x never breaks agreement, and an empty history gives true. For example, x values -1, -0.5,
    /// 0, -2 give true, while -1, 0.3 give false.
    /// </summary>
    private bool NeedsFlip()
    {
        bool leftFacing = previousMovement.Count > 0 ? previousMovement.Peek().x < 0 : false;
        foreach (Vector3 movement in previousMovement)
        {
            if (leftFacing && movement.x > 0)
                return false;
            else if ((leftFacing == false) && movement.x < 0)
                return false;
        }

        return true;
    }

    private bool ObservingPlayer()
    {
        if (currentDetectionLevel >= StayObservingPlayerThreshold)
            return true;
        return false;
    }

    /// <summary>
    /// The order of steps matters. OverworldBehaviour must be set before the speeds are read. The
    /// shadow radius uses the unscaled interact radius, but Instantiate runs after the ambush
    /// scaling, so colliderSize and navigation see the enlarged radius.
    /// </summary>
    public virtual void AssignMonster(GameObject monster, EMonsterShift shift, List<Collider2D> colliders, bool isPlacedOnHeight, MonsterEncounter encounter, MonsterGroup group)
    {
        MonsterGroup = group;
        MonsterGroupTrigger.Group = group;
        this.Monster = monster.GetComponent<Monster>();
        UpdateShift(shift);
        name += "_" + Monster.Name;

        OverworldBehaviour = monster.GetComponent<OverworldMonsterBehaviour>();
        UpdateLevelText(encounter);
        
        if (LevelGenerator.Instance != null && LevelGenerator.Instance.Map != null)
            LevelGenerator.Instance.Map.MonsterGroupInteractables.Add(MonsterGroupTrigger);

        IsOnHeight = isPlacedOnHeight;
        
        if (IsOnHeight)
        {
            MonsterCollider.gameObject.layer = LAYER_ON_HEIGHTS;
            InteractCollider.gameObject.layer = LAYER_ON_HEIGHTS;

            SneakmeterFill.sortingOrder = 4;
            SneakmeterBG.sortingOrder = 3;
        }
        
        // For an interact radius of 10, the shadow gets an outer radius of 16 and an inner radius
        // of 8.
        MonsterShadow.pointLightOuterRadius = InteractCollider.radius + 6f;
        MonsterShadow.pointLightInnerRadius = MonsterShadow.pointLightOuterRadius / 2;
        
        // Top speed is a random pick from the behaviour's range, scaled by the map scale. Idle,
        // PlayerSpotted and StopChasing reset it.
        MaxSpeed = OverworldBehaviour.MovementSpeed.Random() * LevelGenerator.Instance.Map.scale;
        // Set to true when the random draw is at least NoIdleChance.
        willIdleAtDestination = OverworldBehaviour.NoIdleChance <= Random.value ? true : false;

        MonsterWindSource.SetMaxSpeed(OverworldBehaviour.MovementSpeed.Max);

        if (IsAmbushMonster)
        {
            AmbushMonsterTriggerMultiplier = OverworldBehaviour.AmbushMonsterTriggerMultiplier;
            InteractCollider.radius *= AmbushMonsterTriggerMultiplier;
            MonsterShadow.gameObject.SetActive(false);
            Sneakmeter.SetActive(false);
        }
        
        if (MonsterGroup.IsChampion)
            Sneakmeter.SetActive(false);
        
        Instantiate();

        weightedNavigation.Initialize(colliderSize, MovementTargetLayers, MovementTargetLayersOnHeights, colliders);
    }

    /// <summary>
    /// For any shift other than None, a new ShiftedMonsterDisplay component is added to the
    /// renderer object on each call.
    /// </summary>
    public void UpdateShift(EMonsterShift shift)
    {
        Shift = shift;
        if (Shift != EMonsterShift.None)
        {
            monsterRenderer.gameObject.AddComponent<ShiftedMonsterDisplay>().SetShift(Monster, Shift,
                ShiftedMonsterDisplay.ESpriteType.Overworld);
        }
    }
    /// <summary>
    /// Encounter kind is Boss for boss encounters, MiniBoss for deity encounters, and Normal
    /// otherwise. Every combat modifier can adjust the stagger list before the preview shows it.
    /// </summary>
    public void SetPoise(int damageAmount, bool hasHighGround)
    {
        List<StaggerDefine> displayStagger = Monster.GetComponent<SkillManager>().GetOverworldDislayStagger(MonsterGroup.EncounterData.IsBossEncounter ? EMonsterKind.Boss : (MonsterGroup.EncounterData.IsDeityEncounter ? EMonsterKind.MiniBoss : EMonsterKind.Normal), MonsterGroup.EncounterData.Level);
        foreach (var combatModifier in MonsterGroup.EncounterData.CombatModifiers)
        {
            combatModifier.ModifyOverworldPoisePreview(Monster, displayStagger);
        }
        
        Poise.SetPoise(displayStagger, damageAmount, hasHighGround);
    }

    public void UpdateLevelText(MonsterEncounter encounter)
    {
        LevelText.gameObject.SetActive(!(encounter.EncounterType == MonsterEncounter.EEncounterType.Ambush));
        LevelText.text = Loca.TEXT_FORMAT("{0}", encounter.Level);
    }
    
    /// <summary>
    /// Navigation is resampled at most once per interval, and the cached vector is reused in
    /// between. A zero vector picks a new destination and returns straight up for this call,
    /// leaving currentDirection and the history unchanged.
    /// </summary>
    private Vector3 ChooseDirection()
    {
        if (Time.fixedTime - currentDirectionTimepoint > TimeBetweenCurrentDirectionChanges)
        {
            currentDirectionVector = weightedNavigation.GetDirection();
            currentDirectionTimepoint = Time.fixedTime;
        }

        if (currentDirectionVector == Vector3.zero)
        {
            MovingPullSpot = ChooseNewDestination();
            return Vector3.up;
        }

        currentDirection = DetermineDirection(currentDirectionVector);
        previousMovement.Enqueue(currentDirectionVector);
        if (previousMovement.Count > 5)
        {
            previousMovement.Dequeue();
        }
        
        return currentDirectionVector;
    }

    /// <summary>
    /// Each new destination also rerolls whether the monster will idle on arrival.
    /// </summary>
    protected virtual Vector3 ChooseNewDestination() {
        DetermineIdleAtDestination();
        return MonsterGroup.GetNewDestination(gameObject);
    }

    /// <summary>
    /// Rerolls top speed, then holds velocity at zero every frame until the wait is over. The wait
    /// keeps going for as long as the group is being void blitzed. The handle is cleared last so
    /// SetIdle can start a new timer.
    /// </summary>
    private IEnumerator Idle(float secondsToWait) {
        MaxSpeed = OverworldBehaviour.MovementSpeed.Random() * LevelGenerator.Instance.Map.scale;
        float currentTime = 0;

        while (currentTime < secondsToWait || MonsterGroup.IsBeingVoidBlitzed) {
            Rigidbody.linearVelocity = Vector2.zero;
            currentTime += Time.deltaTime;
            yield return null;
        }
        State.SetState(EOverworldMonsterState.Moving);
        idle = null;
    }

    private void DetermineIdleAtDestination()
    {
        if (OverworldBehaviour == null) return;

        var randomChance = Random.value;
        // Set to true when the random draw is at most NoIdleChance.
        willIdleAtDestination = randomChance <=  OverworldBehaviour.NoIdleChance ? true : false;
    }
    
    /// <summary>
    /// Compares the current position with the one from 15 frames earlier. If a non-idle monster
    /// moved less than MaxSpeed / 15, the destination is set to its own position, so the next
    /// CheckState counts it as arrived and picks a new spot. With MaxSpeed 60, less than 4 units
    /// over 15 frames counts as stuck.
    /// </summary>
    private void CheckForStuckPosition()
    {
        int queueLength = 15;
        if (previousPositions.Count < queueLength)
        {
            previousPositions.Enqueue(transform.position);
            return;
        }
        
        previousPositions.Enqueue(transform.position);
        Vector3 position = previousPositions.Dequeue();

        var isStuck = !State.IsState(EOverworldMonsterState.Idle) && Vector3.Distance(transform.position, position) < MaxSpeed / queueLength ? true : false;
        if (isStuck)
        {
            previousPositions.Clear();
            MovingPullSpot = transform.position;
        }   
    }

    /// <summary>
    /// Only runs while moving or chasing. The first entry switches the clip at once, and the window
    /// then fills to four. After that, the clip changes only when the current direction or the last
    /// animated direction is absent from the window. Directions that alternate inside the window
    /// therefore keep the current clip.
    /// </summary>
    private void CheckForAnimationUpdate()
    {
        if (!State.IsState(EOverworldMonsterState.Idle) && !State.IsState(EOverworldMonsterState.PlayerSpotted))
        {
            if (previousDirections.Count == 0)
            {
                UpdateAnimation(true);
                previousDirections.Enqueue(currentDirection);
            }
            else if (previousDirections.Count < 4)
            {
                previousDirections.Enqueue(currentDirection);
            }
            else
            {
                if (!previousDirections.Contains(currentDirection) || !previousDirections.Contains(currentAnimationDirection))
                {
                    UpdateAnimation(true);
                }
                
                if (NeedsFlip())
                {
                    Flip(currentDirectionVector);
                }
                
                previousDirections.Dequeue();
                previousDirections.Enqueue(currentDirection);
            }
        }
    }

    /// <summary>
    /// Mirrors the sprite pivot by the sign of x. Zero x keeps the current facing.
    /// </summary>
    protected void Flip(Vector3 movement)
    {
        if (movement.x < 0)
            PivotGO.transform.localScale = new Vector3(-1, PivotGO.transform.localScale.y, PivotGO.transform.localScale.z);
        else if (movement.x > 0)
            PivotGO.transform.localScale = new Vector3(1, PivotGO.transform.localScale.y, PivotGO.transform.localScale.z);
    }

    /// <summary>
    /// EDirection.None yields a null clip, which UpdateAnimation skips.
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
        }
        return clip;
    }

    /// <summary>
    /// Replays only when the clip differs, so a looping clip is not restarted. The flip is applied
    /// on every call.
    /// </summary>
    protected virtual void UpdateAnimation(bool isMoving)
    {
        currentAnimationDirection = currentDirection;
        var clip = GetAnimationClip(isMoving, currentDirection);
        if (clip != null && clip != Animator.Clip)
        {
            Animator.Play(clip, GetAnimatorSpeed());
        }

        Flip(currentDirectionVector);
    }

    /// <summary>
    /// Angle from up ranges from 0 to 180, so left and right both map to Horizontal and Flip
    /// handles the side. For example, (1,1) is 45° and gives Top, (1,0) is 90° and gives
    /// Horizontal, and (1,-1) is 135° and gives Down.
    /// </summary>
    EDirection DetermineDirection(Vector2 input) {
        if (input == Vector2.zero) return EDirection.None;

        float angle = Vector2.Angle(Vector2.up, input);

        if (angle <= 72f) return EDirection.Top;
        if (angle <= 108) return EDirection.Horizontal;
        return EDirection.Down;
    }

    /// <summary>
    /// angle is the gap in degrees between facing and the direction to the player; 0 becomes 1 so
    /// it can divide. The distance term runs from 1 at zero distance to 0 at DetectionZoneRadius
    /// minus colliderSize. For example, with the defaults, angle 30 and a distance term of 0.5 give
    /// 0.1 + 1.5 = 1.6, which is capped to 1.5 per second. The fill bar is 48 wide at full and
    /// always 4 high.
    /// </summary>
    void IncreaseSneakMeter(float angle, float distance)
    {
        if (angle == 0) angle = 1;

        if (!monsterRenderer.isVisible || !GameStateManager.Instance.IsExploring)
            return;

        float distanceIncrease =
            1f - Mathf.Clamp(distance / (DetectionZoneRadius - colliderSize), 0f, 1f);
        
        currentDetectionLevel = Mathf.Clamp(
            currentDetectionLevel + Mathf.Min( (1f / angle * ( SneakIncrease)) + (distanceIncrease * SneakIncrease),
                MaximumSneakMeterIncreasePerSecond) * Time.deltaTime, 0f, 1f);
        SneakmeterFill.size = (currentDetectionLevel * new Vector2(48, 0) + new Vector2(0, 4));
        
        if (currentDetectionLevel == 1f)
            PlayerSpotted();
    }

    /// <summary>
    /// With the default decrease, a full meter empties in one second.
    /// </summary>
    void DecreaseSneakMeter()
    {
        currentDetectionLevel = Mathf.Clamp(currentDetectionLevel - SneakDecrease * Time.deltaTime, 0f, 1f);
        SneakmeterFill.size = (currentDetectionLevel * new Vector2(48, 0) + new Vector2(0, 4));
    }

    /**
     * Check spotted by player
     * 1) Check if target in angle
     * 2) Check if other object is in the way
     * 3) Increase detect value based on existiong components
     */
    private void CheckPlayerSpotted(Vector3 movementDirection)
    {
        // During the cooldown, the meter drains while exploring or dashing, and detection is
        // skipped. A blocked line of sight also drains it. Angles are measured clockwise from up,
        // from 0 to 360: for negative x they become 360 minus the angle, so left is 270. The first
        // collider found in the detection circle is taken as the target.
        if (GameStateManager.Instance.IsTargetingForVoidBlitz ||  GameStateManager.Instance.IsMenu || PlayerController.Instance.IsInMonsterMode) return;

        if (PlayerSpottedCooldown > 0) 
        {
            if (GameStateManager.Instance.IsExploring || PlayerMovementController.Instance.IsDashing) 
            {
                DecreaseSneakMeter();
                return;
            }
        }
        
        if (ObjectBetweenPlayerAndMonster())
        {
            DecreaseSneakMeter();
            return;
        }

        if (MonsterGroup.IsChampion) {
            DynamicTutorialManager.Instance.ShowTutorial(ETutorial.ChampionIntroductionExploration);
        }

        int[] spotAreaBoundaries = weightedNavigation.GetNeighbourVectors(movementDirection, 80);
        
        var contactFilter = new ContactFilter2D();
        contactFilter.SetLayerMask(IsOnHeight ? MovementTargetLayersOnHeights : MovementTargetLayers);

        List<Collider2D> targets = new List<Collider2D>();
        Physics2D.OverlapCircle(transform.position, DetectionZoneRadius, contactFilter, targets);

        if (targets.Count > 0)
        {
            float movementAngle = Vector3.Angle(Vector3.up, movementDirection);

            if (movementDirection != Vector3.down && movementDirection != Vector3.up)
            {
                if (movementDirection.x < 0)
                {
                    movementAngle = 360 - movementAngle;
                }
            }
            
            
            // calculate angle to player and distance
            Vector3 directionToPlayer = (targets[0].transform.position - transform.position).normalized;
            float distance = Vector3.Distance(targets[0].transform.position, transform.position);
            float angle = Vector3.Angle(Vector3.up, directionToPlayer);
            if (directionToPlayer != Vector3.down && directionToPlayer != Vector3.up)
            {
                if (directionToPlayer.x < 0)
                {
                    angle = 360 - angle;
                }
            }
            
            // Bounds that wrap past 0 are handled by the else branch. For example, bounds 320 and
            // 40 accept 350 and 10 but reject 180.
            if (spotAreaBoundaries[0] < spotAreaBoundaries[1])
            {
                if (angle > spotAreaBoundaries[0] && angle < spotAreaBoundaries[1])
                {
                    IncreaseSneakMeter(Mathf.Abs(movementAngle - angle), distance);
                }
                else
                {
                    DecreaseSneakMeter();
                }
            }
            else
            {
                if (angle > spotAreaBoundaries[0] || angle < spotAreaBoundaries[1])
                {
                    IncreaseSneakMeter(Mathf.Abs(movementAngle - angle), distance);
                }
                else
                {
                    DecreaseSneakMeter();
                }
            }
            
            return;
        }

        DecreaseSneakMeter();
    }

    /// <summary>
    /// On heights, one ray is cast and a hit counts as blocking if it is neither the player nor
    /// this monster. Otherwise all hits except this monster are gathered, and only the first
    /// remaining hit is checked against the player.
    /// </summary>
    public bool ObjectBetweenPlayerAndMonster()
    {
        Vector3 vec = PlayerMovementController.Instance.transform.position - transform.position;
        float distance = vec.magnitude;

        if (IsOnHeight)
        {
            RaycastHit2D hitRayCast2D = Physics2D.Raycast(
                transform.position,
                vec,
                distance,
                RayCastLayerMaskForCheckingIfPlayerIsVisibleOnHeights);
            
            return hitRayCast2D.collider != null && hitRayCast2D.collider.gameObject != PlayerMovementController.Instance.gameObject && hitRayCast2D.collider.gameObject != gameObject;
        }
        else
        {
            List<RaycastHit2D> hits = Physics2D.RaycastAll(
                    transform.transform.position,
                    vec,
                    distance,
                    RayCastLayerMaskForCheckingIfPlayerIsVisible)
                .ToList().FindAll(x => x.collider != null && x.collider.gameObject != gameObject);
            
            if (hits.Count > 0)
            {
                if (hits[0].collider.gameObject != PlayerMovementController.Instance.gameObject)
                {
                    if (hits[0].collider.gameObject != gameObject)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Stops any idle timer so it cannot switch the monster back to Moving. It raises top speed
    /// above the normal range and starts the timed PlayerSpotted state. The VFX is placed 64 units
    /// above the sprite.
    /// </summary>
    public virtual void PlayerSpotted()
    {
        if (idle != null) {
            StopCoroutine(idle);
            idle = null;
        }

        MaxSpeed = OverworldBehaviour.MovementSpeed.Max * MultiplierOfSpeedWhenSpotted * LevelGenerator.Instance.Map.scale;
        
        VFX.Play(Prefabs.Instance.VFXPlayerSpotted, SpriteGO.transform.position + new Vector3(0, 64, 0));
        State.SetState(EOverworldMonsterState.PlayerSpotted, PlayerSpottedTime);
    
        DynamicTutorialManager.Instance.ShowTutorial(ETutorial.FirstTimeMonsterSpotsPlayer);
    }

    /// <summary>
    /// Returns to wandering at the slowest speed in the range. The 3-second cooldown keeps the
    /// monster from spotting or observing the player again right away.
    /// </summary>
    public void StopChasing()
    {
        Rigidbody.linearVelocity = Vector2.zero;
        State.SetState(EOverworldMonsterState.Moving);
        MaxSpeed = OverworldBehaviour.MovementSpeed.Min * LevelGenerator.Instance.Map.scale;

        PlayerSpottedCooldown = 3f;
    }
    
    /// <summary>
    /// Ramps toward MaxSpeed at smoothing per second. Going up, speed is clamped to MaxSpeed; going
    /// down, Mathf.Max stops at MaxSpeed, for example after StopChasing lowers it. For example,
    /// from 0 to 100 at 300 per second and 60 fps takes 20 frames.
    /// </summary>
    private void UpdateSpeed()
    {
        if (!State.IsState(EOverworldMonsterState.Idle) && !State.IsState(EOverworldMonsterState.PlayerSpotted))
        {
            if (State.IsState(EOverworldMonsterState.Chasing) || Vector2.Distance(transform.position, MovingPullSpot) >= DistanceToDestination)
            {
                if (currentSpeed < MaxSpeed)
                {
                    currentSpeed = Mathf.Clamp(currentSpeed + smoothing * Time.deltaTime, 0, MaxSpeed);
                }
                else
                {
                    currentSpeed = Mathf.Max(currentSpeed - smoothing * Time.deltaTime, MaxSpeed);
                }
                
                Animator.Speed = GetAnimatorSpeed();
            }
        }
    }

    /// <summary>
    /// States other than Moving and Chasing play at normal speed.
    /// </summary>
    protected float GetAnimatorSpeed()
    {
        if (State.IsState(EOverworldMonsterState.Chasing) || State.IsState(EOverworldMonsterState.Moving))
            return currentSpeed / (LevelGenerator.Instance.Map.scale * AnimationSpeedDivider);
        
        return 1;
    }

    /// <summary>
    /// For a champion within 230 units of the player, the tutorial follows the monster's position
    /// when ShowTutorial returns true.
    /// </summary>
    private void CheckForUtilityFunctions()
    {
        bool followNearbyMonsters = MonsterGroup.IsChampion && Vector2.Distance(transform.position, PlayerMovementController.Instance.transform.position) < 230f;
        if (followNearbyMonsters && DynamicTutorialManager.Instance.ShowTutorial(ETutorial.ChampionIntroductionExploration))
        {
            DynamicTutorialManager.Instance.FollowTarget(transform.position);
        }
    }

    /// <summary>
    /// State IDs for the state machine. Only PlayerSpotted is given a duration when it is set.
    /// </summary>
    public enum EOverworldMonsterState
    {
        Idle,
        Moving,
        PlayerSpotted,
        Chasing
    }
}
