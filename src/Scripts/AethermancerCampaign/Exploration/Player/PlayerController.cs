/*
 * Turns player input into exploration actions and forwards most of the work to singletons such as
 * PlayerMovementController, CameraController, UIController and GameStateManager. Keyboard and
 * gamepad input arrives through InputActions callbacks, while mouse steering is polled each frame.
 * Each exploring frame it also keeps or picks an Aether Blitz target group by distance and z
 * depth, outlines that group's monsters and updates the button prompt; a confirm press then
 * parries a running ambush or starts a blitz on that group. Ambushes and shrine activations run as
 * coroutines that push and remove GameStateManager state layers owned by this object. The shrine
 * coroutines run in a chain and share CurrentMonsterShrine and the stored camera start and end
 * positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    [Header("Settings")]
    public List<GameObject> StartingItems;
    public Color AetherBlitzOutline;
    public Vector3 AetherBlitzAppearOffset;
    public GameObject AmbushVfxPrefab;
    public GameObject ParryVfxPrefab;
    public GameObject SuccessfulParryVfxPrefab;
    public GameObject NoParryVfxPrefab;

    /// <summary>
    /// Measured in screen pixels from the player's screen position to the cursor. Inside this
    /// radius mouse steering sends zero movement, so holding the button over the player stops it.
    /// </summary>
    public float MinDistanceForMouseInput = 10;

    [Header("Altar Animation Settings")]
    public Vector3 AltarActivationOffset = new Vector3(0, 2, 0);
    public float CameraReturnTime = 0.5f;

    [Header("Aether Blitz Settings")]
    public float AetherBlitzRange = 10;
    /// <summary>
    /// Largest 3D distance for any candidate during target search; a candidate with a smaller z
    /// than the player needs nothing more.
    /// </summary>
    public float AetherBlitzRangeOnHeight = 15;
    /// <summary>
    /// Distance at which an existing target is dropped. It is larger than the pick-up range, so a
    /// target found at 10 is kept until it moves past 11 and does not flicker at the edge.
    /// </summary>
    public float AetherBlitzRangeCancel = 11;
    public float AetherBlitzRangeOnHeightCancel = 190;
    /// <summary>
    /// In this file it only extends the ambush VFX lifetime beyond the parry window.
    /// </summary>
    public float AetherBlitzCombatDelay = 0.5f;

    [Header("Aether Parry Settings")]
    [SerializeField]
    private float aetherParryDuration = 1.5f;
    public float AetherParryCombatDelay = 0.5f;
    public Vector3 AetherParryVfxOffset = new Vector3(0, 0.5f, 0);

    public float AmbushZoomScale = 0.9f;
    public float ZoomInTime = 0.5f;

    [field: SerializeField, Header("References - Self")]
    public InventoryManager Inventory { get; private set; }
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys itself.
    /// </summary>
    public static PlayerController Instance { get; set; }
    public float AetherParryDuration => aetherParryDuration + (ambushMonster != null ? ambushMonster.OverworldBehaviour.AdditionalAmbushTime : 0);
    public InputActions Input { get; set; }

    [Header("Monser Mode")]
    private bool isInMonsterMode = false;
    /// <summary>
    /// Set by ForceAethermancerToUseVoidBlitzOnGroup and cleared by TryToStartAetherBlitz. While
    /// true, UpdateAetherBlitzTarget neither replaces nor clears the forced target.
    /// </summary>
    private bool aetherBlitzTargetLocked = false;
    private OverworldMonster ambushMonster;
    public bool AetherParried { get; set; }
    public bool IsBeingAmbushed { get; set; }
    /// <summary>
    /// True only from the moment EnableAetherParry fires until the end of the parry wait in
    /// HandleAmbush; OnConfirm parries only while it is true.
    /// </summary>
    private bool aetherParryAvailable = false;
    public bool HasHeightAdvantage { get; set; } = false;

    public MonsterShrineManager CurrentMonsterShrine { get; set; }
    /// <summary>
    /// Non-null while HandleAmbush runs, so StartGettingAmbushed ignores overlapping ambush
    /// requests.
    /// </summary>
    private Coroutine ambushCoroutine;
    public MonsterGroup AetherBlitzTargetGroup { get; set; }
    public MonsterGroup AmbushGroup { get; set; }
    public bool IsInMonsterMode => isInMonsterMode;
    /// <summary>
    /// Written by HandleMonsterShrineActivation; HandleMonsterShrineFinish blends the camera back
    /// from the end position to this start position.
    /// </summary>
    private Vector3 cameraStartPosition;
    private Vector3 cameraEndPosition;

    /// <summary>
    /// Tracks whether mouse steering was active, so that movement is zeroed once on release and
    /// keyboard or gamepad input is not overwritten on later frames.
    /// </summary>
    private bool isMouseDown;
    public bool IsMouseDown => isMouseDown;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // The duplicate returns before Initialize, so it never creates an InputActions of its
            // own. Because Destroy is deferred, its OnEnable can still run with Input null, which
            // the null-conditional calls tolerate.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Keeps the player controller alive across scene loads.
        DontDestroyOnLoad(gameObject);

        Initialize();
    }
    private void Initialize()
    {
        // Created in Awake because OnEnable and Start both depend on Input, and Awake runs before
        // them.
        Input = new InputActions();
    }
    void Start()
    {
        // Binding started, performed and canceled makes release deliver a zero vector through
        // canceled, which stops movement.
        Input.Main.Move.started += context => OnMove(context);
        Input.Main.Move.performed += context => OnMove(context);
        Input.Main.Move.canceled += context => OnMove(context);
        Input.Main.Dash.started += context => OnDash();
        Input.Main.Confirm.started += context => OnConfirm();
        Input.Main.Interact.started += context => OnInteract();
        Input.Main.SwitchFollower.started += context => OnSwitchFollower();
        Input.Main.CommandMonster.started += context => OnCommandMonster();
        Input.Main.OpenMenu.started += context =>
        {
            // Opens the pause menu only while exploring and not already in a menu. The argument
            // passed is IsExploring, which is always true inside this branch.
            if (GameStateManager.Instance.IsExploring && !UIController.Instance.IsInMenu)
            {
                UIController.Instance.SetPauseMenuVisibility(GameStateManager.Instance.IsExploring);
            }
        };
        Input.Main.Cancel.started += context =>
        {
            // Cancel does nothing here except abort void blitz targeting.
            if (GameStateManager.Instance.IsTargetingForVoidBlitz)
            {
                PlayerMovementController.Instance?.StopVoidBlitzTargeting();
            }
        };
        Input.Main.OpenMap.started += context =>
        {
            if (GameStateManager.Instance.IsExploring && ExplorationMapUIMenu.Instance.CanOpenMap() && !UIController.Instance.IsInMenu)
            {
                PauseMenu.Instance.OpenMap(true);
            }
        };
    }
    public void OnEnable()
    {
        Input?.Enable();
    }
    private void OnDisable()
    {
        Input?.Disable();
    }
    private void Update()
    {
        // Target selection runs before mouse steering, and neither runs outside exploration
        // (during cinematics, menus or blitz targeting).
        if (GameStateManager.Instance.IsExploring)
        {
            UpdateAetherBlitzTarget();
            ProcessMouseMovementInput();
        }
    }
    private void ProcessMouseMovementInput()
    {
        if (Input.Main.enabled)
        {
            if (PlayerMovementController.Instance != null)
            {
                // Clicks that land on the on-screen button prompt do not steer the player.
                if (MouseInputController.Instance.IsLeftMouseButtonPressed() && !UIController.Instance.PlayerButtonPrompt.IsMouseClickedOnPrompt())
                {
                    isMouseDown = true;
                    Vector2 playerPositionOnScreen = CameraController.Instance.GameCamera.WorldToScreenPoint(PlayerMovementController.Instance.transform.position);
                    // For example, with the player at screen (500, 300), a cursor at (503, 304)
                    // gives magnitude 5, which is below 10 and sends zero; a cursor at (800, 300)
                    // gives magnitude 300 and sends the normalized direction (1, 0).
                    Vector2 direction = MouseInputController.Instance.GetMousePosition() - playerPositionOnScreen;

                    if (direction.magnitude > MinDistanceForMouseInput)
                    {
                        PlayerMovementController.Instance.SetMovementInput(direction.normalized);
                    }
                    else
                    {
                        PlayerMovementController.Instance.SetMovementInput(Vector2.zero);
                    }
                }
                else
                {
                    // Reached on the first frame after release; later frames skip it, so other
                    // input sources keep control.
                    if (isMouseDown)
                    {
                        PlayerMovementController.Instance.SetMovementInput(Vector2.zero);
                        isMouseDown = false;
                    }
                }
            }
        }
    }
    public void AddStartConsumables()
    {
        // The capture action is always added first, followed by StartingItems in list order, each
        // wrapped in a new ConsumableInstance.
        ConsumableInstance captureAction = new ConsumableInstance(ItemManager.Instance.GetCaptureAction().gameObject.GetComponent<Consumable>());
        Inventory.AddConsumable(captureAction);
        foreach (GameObject start in StartingItems)
        {
            ConsumableInstance startConsumable = new ConsumableInstance(start.GetComponent<Consumable>());
            Inventory.AddConsumable(startConsumable);
        }
    }
    private void OnMove(InputAction.CallbackContext context)
    {
        if (PlayerMovementController.Instance != null)
        {
            PlayerMovementController.Instance.SetMovementInput(context.ReadValue<Vector2>());
        }
    }
    private void OnDash()
    {
        // Dashing is allowed while exploring, or during a cinematic when the movement controller
        // reports coyote time and auto-dash.
        if (GameStateManager.Instance.IsExploring || (GameStateManager.Instance.IsCinematic && PlayerMovementController.Instance.IsInCoyoteTime && PlayerMovementController.Instance.CanAutoDash))
        {
            if (PlayerMovementController.Instance != null)
            {
                PlayerMovementController.Instance.InitializeDash();
            }
        }
    }
    public void OnRespawn()
    {
     
    }
    public void OnInteract()
    {
        if (GameStateManager.Instance.IsExploring)
        {
            PlayerInteractionController.Instance.StartInteraction();
        }
    }
    public void OnConfirm()
    {
        // Click to Aether parry
        if (IsBeingAmbushed && !AetherParried && aetherParryAvailable)
        {
            ParryAmbush();
            return;
        }
        
        // Click to Aether Blitz
        if (GameStateManager.Instance.IsExploring || GameStateManager.Instance.IsTargetingForVoidBlitz)
        {
            TryToStartAetherBlitz();
        }
    }
    private void OnSwitchFollower()
    {
        // Follower switching and commands are disabled in the Aetherhold area.
        if (GameStateManager.Instance.IsExploring && ExplorationController.Instance.CurrentArea != EArea.Aetherhold)
        {
            PlayerFollower.Instance.SwitchFollowerCharacter();
        }  
    }
    private void OnCommandMonster()
    {
        if (GameStateManager.Instance.IsExploring && ExplorationController.Instance.CurrentArea != EArea.Aetherhold)
        {
            PlayerFollower.Instance.ReceiveCommand();
        }
    }
    private void OnSwitchActiveCharacter()
    {
        if (GameStateManager.Instance.IsExploring && !PlayerMovementController.Instance.IsTargetingForVoidBlitz())
        {
            // The flag is flipped before the switch because SwitchActiveCharacter reads the new
            // value to decide which way to move the bodies.
            isInMonsterMode = !isInMonsterMode;
            SwitchActiveCharacter();
        }
    }
    public void AppearAfterCombat()
    {
        PlayerAnimator.Instance.Play(PlayerAnimator.EAnim.Idle, PlayerMovementController.EDirection.Down);
    }
    /// <summary>
    /// Locks the player onto a given group. The lock keeps UpdateAetherBlitzTarget from dropping
    /// the group, and the player stays locked until TryToStartAetherBlitz releases it.
    /// </summary>
    public void ForceAethermancerToUseVoidBlitzOnGroup(MonsterGroup targetGroup)
    {
        aetherBlitzTargetLocked = true;
        AetherBlitzTargetGroup = targetGroup;
        UIController.Instance.PlayerButtonPrompt.SetVoidBlitzAvailable(true);
        PlayerMovementController.Instance.StopMovement();
        PlayerMovementController.Instance.LockPlayer(true);
        PlayerMovementController.Instance.ForceAethermancerToUseVoidBlitzOnGroup();
    }
    private void UpdateAetherBlitzTarget()
    {
        // With no blitz ability, active targeting or a forced target, the current target and
        // prompt are left exactly as they are.
        if (!PlayerMovementController.Instance.CanVoidBlitz || GameStateManager.Instance.IsTargetingForVoidBlitz || aetherBlitzTargetLocked)
        {
            return;
        }

        if (!GameStateManager.Instance.IsExploring)
        {
            ClearAetherBlitzTargetGroup();
            return;
        }
        
        if (AetherBlitzTargetGroup != null)
        {
            // Uses the larger cancel range (190 with height advantage, otherwise 11) to decide
            // whether the existing target is kept. A target is dropped when no active monster is
            // in range, when the group is no longer blitzable, or when its nearest monster has a
            // larger z than the player.
            float cancelRange = HasHeightAdvantage ? AetherBlitzRangeOnHeightCancel : AetherBlitzRangeCancel;
            OverworldMonster nearestMonsterInRange = GetNearestMonsterInRange(AetherBlitzTargetGroup, cancelRange);
            bool isNotInRange = nearestMonsterInRange == null;
            bool monsterNotValidForBlitz = !AetherBlitzTargetGroup.CanBeAetherBlitzed();
            bool monsterInBackground = !isNotInRange && nearestMonsterInRange.transform.position.z > PlayerMovementController.Instance.transform.position.z;

            if (isNotInRange || monsterNotValidForBlitz || monsterInBackground)
            {
                ClearAetherBlitzTargetGroup();
            }
            else
            {
                var monsterPosition = nearestMonsterInRange.transform.position;
                // A kept target refreshes HasHeightAdvantage, which selects the cancel range on
                // the next frame.
                UpdateHasHeightAdvantage(monsterPosition);
            }
        }

        // Not an else branch, so a target dropped above can be replaced in the same frame.
        if (AetherBlitzTargetGroup == null)
        {
            foreach (var group in ExplorationController.Instance.EncounterGroups)
            {
                if (group.CanBeAetherBlitzed())
                {
                    OverworldMonster nearestMonsterInRange = GetNearestMonsterInRange(group, AetherBlitzRangeOnHeight);
                    if (nearestMonsterInRange != null)
                    {
                        var monsterPosition = nearestMonsterInRange.transform.position;
                        var playerPosition = PlayerMovementController.Instance.transform.position;
                        bool isMonsterInBackground = monsterPosition.z > playerPosition.z;
                        bool isMonsterDiagonalInFront = monsterPosition.z >= playerPosition.z;
                        bool isMonsterInRange = Vector2.Distance(monsterPosition, playerPosition) <= AetherBlitzRange;
                        // A larger monster z always rejects the candidate, which means the
                        // diagonal test only matters when z is equal. For example, a monster 14
                        // units away with a smaller z is accepted with height advantage, while one
                        // at the same z and 12 units away in 2D is rejected.
                        bool isNotInRange = isMonsterInBackground || (isMonsterDiagonalInFront && !isMonsterInRange);
                        if (!isNotInRange)
                        {
                            AetherBlitzTargetGroup = group;
                            UpdateHasHeightAdvantage(monsterPosition);
                            // The sound and the width-2 outline happen only when a new group is
                            // acquired, not on every frame it stays targeted.
                            AkSoundEngine.PostEvent("Play_SFX_enemy_spotted", gameObject);

                            foreach (var monster in AetherBlitzTargetGroup.OverworldMonsters)
                            {
                                if (monster != null && monster.gameObject.activeSelf)
                                {
                                    SpriteOutline.SetOutline(monster.SpriteGO, 2, AetherBlitzOutline);
                                }
                            }
                            // The first qualifying group in EncounterGroups order wins, not the
                            // nearest one.
                            break;
                        }
                    }
                }
            }
        }
        // Runs on every frame that reaches this point, so the prompt follows whether any target is
        // currently held.
        UIController.Instance.PlayerButtonPrompt.SetVoidBlitzAvailable(AetherBlitzTargetGroup != null);
    }
    public void UpdateHasHeightAdvantage(Vector3 monsterPosition)
    {
        var playerPosition = PlayerMovementController.Instance.transform.position;
        // True when the monster's z is smaller than the player's; this is what selects the larger
        // cancel range.
        HasHeightAdvantage = (monsterPosition.z < playerPosition.z);
    }
    public void TryToStartAetherBlitz(OverworldMonster preselectedTarget = null)
    {
        if (AetherBlitzTargetGroup == null || PlayerMovementController.Instance.IsDashing)
        {
            return;
        }    
        // A forced blitz releases its lock and the player, and tells the movement controller to
        // leave forced mode before the blitz starts.
        if (aetherBlitzTargetLocked)
        {
            UIController.Instance.PlayerButtonPrompt.SetVoidBlitzAvailable(false);
            PlayerMovementController.Instance.LockPlayer(false);
            PlayerMovementController.Instance.ForceAethermancerToUseVoidBlitzOnGroup(true);
            aetherBlitzTargetLocked = false;
        }

        OverworldMonster primaryTarget = preselectedTarget;
        // A preselected target is used only if it belongs to the current group. Otherwise the
        // nearest active monster at any distance is used, which returns null only when the group
        // has no active monster left.
        if (primaryTarget == null || AetherBlitzTargetGroup != primaryTarget.MonsterGroup)
        {
            primaryTarget = GetNearestMonsterInRange(AetherBlitzTargetGroup, float.MaxValue);
        }
        if (primaryTarget == null)
        {
            Debug.LogError("Tried to start an Aether Blitz on a monster group with no Monster in Range! " +
                "Cancelling the Void Blitz. Please report as soon as possible");
            return;
        }
        PlayerMovementController.Instance.StartVoidBlitz(AetherBlitzTargetGroup, primaryTarget);
    }
    private void ClearAetherBlitzTargetGroup()
    {
        if (AetherBlitzTargetGroup == null)
        {
            return;
        }
        // This loop variable shadows the ambushMonster field and leaves the field unchanged. Only
        // non-null, active monsters get their outline removed.
        foreach (var ambushMonster in AetherBlitzTargetGroup.OverworldMonsters)
        {
            if (ambushMonster != null && ambushMonster.gameObject.activeSelf)
            {
                ClearAetherBlitzOutline(ambushMonster);
            }
        }
        AetherBlitzTargetGroup = null;
    }
    /// <summary>
    /// Removing the sprite outline is followed by re-applying the champion material for monsters
    /// that carry ExplorationChampionVFX in their children.
    /// </summary>
    private void ClearAetherBlitzOutline(OverworldMonster monster)
    {
        SpriteOutline.ClearOutline(monster.SpriteGO);
        ExplorationChampionVFX championVFX = monster.GetComponentInChildren<ExplorationChampionVFX>();
        if (championVFX != null)
        {
            championVFX.SetupChampionMaterial(); // --> restore champion material
        }
    }
    public void StartGettingAmbushed(MonsterGroup group, OverworldMonster monster)
    {
        if (ambushCoroutine != null)
        {
            return;
        }
        // The tutorial request is made before the ambush coroutine starts; repeated ambushes are
        // stopped by the guard above.
        DynamicTutorialManager.Instance.ShowTutorial(ETutorial.FirstAmbushMonster);
        ambushCoroutine = StartCoroutine(HandleAmbush(group, monster));
    }
    private IEnumerator HandleAmbush(MonsterGroup group, OverworldMonster monster)
    {
        PlayerMovementController.Instance.StopMovement();
        // The cinematic layer stops exploration-only input (Update targeting, interact, blitz).
        // The parry branch in OnConfirm does not check game state, so parrying still works during
        // the ambush.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
        IsBeingAmbushed = true;
        AetherParried = false;
        AmbushGroup = group;
        aetherParryAvailable = false;
        // ambushMonster must be set before AetherParryDuration is read below and before
        // EnableAetherParry runs, since both read it.
        ambushMonster = monster;
        StartCoroutine(EnableAetherParry());

        GameObject ambushVFX = Instantiate(AmbushVfxPrefab, monster.SpriteGO.transform.position, Quaternion.identity);
        // For example, with a 1.5-second window and a 0.5 combat delay, the VFX lives 2.0 seconds.
        ambushVFX.AddComponent<AutoDestroyer>().DestroyTimer = AetherParryDuration + AetherBlitzCombatDelay;
        CameraController.Instance.StopFollowingTarget();
        CameraController.Instance.MoveToPosition(monster.transform.position, ZoomInTime);
        CameraController.Instance.Zoom(AmbushZoomScale, ZoomInTime);
        yield return new WaitForSeconds(AetherParryDuration);
        // Closes the parry window once the full duration has passed; a parry after this point is
        // not accepted.
        aetherParryAvailable = false;

        Vector3 dir = PlayerMovementController.Instance.transform.position - monster.SpriteGO.transform.position;
        dir.z = 0;
        // This is the angle of the monster-to-player direction plus 90 degrees. A player directly
        // below the monster, with dir (0, -1), gets -90 + 90 = 0; a player to the right, with dir
        // (1, 0), gets 90.
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90;

        Transform VFX;
        if (AetherParried)
        {
            VFX = Instantiate(SuccessfulParryVfxPrefab, PlayerMovementController.Instance.transform.position + AetherParryVfxOffset, Quaternion.identity).transform;

        }
        else
        {
            VFX = Instantiate(NoParryVfxPrefab, PlayerMovementController.Instance.transform.position + AetherParryVfxOffset, Quaternion.identity).transform;
        }
        Vector3 vfxRotation = VFX.rotation.eulerAngles;
        vfxRotation.z = angle;
        VFX.localRotation = Quaternion.Euler(vfxRotation);
        yield return new WaitForSeconds(AetherParryCombatDelay);

        IsBeingAmbushed = false;
        GameStateManager.Instance.RemoveStateLayer(this);
        // The state layer is removed before combat starts, and the parry result together with the
        // ambushing monster is handed to the group.
        AmbushGroup.StartCombat(AetherParried, ambushMonster);
        UIController.Instance.PlayerButtonPrompt.SetAetherParryAvailable(false);
        // Cleared last, so a new ambush is accepted only after this one has fully finished.
        ambushCoroutine = null;
    }
    private IEnumerator EnableAetherParry()
    {
        // The parry window opens after this monster-specific delay and runs alongside
        // HandleAmbush's wait.
        yield return new WaitForSeconds(ambushMonster.OverworldBehaviour.TimePointWhenYouCanStartParrying);
        UIController.Instance.PlayerButtonPrompt.SetAetherParryAvailable(true);
        aetherParryAvailable = true;
    }
    private void ParryAmbush()
    {
        AkSoundEngine.PostEvent("Play_SFX_menu_confirm", gameObject);

        UIController.Instance.PlayerButtonPrompt.SetAetherParryAvailable(false);
        // HandleAmbush reads this after the window to choose the result VFX and to pass the
        // outcome to StartCombat. It also blocks further parries through OnConfirm's guard.
        AetherParried = true;
        GameObject parryVfx = Instantiate(ParryVfxPrefab, PlayerMovementController.Instance.transform.position + AetherParryVfxOffset, Quaternion.identity);
        parryVfx.AddComponent<AutoDestroyer>().DestroyTimer = AetherParryDuration;
    }
    public void ActivateMonsterShrine(MonsterShrineManager altar, MonsterShrineTrigger monsterShrineTrigger, Monster rebirthedMonster = null)
    {
        // The shrine must be stored before the coroutine starts, because every later shrine step
        // reads CurrentMonsterShrine.
        CurrentMonsterShrine = altar;
        // player should not be able to open the pause menu when the selection is active
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
        StartCoroutine(HandleMonsterShrineActivation(monsterShrineTrigger, rebirthedMonster));
    }
    private IEnumerator HandleMonsterShrineActivation(MonsterShrineTrigger monsterShrineTrigger, Monster rebirthedMonster = null)
    {
        // A shrine that is not idle is left alone, and the cinematic layer added by
        // ActivateMonsterShrine is removed again.
        if (!CurrentMonsterShrine.IsIdle)
        {
            GameStateManager.Instance.RemoveStateLayer(this);
            yield break;
        }
        // Play activation animation
        PlayerAnimator.Instance.Play(PlayerAnimator.EAnim.ActivateAltar, PlayerMovementController.EDirection.None);
        // start spinning the altar rewards
        CurrentMonsterShrine.StartSpinning();
        // Disable exploration HUD
        UIController.Instance.SetExplorationHUDVisibility(false, false, false);
        // move the camera to focus the altar and show the monster selection
        CameraController.Instance.StopFollowingTarget();
        cameraStartPosition = CameraController.Instance.GetCurrentCameraPosition();
        cameraEndPosition = CurrentMonsterShrine.transform.position + AltarActivationOffset;
        // Only x and y move toward the altar; the camera keeps its own z.
        cameraEndPosition.z = cameraStartPosition.z;
        // Move the camera and wait for the spin up time
        yield return CameraController.Instance.BlendBetweenPositions(cameraStartPosition, cameraEndPosition, CurrentMonsterShrine.CenterSpinUpTime);
        // After the blend and spin-up, the cinematic layer is swapped for a menu layer, which
        // HandleMonsterShrineFinish removes later.
        GameStateManager.Instance.RemoveStateLayer(this);
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu);
        // Without a given monster, the selection UI is shown and its choice is expected to come
        // back through OnMonsterShrineSelection. With a given monster, selection runs at once with
        // enableUiAfterwards false.
        if (rebirthedMonster == null)
        {
            UIController.Instance.SetMonsterShrineVisibility(true, EShrineState.NormalShrineSelection, 0, null, null, monsterShrineTrigger);
        }
        else
        {
            OnMonsterShrineSelection(rebirthedMonster, false);
        }
    }
    public void OnMonsterShrineSelection(Monster rebirthedMonster, bool enableUiAfterwards = true)
    {
        StartCoroutine(HandleMonsterShrineSelection(rebirthedMonster, enableUiAfterwards));
    }
    private IEnumerator HandleMonsterShrineSelection(Monster rebirthedMonster, bool enableUiAfterwards = true)
    {
        // When a monster is chosen, the shrine activates, its minimap icon is disabled, and the
        // wait lasts TimeUntilPopup; a null choice only stops the spinning.
        if (rebirthedMonster != null)
        {
            CurrentMonsterShrine.Activate(rebirthedMonster);

            Minimap.Instance.DisableInteractableIcon(CurrentMonsterShrine.gameObject);

            yield return new WaitForSeconds(CurrentMonsterShrine.TimeUntilPopup);
        }
        else
        {
            CurrentMonsterShrine.StopSpinning();
        }
        FinishMonsterShrineActivation(rebirthedMonster, enableUiAfterwards);
    }
    private void FinishMonsterShrineActivation(Monster rebirthedMonster, bool enableUiAfterwards = true)
    {
        StartCoroutine(HandleMonsterShrineFinish(rebirthedMonster, enableUiAfterwards));
    }
    private IEnumerator HandleMonsterShrineFinish(Monster rebirthedMonster, bool enableUiAfterwards = true)
    {
        // Move the camera back to its start position
        yield return CameraController.Instance.BlendBetweenPositions(cameraEndPosition, cameraStartPosition, CameraReturnTime);

        // The nickname popup appears only for a monster without a nickname and only when UI is
        // re-enabled. The call does not pause this coroutine, so the steps below run right after
        // it.
        if (rebirthedMonster != null && !rebirthedMonster.HasNicknameSet & enableUiAfterwards)
        {
            NicknameMenu.Instance.NicknamePopUp(rebirthedMonster, () =>
            {
                UIController.Instance.SetExplorationHUDVisibility(enableUiAfterwards, false, true);
            });
        }
        CurrentMonsterShrine.DissolveRebirthedMonster();
        // Removes the menu layer added during activation, then hands control and an idle pose
        // facing Top back to the player.
        GameStateManager.Instance.RemoveStateLayer(this);
        PlayerMovementController.Instance.StartMovement();

        PlayerAnimator.Instance.Play(PlayerAnimator.EAnim.Idle, PlayerMovementController.EDirection.Top);
        UIController.Instance.SetExplorationHUDVisibility(enableUiAfterwards, false, false);
    }
    /// <summary>
    /// Skips null and inactive monsters and compares 3D distance strictly below range; on a tie the
    /// earlier monster is kept. For example, distances 12, 8 and 9 with range 10 return the monster
    /// at 8. Passing float.MaxValue accepts any active monster, and null is returned when none
    /// qualifies.
    /// </summary>
    public OverworldMonster GetNearestMonsterInRange(MonsterGroup group, float range)
    {
        float nearestDistance = 0.0f;
        OverworldMonster ambushMonster = null;
        foreach (var monster in group.OverworldMonsters)
        {
            if (monster == null || !monster.gameObject.activeSelf)
            {
                continue;
            }
            float distanceToMonster = Vector3.Distance(PlayerMovementController.Instance.transform.position, monster.transform.position);
            if (distanceToMonster < range)
            {
                if (ambushMonster == null || distanceToMonster < nearestDistance)
                {
                    ambushMonster = monster;
                    nearestDistance = distanceToMonster;
                }
            }
        }
        return ambushMonster;
    }
    private void SwitchActiveCharacter()
    {
        PlayerAnimator.Instance.SwitchActiveCharacter();
        // Entering monster mode shows the placeholder, moves the controlled body to the follower's
        // position minus the animator's local offset, and deactivates the follower. Leaving it
        // moves the body back to the placeholder, hides the placeholder, and reactivates the
        // follower at the body's previous position plus that offset.
        if (IsInMonsterMode)
        {
            PlayerAnimator.Instance.EnablePlaceholder();
            PlayerMovementController.Instance.transform.position = PlayerFollower.Instance.transform.position
                - PlayerAnimator.Instance.transform.localPosition;
            PlayerFollower.Instance.DeactivateFollower();
        }
        else
        {
            Vector3 monstersPreviousPosition = PlayerMovementController.Instance.transform.position;
            PlayerMovementController.Instance.transform.position = PlayerAnimator.Instance.PlaceholderInOverworld.transform.position
                - PlayerAnimator.Instance.transform.localPosition;
            PlayerAnimator.Instance.DisablePlaceholder();
            PlayerFollower.Instance.ActivateFollower();
            PlayerFollower.Instance.transform.position = monstersPreviousPosition + PlayerAnimator.Instance.transform.localPosition;
        }
    }
}
