/*
 * Runs one combat monster's part in a fight: setup, turn hooks, the animated steps of an action,
 * hit reactions and death. The action steps are chained through a StateMachine of EMonsterState.
 * SetState is given a duration and the next step as a callback, while timers and animation events
 * fire the rest. The normal path is StartAction or StartIrregularAction, then StartActionSetup,
 * HandlePreActionVFX and FinishPreActionVFX. From there it either shoots a projectile or goes
 * StartJumpForward, JumpForward, JumpForActionFinished, then AnimHit or casting, then
 * InstantiateAction. ActionFinished and JumpBack then return the monster to Idle. In preview mode
 * the visual and turn steps are skipped, and death only sets IsPreviewDead.
 */
using System;
using System.Collections.Generic;
using Codecks;
using AK.Wwise;
using DraleNia.Trench;
using UnityEngine;
using UnityEngine.Events;

public class MonsterStateManager : MonoBehaviour
{
    /// <summary>
    /// Idle is set at combat start and after a jump back. StartActionDelay through MovingBack are
    /// the states IsInActionCycle treats as an action in progress, and Dying and Dead are what
    /// IsDead reads.
    /// </summary>
    public enum EMonsterState
    {
        Idle,
        StartActionDelay,
        PrepareJumpForAction,
        JumpForAction,
        StartCastEffect,
        ShootingProjectile,
        ExecutingAction, 
        MovingBack,
        Dying, 
        Dead,
    }

    /// <summary>
    /// Filled from the same GameObject in Awake; nearly every member dereferences it, so none of
    /// them may run before Awake.
    /// </summary>
    public Monster Monster { get; set; }

    /// <summary>
    /// When set, OnGetHit forwards every hit to this monster's own state manager, so a second
    /// visual body reacts together with this one.
    /// </summary>
    public Monster VisualBodyOfThisMonster { get; set; }
    /// <summary>
    /// Ticked every frame in Update; the action cycle advances through SetState calls that pass a
    /// duration and the next step as callback.
    /// </summary>
    public StateMachine<EMonsterState> State { get; set; }

    /// <summary>
    /// Set by StartActionSetup and cleared at the very end of ActionFinished; the step methods
    /// between them dereference it without checks.
    /// </summary>
    public SkillInstance ActionInstance { get; set; }

    /// <summary>
    /// The instantiated copy of the action made in InstantiateAction; AnimHit only schedules the
    /// end of the attack animation once this is set, and ActionFinished clears it.
    /// </summary>
    public BaseAction CurrentAction {get; set;}

    public SkillInstance SidekickTriggerSource { get; set; }

    /// <summary>
    /// Either a single Monster or a MonsterList; JumpForward, JumpForActionFinished and
    /// AnimProjectile branch on which one it is.
    /// </summary>
    public ITargetable ActionTarget { get; set; }

    /// <summary>
    /// True while StartTauntRedirect has moved this monster away from its CombatPos; Update skips
    /// the slide back to CombatPos during that time, and JumpBackAfterRedirect clears it.
    /// </summary>
    public bool IsRedirectingAttack { get; set; }
    public Vector3 RedirectTargetPos { get; set; }

    /// <summary>
    /// Marks an action started from a passive through StartIrregularAction; such an action skips
    /// the 0.3 s wind-up, gets a shorter timeline pause and does not finish the monster's turn.
    /// </summary>
    public bool IsIrregularAction { get; set; }

    /// <summary>
    /// When true, the skill and buff managers are not told that the action started or finished;
    /// StartAction and ActionFinished reset it to false.
    /// </summary>
    public bool DoesntCountsAsAction { get; set; }
    public bool IsRetaliateAction { get; set; }

    /// <summary>
    /// The passive whose effects each get IrregularActionInstanciated once the irregular action has
    /// been instantiated.
    /// </summary>
    public PassiveInstance IrregularActionSource { get; set; }
    

    /// <summary>
    /// A sidekick irregular action leaves the timeline uncleaned in StartIrregularAction.
    /// </summary>
    public bool IsDoingSidekickAttack { get; set; }

    /// <summary>
    /// A support attack moves like a physical attack and takes the projectile path if the monster
    /// has one; InstantiateAction then deals damage through SupportAttack instead of instantiating
    /// an action.
    /// </summary>
    public bool IsDoingSupportAttack { get; set; }
    public PassiveInstance SupportAttack { get; set; }

    /// <summary>
    /// Stopped in JumpBackFinished by setting its Timer to its Duration and stopping its particle
    /// system, then dropped.
    /// </summary>
    public VFX AttackVFX {get; set;}

    /// <summary>
    /// Set in StartActionSetup to whether the action counts as a damaging action for this monster;
    /// reset in CleanupBeforeAction.
    /// </summary>
    public bool DidAnAttack { get; set; }
    /// <summary>
    /// While true, ActionFinished keeps the combat turn open, and opposing monsters that were
    /// redirected stay where they are.
    /// </summary>
    public bool WillHaveSidekickFollowUp { get; set; }

    /// <summary>
    /// Blocks CheckDeath from starting to die while a revive is pending.
    /// </summary>
    public bool IsGettingRevived { get; set; }

    /// <summary>
    /// In preview a monster that StartDying marked IsPreviewDead counts as dead without entering
    /// the Dying state.
    /// </summary>
    public bool IsDead => State.IsStates(EMonsterState.Dying, EMonsterState.Dead) || (IsPreviewDead && CombatStateManager.Instance.IsPreview);

    /// <summary>
    /// Also true for a monster whose health has already reached zero but that CheckDeath has not
    /// yet moved into Dying.
    /// </summary>
    public bool IsDeadOrNoHealth => IsDead || Monster.CurrentHealth <= 0;

    public bool IsAttacking => State.IsState(EMonsterState.ExecutingAction);

    /// <summary>
    /// Re-armed in OnRoundStart and spent by ReactivateTurn, so a monster can be pushed back to the
    /// front of the turn order at most once per round.
    /// </summary>
    public bool CanReactivateTurn { get; set; }
    public bool IsPreviewDead { get; set; }

    public bool IsInActionCycle => State.IsStates(EMonsterState.StartActionDelay, EMonsterState.PrepareJumpForAction, EMonsterState.JumpForAction, EMonsterState.StartCastEffect, EMonsterState.ShootingProjectile, EMonsterState.ExecutingAction, EMonsterState.MovingBack);

    /// <summary>
    /// IsFreeAction stops ActionFinished from ending the turn and is cleared after every action;
    /// UsedFreeAction is reset when a normal action ends the turn and at combat cleanup.
    /// </summary>
    public bool UsedFreeAction { get; set; }
    public bool IsFreeAction { get; set; }

    /// <summary>
    /// Seconds left in the current hit reaction, counted down in Update; OnGetHit also uses it to
    /// play shield effects only once per burst of hits.
    /// </summary>
    float hitTime = 0;

    /// <summary>
    /// Seconds until Update resets the sprite material's _OverlayColor to clear.
    /// </summary>
    float turnOverlayTime = 0;

    /// <summary>
    /// Action assets recorded by InstantiateAction during this combat; cleared in EndCombatCleanup.
    /// </summary>
    public List<BaseAction> ActionsUsed { get; set; }

    /// <summary>
    /// Creates the state machine and the action list here so they exist before Start or any combat
    /// call touches them.
    /// </summary>
    void Awake()
    {
        Monster = GetComponent<Monster>();
        State = new StateMachine<EMonsterState>();
        ActionsUsed = new List<BaseAction>();
    }

    /// <summary>
    /// Subscribing here relies on Monster having been fetched in Awake; the handler finishes the
    /// return to idle when the jump-back or cast-end clip ends.
    /// </summary>
    private void Start() {
        Monster.Animator.OnAnimationFinished += OnAnimationFinished;
    }

    // Update is called once per frame
    void Update()
    {
        // The state machine is ticked first, so timed transitions fire before the hit timer below
        // is checked.
        State.Update();

        // When the 0.5 s hit reaction ends and the hit clip is still showing, the monster returns
        // to idle and slides over 0.2 s back to CombatPos, undoing the knockback from OnGetHit.
        // The slide is skipped while redirecting, because then the monster stands away from
        // CombatPos on purpose.
        if (hitTime > 0) {
            hitTime -= Time.deltaTime;
            if (hitTime <= 0 && !IsDead && Monster.Animator.CurrentAnimation == MonsterAnimator.EAnim.CombatHit) {
                Monster.Animator.Play(MonsterAnimator.EAnim.CombatIdle);
                if (!IsRedirectingAttack) {
                    PositionTweenData data = new PositionTweenData {
                        startPosition = GetComponent<Transform>().position,
                        endPosition = Monster.CombatPos,
                        duration = 0.2f,
                        type = PositionTweenType.Decelerated
                    };
                    PositionTween.StartTween(gameObject, data);
                }
            }
        }

        // When the countdown crosses zero, the overlay colour is set to Color.clear to remove the
        // tint.
        if (turnOverlayTime > 0) {
            turnOverlayTime -= Time.deltaTime;
            if (turnOverlayTime <= 0) {
                GetComponent<SpriteRenderer>().material.SetColor("_OverlayColor", Color.clear);
            }
        }
    }

    /// <summary>
    /// Prepares this monster for a fight; monsterIndex picks the player HUD slot. Enemies and
    /// summons get AI setup and shift effects, while player-owned non-summons get their HUD and
    /// field health bar. Shadow, selection view, mouse handler and shift display are only added
    /// when missing, so a reused GameObject does not collect duplicates.
    /// </summary>
    public void StartCombat(int monsterIndex) {
        if (!Monster.BelongsToPlayer || Monster.IsSummon) {
            Monster.AI.SetupForCombat();
            // Copied monsters get no shift effect; a shift override with its own ShiftVFX replaces
            // the default prefab.
            if (Monster.Shift != EMonsterShift.None && !Monster.IsCopiedMonster) {
                var prefab = Prefabs.Instance.VFXShiftedMonster;
                MonsterShift shiftOverride = Monster.GetShiftOverride(EMonsterShift.Auto);
                if (shiftOverride != null && shiftOverride.ShiftVFX != null) {
                    prefab = shiftOverride.ShiftVFX;
                }
                Monster.ShiftVFX = Instantiate(prefab, transform);
            }
        }
        
        if (!Monster.IsSummon && Monster.BelongsToPlayer) {
            // PlayerMonsterHUDs is indexed directly, so monsterIndex must be within its range for
            // player monsters.
            Monster.PlayerMonsterHUD = CombatUIController.Instance.PlayerMonsterHUDs[monsterIndex];
            Monster.PlayerMonsterHUD.Init(Monster);
            var playerMonsterHealthObject = Instantiate(Prefabs.Instance.PlayerMonsterHealthBar);
            Monster.PlayerMonsterFieldHealthBar = playerMonsterHealthObject.GetComponent<PlayerMonsterHealthBar>();
            Monster.PlayerMonsterFieldHealthBar.IsFieldHud = true;
            Monster.PlayerMonsterFieldHealthBar.Init(Monster);
            Monster.PlayerMonsterFieldHealthBar.gameObject.SetActive(true);
        }

        InitTargetVisuals();

        // Added disabled so that OnGetHit and the tween helpers find an idle PositionTween on this
        // object.
        if (gameObject.GetComponent<PositionTween>() == null)
        {
            gameObject.AddComponent<PositionTween>().enabled = false;
        }

        if (Monster.MonsterShadow == null && Monster.UseShadow) {
            var shadowObject = Instantiate(Prefabs.Instance.MonsterShadow);
            Monster.MonsterShadow = shadowObject.GetComponent<MonsterShadow>();
            Monster.MonsterShadow.Init(Monster);
        }

        // Random.Range with ints excludes the upper bound, so PickedAsTargetCount starts at 0, 1
        // or 2.
        State.SetState(EMonsterState.Idle);
        Monster.PickedAsTargetCount = UnityEngine.Random.Range(0, 3);

        Monster.Turn.StartCombat();
        // Target visuals were created by InitTargetVisuals and stay hidden until targeting needs
        // them.
        Monster.TargetVisuals.gameObject.SetActive(false);

        Monster.Stats.StartCombat();
        Monster.BuffManager.StartCombat();

        // The enemy HUD is built once, from EnemyMonsterHUDOverwrite when that prefab is set,
        // otherwise from the default prefab.
        if (!Monster.BelongsToPlayer && !Monster.IsSummon) {
            if (Monster.EnemyMonsterHUD == null) {
                var enemyMonsterHUDObject = Monster.EnemyMonsterHUDOverwrite != null ?
                Instantiate(Monster.EnemyMonsterHUDOverwrite) : Instantiate(Prefabs.Instance.EnemyMonsterHUD);
                Monster.EnemyMonsterHUD = enemyMonsterHUDObject.GetComponent<EnemyMonsterHUD>();
                Monster.EnemyMonsterHUD.Init(Monster);
            }
        }
        
        Monster.Animator.Play(MonsterAnimator.EAnim.CombatIdle);

        if (Monster.BelongsToPlayer && !Monster.IsSummon && Monster.SelectView == null) {
            Monster.SelectView = gameObject.AddComponent<MonsterSelectedView>();
            Monster.SelectView.Init(Monster.Sprite);
        }

        // Hover and click on this monster are routed to the combat menu's target selector.
        if (Monster.MouseEventHandler == null) {
            Monster.MouseEventHandler = gameObject.AddComponent<MouseEventHandler>();
            Monster.MouseEventHandler.ClickSelectable = Monster;
            Monster.MouseEventHandler.OnMouseHovered = new UnityEvent();
            Monster.MouseEventHandler.OnMouseHovered.AddListener(() => CombatUIController.Instance.Menu.TargetSelector.OnMouseHoveredMonster(Monster));
            Monster.MouseEventHandler.OnMouseClicked = new UnityEvent();
            Monster.MouseEventHandler.OnMouseClicked.AddListener(() => CombatUIController.Instance.Menu.TargetSelector.OnMouseClickedMonster(Monster));
        }

        if (Monster.Shift != EMonsterShift.None && Monster.ShiftDisplay == null) {
            Monster.ShiftDisplay = gameObject.AddComponent<ShiftedMonsterDisplay>();
        }

        // Runs for any monster that already has a shift display, so the battle sprite always
        // reflects the current Shift.
        if (Monster.ShiftDisplay != null) {
            Monster.ShiftDisplay.SetShift(Monster, Monster.Shift, ShiftedMonsterDisplay.ESpriteType.Battle);
        }
    }

    /// <summary>
    /// Creates the target visuals only on first call, so it is safe to call again from StartCombat.
    /// </summary>
    public void InitTargetVisuals() {
        if (Monster.TargetVisuals == null) {
            var targetObject = Instantiate(Prefabs.Instance.TargetVisual);
            Monster.TargetVisuals = targetObject.GetComponent<TargetVisuals>();
            Monster.TargetVisuals.Init(Monster);
        }
    }

    /// <summary>
    /// Aethermancer setup: intro animation, a shadow regardless of UseShadow, and the dedicated
    /// aethermancer HUD instead of a slot from PlayerMonsterHUDs.
    /// </summary>
    public void StartCombatAethermancer() {
        Monster.Animator.Play(MonsterAnimator.EAnim.CombatIntro);
        if (Monster.MonsterShadow == null) {
            var shadowObject = Instantiate(Prefabs.Instance.MonsterShadow);
            Monster.MonsterShadow = shadowObject.GetComponent<MonsterShadow>();
            Monster.MonsterShadow.Init(Monster);
        }
        Monster.PlayerMonsterHUD = CombatUIController.Instance.AethermancerMonsterHUD;
        Monster.PlayerMonsterHUD.Init(Monster);
    }

    #region Turn State

    /// <summary>
    /// Clears the shield, lets the skill and buff managers close the combat, recalculates stats and
    /// removes sidekick or retaliate markers.
    /// </summary>
    public void EndCombat(float delay) {
        Monster.Stats.Shield.Clear();
        Monster.SkillManager.OnCombatEnd();
        Monster.BuffManager.EndCombat();
        Monster.Stats.Calculate(true);
        CleanupSidekickRetaliate();
    }

    /// <summary>
    /// Resets the per-combat flags, turn data, attached summons and the action history so the next
    /// combat starts fresh; only enemies have their HUD hidden.
    /// </summary>
    public void EndCombatCleanup() {
        if (!Monster.BelongsToPlayer) {
            Monster.EnemyMonsterHUD.HideAll();   
        }
        UsedFreeAction = false;
        IsFreeAction = false;
        IsGettingRevived = false;
        ColorTween.EndTween(gameObject, false);
        Monster.CurrentTrigger = null;
        Monster.Turn.Cleanup();
        Monster.AttachedSummons.Clear();
        ActionsUsed.Clear();
        CleanupSidekickRetaliate();
    }

    /// <summary>
    /// Destroys both marker effects and nulls the references, so repeated calls do nothing further.
    /// </summary>
    public void CleanupSidekickRetaliate() {
        if (Monster.RetaliateVFX != null) {
            Destroy(Monster.RetaliateVFX.gameObject);
            Monster.RetaliateVFX = null;
        }
        if (Monster.SidekickVFX != null) {
            Destroy(Monster.SidekickVFX.gameObject);
            Monster.SidekickVFX = null;
        }
    }

    /// <summary>
    /// A monster that was staggered and is not set to skip its next turn is recorded as having
    /// spent this turn staggered; CanReactivateTurn is re-armed for the round.
    /// </summary>
    public void OnRoundStart() {
        if (Monster.Turn.WasStaggered && !Monster.Turn.SkipNextTurn) {
            Monster.Turn.SpentTurnStaggered = true;
        }
        CanReactivateTurn = true;
        Monster.SkillManager.OnRoundStart();
    }

    /// <summary>
    /// Repeats the stagger check after the early round hooks, so a stagger applied between
    /// OnRoundStart and this call is still recorded.
    /// </summary>
    public void OnRoundStartLate() {
        if (Monster.Turn.WasStaggered && !Monster.Turn.SkipNextTurn) {
            Monster.Turn.SpentTurnStaggered = true;
        }
        Monster.SkillManager.OnRoundStartLate();
        Monster.OnRoundStartLate();
    }

    /// <summary>
    /// Clears the finished and skip flags so this turn counts normally.
    /// </summary>
    public void OnTurnStart() {
        Monster.Turn.FinishedTurn = false;
        Monster.Turn.SkipNextTurn = false;

        // With RetainsShields above zero the shield stack is scaled by that value instead of being
        // wiped.
        if (Monster.Stats.RetainsShields > 0) {
            Monster.Stats.Shield.MultiplyEverythingOnStack(Monster.Stats.RetainsShields);
        } else {
            Monster.Stats.Shield.Clear();
        }

        Monster.BuffManager.OnTurnStart();

        // The aethermancer skips the health bar update here.
        if (!Monster.IsAethermancer) {
            Monster.UpdateHealthBar();
        }
    }

    public void OnTurnEnd() {
        Monster.SkillManager.OnTurnEnd();
        Monster.BuffManager.OnTurnEnd();
    }

    public void OnRoundEnd() {
        Monster.SkillManager.OnRoundEnd();
    }

    /// <summary>
    /// Inserting at index 0 of TurnOrder makes this monster act next; preview never changes the
    /// turn order.
    /// </summary>
    public void ReactivateTurn() {
        if (CanReactivateTurn && !CombatStateManager.Instance.IsPreview) {
            CanReactivateTurn = false;
            CombatController.Instance.Timeline.TurnOrder.Insert(0, Monster);
        }
    }

    /// <summary>
    /// Begins this monster's turn. An AI-driven monster (enemy or summon) with no picked action
    /// ends its turn at once and, outside preview, puts combat back to Idle. Player monsters open
    /// the menu, and others run their picked action.
    /// </summary>
    public void SelectMonster(bool flash = true) {
        if (!CombatStateManager.Instance.IsPreview && flash) {
            TurnFlash();
        }
        
        if ((Monster.IsSummon || !Monster.BelongsToPlayer) && Monster.AI.PickedActionList.Count == 0) {
            Monster.Turn.FinishedTurn = true;
            CombatTimeline.Instance.RemoveMonster(Monster);
            if (!CombatStateManager.Instance.IsPreview) {
                CombatStateManager.Instance.State.SetState(CombatStateManager.EState.Idle);
            }
            return;
        }

        // The passive trigger stack is emptied before any new turn starts acting.
        CombatController.Instance.PassivesTriggerStack.Clear();
        if (Monster.BelongsToPlayer && !Monster.IsSummon) {
            DynamicTutorialManager.Instance.OnTurnStart();
            Monster.SelectView.Select(true);
            CombatUIController.Instance.Menu.Open();
        } else {
            CombatController.Instance.CurrentMonster = Monster;
            Monster.AI.StartPickedAction();
        }
    }
    #endregion

    #region Action State

    /// <summary>
    /// Resets per-action markers and removes leftover sidekick and retaliate effects before the
    /// next action.
    /// </summary>
    public void CleanupBeforeAction() {
        IsPreviewDead = false;
        DidAnAttack = false;
        WillHaveSidekickFollowUp = false;
        CleanupSidekickRetaliate();
    }

    /// <summary>
    /// Starts an action from a passive outside the normal turn flow. It returns null when the
    /// combat state ID is already MonsterTurn or later in the enum, so an action in progress is not
    /// interrupted. Otherwise it builds a fresh SkillInstance and enters MonsterTurn, or in preview
    /// just becomes the current monster. The returned instance lets the caller inspect or adjust
    /// it.
    /// </summary>
    public SkillInstance StartIrregularAction(PassiveInstance source, BaseAction action, ITargetable target, bool isSidekick = false, bool isBreachTheVoid = false) {
        if (CombatStateManager.Instance.State.CurrentState.ID >= CombatStateManager.EState.MonsterTurn) {
            return null;
        }
        IrregularActionSource = source;
        IsIrregularAction = true;
        IsDoingSidekickAttack = isSidekick;
        var instance = new SkillInstance(action, this.Monster);
        instance.IsBreachTheVoid = isBreachTheVoid;
        // Only non-sidekick irregular actions clean up the timeline first; a sidekick attack keeps
        // whatever the ongoing turn left there.
        if (!isSidekick) {
            CombatTimeline.Instance.CleanupBeforeAction();
        }
        StartActionSetup(instance, target);
        
        if (CombatStateManager.Instance.IsPreview) {
            CombatController.Instance.CurrentMonster = Monster;
        } else {
            CombatStateManager.Instance.State.SetState(CombatStateManager.EState.MonsterTurn);
        }

        return instance;
    }

    /// <summary>
    /// Normal action entry. It pays the cost first: a consumable uses a charge, while a skill is
    /// counted, tracked in statistics and pays aether. Summons pay nothing. If paying left a
    /// non-aethermancer, non-summon monster newly staggered or at zero health, combat returns to
    /// Idle and the action is dropped.
    /// </summary>
    public void StartAction(SkillInstance action, ITargetable target, ITargetable originalTarget) {
        IsIrregularAction = false;
        DoesntCountsAsAction = false;
        hitTime = 0;
        // Captured before paying, so only a stagger caused during this call stops the action; a
        // monster already staggered is not stopped by this check.
        var wasStaggered = this.Monster.Turn.WasStaggered;
        if (action is ConsumableInstance) {
            PlayerController.Instance.Inventory.ConsumeCharge(action as ConsumableInstance);
        } else {
            if (!Monster.IsSummon) {
                action.SkillUsedCount++;
                StatisticsManager.Instance.IncreaseStatistic(EStatistic.SkillTypeUsed, action);

                // Aether is only consumed when the raw cost is above zero; the final amount comes
                // from the aether pool's own cost calculation.
                if (action.GetActionCost().TotalCurrentAether > 0) {
                    var costs = CombatController.Instance.GetAether(Monster).GetFinalAetherCost(action.GetActionCost());
                    CombatController.Instance.GetAether(Monster).ConsumeAether(costs, Monster, action);
                }
            }
        }

        if (!Monster.IsAethermancer && !Monster.IsSummon) {
            // Only continue action for aethermancer, if an enemy dies in the middle of action the action stops
            if ((!wasStaggered && Monster.Turn.WasStaggered) || Monster.CurrentHealth <= 0) {
                CombatStateManager.Instance.State.SetState(CombatStateManager.EState.Idle);
                return;
            }
        }

        StartActionSetup(action, target);

        // A single-enemy action whose target differs from the one picked means another monster
        // took the hit; that monster jumps next to the originally picked one via
        // StartTauntRedirect.
        if (action.Action.TargetType == ETargetType.SingleEnemy && originalTarget != null && target != originalTarget) {
            (target as Monster).State.StartTauntRedirect(originalTarget as Monster);
        }

        // For player monsters the aethermancer plays its order animation (unless it is the actor),
        // selection is dropped, and the outline is cleared or replaced by the champion material.
        if (Monster.BelongsToPlayer && !Monster.IsSummon) {
            if (!Monster.IsAethermancer) {
                CombatController.Instance.Aethermancer.Animator.Play(MonsterAnimator.EAnim.CombatOrderStart);
            }
            Monster.SelectView?.Select(false);
            if (Monster.ChampionVFX != null) {
                Monster.ChampionVFX.SetupChampionMaterial();
            } else {
                SpriteOutline.ClearOutline(this.gameObject);
            }
        }
    }

    /// <summary>
    /// Shared setup for both action paths: it stores action and target, sets DidAnAttack and
    /// recalculates stats. In preview it stops here, so no title, HUD change, state change or
    /// animation happens and the action cycle never starts.
    /// </summary>
    public void StartActionSetup(SkillInstance action, ITargetable target) {
        ActionInstance = action;
        ActionTarget = target;
        DidAnAttack = action.Action.IsActionSubType(EActionSubType.DamagingAction, Monster);

        Monster.Stats.Calculate(true);

        if (CombatStateManager.Instance.IsPreview) {
            return;
        }
        ShowActionTitle();


        // Player or deity actions hide every enemy HUD; an ordinary enemy only hides its own
        // health bar and action preview.
        if (Monster.BelongsToPlayer || Monster.MonsterKind == EMonsterKind.Deity) {
            HideAllEnemyHUD();
        } else if (!Monster.IsSummon) {
            Monster.EnemyMonsterHUD.SetHealthBarVisibility(false);
            Monster.EnemyMonsterHUD.SetActionPreviewVisibility(false);
        }

        // Start building up on the enemy
        HandlePreActionVFX();
    }

    /// <summary>
    /// Without a pre-action effect, or with a duration of zero or less, the action proceeds at
    /// once. Otherwise the effect is spawned and the monster waits in StartActionDelay for that
    /// duration before FinishPreActionVFX.
    /// </summary>
    void HandlePreActionVFX() {
        if (ActionInstance == null
        || ActionInstance.Action == null
        || ActionInstance.Action.ActionVFX == null
        || !ActionInstance.Action.HasPreActionVFX()) {
            FinishPreActionVFX();
        } else {
            ActionInstance.Action.SpawnPreActionVFX(Monster, ActionTarget);
            
            var duration = ActionInstance.Action.GetPreActionVFXDuration();
            if (duration <= 0) {
                FinishPreActionVFX();
            } else {
                State.SetState(EMonsterState.StartActionDelay, duration, FinishPreActionVFX);        
            }
        }
    }

    /// <summary>
    /// Picks how the attack is delivered. Projectile, Boomerang and Teleport monsters shoot from
    /// their spot unless the action uses the spell-cast animation; support attacks always count as
    /// not using it. Every other case moves on to the jump, after 0.3 s for normal actions or at
    /// once for irregular ones.
    /// </summary>
    public void FinishPreActionVFX() {
        if ((!ActionInstance.Action.UsesSpellCastAnimation || IsDoingSupportAttack)
            && (Monster.AttackAnimationType == EAttackAnimationType.Projectile || Monster.AttackAnimationType == EAttackAnimationType.Boomerang || Monster.AttackAnimationType == EAttackAnimationType.Teleport)) {
            State.SetState(EMonsterState.ShootingProjectile);
            Monster.Animator.Play(MonsterAnimator.EAnim.CombatAttack);
            // Without an AnimProjectile event in the attack clip nothing would spawn the
            // projectile later, so it is spawned right away.
            if (!Utils.HasAnimationEvent(Monster.Animator.SpriteAnim.GetCurrentAnimation(), "AnimProjectile")) {
                AnimProjectile();
            }
        } else {
            if (IsIrregularAction) {
                State.SetState(EMonsterState.StartActionDelay, 0.0f, null);
                StartJumpForward();
            } else {
                State.SetState(EMonsterState.StartActionDelay, 0.3f, StartJumpForward);
            }
        }
        // Sets Unity's global time scale to the combat speed option, which changes every
        // Time.deltaTime-based timer in the game.
        Time.timeScale = OptionsManager.Instance.GetCombatSpeedMultiplicator();
    }

    void ShowActionTitle() {
        CombatUIController.Instance.ActionTitle.Show(ActionInstance.GetName());
    }

    /// <summary>
    /// Spells wait 0.08 s and then JumpForward. Physical and support attacks play the jump clip; if
    /// that clip has an AnimAttackJump event, the event drives the next step, otherwise JumpForward
    /// follows after 0.33 s.
    /// </summary>
    public void StartJumpForward() {
        if (!ActionInstance.Action.IsPhysicalAttack && !IsDoingSupportAttack) {
            // Spell cast attack
            State.SetState(EMonsterState.PrepareJumpForAction, 0.08f, JumpForward);
        } else {
            // Physical attack always uses animation
            Monster.Animator.Play(MonsterAnimator.EAnim.CombatActionJump);
            if (!Utils.HasAnimationEvent(Monster.Animator.SpriteAnim.GetCurrentAnimation(), "AnimAttackJump")) {
                State.SetState(EMonsterState.PrepareJumpForAction, 0.33f, JumpForward);
            }
        }
    }

    /// <summary>
    /// Spells only pause 0.02 s. Physical and support attacks move toward the target and schedule
    /// the action instance, or toward the nearest opponent when there is no single target.
    /// </summary>
    void JumpForward() {
        if (!ActionInstance.Action.IsPhysicalAttack && !IsDoingSupportAttack) {
            // Spellcast, wait a bit until the animation is released
            State.SetState(EMonsterState.JumpForAction, 0.02f, JumpForActionFinished);
        } else {
            // Physical attack always uses the animation to indicate when to release the attack
            Monster monsterTarget = null;
            // A MonsterList uses its middle entry at index (Count - 1) / 2; for example, 3
            // monsters give index 1, 4 give index 1 and 1 gives index 0.
            if (ActionTarget is Monster) {
                monsterTarget = ActionTarget as Monster;
            } else if (ActionTarget is MonsterList) {
                var monsterList = ActionTarget as MonsterList;
                monsterTarget = monsterList.Monsters[(monsterList.Monsters.Count - 1) / 2];
            }

            if (monsterTarget != null) {
                // The returned monster is only where the attacker moves to; ActionTarget itself
                // stays unchanged.
                var targetMonster = monsterTarget.SkillManager.TryToJumpOnEnemy_AnimationOnly(Monster);

                // Jump For attack
                var distance = (Monster.GetCenterPosition() - targetMonster.GetCenterPosition()).magnitude;
                // Travel time grows with distance; for example, 300 units gives 0.15 + 300 / 1500
                // = 0.35 s.
                var jumpTime = 0.15f + distance / 1500f;
                // The end point is the target's center pushed out by its right offset plus this
                // monster's AttackDistanceOffset, on the side facing the attacker, and adjusted
                // for both monsters' foot heights and the sorting offset.
                var rightOffset = targetMonster.GetRightOffset().x + Monster.AttackDistanceOffset;

                var baseOffset = new Vector3(0, Monster.GetBottomOffset().y, 0);
                var sortOffset = new Vector3(0, Monster.GetBottomOffset().y, -Monster.GetBottomOffset().y) + CombatPlacements.SortingOffset;
                var heightOffset = new Vector3(0, targetMonster.GetBottomOffset().y - Monster.GetBottomOffset().y, 0);
                CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.Jump);
                // The camera moves to the target's bounds position scaled by 0.06 and zooms to
                // 0.94 over 0.5 s.
                var zoom = 0.94f;
                CameraController.Instance.MoveToPosition(targetMonster.GetBounds().position * (1 - zoom), 0.5f, true);
                CameraController.Instance.Zoom(zoom, 0.5f, true);
                // Only WalkAttack (arc jump) and Fly (decelerated glide) change position; other
                // animation types attack from where they stand.
                if (Monster.AttackAnimationType == EAttackAnimationType.WalkAttack) {
                    var data = new PositionTweenData {
                        startPosition = Monster.CombatPos,
                        endPosition = targetMonster.GetCenterPosition() + new Vector3(rightOffset * -Monster.MonsterDirection, 0, 0) - baseOffset + sortOffset + heightOffset,
                        duration = 0.15f + distance / 1500f,
                        type = Monster.UseCustomAttackCurve ? PositionTweenType.Custom : PositionTweenType.Jump,
                        JumpHeight = 80f, customTween = Monster.AttackCurve
                }; 
                    PositionTween.StartTween(gameObject, data);
                } else if (Monster.AttackAnimationType == EAttackAnimationType.Fly) {
                    var data = new PositionTweenData {
                        startPosition = Monster.CombatPos,
                        endPosition = targetMonster.GetCenterPosition() + new Vector3(rightOffset * -Monster.MonsterDirection, 0, 0) - baseOffset + sortOffset + heightOffset,
                        duration = 0.15f + distance / 1500f,
                        type = Monster.UseCustomAttackCurve ? PositionTweenType.Custom : PositionTweenType.Decelerated,
                        JumpHeight = 0f, customTween = Monster.AttackCurve
                    };
                    PositionTween.StartTween(gameObject, data);
                }
                
                // The action is instantiated when the attack clip's AnimHit moment is reached
                // after landing, earlier by the action's buildup time. For example, a 0.35 s jump,
                // a hit event at 0.2 s and 0.1 s buildup give 0.45 s.
                var animationEventTime = Utils.GetAnimationEventTime(Monster.Animator.CombatAttack, "AnimHit");
                Timer.StartTimer(gameObject, jumpTime + animationEventTime - ActionInstance.Action.AnimationBuildupTime, InstantiateAction);
                State.SetState(EMonsterState.JumpForAction, jumpTime, JumpForActionFinished);
            } else {
                // All monsters
                var oppositeMonsters = CombatController.Instance.GetOppositeMonsters(Monster);

                Monster backMostMonster = null;
                var topMostY = 0f;

                foreach (var monster in oppositeMonsters) {
                    if (backMostMonster == null || GetCombatDistance(monster, Monster) < GetCombatDistance(backMostMonster, Monster)) {
                        backMostMonster = monster;
                    }

                    topMostY += monster.GetCenterPosition().y;
                }

                backMostMonster = backMostMonster.SkillManager.TryToJumpOnEnemy_AnimationOnly(Monster);

                topMostY /= CombatController.Instance.GetOppositeMonsters(Monster).Count;

                var targetBounds = backMostMonster.GetBounds();
                var rightTarget = targetBounds.x / 2f;
                var monsterBounds = Monster.GetBounds();
                var rightMonster = monsterBounds.x / 2f;

                // Gap between centers: half of each monster's bounds width plus 10 plus
                // AttackDistanceOffset; for example, widths 100 and 80 with no offset give 50 + 40
                // + 10 = 100.
                var xOffset = rightTarget + rightMonster + 10 + Monster.AttackDistanceOffset;
                var targetLocation = backMostMonster.GetCenterPosition();
                var position = new Vector3(targetLocation.x - xOffset * Monster.MonsterDirection, topMostY, targetLocation.z - 0.001f);
                var data = new PositionTweenData {
                    startPosition = Monster.CombatPos,
                    endPosition = position,
                    duration = 0.3f,
                    JumpHeight = 16f
                };
                PositionTween.StartTween(gameObject, data);

                // The timed JumpForAction state is only set while still in PrepareJumpForAction.
                if (State.IsState(EMonsterState.PrepareJumpForAction)) {
                    var distance = (Monster.GetCenterPosition() - backMostMonster.GetCenterPosition()).magnitude;
                    var jumpTime = 0.15f + distance / 1500f;
                    State.SetState(EMonsterState.JumpForAction, jumpTime, JumpForActionFinished);
                }
            }

            
        }
    }

    /// <summary>
    /// Shows the health bars of enemy targets, then either plays the attack or starts a 1 s cast.
    /// Physical and support attacks call AnimHit directly when the clip has no AnimHit event.
    /// Spells end in FinishCasting and schedule InstantiateAction at 1 s minus the action's buildup
    /// time.
    /// </summary>
    void JumpForActionFinished() {
        if (ActionTarget is Monster) {
            var monsterTarget = ActionTarget as Monster;
            if (!monsterTarget.BelongsToPlayer) {
                ShowTargetHUD(monsterTarget);
            }
        } else if (ActionTarget is MonsterList) {
            var monsterList = ActionTarget as MonsterList;
            foreach (var monster in monsterList.Monsters) {
                if (!monster.BelongsToPlayer) {
                    ShowTargetHUD(monster);
                }
            }
        }

        if (ActionInstance.Action.IsPhysicalAttack || IsDoingSupportAttack) {
            if (Monster.AttackAnimationType == EAttackAnimationType.WalkAttack) {
                CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.Landing);
            }
            // Play attack anim
            Monster.Animator.Play(MonsterAnimator.EAnim.CombatAttack);
            if (!Utils.HasAnimationEvent(Monster.Animator.SpriteAnim.GetCurrentAnimation(), "AnimHit")) {
                AnimHit();
            }

        } else  {
            // Do Sprite SpellCast animation
            if (Monster.Animator.UseCastingAnimations && Monster.MonsterKind != EMonsterKind.Deity) {
                var startEffect = GetComponent<ActionStartEffect>();
                if (startEffect == null) {
                    startEffect = gameObject.AddComponent<ActionStartEffect>();
                }
                startEffect.StartAction();
            }
            Monster.Animator.Play(MonsterAnimator.EAnim.CombatCastStart);
            State.SetState(EMonsterState.StartCastEffect, 1.0f, FinishCasting);
            Timer.StartTimer(gameObject, 1.0f - ActionInstance.Action.AnimationBuildupTime, InstantiateAction);
            if (Monster.BelongsToPlayer) {
                ShowAllEnemyHUD(false);
            }
        }
    }

    /// <summary>
    /// Marks the action as executing. Once the action copy exists, the attack end animation waits
    /// for the longer of the rest of the attack clip and the damage spread. For example, a 1.0 s
    /// clip with its hit at 0.4 s gives 0.6 s; an ApplyDelay of 0.1, 3 hits and 0.2 s between hits
    /// give 0.5 s; so the wait is 0.6 s.
    /// </summary>
    void AnimHit() {
        State.SetState(EMonsterState.ExecutingAction, 0, null);

        if (CurrentAction != null) {
            var animTime = 0f;

            var actionDamage = ActionInstance.Action.GetComponent<ActionDamage>();
            if (actionDamage != null && !Monster.longAttack) {
                var hitAnimTime = Utils.GetAnimationEventTime(Monster.Animator.CombatAttack, "AnimHit"); 
                var delayTime = actionDamage.ApplyDelay + (actionDamage.HitCount - 1) * actionDamage.BetweenHitsDelay;
                animTime = Mathf.Max(Monster.Animator.CombatAttack.length - hitAnimTime, delayTime);
            }

            // Without an ActionDamage component, or for a long attack, animTime stays 0 and no end
            // animation is scheduled.
            if (animTime <= 0) {
                return;
            }
            Timer.StartTimer(gameObject, animTime, EndAttackAnimation);
        }
    }

    /// <summary>
    /// Summons get the hit effect but not the screen damage effect.
    /// </summary>
    private void TakeDamageEffect(bool isCritical) {
        CosmeticVfxController.Instance.PlayEffect(Monster, isCritical ? CosmeticVfxController.Type.CriticalHit : CosmeticVfxController.Type.Hit);
        if (!Monster.IsSummon) {
            CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.ScreenDamage);
        }
    }

    /// <summary>
    /// Reached from the jump clip's AnimAttackJump event; it hands over to JumpForward almost
    /// immediately.
    /// </summary>
    void AnimAttackJump() {
        State.SetState(EMonsterState.PrepareJumpForAction, 0.01f, JumpForward);
    }

    void AnimAttackJumpBack() {
    }

    /// <summary>
    /// Spawns a projectile when the target is a single monster. For Teleport monsters it also zooms
    /// the camera to 0.96 on the moved-to target, taking the middle of a MonsterList, and shows the
    /// target's health bar if it is an enemy.
    /// </summary>
    void AnimProjectile() {
        if (ActionTarget is Monster) {
            var monsterTarget = ActionTarget as Monster;
            var targetMonster = monsterTarget.SkillManager.TryToJumpOnEnemy_AnimationOnly(Monster);
            SpawnProjectile(monsterTarget, targetMonster, Vector3.zero);
        }

        if (Monster.AttackAnimationType == EAttackAnimationType.Teleport) {
            Monster targetMonster = ActionTarget is MonsterList monsterList ? monsterList.Monsters[(monsterList.Monsters.Count - 1) / 2] : (Monster)ActionTarget;
            Monster target = targetMonster.SkillManager.TryToJumpOnEnemy_AnimationOnly(Monster);
            var zoom = 0.96f;
            CameraController.Instance.MoveToPosition(target.transform.position * (1 - zoom), 0.5f, true);
            CameraController.Instance.Zoom(zoom, 0.5f, true);
            if (!targetMonster.BelongsToPlayer) {
                ShowTargetHUD(targetMonster);
            }
        }
    }

    /// <summary>
    /// Prefers the animator's projectile override over the monster's own prefab and styles it for
    /// the monster's shift. The projectile flies at visualTarget, while target only decides whose
    /// health bar is shown.
    /// </summary>
    public Projectile SpawnProjectile(Monster target, Monster visualTarget, Vector3 offset) {
        var projectilePrefab = Monster.Animator.ProjectileOverride != null ? Monster.Animator.ProjectileOverride : Monster.Projectile;
        var projectileObject = Instantiate(projectilePrefab); 
        var projectile = projectileObject.GetComponent<Projectile>();
            projectile.Initialize(Monster, visualTarget, offset);
        ShiftedMonsterDisplay.SetupForSprite(projectileObject, this.Monster, ShiftedMonsterDisplay.ESpriteType.Projectile);

        if (!target.BelongsToPlayer) {
            ShowTargetHUD(target);
        }

        return projectile;
    }

    /// <summary>
    /// Freezes the sprite animation on its current frame.
    /// </summary>
    void AnimHold() {
        Monster.Animator.SpriteAnim.Pause();
    }

    /// <summary>
    /// Lets an animation event end the return to idle without waiting for a clip to finish.
    /// </summary>
    void AnimReturnToIdle() {
        JumpBackFinished();
    }

    public void TurnFlash() {
        if (Monster.BelongsToPlayer) {
            CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.PlayerTurn);
        } else {
            CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.EnemyTurn);
        }
    }

    /// <summary>
    /// Only switches when the attack clip is still playing, so a hit or death animation that
    /// started meanwhile is not overwritten.
    /// </summary>
    void EndAttackAnimation() {
        if (Monster.Animator.CurrentAnimation == MonsterAnimator.EAnim.CombatAttack) {
            Monster.Animator.Play(MonsterAnimator.EAnim.CombatAttackEnd);
        }
    }

    protected void FinishCasting() {
        State.SetState(EMonsterState.ExecutingAction, 0, null);
    }

    /// <summary>
    /// A support attack deals damage through its passive, with ActionTarget cast to Monster.
    /// Otherwise the action is recorded and a copy of the asset is started, so changes made during
    /// this use do not touch the shared asset.
    /// </summary>
    public void InstantiateAction() {
        if (IsDoingSupportAttack) {
            SupportAttack.Skill.GetComponent<PassiveSupportAttacks>().SupportAttackDamage(SupportAttack, (Monster)ActionTarget);
        } else {
            ActionsUsed.Add(ActionInstance.Action);
            StartInstantiatedAction(Instantiate(ActionInstance.Action));
        }
    }

    /// <summary>
    /// Starts the copied action as the current monster's. Breach the Void copies become Wild with a
    /// Wild cost of the same total, and are free unless irregular. Living Tome copies are free with
    /// an empty cost. Afterwards the skill and buff managers are told (unless
    /// DoesntCountsAsAction), stats are recalculated, and the irregular source's effects are
    /// notified.
    /// </summary>
    public void StartInstantiatedAction(BaseAction action) {
        CombatController.Instance.CurrentMonster = Monster;

        CurrentAction = action;
        if (ActionInstance.IsBreachTheVoid) {
            if (!IsIrregularAction) {
                CurrentAction.FreeActionOverride = true;
            }
            // BaseAction is a Scriptable object, for some reason the Breach the void does not reset the elements and actioncost overrides
            // Reset them here, then edit them
            CurrentAction.SetElements(new List<EElement> { EElement.Wild });
            CurrentAction.CostOverride = new Aether(EElement.Wild, CurrentAction.Cost.TotalCurrentAether);
        } else if (ActionInstance.IsLivingTome) {
            CurrentAction.FreeActionOverride = true;
            CurrentAction.CostOverride = new Aether();
        }
        CurrentAction.StartAction(Monster, ActionTarget, ActionInstance);
        if (!DoesntCountsAsAction) {
            Monster.SkillManager.OnActionStarted(CurrentAction);
            Monster.BuffManager.StartAction(CurrentAction);
        }

        Monster.Stats.Calculate(true);

        if (IsIrregularAction && IrregularActionSource != null) {
            foreach (var passiveEffect in IrregularActionSource.PassiveEffectList) {
                passiveEffect.IrregularActionInstanciated(IrregularActionSource, CurrentAction);
            }
        }
    }

    /// <summary>
    /// Ends the current action and, if it is a normal paid action, the turn. It then pays out
    /// through-shield damage, starts the return movement and resets every per-action field. The
    /// order matters: managers hear about the finish before the late hook, and the death check runs
    /// before the last flags are cleared.
    /// </summary>
    public void ActionFinished(BaseAction action) {
        if (CurrentAction != null) {
            CurrentAction.IsFinished = true;
        }

        // The timeline pauses 0.1 s after irregular actions and 0.3 s otherwise, unless a summon
        // trigger is pending.
        if (!CombatTimeline.Instance.HasSummonTrigger()) {
            CombatTimeline.Instance.AddPause(IsIrregularAction ? 0.1f : 0.3f);
        }     
           
        // A normal action that is not free finishes the monster's timeline turn, and a Living Tome
        // skill is unlearned after its use outside preview. Summons always finish their turn, even
        // for free actions or in preview.
        if (!IsFreeAction && !CombatStateManager.Instance.IsPreview) {
            if (!IsIrregularAction) {
                CombatController.Instance.Timeline.MonsterFinishTurn(Monster);
                UsedFreeAction = false;
            }

            if (ActionInstance.IsLivingTome) {
                Monster.SkillManager.UnlearnSkill(ActionInstance);
            }
        } else if (Monster.IsSummon) {
            CombatController.Instance.Timeline.MonsterFinishTurn(Monster);
        }

        if (!DoesntCountsAsAction) {
            Monster.SkillManager.OnActionFinished(CurrentAction);
        }

        // With a sidekick follow-up pending, the combat turn and action title stay up for the
        // follow-up.
        if (!WillHaveSidekickFollowUp && !CombatStateManager.Instance.IsPreview) {
            CombatController.Instance.State.MonsterFinishTurn(Monster);
            CombatUIController.Instance.ActionTitle.Hide();
        }

        Monster.BuffManager.FinishAction();

        CombatVariablesManager.Instance.FinishAction();

        if (!CombatStateManager.Instance.IsPreview) {
            // Physical and support attacks of melee monsters enter MovingBack while they return.
            if (ActionInstance.Action.IsPhysicalAttack || IsDoingSupportAttack) {
                if (!Monster.UsesProjectileLikeAttack) {
                    State.SetState(EMonsterState.MovingBack, 0);
                }
            }

            // Each player monster hit through its shield passes the damage to its attached
            // summons, notifies its skills and takes corruption if the amount converts to more
            // than zero.
            foreach (var pair in action.UnshieldedDamage) {
                if (pair.Key.BelongsToPlayer) {
                    if (pair.Key.AttachedSummons.Count > 0) {
                        foreach (var item in pair.Key.AttachedSummons) {
                            item.OnOwnerReceivesDamage(pair.Value);
                        }                        
                    }
                    
                    var corruptionDamage = pair.Key.Stats.GetCausedCorruptionDamage(pair.Value);
                    pair.Key.SkillManager.WasHitThroughShield(ActionInstance.Action);
                    if (corruptionDamage > 0) {
                        pair.Key.ModifyCorruption(corruptionDamage, ECorruptionSource.Combat);
                    }
                }
            }
        }

        if (Monster.IsSummon) {
            // Summon should die now regardless of damage
            ((Summon)Monster).OnOwnerReceivesDamage(int.MaxValue);
        }

        // Melee physical or support attacks jump back unless the animation is already Idle.
        // Otherwise spells play the cast-end clip, the aethermancer ends its order, and Teleport
        // monsters reset the camera.
        if (!CombatStateManager.Instance.IsPreview) {
            if (!Monster.UsesProjectileLikeAttack
                && (ActionInstance.Action.IsPhysicalAttack || IsDoingSupportAttack)
                && Monster.Animator.CurrentAnimation != MonsterAnimator.EAnim.Idle) {
                JumpBack();
            } else {
                if (!ActionInstance.Action.IsPhysicalAttack && !IsDoingSupportAttack) {
                    Monster.Animator.Play(MonsterAnimator.EAnim.CombatCastEnd);
                }

                CombatController.Instance.Aethermancer.Animator.EndOrder();

                if (Monster.AttackAnimationType == EAttackAnimationType.Teleport ) {
                    MoveCameraBack();
                }
            }
        }

        if (!DoesntCountsAsAction) {
            Monster.SkillManager.OnActionFinishedLate(CurrentAction);
        }

        // IsDoingSupportAttack, WillHaveSidekickFollowUp and ActionInstance are cleared only after
        // CheckMonsterDeath, so they still hold this action's values during that call.
        CurrentAction = null;
        SidekickTriggerSource = null;
        IsFreeAction = false;
        IsRetaliateAction = false;
        IsIrregularAction = false;
        DoesntCountsAsAction = false;
        SupportAttack = null;
        Monster.Stats.Calculate(true);
        CombatController.Instance.State.CheckMonsterDeath();
        IsDoingSupportAttack = false;
        WillHaveSidekickFollowUp = false;
        ActionInstance = null;
    }

    /// <summary>
    /// Tweens back to CombatPos over 0.25 s and resets the camera; when the jump-back clip ends,
    /// OnAnimationFinished calls JumpBackFinished.
    /// </summary>
    public void JumpBack() {  
        PositionTweenData data = new PositionTweenData {
            startPosition = transform.position,
            endPosition = Monster.CombatPos,
            duration = 0.25f
        }; 
        PositionTween.StartTween(gameObject, data);
        MoveCameraBack();
        Monster.Animator.Play(MonsterAnimator.EAnim.CombatJumpBack);
        CombatController.Instance.Aethermancer.Animator.EndOrder();
    }

    /// <summary>
    /// Returns the camera to the origin at zoom 1 over 0.6 s.
    /// </summary>
    void MoveCameraBack() {
        CameraController.Instance.MoveToPosition(Vector3.zero, 0.6f, true);
        CameraController.Instance.Zoom(1f, 0.6f, true);
    }

    /// <summary>
    /// Only the three action-end states return to Idle, so a monster that entered Dying meanwhile
    /// keeps that state.
    /// </summary>
    void JumpBackFinished() {
        // Show enemyUi again
        ShowAllEnemyHUD(true);

        if (State.IsState(EMonsterState.MovingBack) 
            || State.IsState(EMonsterState.ExecutingAction) 
            || State.IsState(EMonsterState.ShootingProjectile)) {
            State.SetState(EMonsterState.Idle);
        }
        if (AttackVFX != null) {
            AttackVFX.Timer = AttackVFX.Duration;
            AttackVFX.GetComponent<ParticleSystem>()?.Stop();
            AttackVFX = null;
        }
        Monster.Animator.Play(MonsterAnimator.EAnim.CombatIdle);
    }
    #endregion

    #region Dying State

    /// <summary>
    /// Does nothing for a monster already dying. A non-summon dies at health 0 or below unless a
    /// skill prevents it or a revive is pending; opponents and allies are notified first. A summon
    /// dies at zero essence, and its owner is notified after dying starts. All monsters' stats are
    /// recalculated after a death, and a redirected survivor walks back.
    /// </summary>
    public void CheckDeath() {
        if (IsDead) {
            return;
        }
        if (!Monster.IsSummon && Monster.Stats.CurrentHealth <= 0 && !Monster.SkillManager.PreventDeath() && !Monster.State.IsGettingRevived) {

            var targets = CombatController.Instance.GetOppositeMonsters(Monster);
            for (int i = 0; i < targets.Count; i++) {
                targets[i].SkillManager.OnEnemyDeath(Monster);
            }

            var allies = CombatController.Instance.GetAlliedMonsters(Monster);
            for (int i = 0; i < allies.Count; i++) {
                allies[i].SkillManager.OnAllyDeath(Monster);
            }

            StartDying();

            foreach (var monster in CombatController.Instance.AllMonsters) {
                monster.Stats.Calculate(true);
            }
        }
        if (Monster.IsSummon && ((MonsterStatsSummon)Monster.Stats).CurrentEssence <= 0 && !Monster.SkillManager.PreventDeath() && !Monster.State.IsGettingRevived) {
            StartDying();
            ((Summon)Monster).SummonOwner.SkillManager.OnSummonDeath((Summon)Monster);

            foreach (var monster in CombatController.Instance.AllMonsters) {
                monster.Stats.Calculate(true);
            }
        }

        JumpBackAfterRedirect();
    }

    /// <summary>
    /// Removes the monster from combat. Outside preview it updates HUDs and statistics, removes its
    /// trigger and stops its shift effect. Then it leaves the combat lists, plays a death animation
    /// and enters Dying for the death animation's length, taking its summons with it. In preview
    /// only the list removals happen, and IsPreviewDead is set instead of a state change.
    /// </summary>
    public void StartDying(bool dieSilent = false) {
        if (!CombatStateManager.Instance.IsPreview) {
            if (!Monster.IsSummon) {
                if (Monster.BelongsToPlayer) {

                    Monster.PlayerMonsterHUD.SetActive(false);
                    Monster.PlayerMonsterHUD.Clear(); // Monster dies
                    if (Monster.LastDamageSource != null && !Monster.LastDamageSource.BelongsToPlayer) {
                            StatisticsManager.Instance.IncreaseStatistic(EStatistic.PlayerMonsterKilledByMonster, Monster.LastDamageSource.ID, 1);
                        // When this is the player's only remaining monster, the killer is also
                        // recorded as having defeated the run.
                        if (CombatController.Instance.PlayerMonsters.Count == 1) {
                            StatisticsManager.Instance.IncreaseStatistic(EStatistic.RunDefeatedByEnemyMonster, Monster.LastDamageSource.ID, 1);
                        }
                    }

                    DataTracker.Instance.OnMonsterCompletedRun(Monster, false);
                } else {
                    Monster.EnemyMonsterHUD.HideAll();
                    StatisticsManager.Instance.IncreaseStatistic(EStatistic.EnemyMonsterKilled, Monster.ID, 1);
                }
            }
            Monster.MonsterShadow?.Hide();
            if (Monster.CurrentTrigger != null) {
                CombatTimeline.Instance.TriggerStack.Remove(Monster.CurrentTrigger);
            }
            CombatTimeline.Instance.OnMonsterDeath(Monster);
            if (Monster.ShiftVFX != null) {
                Monster.ShiftVFX.GetComponent<ParticleSystem>().Stop();
            } 
        }

        if (Monster.BelongsToPlayer) {
            CombatController.Instance.PlayerMonsters.Remove(Monster);
            if (Monster.IsSummon) {
                MonsterManager.Instance.Summons.Remove(Monster);
                Monster.Animator.Play(MonsterAnimator.EAnim.CombatSummonDeath);
            } else {
                if (!CombatStateManager.Instance.IsPreview) {
                    // The Contains check keeps a monster from being added twice to the dead list
                    // and its loss event from being logged twice; the reinitialize list has no
                    // such check.
                    if (!CombatController.Instance.DeadPlayerMonsters.Contains(Monster)) {
                        CombatController.Instance.DeadPlayerMonsters.Add(Monster);
                        MonsterManager.Instance.AddMonsterEvent(new MonsterHistoryEvent(MonsterHistoryEventType.Loss, Monster.ID, Monster.Shift));
                    }
                    CombatController.Instance.DeadPlayerMonsterToReinitialize.Add(Monster);
                    Monster.Animator.Play(MonsterAnimator.EAnim.CombatPlayerDeath);
                }
            }
        } else {
            if (Monster.IsSummon) {
                Monster.Animator.Play(MonsterAnimator.EAnim.CombatSummonDeath);
            } else {
                CombatController.Instance.Enemies.Remove(Monster);
                // Enemies marked DeleteGameobjectOnDeath are not kept in DeadEnemies, since
                // DyingFinished destroys them.
                if (!CombatStateManager.Instance.IsPreview && !CombatController.Instance.DeadEnemies.Contains(Monster) && !Monster.DeleteGameobjectOnDeath) {
                    CombatController.Instance.DeadEnemies.Add(Monster);
                }
                Monster.Animator.Play(MonsterAnimator.EAnim.CombatEnemyDeath);
            }
            CombatController.Instance.UpdateEnemyAuras();
        }
        CombatController.Instance.AllMonsters.Remove(Monster);
        if (Monster.IsSummon) {
            CombatController.Instance.AllSummons.Remove((Summon)Monster);
            var summon = (Summon)Monster;
            summon.SummonOwner.AttachedSummons.Remove(summon);

            if (CombatStateManager.Instance.IsPreview && summon.IsPreviewSummon) {
                // Summon only is spawned in preview
                Destroy(Monster.gameObject);
            }
        }

        if (!CombatStateManager.Instance.IsPreview) {
            CombatController.Instance.Timeline.RemoveMonster(Monster);

            CombatVariablesManager.Instance.OnMonsterDied(Monster);
            // Enemy non-summons get the enemy death duration; everyone else gets the other one.
            var deathAnimTime = DeathAnimator.Instance.GetDeathAnimationDuration(!Monster.BelongsToPlayer && !Monster.IsSummon);
            State.SetState(EMonsterState.Dying, deathAnimTime, DyingFinished);

            AkSoundEngine.PostEvent("Play_SFX_monster_dying", gameObject);

            if (!Monster.IsSummon) {
                var summons = CombatController.Instance.AllSummons;
                // Iterates from the end because StartDying on a summon removes it from AllSummons
                // during the loop.
                for (int i = summons.Count - 1; i >= 0; i--) {
                    var summon = summons[i];
                    if (summon.IsSummon && summon.SummonOwner == Monster) {
                        summon.State.StartDying();
                    }
                }
            }

            if (Monster.RetaliateVFX != null) {
                Destroy(Monster.RetaliateVFX.gameObject);
            }
            if (Monster.SidekickVFX != null) {
                Destroy(Monster.SidekickVFX.gameObject);
            }

            // Remaining enemies re-pick targets so none keeps aiming at the dead monster.
            foreach (var enemy in CombatController.Instance.Enemies) {
                enemy.AI.UpdatePickedTargets();
            }
        } else {
            IsPreviewDead = true;
        }
    }

    /// <summary>
    /// Settles in Dead after the death animation; summons and monsters marked
    /// DeleteGameobjectOnDeath are destroyed.
    /// </summary>
    void DyingFinished() {
        State.SetState(EMonsterState.Dead, 0f, null);
        Monster.SkillManager.OnDyingFinished();
        if (Monster.IsSummon || Monster.DeleteGameobjectOnDeath) {
            // Destroy object
            Destroy(Monster.gameObject);
        }
    }

    /// <summary>
    /// Moves this monster, the one that took over the hit, in 0.3 s to a spot beside
    /// redirectMonster. The spot is that monster's right offset plus 20 along MonsterDirection,
    /// level with its feet, and the landing plays at 0.3 s. Preview skips all of this.
    /// </summary>
    void StartTauntRedirect(Monster redirectMonster) {
        if (CombatStateManager.Instance.IsPreview) {
            return;
        }

        var heightOffset = new Vector3(0, redirectMonster.GetBottomOffset().y - Monster.GetBottomOffset().y, 0);
        Monster.Animator.Play(MonsterAnimator.EAnim.CombatActionJump);
        Monster.Animator.SpriteAnim.SetNormalizedTime(1f);
        Timer.StartTimer(gameObject, 0.3f, LandForRedirect);
        // RedirectTargetPos stores the same end point the tween below moves to.
        RedirectTargetPos = redirectMonster.GetCenterPosition() + heightOffset + new Vector3((redirectMonster.GetRightOffset().x + 20) * Monster.MonsterDirection, 0, 0);
        PositionTweenData data = new PositionTweenData {
            startPosition = Monster.CombatPos,
            endPosition = redirectMonster.GetCenterPosition() + heightOffset + new Vector3((redirectMonster.GetRightOffset().x + 20) * Monster.MonsterDirection, 0, 0),
            duration = 0.3f,
            JumpHeight = 0f, 
            type = PositionTweenType.Decelerated

        };  
        PositionTween.StartTween(gameObject, data);
        IsRedirectingAttack = true;
    }

    void LandForRedirect() {
        Monster.Animator.Play(MonsterAnimator.EAnim.CombatIdle);
        CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.Landing);
    }

    /// <summary>
    /// A living, redirected monster returns to CombatPos in 0.3 s, but only once no opponent has a
    /// sidekick follow-up pending; until then it stays in place and the flag stays set.
    /// </summary>
    void JumpBackAfterRedirect() {
        if (CombatStateManager.Instance.IsPreview) {
            return;
        }

        if (IsRedirectingAttack && !IsDead) {
            // Only jump back if there is no enemy with sidekick follow up
            if (!EnemyHasSidekickFollowup()) {

                PositionTweenData data = new PositionTweenData {
                    startPosition = gameObject.transform.position,
                    endPosition = Monster.CombatPos,
                    duration = 0.3f,
                    JumpHeight = 0f,
                    type = PositionTweenType.Decelerated
                };
                PositionTween.StartTween(gameObject, data);

                IsRedirectingAttack = false;
            }
        }
    }

    /// <summary>
    /// Asks each opposing monster's state manager whether a sidekick follow-up is pending.
    /// </summary>
    bool EnemyHasSidekickFollowup() {
        var enemies = CombatController.Instance.GetOppositeMonsters(Monster);
        foreach (var enemy in enemies) {
            if (enemy.State.WillHaveSidekickFollowUp) {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Visuals

    /// <summary>
    /// An unshielded hit only reacts while Idle: hit clip, hit effects, a 0.5 s reaction and a
    /// 2-unit knockback over 0.06 s away from MonsterDirection, unless a tween is already running.
    /// A shielded hit plays shield effects only when no reaction is running, then restarts the 0.5
    /// s timer, so a rapid burst of hits plays them once.
    /// </summary>
    public void OnGetHit(bool hasShield, bool isCritical) {
        if (CombatStateManager.Instance.IsPreview) {
            return;
        }

        VisualBodyOfThisMonster?.State.OnGetHit(hasShield, isCritical);

        if (!hasShield) {
            if (State.IsState(EMonsterState.Idle)) {
                Monster.Animator.Play(MonsterAnimator.EAnim.CombatHit);
                TakeDamageEffect(isCritical);
                hitTime = 0.5f;
                var tween = gameObject.GetComponent<PositionTween>();
                if (tween == null || !tween.enabled) {
                    PositionTweenData data = new PositionTweenData {
                        startPosition = GetComponent<Transform>().position,
                        endPosition = GetComponent<Transform>().position + new Vector3(-2 * Monster.MonsterDirection, 0, 0),
                        duration = 0.06f,
                        type = PositionTweenType.Decelerated
                    };
                    PositionTween.StartTween(gameObject, data);
                }
            }
        } else {
            if (hitTime <= 0f) {
                CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.ShieldScreenDamage);
                CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.ShieldHit);
            }
            hitTime = 0.5f;
        }
    }

    /// <summary>
    /// Only the horizontal gap between the two CombatPos values counts.
    /// </summary>
    float GetCombatDistance(Monster monster1, Monster monster2) {
        return Mathf.Abs(monster1.CombatPos.x - monster2.CombatPos.x);
    }

    /// <summary>
    /// Both the jump-back clip and the cast-end clip lead back to idle.
    /// </summary>
    void OnAnimationFinished(MonsterAnimator.EAnim currentAnimation) {
        if (currentAnimation == MonsterAnimator.EAnim.CombatJumpBack || currentAnimation == MonsterAnimator.EAnim.CombatCastEnd) {
            JumpBackFinished();
        }
    }

    /// <summary>
    /// Hides every part of the HUD of each monster from GetMonsters(false).
    /// </summary>
    void HideAllEnemyHUD() {
        foreach (var monster in CombatController.Instance.GetMonsters(false)) {
            monster.EnemyMonsterHUD.HideAll();   
        }
    }

    void ShowTargetHUD(Monster monster) {
        monster.EnemyMonsterHUD.SetHealthBarVisibility(true);
    }

    /// <summary>
    /// fullView shows the whole HUD of those monsters; otherwise only their health bars are made
    /// visible.
    /// </summary>
    void ShowAllEnemyHUD(bool fullView) {
        if (fullView) {
            foreach (var monster in CombatController.Instance.GetMonsters(false)) {
                monster.EnemyMonsterHUD.Show();
            }
        } else {
            foreach (var monster in CombatController.Instance.GetMonsters(false)) {
                monster.EnemyMonsterHUD.SetHealthBarVisibility(true);
            }
        }
    }

    #endregion
}
