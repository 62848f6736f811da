/*
 * Moves the overworld player: walking from stored input each frame, dashes that can carry over
 * gaps, a coyote-time window followed by a fall, grappling, cutscene paths, void blitz, teleports
 * and spawning, and it saves and restores the position. Update turns the value passed to
 * SetMovementInput into Rigidbody velocity, while each timed action runs as one coroutine kept in
 * actionRoutine, which StopAction cancels before the next starts. While an action runs, its flag
 * makes Update return early, and a GameStateManager state layer keyed on this object holds the
 * game in InCinematic until the action ends. Height is a z value (0 on the ground, HeightZ on a
 * plateau) mirrored in HeightColliderSwitch, and map lookups for a player on a height are shifted
 * down by HeightTileOffset tiles first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMovementController : MonoBehaviour, ISaveFile
{
    /// <summary>
    /// Facing rows for animations, picked by angle from up alone, so left and right share a value
    /// and are told apart by the sign GetScaleMultiplier returns.
    /// </summary>
    public enum EDirection
    {
        None,
        Top,
        TopDiagonal,
        Horizontal,
        DownDiagonal,
        Down
    }

    /// <summary>
    /// Set by the first instance in Awake; any later instance destroys its own GameObject, and only
    /// the live instance clears it again in OnDestroy.
    /// </summary>
    public static PlayerMovementController Instance { get; private set; }

    #region Settings
    [Header("Movement Settings")]
    public float MovementSpeed = 128f;
    public float FastModeSpeed = 192f;
    public float CutsceneMovementSpeed = 96f;

    [Header("Dash Settings")]
    public float DashSpeed = 384f;
    public float DashDuration = 0.25f;
    /// <summary>
    /// Counted down in Update with scaled time; InitializeDash refuses while it is above zero,
    /// unless the dash chains from coyote time.
    /// </summary>
    public float DashCooldown = 0.2f;
    /// <summary>
    /// Sets the grapple's travel time as distance / speed, e.g. a hook 256 units away is reached in
    /// 0.5 s.
    /// </summary>
    public float GrapplingHookSpeed = 512f;
    [Tooltip("Time after a dash ended over a gap, in which another dash can still be started before the player falls")]
    public float CoyoteTime = 0.15f;
    /// <summary>
    /// Length of the lerp in Fall, both when dropping off a height and when returning to
    /// lastSafePosition.
    /// </summary>
    public float FallDuration = 0.4f;

    [Header("Teleport Settings")]
    public float TeleportAnticipationDuration = 0.4f;
    public float TeleportArrivalDuration = 0.4f;
    /// <summary>
    /// Added to PlayerController's AetherBlitzCombatDelay before the monster group's combat starts.
    /// </summary>
    public float VoidBlitzArrivalDelay = 0.3f;

    [Header("Height Settings")]
    public float HeightZ = 3f;
    [Tooltip("Height tiles are drawn this many tiles above their data position")]
    public int HeightTileOffset = 2;
    #endregion

    #region References - Self
    [Header("References - Self")]
    public PlayerAnimator PlayerAnimator;
    public GameObject Shadow;
    public Transform SpriteTransform;
    public Collider2D Collider2D;
    public WwisePlayerSounds WwisePlayerSounds;
    public PlayerVfxController VfxController;
    /// <summary>
    /// Falls back to GetComponent in Awake when not assigned.
    /// </summary>
    [SerializeField] private Rigidbody2D Rigidbody;
    /// <summary>
    /// Starting value of the cached terrain, returned by GetTerrain until a map tile with a terrain
    /// is found; Spawn resets the cache to it.
    /// </summary>
    [Tooltip("Terrain reported where the map has no data under the player (premade scenes)")]
    public TilemapTerrain DefaultTerrain;
    #endregion

    #region State
    /// <summary>
    /// While a dash runs, Update starts the interaction of every entry here that can be interacted
    /// with.
    /// </summary>
    public List<BreakableInteraction> InsideBreakableInteractions { get; } = new List<BreakableInteraction>();

    public bool PlayerLocked { get; private set; }
    public bool DisableWalkAnimation { get; set; }
    public bool IsMoving { get; private set; }
    public bool IsDashing { get; private set; }
    public bool IsTeleporting { get; private set; }
    public bool IsFalling { get; private set; }
    public bool IsInCoyoteTime { get; private set; }
    /// <summary>
    /// Recomputed every movement frame and when coyote time begins; InitializeDash copies it and
    /// AutoDashEndPosition before the dash starts.
    /// </summary>
    public bool CanAutoDash { get; private set; }
    public Vector3 AutoDashEndPosition { get; private set; }
    public Vector2 MovementDirection { get; private set; }
    public Vector2 LastMovedDirection { get; private set; } = Vector2.down;

    /// <summary>
    /// Derived from z alone, so every method that writes z also decides the level.
    /// </summary>
    public bool IsOnHeight => transform.position.z >= HeightZ - 1f;

    public bool CanMove => !PlayerLocked && !isSpawning && !IsDashing && !IsTeleporting && !IsFalling && !isInCutscene
                           && GameStateManager.Instance.IsExploring;

    /// <summary>
    /// Unlike CanMove it allows a running dash and doesn't ask for the exploring state, so a void
    /// blitz can begin mid-dash; StartVoidBlitz cancels the dash.
    /// </summary>
    public bool CanVoidBlitz => !PlayerLocked && !isSpawning && !IsTeleporting && !IsFalling && !isInCutscene
                                && !PlayerController.Instance.IsInMonsterMode;

    private Vector2 movementInput;
    private bool isSpawning;
    private bool isInCutscene;
    private bool isInFastMode;
    private bool isTargetingForVoidBlitz;
    /// <summary>
    /// Whether the player was already locked when targeting began, so StopVoidBlitzTargeting
    /// unlocks only in that case.
    /// </summary>
    private bool lockedForVoidBlitz;
    private float dashCooldownTimer;
    /// <summary>
    /// Last position found walkable on the player's current level; Fall returns here when there is
    /// no ground below.
    /// </summary>
    private Vector3 lastSafePosition;
    private TilemapTerrain currentTerrain;
    private OverworldMonster voidBlitzTarget;
    /// <summary>
    /// The one running timed action; StopAction stops it so two actions never move the transform at
    /// the same time.
    /// </summary>
    private Coroutine actionRoutine;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        if (Rigidbody == null)
        {
            Rigidbody = GetComponent<Rigidbody2D>();
        }
        if (Collider2D == null)
        {
            Collider2D = GetComponent<Collider2D>();
        }
        // The default terrain and the start position serve until the first map lookup and the
        // first walkable frame.
        currentTerrain = DefaultTerrain;
        lastSafePosition = transform.position;
    }

    private void Start()
    {
        // Subscribing in Start matters for scene loads: SceneLoader waits one frame after loading
        // so this subscription exists before it loads save data.
        GameController.Instance.PlayerCharacter = this;
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        // A duplicate destroyed in Awake leaves Instance and the save subscription of the live
        // player alone.
        if (Instance == this)
        {
            Instance = null;
            UnSubscribeFromSaveFileManager();
        }
    }

    private void Update()
    {
        // Scaled time, so slow motion stretches the cooldown too.
        if (dashCooldownTimer > 0f)
        {
            dashCooldownTimer -= Time.deltaTime;
        }

        // The Dash coroutine sets velocity itself; Update only breaks breakables in reach and
        // returns.
        if (IsDashing)
        {
            BreakBreakablesWhileDashing();
            return;
        }

        // These states are driven by their coroutines or by coyote time; returning early keeps
        // Update from overwriting the velocity and animation they set.
        if (IsTeleporting || IsFalling || isInCutscene || IsInCoyoteTime)
        {
            return;
        }

        // When movement is blocked (locked, spawning, or not exploring) velocity and direction are
        // zeroed every frame so the player stands still.
        if (!CanMove)
        {
            SetVelocity(Vector2.zero);
            IsMoving = false;
            MovementDirection = Vector2.zero;
            CanAutoDash = false;
            UpdateAnimation();
            return;
        }

        // Clamping keeps a diagonal keyboard input of (1,1) at magnitude 1 instead of 1.41, while
        // smaller analog values keep their reduced speed.
        Vector2 input = Vector2.ClampMagnitude(movementInput, 1f);
        IsMoving = input.sqrMagnitude > 0.0001f;
        MovementDirection = IsMoving ? input.normalized : Vector2.zero;

        if (IsMoving)
        {
            LastMovedDirection = MovementDirection;
        }
        else if (isInFastMode)
        {
            EndFastMode();
        }

        SetVelocity(input * (isInFastMode ? FastModeSpeed : MovementSpeed));

        // Only frames on a walkable tile of the current level move the safe position that Fall
        // returns to.
        if (IsWalkable(transform.position, IsOnHeight))
        {
            lastSafePosition = transform.position;
        }

        // Runs after the facing update so the gap check looks ahead in the new direction.
        UpdateAutoDash();
        UpdateAnimation();
    }
    #endregion

    #region Movement
    public void SetMovementInput(Vector2 input)
    {
        movementInput = input;
    }

    /// <summary>
    /// Reads the Move action's current value, so a direction held through a cutscene takes effect
    /// at once without a new input event.
    /// </summary>
    public void StartMovement()
    {
        isInCutscene = false;
        movementInput = PlayerController.Instance != null ? PlayerController.Instance.Input.Main.Move.ReadValue<Vector2>() : Vector2.zero;
    }

    /// <summary>
    /// Stops the player where it stands.
    /// </summary>
    /// <param name="playIdleAnimation">Switch to the idle animation (facing lookDirection if given)</param>
    /// <param name="stopDash">Also cancel a running dash, teleport or fall</param>
    /// <param name="lookDirection">Direction the player turns to, e.g. towards an interactable</param>
    public void StopMovement(bool playIdleAnimation = false, bool stopDash = false, Vector3 lookDirection = default)
    {
        movementInput = Vector2.zero;
        IsMoving = false;
        MovementDirection = Vector2.zero;
        SetVelocity(Vector2.zero);

        if (isInFastMode)
        {
            EndFastMode();
        }

        // This branch runs only for a dash or coyote time: it snaps z and the height colliders to
        // the current level and removes the state layer the dash added.
        if (stopDash && (IsDashing || IsInCoyoteTime))
        {
            StopAction();
            IsDashing = false;
            IsInCoyoteTime = false;
            transform.position = new Vector3(transform.position.x, transform.position.y, IsOnHeight ? HeightZ : 0f);
            SetHeight(IsOnHeight);
            GameStateManager.Instance.RemoveStateLayer(this);
        }

        Vector2 look = lookDirection;
        // The default zero lookDirection keeps the current facing.
        if (look.sqrMagnitude > 0.0001f)
        {
            LastMovedDirection = look.normalized;
        }

        if (playIdleAnimation)
        {
            PlayerAnimator.Play(PlayerAnimator.EAnim.Idle, DetermineDirection(LastMovedDirection), 0, GetScaleMultiplier(LastMovedDirection));
        }
    }

    /// <summary>
    /// Locking stops movement at once; unlocking only clears the flag, and since StopMovement
    /// cleared the stored input, walking resumes with the next SetMovementInput.
    /// </summary>
    public void LockPlayer(bool locked)
    {
        PlayerLocked = locked;
        if (locked)
        {
            StopMovement();
            UpdateAnimation();
        }
    }

    /// <summary>
    /// Does nothing without a Rigidbody.
    /// </summary>
    private void SetVelocity(Vector2 velocity)
    {
        if (Rigidbody != null)
        {
            Rigidbody.linearVelocity = velocity;
        }
    }

    private void UpdateAnimation()
    {
        // These animations play to the end; walk and idle don't replace them.
        if (PlayerAnimator.IsPlayingSpawnAnimation() || PlayerAnimator.IsPlayingShrineAnimation() || PlayerAnimator.IsPlayingStartRunAnimation())
        {
            return;
        }

        if (IsMoving && !DisableWalkAnimation)
        {
            EDirection direction = DetermineDirection(MovementDirection);
            bool isRunning = PlayerAnimator.CurrentAnimation == PlayerAnimator.EAnim.Run;
            // Play is only called when the animation or the row changes, not every frame of a run.
            if (!isRunning || PlayerAnimator.CurrentDirection != direction)
            {
                PlayerAnimator.Play(PlayerAnimator.EAnim.Run, direction, isRunning ? 1f : 0f, GetScaleMultiplier(MovementDirection));
            }
        }
        else if (PlayerAnimator.CurrentAnimation == PlayerAnimator.EAnim.Run)
        {
            PlayerAnimator.Play(PlayerAnimator.EAnim.Idle, PlayerAnimator.CurrentDirection);
        }
    }

    private void EndFastMode()
    {
        isInFastMode = false;
        VfxController.EndFastMode(LastMovedDirection);
    }
    #endregion

    #region Dash
    /// <summary>
    /// Example: a dash ends over water, coyote time starts for 0.15 s, and a press in that window
    /// with CanAutoDash true chains a new dash past CanMove and the cooldown.
    /// </summary>
    public void InitializeDash()
    {
        bool canChainDash = IsInCoyoteTime && CanAutoDash;
        if (!canChainDash && (!CanMove || dashCooldownTimer > 0f))
        {
            return;
        }

        // Without input the dash goes the way the player faces.
        Vector2 direction = movementInput.sqrMagnitude > 0.0001f ? movementInput.normalized : LastMovedDirection;
        LastMovedDirection = direction;

        // Copied here because Dash clears CanAutoDash as its first step.
        bool autoDash = CanAutoDash;
        Vector3 autoDashTarget = AutoDashEndPosition;

        StopAction();
        // StopAction doesn't clear this flag, so stopping a coyote routine here needs it cleared
        // by hand.
        IsInCoyoteTime = false;
        actionRoutine = StartCoroutine(Dash(direction, autoDash, autoDashTarget));
    }

    private IEnumerator Dash(Vector2 direction, bool autoDash, Vector3 autoDashTarget)
    {
        IsDashing = true;
        CanAutoDash = false;
        // A chained dash still holds the layer from the dash before, whose coyote routine never
        // removed it.
        if (!GameStateManager.Instance.HasStateLayer(this))
        {
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
        }

        EDirection animationDirection = DetermineDirection(direction);
        PlayerAnimator.Play(PlayerAnimator.EAnim.DashTransition, animationDirection, 0, GetScaleMultiplier(direction));
        VfxController.SpawnVfx(EPlayerVfxType.DashEffect, transform.position, direction);
        WwisePlayerSounds.PlayDash();

        float time = 0f;
        if (autoDash)
        {
            // Dash over a gap: the colliders of the gap are passed, the dash lands on the target
            SetVelocity(Vector2.zero);
            Vector3 start = transform.position;
            // The lerp takes at least DashDuration; a target 192 units away gives 192 / 384 = 0.5
            // s, longer than 0.25, so 0.5 s.
            float duration = Mathf.Max(DashDuration, Vector2.Distance(start, autoDashTarget) / DashSpeed);
            while (time < duration)
            {
                time += Time.deltaTime;
                Vector3 position = Vector3.Lerp(start, autoDashTarget, time / duration);
                // z stays at its starting value so the level doesn't change mid-dash.
                transform.position = new Vector3(position.x, position.y, start.z);
                yield return null;
            }
        }
        else
        {
            if (IsOnHeight && HeightColliderSwitch.Instance != null)
            {
                // the rim of a plateau holds walking, not a dash: past it the player falls to the ground
                HeightColliderSwitch.Instance.HeightCollider.enabled = false;
            }
            while (time < DashDuration)
            {
                SetVelocity(direction * DashSpeed);
                time += Time.deltaTime;
                yield return null;
            }
        }

        SetVelocity(Vector2.zero);
        IsDashing = false;
        // actionRoutine is cleared before a coyote routine may replace it, so StopAction never
        // stops this finished dash.
        dashCooldownTimer = DashCooldown;
        actionRoutine = null;

        // Landing on an unwalkable tile starts coyote time and then a fall; the state layer stays
        // until FinishDash runs.
        if (!IsWalkable(transform.position, IsOnHeight))
        {
            actionRoutine = StartCoroutine(CoyoteTimeAndFall());
            yield break;
        }

        FinishDash(direction);
    }

    /// <summary>
    /// Shared ending of dash, fall and grapple: syncs the height colliders, releases the state
    /// layer and records a safe position; with movement held it enters or continues fast mode.
    /// </summary>
    private void FinishDash(Vector2 direction)
    {
        SetHeight(IsOnHeight);
        GameStateManager.Instance.RemoveStateLayer(this);
        lastSafePosition = transform.position;

        if (movementInput.sqrMagnitude > 0.0001f)
        {
            // keep on running fast after a dash while the movement is held
            if (isInFastMode)
            {
                VfxController.ContinueFastMode();
            }
            else
            {
                isInFastMode = true;
                VfxController.StartFastMode(direction);
            }
            PlayerAnimator.Play(PlayerAnimator.EAnim.Run, DetermineDirection(direction), 1f, GetScaleMultiplier(direction));
        }
        else
        {
            PlayerAnimator.Play(PlayerAnimator.EAnim.Idle, DetermineDirection(direction), 0, GetScaleMultiplier(direction));
        }
    }

    private IEnumerator CoyoteTimeAndFall()
    {
        IsInCoyoteTime = true;
        // Computed now so InitializeDash can chain a dash over the gap during the window.
        UpdateAutoDash();

        float time = 0f;
        while (time < CoyoteTime)
        {
            time += Time.deltaTime;
            yield return null;
        }
        IsInCoyoteTime = false;
        // After the window no chain dash is possible; the fall follows.
        CanAutoDash = false;

        yield return Fall();
    }

    private IEnumerator Fall()
    {
        IsFalling = true;
        WwisePlayerSounds.PlayCharacterJump();
        PlayerAnimator.Play(PlayerAnimator.EAnim.Fall, DetermineDirection(LastMovedDirection), 0, GetScaleMultiplier(LastMovedDirection));

        Vector3 start = transform.position;
        Vector3 target;
        // Lands on the ground only when on a height and the tile under the drawn position, looked
        // up at ground level, is walkable.
        bool landsOnGround = IsOnHeight && IsWalkable(GetMapPosition(start, true), false);
        if (landsOnGround)
        {
            // Drop from the height onto the ground below
            target = new Vector3(start.x, start.y - HeightTileOffset * GetTileSize(), 0f);
        }
        else
        {
            // Nothing to stand on: return to the last safe position
            target = lastSafePosition;
        }

        float time = 0f;
        while (time < FallDuration)
        {
            time += Time.deltaTime;
            Vector3 position = Vector3.Lerp(start, target, time / FallDuration);
            // z stays at its start until the end, when the target's z decides the level.
            transform.position = new Vector3(position.x, position.y, start.z);
            yield return null;
        }

        SetHeight(target.z > 0f);
        transform.position = new Vector3(target.x, target.y, target.z > 0f ? HeightZ : 0f);
        VfxController.SpawnVfx(EPlayerVfxType.FallDown, transform.position);
        WwisePlayerSounds.PlayCharacterLand();

        IsFalling = false;
        actionRoutine = null;
        // FinishDash also removes the state layer added by the dash that led to this fall.
        FinishDash(LastMovedDirection);
    }

    /// <summary>
    /// Looks one tile ahead in the facing direction; for example, facing right with a map scale of
    /// 16, nextTile is 16 units right and dashEnd 96 units right.
    /// </summary>
    private void UpdateAutoDash()
    {
        CanAutoDash = false;
        Vector2 direction = LastMovedDirection;
        if (direction.sqrMagnitude <= 0.0001f || !HasMap())
        {
            return;
        }

        float tileSize = GetTileSize();
        Vector3 nextTile = transform.position + (Vector3)(direction * tileSize);
        Vector3 dashEnd = transform.position + (Vector3)(direction * DashSpeed * DashDuration);

        // A dash can carry the player over a gap (water, or the space between two heights), if the end of the dash can be walked on
        if (IsGap(nextTile, IsOnHeight) && IsWalkable(dashEnd, IsOnHeight))
        {
            CanAutoDash = true;
            AutoDashEndPosition = dashEnd;
        }
    }

    private void BreakBreakablesWhileDashing()
    {
        // Walks backwards so an entry that removes itself during StartBaseInteraction doesn't
        // shift the entries still to visit.
        for (int i = InsideBreakableInteractions.Count - 1; i >= 0; i--)
        {
            BreakableInteraction breakable = InsideBreakableInteractions[i];
            if (breakable != null && breakable.CanBeInteracted())
            {
                breakable.StartBaseInteraction();
            }
        }
    }
    #endregion

    #region Grappling Hook
    public void StartGrapplingHookAnimation()
    {
        // The focused interactable serves as the hook; a press during a dash or teleport is
        // ignored.
        Interactable hook = PlayerInteractionController.Instance.GetFocusedInteractable;
        if (hook == null || IsDashing || IsTeleporting)
        {
            return;
        }

        StopAction();
        actionRoutine = StartCoroutine(GrappleTo(hook));
    }

    private IEnumerator GrappleTo(Interactable hook)
    {
        IsDashing = true;
        StopMovement();
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);

        Vector3 start = transform.position;
        Vector3 target = hook.GetInteractablePosition();
        Vector2 direction = ((Vector2)(target - start)).normalized;
        LastMovedDirection = direction;

        PlayerAnimator.Play(PlayerAnimator.EAnim.DashTransition, DetermineDirection(direction), 0, GetScaleMultiplier(direction));
        VfxController.SpawnVfx(EPlayerVfxType.DashEffect, start, direction);
        WwisePlayerSounds.PlayDash();

        // At least one frame long, so a hook at the player's position doesn't divide by zero.
        float duration = Mathf.Max(Time.deltaTime, Vector2.Distance(start, target) / GrapplingHookSpeed);
        float time = 0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            Vector3 position = Vector3.Lerp(start, target, time / duration);
            transform.position = new Vector3(position.x, position.y, start.z);
            yield return null;
        }

        // The hook's z decides whether the player ends on a height.
        SetHeight(hook.transform.position.z > 0f);
        transform.position = new Vector3(target.x, target.y, hook.transform.position.z > 0f ? HeightZ : 0f);
        PlayerFollower.Instance.TeleportToPlayer();

        IsDashing = false;
        actionRoutine = null;
        FinishDash(direction);
    }
    #endregion

    #region Cutscene Movement
    /// <summary>
    /// Any running action and dash are stopped first, so the path starts from a resting player.
    /// </summary>
    public void StartCutsceneMovement(CutscenePath path, Action onFinished)
    {
        StopAction();
        StopMovement(false, true);
        actionRoutine = StartCoroutine(CutsceneMovement(path, onFinished));
    }

    private IEnumerator CutsceneMovement(CutscenePath path, Action onFinished)
    {
        isInCutscene = true;
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);

        // For each point: optionally snap to the first one, walk until within 0.5 units, turn
        // idle, then wait its WaitTime.
        for (int i = 0; i < path.PathPoints.Length; i++)
        {
            CutscenePathPoint point = path.PathPoints[i];
            Vector3 target = point.Point.position;

            // Only the first point can be a snap; later points are always walked to.
            if (i == 0 && !path.StartFromCurrentPosition)
            {
                transform.position = new Vector3(target.x, target.y, transform.position.z);
            }

            Vector2 toTarget = target - transform.position;
            while (toTarget.magnitude > 0.5f)
            {
                Vector2 direction = toTarget.normalized;
                EDirection animationDirection = DetermineDirection(direction);
                if (PlayerAnimator.CurrentAnimation != PlayerAnimator.EAnim.Run || PlayerAnimator.CurrentDirection != animationDirection)
                {
                    PlayerAnimator.Play(PlayerAnimator.EAnim.Run, animationDirection, 1f, GetScaleMultiplier(direction));
                }
                LastMovedDirection = direction;

                // MoveTowards caps the step so the player never overshoots, e.g. 96 units/s at 60
                // frames per second moves 1.6 units per frame.
                Vector2 step = Vector2.MoveTowards(transform.position, target, CutsceneMovementSpeed * Time.deltaTime);
                transform.position = new Vector3(step.x, step.y, transform.position.z);
                yield return null;
                toTarget = target - transform.position;
            }

            PlayerAnimator.Play(PlayerAnimator.EAnim.Idle, DetermineDirection(LastMovedDirection));
            if (point.WaitTime > 0f)
            {
                // WaitForSeconds runs in scaled time.
                yield return new WaitForSeconds(point.WaitTime);
            }
        }

        // The state layer is removed before onFinished runs, so the callback sees the game out of
        // the cinematic state.
        isInCutscene = false;
        actionRoutine = null;
        GameStateManager.Instance.RemoveStateLayer(this);
        onFinished?.Invoke();
    }
    #endregion

    #region Void Blitz
    public bool IsTargetingForVoidBlitz()
    {
        return isTargetingForVoidBlitz;
    }

    /// <summary>
    /// With release true it ends targeting and hides the poise; otherwise it starts targeting and
    /// remembers whether the player was locked.
    /// </summary>
    public void ForceAethermancerToUseVoidBlitzOnGroup(bool release = false)
    {
        if (release)
        {
            isTargetingForVoidBlitz = false;
            lockedForVoidBlitz = false;
            ClearVoidBlitzTarget();
            return;
        }

        isTargetingForVoidBlitz = true;
        lockedForVoidBlitz = PlayerLocked;
        WwisePlayerSounds.PlayVoidBlitzTargetStart();
    }

    public void SetVoidBlitzTarget(OverworldMonster monster)
    {
        // Selecting the same monster again replays neither the poise display nor the sound.
        if (monster == voidBlitzTarget)
        {
            return;
        }

        ClearVoidBlitzTarget();
        voidBlitzTarget = monster;
        voidBlitzTarget.ShowPoise(true, 2, PlayerController.Instance.HasHeightAdvantage);
        WwisePlayerSounds.PlayVoidBlitzTargetSwitch();
    }

    public void StopVoidBlitzTargeting()
    {
        isTargetingForVoidBlitz = false;
        ClearVoidBlitzTarget();

        if (lockedForVoidBlitz)
        {
            lockedForVoidBlitz = false;
            LockPlayer(false);
        }
    }

    /// <summary>
    /// Ends targeting, cancels any dash or action and starts the blitz.
    /// </summary>
    public void StartVoidBlitz(MonsterGroup group, OverworldMonster target)
    {
        isTargetingForVoidBlitz = false;
        lockedForVoidBlitz = false;
        ClearVoidBlitzTarget();

        StopAction();
        IsDashing = false;
        IsInCoyoteTime = false;
        StopMovement();
        actionRoutine = StartCoroutine(VoidBlitz(group, target));
    }

    /// <summary>
    /// Disappears for at least the anticipation time, jumps to the target plus PlayerController's
    /// offset keeping z, appears, waits, releases the state layer, then starts the group's combat.
    /// </summary>
    private IEnumerator VoidBlitz(MonsterGroup group, OverworldMonster target)
    {
        IsTeleporting = true;
        if (!GameStateManager.Instance.HasStateLayer(this))
        {
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
        }

        group.IsBeingVoidBlitzed = true;
        group.StartVoidBlitz();

        Vector2 direction = target.transform.position - transform.position;
        // A target at the player's own position keeps the current facing.
        LastMovedDirection = direction.sqrMagnitude > 0.0001f ? direction.normalized : LastMovedDirection;

        // Disappear
        PlayerAnimator.Play(PlayerAnimator.EAnim.AetherBlitzStart, DetermineDirection(LastMovedDirection), 0, GetScaleMultiplier(LastMovedDirection));
        VfxController.SpawnVfx(EPlayerVfxType.TeleportAnticipation, transform.position);
        yield return new WaitForSeconds(GetClipLength(PlayerAnimator.EAnim.AetherBlitzStart, TeleportAnticipationDuration));

        // Move to the monster
        VfxController.SpawnVfx(EPlayerVfxType.TeleportMovement, transform.position, LastMovedDirection);
        Vector3 arrival = target.transform.position + PlayerController.Instance.AetherBlitzAppearOffset;
        transform.position = new Vector3(arrival.x, arrival.y, transform.position.z);

        // Appear with an impact
        PlayerAnimator.Play(PlayerAnimator.EAnim.VoidBlitzArrive, DetermineDirection(LastMovedDirection), 0, GetScaleMultiplier(LastMovedDirection));
        VfxController.SpawnVfx(EPlayerVfxType.TeleportImpactExplosive, transform.position);
        yield return new WaitForSeconds(VoidBlitzArrivalDelay + PlayerController.Instance.AetherBlitzCombatDelay);

        IsTeleporting = false;
        actionRoutine = null;
        // The layer is removed before StartCombat is called.
        GameStateManager.Instance.RemoveStateLayer(this);

        group.StartCombat(true, target);
    }

    private void ClearVoidBlitzTarget()
    {
        if (voidBlitzTarget != null)
        {
            voidBlitzTarget.ShowPoise(false);
        }
        voidBlitzTarget = null;
    }
    #endregion

    #region Teleport & Spawn
    /// <summary>
    /// Cancels dash, coyote time and any action before teleporting.
    /// </summary>
    public void TeleportToPOI(Vector3 targetPosition)
    {
        StopAction();
        IsDashing = false;
        IsInCoyoteTime = false;
        StopMovement();
        actionRoutine = StartCoroutine(Teleport(targetPosition));
    }

    private IEnumerator Teleport(Vector3 targetPosition)
    {
        IsTeleporting = true;
        if (!GameStateManager.Instance.HasStateLayer(this))
        {
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
        }

        PlayerAnimator.Play(PlayerAnimator.EAnim.AetherBlitzStart, DetermineDirection(LastMovedDirection));
        VfxController.SpawnVfx(EPlayerVfxType.TeleportAnticipation, transform.position);
        yield return new WaitForSeconds(GetClipLength(PlayerAnimator.EAnim.AetherBlitzStart, TeleportAnticipationDuration));

        // Target z above 0 puts the player on a height, with z normalized to HeightZ; otherwise 0.
        bool onHeight = targetPosition.z > 0f;
        SetHeight(onHeight);
        transform.position = new Vector3(targetPosition.x, targetPosition.y, onHeight ? HeightZ : 0f);
        lastSafePosition = transform.position;
        PlayerFollower.Instance.TeleportToPlayer();
        CameraController.Instance.StartFollowingTarget(true);

        PlayerAnimator.Play(PlayerAnimator.EAnim.VoidBlitzArrive, DetermineDirection(LastMovedDirection));
        VfxController.SpawnVfx(EPlayerVfxType.TeleportImpactSoft, transform.position);
        yield return new WaitForSeconds(GetClipLength(PlayerAnimator.EAnim.VoidBlitzArrive, TeleportArrivalDuration));

        // Every teleport ends facing down.
        PlayerAnimator.Play(PlayerAnimator.EAnim.Idle, EDirection.Down);
        IsTeleporting = false;
        actionRoutine = null;
        GameStateManager.Instance.RemoveStateLayer(this);
    }

    /// <summary>
    /// Run by the caller as a coroutine: clears every action flag and resets terrain, plays the
    /// spawn animation, waits its clip length, then unlocks and invokes onSpawned; isSpawning
    /// blocks CanMove throughout.
    /// </summary>
    public IEnumerator Spawn(Action onSpawned)
    {
        StopAction();
        IsDashing = false;
        IsTeleporting = false;
        IsFalling = false;
        IsInCoyoteTime = false;
        isInCutscene = false;
        StopMovement();

        isSpawning = true;
        lastSafePosition = transform.position;
        currentTerrain = DefaultTerrain;

        PlayerAnimator.Play(PlayerAnimator.EAnim.Spawn);
        yield return new WaitForSeconds(GetClipLength(PlayerAnimator.EAnim.Spawn, 0f));

        isSpawning = false;
        LockPlayer(false);
        onSpawned?.Invoke();
    }
    #endregion

    #region Map Queries
    /// <summary>
    /// Updates the cache only when the current tile has a terrain, so tiles without one keep the
    /// last known terrain.
    /// </summary>
    public TilemapTerrain GetTerrain()
    {
        if (HasMap() && LevelGenerator.Instance.Map.TryGetPositionDataViaWorldPosition(GetMapPosition(transform.position, IsOnHeight), out PositionData data))
        {
            TilemapTerrain terrain = data.GetTerrain();
            if (terrain != null)
            {
                currentTerrain = terrain;
            }
        }
        return currentTerrain;
    }

    /// <summary>
    /// Whether the player stands in the same map area as the position.
    /// </summary>
    /// <param name="adjustForHeight">Positions above the ground (z > 0) are drawn above their data position and are moved back first</param>
    public bool IsPlayerInAreaOf(Vector3 position, bool adjustForHeight)
    {
        if (!HasMap())
        {
            return true;
        }

        GeneratedMap map = LevelGenerator.Instance.Map;
        map.TryGetPositionDataViaWorldPosition(GetMapPosition(transform.position, IsOnHeight), out PositionData playerData);
        map.TryGetPositionDataViaWorldPosition(GetMapPosition(position, adjustForHeight && position.z > 0f), out PositionData positionData);

        // If either lookup found no data, the two match only when neither has data.
        if (playerData == null || positionData == null)
        {
            return playerData == positionData;
        }
        return playerData.Area == positionData.Area;
    }

    /// <summary>
    /// Walkable means accessible and on the right level: a height position needs a height tile, a
    /// ground position a tile without height.
    /// </summary>
    private bool IsWalkable(Vector3 position, bool onHeight)
    {
        if (!HasMap())
        {
            return true;
        }

        // Positions the map has no data of (e.g. parts of premade scenes) are left to the colliders
        if (!LevelGenerator.Instance.Map.TryGetPositionDataViaWorldPosition(GetMapPosition(position, onHeight), out PositionData data))
        {
            return true;
        }
        return data.IsAccessible(true) && (onHeight ? data.IsHeight() : !data.HasHeight());
    }

    /// <summary>
    /// Unlike IsWalkable it doesn't check for a map; UpdateAutoDash checks HasMap before calling
    /// it.
    /// </summary>
    private bool IsGap(Vector3 position, bool onHeight)
    {
        if (!LevelGenerator.Instance.Map.TryGetPositionDataViaWorldPosition(GetMapPosition(position, onHeight), out PositionData data))
        {
            return false;
        }
        // On a height a gap is any tile without height; on the ground only inaccessible water.
        return onHeight ? !data.HasHeight() : data.IsInaccessibleWater();
    }

    private Vector3 GetMapPosition(Vector3 position, bool onHeight)
    {
        // Example: on a height with offset 2 and scale 16, (100, 200) is looked up at (100, 168).
        return onHeight ? position + HeightTileOffset * GetTileSize() * Vector3.down : position;
    }

    private bool HasMap()
    {
        return LevelGenerator.Instance != null && LevelGenerator.Instance.Map != null;
    }

    private float GetTileSize()
    {
        // Without a generated map the tile size comes from GameController.
        return HasMap() ? LevelGenerator.Instance.Map.scale : GameController.Instance.TileSize;
    }
    #endregion

    #region Save
    // The level places the player at its entry; a save made in this bubble puts it back where it was (on a height or not)
    public bool LoadDataCore(GameData data)
    {
        return true;
    }

    public bool LoadDataRun(GameData data)
    {
        return true;
    }

    /// <summary>
    /// Restores the saved position with z normalized to HeightZ or 0, syncs the height colliders
    /// and makes it the safe position.
    /// </summary>
    public bool LoadDataBubble(GameData data)
    {
        bool onHeight = data.PlayerPosition.z > 0f;
        SetHeight(onHeight);
        transform.position = new Vector3(data.PlayerPosition.x, data.PlayerPosition.y, onHeight ? HeightZ : 0f);
        lastSafePosition = transform.position;
        return true;
    }

    public void SaveData(GameData data)
    {
        // The full position including z is stored; LoadDataBubble reads z above 0 as on a height.
        data.PlayerPosition = transform.position;
    }

    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Does nothing in scenes without a HeightColliderSwitch.
    /// </summary>
    private void SetHeight(bool onHeight)
    {
        if (HeightColliderSwitch.Instance == null)
        {
            return;
        }

        if (onHeight)
        {
            HeightColliderSwitch.Instance.MovementUp();
        }
        else
        {
            HeightColliderSwitch.Instance.MovementDown();
        }
    }

    /// <summary>
    /// Leaves IsDashing, IsInCoyoteTime and the state layer untouched; callers reset those
    /// themselves where needed.
    /// </summary>
    private void StopAction()
    {
        if (actionRoutine != null)
        {
            StopCoroutine(actionRoutine);
            actionRoutine = null;
        }
        IsTeleporting = false;
        IsFalling = false;
        isInCutscene = false;
    }

    /// <summary>
    /// A 0.3 s clip with a 0.4 s minimum waits 0.4 s; without a clip the minimum alone is used.
    /// </summary>
    private float GetClipLength(PlayerAnimator.EAnim anim, float minimum)
    {
        AnimationClip clip = PlayerAnimator.GetAnimationClip(anim, 0f);
        return clip != null ? Mathf.Max(clip.length, minimum) : minimum;
    }

    /// <summary>
    /// Inputs with |x| below 0.01 count as vertical and give 0.
    /// </summary>
    private static int GetScaleMultiplier(Vector2 direction)
    {
        if (Mathf.Abs(direction.x) < 0.01f)
        {
            return 0;
        }
        return direction.x < 0f ? -1 : 1;
    }

    /// <summary>
    /// Sorts by angle from up into 45° sectors: (1,1) is 45° and gives TopDiagonal, (-1,0) is 90°
    /// and gives Horizontal, (0,-1) is 180° and gives Down.
    /// </summary>
    private static EDirection DetermineDirection(Vector2 direction)
    {
        if (direction.sqrMagnitude <= 0.0001f)
        {
            return EDirection.None;
        }

        float angle = Vector2.Angle(Vector2.up, direction);
        if (angle <= 22.5f)
        {
            return EDirection.Top;
        }
        if (angle <= 67.5f)
        {
            return EDirection.TopDiagonal;
        }
        if (angle <= 112.5f)
        {
            return EDirection.Horizontal;
        }
        if (angle <= 157.5f)
        {
            return EDirection.DownDiagonal;
        }
        return EDirection.Down;
    }
    #endregion
}
