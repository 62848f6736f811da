/*
 * Runs a turn-based combat loop from two lists. TriggerStack is a priority-ordered list of pending
 * triggers: delegates, pauses and passive effects. TurnOrder holds the monsters still to act this
 * round. ProgressTimeline is stepped with a delta; while triggers are pending it runs them through
 * UpdateTriggers and ProcessTrigger, and otherwise it advances one phase per call: end of player
 * turn, start of enemy turn, end of enemy turn, end of round, then the next monster's turn.
 * StartCombat delays the first round with a timer, and each round queues aether, round-start,
 * turn-start and turn-order triggers. A second StartCombat overload replays a recorded turn order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombatTimeline : MonoBehaviour
{
    /// <summary>
    /// Seconds between the parameterless StartCombat and the first round; it is passed to
    /// Timer.StartTimer.
    /// </summary>
    public float StartCombatDelay = 1f;
    /// <summary>
    /// Length of the priority-10 pause that OnMonsterDeath queues when a player's non-summon
    /// monster dies.
    /// </summary>
    public float AllyDeathDelay = 1.5f;

    /// <summary>
    /// Monsters still to act this round. FillTurnOrder adds player monsters first, then enemies;
    /// entries leave through MonsterFinishTurn, RemoveMonster or EndCombat, and the front entry is
    /// selected for the next turn.
    /// </summary>
    public List<Monster> TurnOrder { get; private set; }
    /// <summary>
    /// Pending triggers, kept in ascending Priority order by AddCombatTrigger: lower priorities run
    /// first, and equal priorities keep their arrival order. ProgressTimeline advances no turn
    /// phase while this list is non-empty.
    /// </summary>
    public List<CombatStackTrigger> TriggerStack { get; private set; }

    public int CurrentRound
    {
        get;
        set;
    }

    /// <summary>
    /// Set only when the queued StartEnemyTurn trigger runs, not when it is queued. The pending
    /// trigger keeps the stack non-empty, so ProgressTimeline does not queue it a second time.
    /// </summary>
    public bool StartedEnemyTurn { get; set; }

    /// <summary>
    /// When true, MonsterFinishTurn removes only summons from TurnOrder, so every other monster
    /// stays in the list and can act again.
    /// </summary>
    public bool PlayerInfiniteTurns = false;

    /// <summary>
    /// Per-round phase flags, cleared by StartRound. ProgressTimeline sets them in the order player
    /// turn, enemy turn, round, and UpdateTimeline needs the last two set before it starts a new
    /// round.
    /// </summary>
    private bool finishedTurnForPlayer;
    private bool finishedTurnForEnemy;
    private bool finishedRound;
    /// <summary>
    /// False from StartCombat until the delayed first round begins; ProgressTimeline does nothing
    /// while it is false.
    /// </summary>
    private bool startedTimeline;

    /// <summary>
    /// Index into the blitzed monster's Stagger list for the next VoidBlitzAttack; StartCombat
    /// resets it to 0.
    /// </summary>
    private int blitzAttackCounter;

    /// <summary>
    /// Scratch list reused by the turn-order fill methods, so each fill draws from a fresh copy of
    /// the enemy list.
    /// </summary>
    private List<Monster> tempEnemyList = new();

    /// <summary>
    /// Forwards to the timeline held by CombatController, so it can only be read while
    /// CombatController.Instance exists.
    /// </summary>
    public static CombatTimeline Instance
    {
        get
        {
            return CombatController.Instance.Timeline;
        }
    }

    void Awake()
    {
        // Both lists are created once here, and the shown code afterwards only clears them, so the
        // properties stay non-null.
        TurnOrder = new()
        {
        };
        TriggerStack = new()
        {
        };
    }

    /// <summary>
    /// Resets the round, the blitz counter and the enemy-turn flag, then waits StartCombatDelay
    /// seconds before StartFirstRound. The phase flags are reset later, by StartRound.
    /// </summary>
    public void StartCombat()
    {
        startedTimeline = false;
        CurrentRound = 1;
        blitzAttackCounter = 0;
        StartedEnemyTurn = false;
        Timer.StartTimer(this.gameObject, StartCombatDelay, () => StartFirstRound());
    }

    private void StartFirstRound()
    {
        // Set before StartRound so that the next ProgressTimeline call begins running the queued
        // round triggers.
        startedTimeline = true;
        StartRound();
        // Queued after StartRound. Its priority 21 sorts it behind the priority-20 FillTurnOrder
        // trigger, so the blitz runs once the turn order exists.
        QueueVoidBlitz();
        UpdateTimeline();
    }

    public void ClearTriggers()
    {
        TriggerStack.Clear();
    }

    public void EndCombat()
    {
        // Calls EndTimers on the same GameObject that StartCombat passed to StartTimer, before the
        // lists and aether pools are cleared.
        Timer.EndTimers(this.gameObject);

        TurnOrder.Clear();
        CombatController.Instance.PlayerAether.EndOfCombatClear();
        CombatController.Instance.EnemyAether.EndOfCombatClear();
        TriggerStack.Clear();
    }

    public void RemoveMonster(Monster monster)
    {
        if (TurnOrder.Contains(monster))
        {
            TurnOrder.Remove(monster);
        }
    }

    /// <summary>
    /// Decides whether the monster's turn is over. A player monster leaves TurnOrder after one
    /// turn. An enemy stays while its AI still has picked actions, so an enemy with two picked
    /// actions is selected again. A summon always leaves. With PlayerInfiniteTurns set, only
    /// summons leave. A monster no longer in TurnOrder gets FinishedTurn set, and UpdateTimeline
    /// may then start the next round.
    /// </summary>
    public void MonsterFinishTurn(Monster monster)
    {
        if (monster.BelongsToPlayer && !PlayerInfiniteTurns)
        {
            TurnOrder.Remove(monster);
        }
        else
        {
            if (monster.AI.PickedActionList.Count == 0 && !PlayerInfiniteTurns)
            {
                TurnOrder.Remove(monster);
            }
            else if (monster.IsSummon)
            {
                TurnOrder.Remove(monster);
            }
        }

        if (!TurnOrder.Contains(monster))
        {
            monster.Turn.FinishedTurn = true;
        }

        UpdateTimeline();
    }

    public void AddCombatTrigger(CombatStackTrigger trigger)
    {
        // A trigger owned by a monster that is no longer in AllMonsters is dropped, unless that
        // monster is the aethermancer; InsertCombatTrigger also accepts summons.
        if (trigger.Monster != null && !CombatController.Instance.AllMonsters.Contains(trigger.Monster) && !trigger.Monster.IsAethermancer)
        {
            return;
        }

        // if the new trigger is identical to one in the stack and should be grouped, group the two instead of adding a new one
        if (trigger is PassiveStackTrigger passiveTrigger
            && passiveTrigger.SubTriggerFunction != null
            && passiveTrigger.Priority < PassiveEffect.TriggerPrioSlowEffect)
        {
            // Grouping needs both triggers to allow it; the new trigger is then merged into the
            // existing one and never enters the stack.
            var identicalTrigger = GetIdenticalTrigger(passiveTrigger);
            if (identicalTrigger != null && passiveTrigger.ShouldGroupTrigger && identicalTrigger.ShouldGroupTrigger)
            {
                identicalTrigger.GroupTriggers(passiveTrigger);
                return;
            }
        }

        // Inserts before the first trigger with strictly higher priority, so equal priorities stay
        // first-in first-out. Example: with priorities [0, 0, 10], a new 0 goes in at index 2,
        // after both zeros; a new 20 falls through and is appended.
        for (int i = 0; i < TriggerStack.Count; i++)
        {
            if (TriggerStack[i].Priority > trigger.Priority)
            {
                TriggerStack.Insert(i, trigger);
                return;
            }
        }
        TriggerStack.Add(trigger);
    }

    /// <summary>
    /// Places the trigger at an exact index, bypassing priority order and grouping. It then
    /// advances index, so consecutive calls that share the variable keep their call order: index 3
    /// inserts at 3 and becomes 4. A rejected trigger leaves index unchanged.
    /// </summary>
    public void InsertCombatTrigger(CombatStackTrigger trigger, ref int index)
    {
        if (trigger.Monster != null && !CombatController.Instance.AllMonsters.Contains(trigger.Monster) && !CombatController.Instance.AllSummons.Contains(trigger.Monster) && !trigger.Monster.IsAethermancer)
        {
            return;
        }

        TriggerStack.Insert(index, trigger);
        index += 1;
    }

    public void RemoveRetaliateTrigger(Monster monster)
    {
        // Iterates backwards so that RemoveAt does not shift the entries still to be visited.
        for (int i = TriggerStack.Count - 1; i >= 0; i--)
        {
            if (TriggerStack[i] is PassiveStackTrigger passiveStackTrigger && passiveStackTrigger.PassiveInstance.Owner == monster && passiveStackTrigger.IsRetaliate)
            {
                TriggerStack.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Scans from the end toward the front and overwrites the result on each match, so the match
    /// returned is the one nearest the front within the scanned range.
    /// </summary>
    public CombatStackTrigger GetFirstTriggerForMonsterSincePause(Monster monster)
    {
        CombatStackTrigger trigger = null;
        for (int i = TriggerStack.Count - 1; i >= 0; i--)
        {
            if (TriggerStack[i].Monster == monster)
            {
                trigger = TriggerStack[i];
            }
            else if (TriggerStack[i] == null)
            {
                break;
            }
        }
        return trigger;
    }

    public PassiveStackTrigger GetPassiveTriggerForTarget(PassiveInstance instance, Monster target)
    {
        foreach (var trigger in TriggerStack)
        {
            if (trigger is PassiveStackTrigger passive && passive.Target is Monster passiveTarget && passiveTarget == target && passive.PassiveInstance == instance) {
                return passive;
            }
        }
        return null;
    }

    /// <summary>
    /// Identical means the same passive instance, the same non-null sub-function, the same Param
    /// and the same TriggerCount; the first such entry in stack order is returned.
    /// </summary>
    public PassiveStackTrigger GetIdenticalTrigger(PassiveStackTrigger trigger)
    {
        foreach (var stackTrigger in TriggerStack)
        {
            if (stackTrigger is PassiveStackTrigger passive
                    && passive.PassiveInstance == trigger.PassiveInstance
                    && passive.SubTriggerFunction != null
                    && passive.SubTriggerFunction == trigger.SubTriggerFunction
                    && passive.Param == trigger.Param
                    && passive.TriggerCount == trigger.TriggerCount)
            {
                return passive;
            }
        }
        return null;
    }

    /// <summary>
    /// True if any pending trigger has Priority below subPriority. ProgressActionPreview passes 10,
    /// the priority of the ally-death pause.
    /// </summary>
    public bool HasTriggerBelowPriority(float subPriority)
    {
        foreach (var trigger in TriggerStack)
        {
            if (trigger.Priority < subPriority)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasSummonTrigger()
    {
        foreach (var trigger in TriggerStack)
        {
            if (trigger.IsSummonAction)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasRetaliateTrigger(PassiveInstance instance, PassiveEffect.ApplyEffectFunction function)
    {
        foreach (var trigger in TriggerStack)
        {
            if (trigger is PassiveStackTrigger passive && passive.IsRetaliate && passive.PassiveInstance == instance && passive.SubTriggerFunction == function)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasTrigger(PassiveInstance instance, PassiveEffect.ApplyEffectFunction function)
    {
        foreach (var trigger in TriggerStack)
        {
            if (trigger is PassiveStackTrigger passive && passive.PassiveInstance == instance && passive.SubTriggerFunction == function)
            {
                return true;
            }
        }
        return false;
    }

    public PassiveStackTrigger GetRetaliateTrigger(PassiveInstance instance, PassiveEffect.ApplyEffectFunction function)
    {
        foreach (var trigger in TriggerStack)
        {
            if (trigger is PassiveStackTrigger passive && passive.IsRetaliate && passive.PassiveInstance == instance && passive.SubTriggerFunction == function)
            {
                return passive;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a trigger with no monster that carries only a Duration. With the default insertIndex
    /// of -1 it is added by priority; any other index inserts it exactly there.
    /// </summary>
    public CombatStackTrigger AddPause(float time, int insertIndex = -1, float priority = 0f)
    {
        CombatStackTrigger trigger = new()
        {
            Duration = time,
            Priority = priority
        };
        if (insertIndex == -1)
        {
            AddCombatTrigger(trigger);
        }
        else
        {
            InsertCombatTrigger(trigger, ref insertIndex);
        }
        return trigger;
    }

    /// <summary>
    /// These overloads wrap a delegate in a DelegateStackTrigger, set its priority and add it in
    /// priority order. The trigger is returned, even when the ownership check drops it, so callers
    /// can set Delay.
    /// </summary>
    public DelegateStackTrigger AddCombatTrigger(DelegateStackTrigger.StackTriggerFunction function, Monster monster, float time, float priority = 0f)
    {
        DelegateStackTrigger trigger = new(function, monster, time);
        trigger.Priority = priority;
        AddCombatTrigger(trigger);
        return trigger;
    }

    public DelegateStackTrigger AddCombatTrigger(DelegateStackTrigger.StackTriggerFunction2 function, Monster monster, Monster target, float multiplier, float time, float priority = 0f)
    {
        DelegateStackTrigger trigger = new(function, monster, target, multiplier, time);
        trigger.Priority = priority;
        AddCombatTrigger(trigger);
        return trigger;
    }

    public DelegateStackTrigger AddCombatTrigger(DelegateStackTrigger.StackTriggerFunction3 function, Monster monster, Monster target, PassiveInstance instance, float time, float priority = 0f)
    {
        DelegateStackTrigger trigger = new(function, monster, target, instance, time);
        trigger.Priority = priority;
        AddCombatTrigger(trigger);
        return trigger;
    }

    public void OnMonsterDeath(Monster monster)
    {
        // Drops the dead monster's pending triggers unless they are flagged DontRemoveOnDeath;
        // iterating backwards keeps RemoveAt from skipping entries.
        for (int i = TriggerStack.Count - 1; i >= 0; i--)
        {
            if (TriggerStack[i].Monster == monster && !TriggerStack[i].DontRemoveOnDeath)
            {
                TriggerStack.RemoveAt(i);
            }
        }

        if (monster.BelongsToPlayer && !monster.IsSummon)
        {
            // Priority 10 places the pause behind ordinary priority-0 triggers and ahead of the
            // priority-20 turn-order fill.
            AddPause(AllyDeathDelay, priority: 10f);
        }
    }

    /// <summary>
    /// Starts the next round only in the combat-loop state, and only when no trigger is pending,
    /// nobody is left in TurnOrder, and both the enemy-turn and round-end phases have run.
    /// </summary>
    public void UpdateTimeline()
    {
        if (CombatStateManager.Instance.IsCombatLoop)
        {
            if (TriggerStack.Count == 0 && TurnOrder.Count == 0 && finishedTurnForEnemy && finishedRound)
            {
                StartNextRound();
            }
        }
    }

    /// <summary>
    /// The delta parameter is not read; trigger delays count down with Time.deltaTime in
    /// ProcessTrigger. Each call does one thing: run triggers, close one phase, queue the enemy
    /// turn, or select the next monster.
    /// </summary>
    public void ProgressTimeline(float delta)
    {
        if (!startedTimeline)
        {
            return;
        }

        if (PopupController.Instance.IsOpen) {
            return;
        }

        if (CombatController.Instance.State.CheckMonsterDeath())
        {
            return;
        }

        UpdateTimeline();
        if (TriggerStack.Count > 0)
        {
            UpdateTriggers();
            return;
        }
        else
        {
            // Each phase closes on its own call and returns, so turn-end effects can queue
            // triggers that run before the next phase is examined.
            if (!finishedTurnForPlayer && !TurnOrdContainsPlayerMonsters())
            {
                finishedTurnForPlayer = true;
                foreach (var monster in CombatController.Instance.PlayerMonsters)
                {
                    monster.State.OnTurnEnd();
                }
                CombatMenu.Instance.SetUnactive();
                return;
            }

            if (!StartedEnemyTurn && !TurnOrdContainsPlayerMonsters())
            {
                // Queued as a trigger rather than called directly, so earlier triggers and the 0.1
                // s delay run first; StartedEnemyTurn is set when the trigger executes.
                var trigger = AddCombatTrigger(StartEnemyTurn, null, 0.1f);

                trigger.Delay = 0.1f;

                return;
            }
            
            if (!finishedTurnForEnemy && TurnOrder.Count == 0)
            {
                finishedTurnForEnemy = true;

                for (int i = 0; i < CombatController.Instance.Enemies.Count; i++)
                {
                    CombatController.Instance.Enemies[i].State.OnTurnEnd();
                }
                return;
            }         

            if (!finishedRound && TurnOrder.Count == 0)
            {
                finishedRound = true;
                for (int i = 0; i < CombatController.Instance.AllMonsters.Count; i++)
                {
                    CombatController.Instance.AllMonsters[i].State.OnRoundEnd();
                }
                return;
            }
            
            // Reached when monsters remain in TurnOrder or when every phase has been closed;
            // StartNextMonsterTurn ignores an empty list.
            CleanupBeforeAction();

            CombatStateManager.Instance.State.SetState(CombatStateManager.EState.MonsterTurn, 0f, null);

            StartNextMonsterTurn();
        }
    }

    /// <summary>
    /// Runs the current action and the trigger stack to completion in one synchronous loop,
    /// ignoring delays and durations. Each pass does one thing: it starts a pending action
    /// instance, advances the action's preview queue, runs the first trigger below priority 10 once
    /// the action's regular part is done, or forces the action to end. With no action, it runs the
    /// front trigger. The loop exits only when the stack is empty and the monster has no action
    /// instance.
    /// </summary>
    public void ProgressActionPreview()
    {
        while (TriggerStack.Count > 0 || CombatController.Instance.CurrentMonster.State.ActionInstance != null)
        {
            var action = CombatController.Instance.CurrentMonster.State.CurrentAction;
            if (CombatController.Instance.CurrentMonster.State.ActionInstance != null && action == null)
            {
                CombatController.Instance.CurrentMonster.State.StartInstantiatedAction(CombatController.Instance.CurrentMonster.State.ActionInstance.Action);
            }
            else if (action != null)
            {
                if (!action.TriggeredActionRegularCompleted)
                {
                    action.ProgressPreviewQueue();
                }
                else if (HasTriggerBelowPriority(10f))
                {
                    // when playing over target element effects, continue through them so it doesn't need to be hovered over separately
                    for (int i = 0; i < TriggerStack.Count; i++)
                    {
                        if (TriggerStack[i].Priority < 10f)
                        {
                            ProgressTriggerPreview(i);
                            break;
                        }
                    }
                }
                else
                {
                    // force the action to end
                    action.QueueEmpty();
                    action.FinishAction();

                    action.ClearPreview();
                }
            }
            else
            {
                ProgressTriggerPreview(0);
            }
        }
    }

    /// <summary>
    /// Starts the trigger and removes it at once, without Update or IsFinished. CurrentTrigger is
    /// set only while Start runs, so code that reads it during Start sees this trigger.
    /// </summary>
    private void ProgressTriggerPreview(int index)
    {
        var trigger = TriggerStack[index];
        if (trigger.Monster != null)
        {
            trigger.Monster.CurrentTrigger = trigger;
        }

        trigger.Start();

        if (trigger.Monster != null)
        {
            trigger.Monster.CurrentTrigger = null;
        }
        TriggerStack.Remove(trigger);
    }

    public void CleanupBeforeAction()
    {
        foreach (var monster in CombatController.Instance.AllMonsters)
        {
            monster.State.CleanupBeforeAction();
        }
        CombatController.Instance.Aethermancer.State.CleanupBeforeAction();
    }

    /// <summary>
    /// The first pass walks the stack in order and gives each monster without a CurrentTrigger its
    /// front-most trigger. Different monsters' triggers therefore run side by side, while each
    /// monster runs one trigger at a time. The pass stops at a trigger at or above subPriority.
    /// </summary>
    public void UpdateTriggers(float subPriority = 100f)
    {
        if (TriggerStack.Count > 0)
        {
            for (int i = 0; i < TriggerStack.Count; i++)
            {
                if (TriggerStack[i].Priority >= subPriority)
                {
                    break;
                }

                // A monster-less trigger acts as a barrier: nothing behind it is assigned until it
                // reaches the front, and at index 0 it is processed alone.
                if (TriggerStack[i].Monster == null && i != 0) {
                    break;
                }

                if (TriggerStack[i].Monster != null && TriggerStack[i].Monster.CurrentTrigger == null) {
                    TriggerStack[i].Monster.CurrentTrigger = TriggerStack[i];
                } else if (TriggerStack[i].Monster == null) {
                    // triggers not attached to a monster work differently than monster ones
                    ProcessTrigger(TriggerStack[i]);
                    break;
                }
            }

            // Processes every assigned CurrentTrigger across living, dead and summoned monsters
            // and the aethermancer. Dead monsters are included so their DontRemoveOnDeath triggers
            // can still finish.
            for (int i = 0; i < CombatController.Instance.AllMonsters.Count; i++)
            {
                var monster = CombatController.Instance.AllMonsters[i];
                if (monster.CurrentTrigger != null)
                {
                    ProcessTrigger(monster.CurrentTrigger);
                }
            }
            for (int i = 0; i < CombatController.Instance.DeadPlayerMonsters.Count; i++)
            {
                var monster = CombatController.Instance.DeadPlayerMonsters[i];
                if (monster.CurrentTrigger != null)
                {
                    ProcessTrigger(monster.CurrentTrigger);
                }
            }
            foreach (var monster in CombatController.Instance.DeadEnemies)
            {
                if (monster.CurrentTrigger != null)
                {
                    ProcessTrigger(monster.CurrentTrigger);
                }
            }
            foreach (var monster in CombatController.Instance.AllSummons)
            {
                if (monster.CurrentTrigger != null)
                {
                    ProcessTrigger(monster.CurrentTrigger);
                }
            }
            if (CombatController.Instance.Aethermancer.CurrentTrigger != null)
            {
                ProcessTrigger(CombatController.Instance.Aethermancer.CurrentTrigger);
            }

            if (TriggerStack.Count == 0 && CombatUIController.Instance.ActionTitle.IsVisible)
            {
                CombatUIController.Instance.ActionTitle.Hide();
            }
        }
    }

    /// <summary>
    /// A trigger has two stages. While it is not started, Delay counts down by Time.deltaTime on
    /// each call; once Delay reaches 0 or below, Start runs and Started is set. Later calls run
    /// Update, and when IsFinished reports true, the monster slot is freed and the trigger leaves
    /// the stack. Example: a Delay of 0.6 at 60 fps counts down for about 36 calls before Start
    /// runs.
    /// </summary>
    private void ProcessTrigger(CombatStackTrigger trigger)
    {
        if (!trigger.Started)
        {
            if (trigger.Delay > 0f)
            {
                trigger.Delay -= Time.deltaTime;
                return;
            }

            trigger.Start();
            trigger.Started = true;
        }
        else
        {
            trigger.Update();
            if (trigger.IsFinished())
            {
                if (trigger.Monster) {
                    trigger.Monster.CurrentTrigger = null;
                }
                TriggerStack.Remove(trigger);
            }
        }
    }

    private bool TurnOrdContainsPlayerMonsters()
    {
        foreach (var monster in TurnOrder)
        {
            if (monster.BelongsToPlayer)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Selects the front entry; TurnOrder itself is changed later by MonsterFinishTurn or
    /// RemoveMonster.
    /// </summary>
    private void StartNextMonsterTurn()
    {
        if (TurnOrder.Count > 0)
        {
            TurnOrder[0].State.SelectMonster(true);
        }
    }

    /// <summary>
    /// Increments the round and clears the enemy-turn flag before StartRound queues the new round's
    /// triggers. The closing UpdateTimeline then finds the stack non-empty and does nothing
    /// further.
    /// </summary>
    private void StartNextRound()
    {
        CurrentRound++;

        StartedEnemyTurn = false;

        StartRound();

        UpdateTimeline();
    }

    private void QueueVoidBlitz()
    {
        // Queues a single monster-less trigger at priority 21, placed after the priority-20
        // turn-order fill.
        if (CombatController.Instance.WasAetherBlitzed && CombatController.Instance.BlitzedMonster != null)
        {
            AddCombatTrigger(VoidBlitzAttack, null, 0.1f, 21);
        }
    }

    private void VoidBlitzAttack(Monster target)
    {
        // blitzAttackCounter selects the Stagger entry whose element chooses the void blitz
        // action; the counter then advances.
        var stagger = CombatController.Instance.BlitzedMonster.SkillManager.Stagger[blitzAttackCounter];
        CombatController.Instance.Aethermancer.State.StartIrregularAction(null, Prefabs.Instance.GetVoidBlitzAction(stagger.Element).GetComponent<BaseAction>(), CombatController.Instance.BlitzedMonster, false, false);
        CombatController.Instance.Aethermancer.State.DoesntCountsAsAction = true;
        Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(CombatController.Instance.Aethermancer, null));
        blitzAttackCounter += 1;
    }

    /// <summary>
    /// Resets the phase flags, shows the round title and queues four monster-less triggers. These
    /// run one at a time from the front: aether generation after 0.6 s, round-start effects after
    /// 0.9 s, player turn start, then FillTurnOrder, whose priority 20 keeps it behind any
    /// lower-priority triggers queued meanwhile.
    /// </summary>
    private void StartRound()
    {
        CombatController.Instance.StartRound();

        finishedTurnForEnemy = false;
        finishedTurnForPlayer = false;
        finishedRound = false;

        CombatUIController.Instance.ActionTitle.Show(Loca.TEXT_FORMAT("Round {0}", CurrentRound.ToString()), true);

        AddCombatTrigger(GenerateAether, null, 0.1f).Delay = 0.6f;
        AddCombatTrigger(StartRoundTrigger, null, 0.1f).Delay = 0.9f;
        AddCombatTrigger(StartPlayerTurn, null, 0.1f);

        AddCombatTrigger(FillTurnOrder, null, 0.1f, 20f).Delay = 0.1f;

        CombatVariablesManager.Instance.OnRoundStart();
    }

    private void GenerateAether(Monster monster)
    {
        CombatController.Instance.PlayerAether.OnRoundStart(true);
        CombatController.Instance.EnemyAether.OnRoundStart(false);
    }

    /// <summary>
    /// Runs every monster's OnRoundStart before any OnRoundStartLate, with the aethermancer's
    /// skills after each pass, so the late handlers see all early effects applied.
    /// </summary>
    private void StartRoundTrigger(Monster target)
    {
        foreach (var monster in CombatController.Instance.AllMonsters)
        {
            monster.State.OnRoundStart();
        }
        CombatController.Instance.Aethermancer.SkillManager.OnRoundStart();

        foreach (var monster in CombatController.Instance.AllMonsters)
        {
            monster.State.OnRoundStartLate();
        }
        CombatController.Instance.Aethermancer.SkillManager.OnRoundStartLate();
    }

    /// <summary>
    /// Player monsters and player summons get turn-start calls, while enemies and enemy summons get
    /// OnEnemyTurnStart. StartEnemyTurn is the mirror image, with playerTurn false.
    /// </summary>
    private void StartPlayerTurn(Monster monster)
    {
        DynamicTutorialManager.Instance.TriggeredTutorialThisTurn = false;
        TriggerStartTurn(CombatController.Instance.PlayerMonsters, true);
        TriggerStartTurn(CombatController.Instance.AllSummons, true);
        TriggerEnemyStartTurn(CombatController.Instance.Enemies, true);
        TriggerEnemyStartTurn(CombatController.Instance.AllSummons, true);

        CombatController.Instance.Aethermancer.State.OnTurnStart();
        CombatController.Instance.Aethermancer.SkillManager.OnTurnStart();
    }

    private void StartEnemyTurn(Monster monster)
    {
        TriggerStartTurn(CombatController.Instance.Enemies, false);
        TriggerStartTurn(CombatController.Instance.AllSummons, false);
        TriggerEnemyStartTurn(CombatController.Instance.PlayerMonsters, false);
        TriggerEnemyStartTurn(CombatController.Instance.AllSummons, false);
        StartedEnemyTurn = true;
    }

    /// <summary>
    /// Filters by ownership: with playerTurn true, only player-owned entries start their turn. The
    /// Summon overloads below apply the same filters to summon lists.
    /// </summary>
    private void TriggerStartTurn(List<Monster> monsters, bool playerTurn)
    {
        foreach (var temp in monsters)
        {
            if (temp.BelongsToPlayer == playerTurn)
            {
                temp.State.OnTurnStart();
                temp.SkillManager.OnTurnStart();
            }
        }
    }

    /// <summary>
    /// Reverse filter: entries not owned by the side whose turn starts receive OnEnemyTurnStart.
    /// </summary>
    private void TriggerEnemyStartTurn(List<Monster> monsters, bool playerTurn)
    {
        foreach (var temp in monsters)
        {
            if (temp.BelongsToPlayer != playerTurn)
            {
                temp.SkillManager.OnEnemyTurnStart();
            }
        }
    }

    private void TriggerStartTurn(List<Summon> allSummons, bool playerTurn)
    {
        foreach (var temp in allSummons)
        {
            if (temp.BelongsToPlayer == playerTurn)
            {
                temp.State.OnTurnStart();
                temp.SkillManager.OnTurnStart();
            }
        }
    }

    private void TriggerEnemyStartTurn(List<Summon> allSummons, bool playerTurn)
    {
        foreach (var temp in allSummons)
        {
            if (temp.BelongsToPlayer != playerTurn)
            {
                temp.SkillManager.OnEnemyTurnStart();
            }
        }
    }

    /// <summary>
    /// Player monsters go in first, in list order, then every enemy in random order. Enemies that
    /// are not skipping their next turn first pick a free action. Enemies excluded from the turn
    /// order are still added but pick no action.
    /// </summary>
    private void FillTurnOrder(Monster monster)
    {
        foreach (var temp in CombatController.Instance.PlayerMonsters)
        {
            TurnOrder.Add(temp);
        }

        tempEnemyList.Clear();
        tempEnemyList.AddRange(CombatController.Instance.Enemies);

        foreach (var temp in CombatController.Instance.Enemies)
        {
            if (!temp.Turn.SkipNextTurn)
            {
                temp.AI.PickFreeAction();
            }
        }
        
        // Draws without replacement from the copy; Random.Range with int bounds excludes the upper
        // bound. Example: from [A, B, C], a roll of 1 takes B and leaves [A, C]; a roll of 0 then
        // takes A, and C follows, giving the order B, A, C.
        while (tempEnemyList.Count > 0)
        {
            var rnd = UnityEngine.Random.Range(0, tempEnemyList.Count);
            Monster tempMonster = tempEnemyList[rnd];
            tempEnemyList.RemoveAt(rnd);

            TurnOrder.Add(tempMonster);
            if (!tempMonster.AI.ExcludedFromTurnOrder)
            {
                // Staggered enemies keep their slot but pick a regular action only when they get
                // an additional turn; SpentTurnStaggered records that the turn went to the
                // stagger.
                if (!tempMonster.Turn.SkipNextTurn || tempMonster.GetsAdditionalTurn)
                {
                    tempMonster.AI.PickAction(false);
                }

                tempMonster.AI.PickPoiseResetAction();

                if (tempMonster.Turn.SkipNextTurn)
                {
                    tempMonster.Turn.SpentTurnStaggered = true;
                }
            }
        }
    }

    /// <summary>
    /// Recorder variant with the same resets. After startDelay it starts a round that uses the
    /// given turn order, keeps the listed monsters idle in the first round, and lets enemies open
    /// when playerGoesFirst is false.
    /// </summary>
    public void StartCombat(List<Monster> customTurnOrder, List<Monster> inactiveInFirstRound, bool playerGoesFirst, float startDelay)
    {
        startedTimeline = false;
        CurrentRound = 1;
        blitzAttackCounter = 0;
        StartedEnemyTurn = false;

        Timer.StartTimer(this.gameObject, startDelay, () => StartFirstRound(customTurnOrder, inactiveInFirstRound, playerGoesFirst));
    }

    private void StartFirstRound(List<Monster> customTurnOrder, List<Monster> inactiveInFirstRound, bool playerGoesFirst)
    {
        startedTimeline = true;
        // Stored in fields because later trigger callbacks read them; FillTurnOrderCombatRecorder
        // dereferences both lists, so neither may be null.
        this.customTurnOrder = customTurnOrder;
        this.inactiveInFirstRound = inactiveInFirstRound;
        this.playerGoesFirst = playerGoesFirst;

        StartRoundCombatRecorder(true);
        QueueVoidBlitz();
        UpdateTimelineCombatRecorder();
    }

    /// <summary>
    /// Set by the recorder StartFirstRound and read by StartRoundCombatRecorder and
    /// FillTurnOrderCombatRecorder.
    /// </summary>
    private List<Monster> customTurnOrder;
    private List<Monster> inactiveInFirstRound;
    private bool playerGoesFirst;

    /// <summary>
    /// Like StartRound, except that the first round skips aether generation, and StartPlayerTurn is
    /// queued only in the first round and only when the player goes first.
    /// </summary>
    private void StartRoundCombatRecorder(bool isFirstRound)
    {
        CombatController.Instance.StartRound();

        finishedTurnForEnemy = false;
        finishedTurnForPlayer = false;
        finishedRound = false;

        CombatUIController.Instance.ActionTitle.Show(Loca.TEXT_FORMAT("Round {0}", CurrentRound.ToString()), true);

        if (!isFirstRound)
        {
            AddCombatTrigger(GenerateAether, null, 0.1f).Delay = 0.6f;
        }
        AddCombatTrigger(StartRoundTrigger, null, 0.1f).Delay = 0.9f;
        
        if (isFirstRound && playerGoesFirst)
        {
            AddCombatTrigger(StartPlayerTurn, null, 0.1f);
        }

        AddCombatTrigger(FillTurnOrderCombatRecorder, null, 0.1f, 20f).Delay = 0.1f;

        CombatVariablesManager.Instance.OnRoundStart();
    }

    /// <summary>
    /// Same round-end condition as UpdateTimeline, but the next round starts through the recorder
    /// path.
    /// </summary>
    private void UpdateTimelineCombatRecorder()
    {
        if (CombatStateManager.Instance.IsCombatLoop)
        {
            if (TriggerStack.Count == 0 && TurnOrder.Count == 0 && finishedTurnForEnemy && finishedRound)
            {
                StartNextRoundCombatRecorder();
            }
        }
    }

    private void StartNextRoundCombatRecorder()
    {
        CurrentRound++;

        StartedEnemyTurn = false;

        // After the increment, CurrentRound is at least 2 when coming from round 1, so
        // isFirstRound is false here.
        StartRoundCombatRecorder(CurrentRound <= 1);

        UpdateTimelineCombatRecorder();
    }

    /// <summary>
    /// Enemies are added only in customTurnOrder sequence, and only if they are in the enemy list
    /// and not inactive. Entries already in TurnOrder are skipped, so duplicates are ignored.
    /// Enemies missing from customTurnOrder are never added.
    /// </summary>
    private void FillTurnOrderCombatRecorder(Monster monster)
    {
        // add player monsters to turn order first
        if (!(CurrentRound <= 1 && !playerGoesFirst))
        {
            foreach (var temp in CombatController.Instance.PlayerMonsters)
            {
                TurnOrder.Add(temp);
            }
        }
        
        tempEnemyList.Clear();
        tempEnemyList.AddRange(CombatController.Instance.Enemies);

        // create actions for all active enemies now (so the player can see future intents)
        foreach (var temp in CombatController.Instance.Enemies)
        {
            if (!inactiveInFirstRound.Contains(temp))
            {
                temp.AI.PickFreeAction();
            }
        }

        // use the recorded (loaded) turn order next
        foreach (var temp in customTurnOrder)
        {
            if (!TurnOrder.Contains(temp) && !inactiveInFirstRound.Contains(temp))
            {
                if (!tempEnemyList.Contains(temp))
                {
                    Debug.LogWarning("Monster " + temp.GetName() + " is neither in the enemy nor player monster list, but part of the custom turn order");
                }
                else
                {
                    TurnOrder.Add(temp);
                    if (!temp.Turn.SkipNextTurn || temp.GetsAdditionalTurn)
                    {
                        temp.AI.PickAction(false);
                    }

                    temp.AI.PickPoiseResetAction();

                    if (temp.Turn.SkipNextTurn)
                    {
                        temp.Turn.SpentTurnStaggered = true;
                    }
                }
            }
        }

        // In round 1 only, inactive monsters are removed and marked FinishedTurn, so they count as
        // done without acting.
        if (CurrentRound <= 1)
        {
            foreach (var temp in inactiveInFirstRound)
            {
                if (TurnOrder.Contains(temp))
                {
                    TurnOrder.Remove(temp);
                }
                temp.Turn.FinishedTurn = true;
            }
        }
    }
}
