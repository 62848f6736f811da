/*
 * Defines one combat action as a Unity component: its aether cost, elements, targeting and
 * animation settings, plus a time-ordered queue that plays out its effects. Other systems ask it
 * questions such as type, subtype, element, free-action status and whether it can be used; many of
 * the answers are read from sibling components on the same GameObject (ActionDamage,
 * ActionApplyBuff, ActionSummon, ActionModifier and others). StartAction records the caster and
 * target, applies corruption and notifies every ActionModifier. Effect items are then inserted
 * into ActionQueue at times from GetActionQueueTime. In live combat Update advances Timer, runs
 * due items, reports completion and an empty queue to the caster's SkillManager, and calls
 * FinishAction once Timer reaches Duration. In preview, ProgressPreviewQueue runs the whole queue
 * in fixed steps and ClearPreview resets the instance so it can be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Internal;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class BaseAction : BaseSkill {
    public EActionType ActionType = EActionType.Spell;
    public EActionAnimationType AnimationType = EActionAnimationType.CastSpell;
    /// <summary>
    /// Base aether cost; when ElementsOverride is empty, every element with a positive amount here
    /// becomes one of the action's elements, and IsElement reads it whenever CostOverride is null.
    /// </summary>
    public Aether Cost;
    public ETargetType TargetType;
    [SerializeField]
    bool FreeAction;
    [TextArea(2, 5)]
    [Localisation]
    public string DescriptionOverride;
    /// <summary>
    /// If non-empty, these elements are used as they stand and the cost-derived elements are
    /// ignored.
    /// </summary>
    public List<EElement> ElementsOverride;
    /// <summary>
    /// Lower bound for every queue time that GetActionQueueTime returns, so effects never start
    /// before the buildup has played.
    /// </summary>
    public float AnimationBuildupTime;
    /// <summary>
    /// Current element list; SetElements can replace it and ClearPreview refills it from
    /// originalElements.
    /// </summary>
    List<EElement> elements;
    /// <summary>
    /// Snapshot taken at the end of InitializeElements, which ClearPreview copies back into
    /// elements.
    /// </summary>
    List<EElement> originalElements;

    /// <summary>
    /// Created empty in Awake and keyed by monster; nothing in this class writes entries.
    /// </summary>
    public Dictionary<Monster, int> UnshieldedDamage { get; set; }

    public ITargetable Target { get; set; }
    public Monster Caster { get; set; }
    /// <summary>
    /// Seconds since the queue began running; Update adds Time.deltaTime to it, and
    /// ProgressPreviewQueue and ClearPreview reset it to zero.
    /// </summary>
    public float Timer { get; set; }
    /// <summary>
    /// Index of the next queue item to execute; items below it have already run, and
    /// AddToActionQueue only inserts at or after this index.
    /// </summary>
    public int ActionQueueCounter { get; set; }
    /// <summary>
    /// Time Timer must reach before FinishAction runs; AddToActionQueue raises it to the latest
    /// item time plus 0.3, and Update overwrites it once the queue is empty.
    /// </summary>
    public float Duration { get; set; }
    List<ActionQueueItem> actionQueue = new();
    VFX actionVFX;

    public bool IsPhysicalAttack => AnimationType == EActionAnimationType.PhysicalAttack;
    public bool UsesSpellCastAnimation => AnimationType == EActionAnimationType.CastSpell;

    /// <summary>
    /// Only the four "all" target types count here; single-target and EnemyAndCaster actions are
    /// not mass actions.
    /// </summary>
    public bool IsMassAction => TargetType == ETargetType.AllAllies || TargetType == ETargetType.AllEnemies || TargetType == ETargetType.AllMonsters || TargetType == ETargetType.AllEnemiesAndCaster;

    public bool IsTargetingEnemies => TargetType == ETargetType.AllEnemies || TargetType == ETargetType.AllMonsters || TargetType == ETargetType.SingleEnemy || TargetType == ETargetType.EnemyAndCaster || TargetType == ETargetType.AllEnemiesAndCaster;

    public bool IsFinished { get; set; }

    /// <summary>
    /// Guards OnActionEffectsCompleted so it fires at most once per queue run, in Update and in
    /// ProgressPreviewQueue.
    /// </summary>
    public bool TriggeredActionRegularCompleted { get; set; }

    UnityEvent<Monster> onCriticalHit;
    UnityEvent<Monster> onCancelEnemyAction;
    /// <summary>
    /// Latches when QueueEmpty has been called, so it runs once and Update then only waits for
    /// Duration before finishing.
    /// </summary>
    bool queueEmpty = false;


    #region Preview Overrides
    public bool FreeActionOverride { get; set; }
    public Aether CostOverride { get; set; }

    public List<ActionQueueItem> ActionQueue {
        get {
            return actionQueue;
        }
    }

    public int PreviewForceCriticals { get; set; }
    #endregion


    /// <summary>
    /// Returns a new list on each read, containing the current elements followed by
    /// caster-dependent extras from CheckElements; no duplicates are removed, so an element in both
    /// lists appears twice.
    /// </summary>
    public List<EElement> Elements {
        get {
            List<EElement> ret = new List<EElement>();
            ret.AddRange(elements);
            ret.AddRange(CheckElements());
            return ret;
        }
    }

    public VFX ActionVFX {
        get {
            // Cached on first lookup; if the GameObject has no VFX component, the lookup is
            // repeated on every read.
            if (actionVFX == null) {
                actionVFX = GetComponent<VFX>();
            }
            return actionVFX;
        }
    }

    /// <summary>
    /// Adds the buff from every BuffDefine of every ActionApplyBuff on this GameObject to
    /// AppliedBuffs, then rebuilds the element lists from the current Cost or ElementsOverride.
    /// </summary>
    public override void InitializeReferenceable() {
        base.InitializeReferenceable();

        ActionApplyBuff[] buffAppliers = GetComponents<ActionApplyBuff>();
        CostOverride = null;
        foreach (ActionApplyBuff buffApplier in buffAppliers) {
            foreach (ActionApplyBuff.BuffDefine buffDefine in buffApplier.GetBuffs()) {
                AppliedBuffs.Add(buffDefine.Buff);
            }
        }

        InitializeElements();
    }

    /// <summary>
    /// InitializeElements must run before anything reads Elements, and it reads Cost, so the
    /// serialized cost has to be in place by Awake.
    /// </summary>
    void Awake() {
        InitializeElements();
        CostOverride = null;
        UnshieldedDamage = new Dictionary<Monster, int>();
    }

    /// <summary>
    /// Elements come from ElementsOverride if it has entries; otherwise the first
    /// Aether.AetherTypes enum values are checked in order, so a cost with positive amounts in
    /// slots 1 and 3 yields elements 1 and 3 in that order.
    /// </summary>
    void InitializeElements() {
        elements = new List<EElement>();
        if (ElementsOverride != null && ElementsOverride.Count > 0) {
            elements.AddRange(ElementsOverride);
        }
        else {
            for (int i = 0; i < Aether.AetherTypes; ++i) {
                if (Cost.Get((EElement)i) > 0)
                    elements.Add((EElement)i);
            }
        }

        // Kept as a separate copy so that later SetElements calls or edits to elements do not
        // change what ClearPreview restores.
        originalElements = new List<EElement>();
        originalElements.AddRange(elements);
    }

    /// <summary>
    /// Stores the caller's list itself, not a copy; ClearPreview later clears and refills this same
    /// list, so the caller's list changes too.
    /// </summary>
    public void SetElements(List<EElement> newElements) {
        this.elements = newElements;
    }

    /// <summary>
    /// With an ActionDamage whose extra consumed aether totals more than zero, this returns a new
    /// Aether equal to Cost plus that extra; otherwise it returns the Cost instance itself, so
    /// callers that change the result change the action's cost.
    /// </summary>
    public Aether GetCostForAetherGeneration() {
        ActionDamage dmg = GetComponent<ActionDamage>();
        if (dmg != null && dmg.AdditionalAetherConsumed != null && dmg.AdditionalAetherConsumed.TotalCurrentAether > 0) {
            Aether ret = new Aether(Cost);
            ret.Add(dmg.AdditionalAetherConsumed);
            return ret;
        }
        return Cost;
    }

    #region Info

    /// <summary>
    /// Besides the two flags, a summon action counts as free when the caster has quickened
    /// summoning, has not used its free action yet, and the action is not flagged as not counting
    /// as an action.
    /// </summary>
    public bool IsFreeAction() {
        return FreeAction || FreeActionOverride || (Caster != null && Caster.Stats.HasQuickenedSummoning && !Caster.State.UsedFreeAction && gameObject.GetComponent<ActionSummon>() != null && !Caster.State.DoesntCountsAsAction);
    }

    public void SetFreeAction(bool isFreeAction = true) {
        FreeAction = isFreeAction;
    }

    /// <summary>
    /// All four filters must pass; the defaults Any for element and dedication type make those two
    /// checks always true.
    /// </summary>
    public bool IsActionType(EActionType compareType, EActionSubType subType, EElement element = EElement.Any, EDedicationType dedicationType = EDedicationType.Any) {
        return IsActionType(compareType) && IsActionSubType(subType) && IsElement(element) && IsActionDedicationType(dedicationType);
    }

    /// <summary>
    /// Checks the positive cost amount, preferring CostOverride when set; ElementsOverride and the
    /// elements list are not consulted.
    /// </summary>
    public bool IsElement(EElement element) {
        if (element == EElement.Any)
            return true;
        return CostOverride == null ? Cost.Get(element) > 0 : CostOverride.Get(element) > 0;
    }

    #region DedicationType
    /// <summary>
    /// The combined categories are handled first; SingleTarget and MassTarget are decided by
    /// TargetType, not ActionType, and everything else matches ActionType exactly unless
    /// compareType is Any.
    /// </summary>
    public bool IsActionType(EActionType compareType) {
        if (compareType == EActionType.SpellOrAttack) {
            return ActionType == EActionType.Spell || ActionType == EActionType.PhysicalAttack;
        }
        else if (compareType == EActionType.PhysicalOrDefaultAttack) {
            return ActionType == EActionType.DefaultAttack || ActionType == EActionType.PhysicalAttack;
        }
        else if (compareType == EActionType.SingleTarget) {
            // A caster with a positive "Support Attacks" combat variable makes its non-damaging
            // actions count as single-target, whatever their TargetType.
            if (Caster != null && CombatVariablesManager.Instance.GetVariable(Caster, "Support Attacks") > 0 && IsActionSubType(EActionSubType.NonDamagingAction)) {
                return true;
            }

            return (TargetType == ETargetType.SelfOrOwner || TargetType == ETargetType.SingleEnemy);
        }
        else if (compareType == EActionType.MassTarget) {
            // This is the complement of the SingleTarget TargetType test, so SingleAlly and
            // EnemyAndCaster count as mass target here.
            return (TargetType != ETargetType.SelfOrOwner && TargetType != ETargetType.SingleEnemy);
        }
        else
            return compareType == EActionType.Any || ActionType == compareType;
    }
    #endregion

    public bool IsResetPoiseAction() {
        ActionModifyPoise modifyAction = GetComponent<ActionModifyPoise>();
        // True only when a poise modifier is present and its type is ResetPoise.
        return modifyAction != null ? modifyAction.ModifyType == ActionModifyPoise.EModifyType.ResetPoise : false;
    }

    #endregion

    #region VFX
    /// <summary>
    /// additionalData carries the Buff objects whose stacks are counted; entries of other types are
    /// ignored.
    /// </summary>
    public int GetVFXSpawnCount(global::ESpawnCountType type, params object[] additionalData) {
        switch (type) {
        case ESpawnCountType.HitCount:
            return GetHitCount();
        // Counts current stacks of the given buffs on the caster; StacksConsumed below uses the
        // same count.
        case ESpawnCountType.StacksOnCaster:
            return GetStacksOnMonster(Caster, additionalData);
        case ESpawnCountType.StacksOnTarget:
            int stacksOnTarget = 0;
            // A single monster target is counted directly; any other target is cast to MonsterList
            // and its members' stacks are summed.
            Monster targetMonster = Target as Monster;

            if (targetMonster != null)
                stacksOnTarget += GetStacksOnMonster(targetMonster, additionalData);
            else {
                // The explicit cast throws if Target is neither a Monster nor a MonsterList.
                MonsterList targetList = (MonsterList)Target;
                for (int i = 0; i < targetList.Monsters.Count; ++i) {
                    stacksOnTarget += GetStacksOnMonster(targetList.Monsters[i], additionalData);
                }
            }
            return stacksOnTarget;
        case ESpawnCountType.StacksConsumed:
            return GetStacksOnMonster(Caster, additionalData);
        case ESpawnCountType.StacksToBeApplied:
            return GetStacksToBeApplied(additionalData);
        case ESpawnCountType.AdditionallyConsumedAether:
            Debug.Log("VFX Spawn Type \"Additionally Consumed Aether\" is not implemented");
            return 0;
        case ESpawnCountType.ShieldOnSelf:
            return Caster.Shield;
        case ESpawnCountType.RemainingAether:
            Debug.Log("VFX Spawn Type \"Remaining Aether\" is not implemented");
            return 0;
        default:
            Debug.LogWarning(string.Format("WARNING - Trying to spawn with unknown spawn count type {0}", type));
            return 0;
        }
    }

    /// <summary>
    /// True only when at least one child VFX of this action's VFX carries a PreActionVFX component.
    /// </summary>
    public bool HasPreActionVFX() {
        if (ActionVFX == null)
            return false;
        if (ActionVFX.Children.Count <= 0)
            return false;
        foreach (VFX.ChildVFX childVFX in ActionVFX.Children) {
            if (childVFX.VFX.GetComponent<PreActionVFX>() != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the longest Delay rather than the sum: children with delays of 0.2 and 0.5 give 0.5.
    /// </summary>
    public float GetPreActionVFXDuration() {
        if (!HasPreActionVFX())
            return 0;
        float duration = 0;
        foreach (VFX.ChildVFX childVFX in ActionVFX.Children) {
            PreActionVFX preActionVFX = childVFX.VFX.GetComponent<PreActionVFX>();
            if (preActionVFX == null)
                continue;
            duration = Mathf.Max(duration, preActionVFX.Delay);
        }

        return duration;
    }

    /// <summary>
    /// Each child that has a PreActionVFX spawns itself with this action passed along; children
    /// without one are skipped.
    /// </summary>
    public void SpawnPreActionVFX(Monster caster, ITargetable target) {
        if (!HasPreActionVFX())
            return;

        foreach (VFX.ChildVFX childVFX in ActionVFX.Children) {
            PreActionVFX preActionVFX = childVFX.VFX.GetComponent<PreActionVFX>();
            if (preActionVFX == null)
                continue;

            preActionVFX.SpawnPreActionVFX(caster, target, this);
        }
    }

    /// <summary>
    /// Zero when the action has no ActionDamage component.
    /// </summary>
    int GetHitCount() {
        ActionDamage dmg = GetComponent<ActionDamage>();
        return dmg != null ? dmg.GetVFXSpawnCount() : 0;
    }

    /// <summary>
    /// Sums the monster's stacks of each listed buff: 3 stacks of one and 2 of another give 5.
    /// Called with no extra arguments, params gives an empty array and the result is 0.
    /// </summary>
    int GetStacksOnMonster(Monster monster, params object[] additionalData) {
        if (additionalData == null)
            return 0;
        List<Buff> buffs = new List<Buff>();
        foreach (object data in additionalData) {
            if (data is Buff)
                buffs.Add((Buff)data);
        }

        int stacksOnMonster = 0;
        foreach (Buff buff in buffs) {
            stacksOnMonster += monster.BuffManager.GetBuffStacks(buff);
        }
        return stacksOnMonster;

    }

    /// <summary>
    /// Sums over every ActionApplyBuff and every listed buff, so two appliers that each apply 2
    /// stacks of one buff give 4.
    /// </summary>
    int GetStacksToBeApplied(params object[] additionalData) {
        List<Buff> buffs = new List<Buff>();
        foreach (object data in additionalData) {
            if (data is Buff)
                buffs.Add((Buff)data);
        }

        if (buffs.Count <= 0)
            return 0;

        ActionApplyBuff[] buffAppliers = GetComponents<ActionApplyBuff>();

        int stacksToBeApplied = 0;

        if (buffAppliers != null && buffAppliers.Length > 0) {
            foreach (ActionApplyBuff buffApplier in buffAppliers) {
                foreach (Buff buff in buffs) {
                    stacksToBeApplied += buffApplier.GetBuffStacks(buff.gameObject);
                }
            }
        }

        return stacksToBeApplied;
    }

    #endregion

    /// <summary>
    /// For enemies, the current single-enemy target is kept while it is alive; otherwise opposing
    /// monsters are rated by 1 minus health percent, so one at 30% health rates 0.7 and a dead one
    /// rates -1, and the pick is left to Utils.DetermineRated.
    /// </summary>
    public Monster GetTargetMonster(bool targetEnemy) {
        if (targetEnemy) {
            if (TargetType == ETargetType.SingleEnemy && Target is Monster == true && !((Monster)Target).State.IsDeadOrNoHealth)
                return (Monster)Target;
            else
                return Utils.DetermineRated(CombatController.Instance.GetOppositeMonsters(Caster), delegate (Monster monster) {
                    return monster.State.IsDeadOrNoHealth ? -1 : (1 - monster.Stats.HealthPercent);
                });
        } else {
            // The ally branch casts Target to Monster, so for SingleAlly and SelfOrOwner it must
            // hold a single Monster; a summon is replaced by its owner.
            if (TargetType == ETargetType.SingleAlly || TargetType == ETargetType.SelfOrOwner) {
                Monster target = (Monster)Target;
                return target.IsSummon ? ((Summon)target).SummonOwner : target;
            } else
                return Utils.DetermineRated(CombatController.Instance.GetAlliedMonsters(Caster), delegate (Monster monster) {
                    return (1 - monster.Stats.HealthPercent);
                });
        }
    }

    /// <summary>
    /// A single Monster target is wrapped in a new one-item list; any other target is cast to
    /// MonsterList and its Monsters list is returned.
    /// </summary>
    public List<Monster> GetTargetMonsters() {
        if (Target is Monster) {
            List<Monster> list = new List<Monster>();
            list.Add((Monster)Target);
            return list;
        } else {
            return ((MonsterList)Target).Monsters;
        }
    }

    public bool IsTargetingMonster(Monster monster) {
        if (Target is MonsterList)
            return ((MonsterList)Target).Monsters.Contains(monster);
        // Reaching this line with a Target that is neither a Monster nor a MonsterList makes the
        // cast throw.
        return (Monster)Target == monster;
    }

    #region Action Queue
    /// <summary>
    /// Schedules the item using its own target and a base delay of zero.
    /// </summary>
    public void AddToActionQueue(ActionQueueItem queueItem) {
        AddToActionQueue(queueItem, GetActionQueueTime(queueItem.Target, 0f));
    }

    /// <summary>
    /// Keeps pending items ordered by Time: the new item goes before the first pending item with a
    /// strictly greater time, so with pending times 0.2, 0.5, 0.5 a new 0.5 goes last and a new 0.3
    /// goes before the first 0.5.
    /// </summary>
    public void AddToActionQueue(ActionQueueItem queueItem, float time) {
        queueItem.Time = time;
        bool inserted = false;

        for (int i = ActionQueueCounter; i < ActionQueue.Count; i++) {
            if (ActionQueue[i].Time > time) {
                ActionQueue.Insert(i, queueItem);
                inserted = true;
                break;
            }
        }

        if (!inserted)
            ActionQueue.Add(queueItem);

        // Only when the GameObject's scene has a name is Duration raised to at least the item's
        // time plus 0.3; an item at 1.2 makes Duration at least 1.5.
        if (gameObject.scene.name != null) {
            float finishTime = 0.3f;
            Duration = Mathf.Max(Duration, time + finishTime);
        }
    }

    /// <summary>
    /// Wraps a callback in a DelegateQueueItem so that it runs at the given time like any other
    /// queue item.
    /// </summary>
    public void AddToActionQueue(DelegateQueueItem.TriggerQueueItem triggerQueueDelegate, Monster target, float time) {
        DelegateQueueItem item = new DelegateQueueItem();
        item.TriggerQueueItemDelegate = triggerQueueDelegate;
        item.Target = target;

        AddToActionQueue(item, time);
    }

    /// <summary>
    /// Scans the whole list from the end, including items that have already run, and returns the
    /// last entry by position.
    /// </summary>
    public ActionQueueItem GetLastQueueItemForMonster(Monster target) {
        for (int i = ActionQueue.Count - 1; i >= 0; --i) {
            if (ActionQueue[i].Target == target)
                return ActionQueue[i];
        }

        return null;
    }

    /// <summary>
    /// Matches any entry whose target is on the same side as the given monster, which includes
    /// entries for that monster itself.
    /// </summary>
    public ActionQueueItem GetLastQueueItemForAlly(Monster target) {
        for (int i = ActionQueue.Count - 1; i >= 0; --i) {
            if (ActionQueue[i].Target.BelongsToPlayer == target.BelongsToPlayer)
                return ActionQueue[i];
        }

        return null;
    }

    public ActionQueueItem GetLastQueueItem() {
        if (ActionQueue.Count > 0)
            return ActionQueue[ActionQueue.Count - 1];
        return null;
    }

    /// <summary>
    /// Gets an action queue time
    /// </summary>
    /// <param name="target">The target</param>
    /// <param name="baseDelay">The base delay</param>
    /// <param name="sameTargetDelay">If there's an action queue item for the same target will use this delay instead of the animation buildup time + base delay if that results in a larger value</param>
    /// <param name="sameTeamDelay">If there's an action queue item for a monster on the same team will use this delay instead of the animation buildup time + base delay if that results in a larger value</param>
    public float GetActionQueueTime(Monster target, float baseDelay = 0f, float sameTargetDelay = 0.4f, float sameTeamDelay = 0.15f) {
        // The three cases are tried in order, so a same-target entry wins even if a later team
        // entry exists. With a buildup of 0.5 and base delay 0: a same-target entry at 0.3 gives
        // max(0.5, 0.7) = 0.7, a same-team entry at 0.3 gives max(0.5, 0.45) = 0.5, and any other
        // entry at 0.3 gives 0.6.
        ActionQueueItem targetQueueItem = GetLastQueueItemForMonster(target);
        ActionQueueItem teamQueueItem = GetLastQueueItemForAlly(target);
        ActionQueueItem lastQueueItem = GetLastQueueItem();

        if (targetQueueItem != null)
            return Mathf.Max(AnimationBuildupTime + baseDelay, targetQueueItem.Time + sameTargetDelay);
        if (teamQueueItem != null)
            return Mathf.Max(AnimationBuildupTime + baseDelay, teamQueueItem.Time + sameTeamDelay);
        if (lastQueueItem != null)
            return Mathf.Max(AnimationBuildupTime + baseDelay, lastQueueItem.Time + 0.3f);
        return AnimationBuildupTime + baseDelay;
    }


    /// <summary>
    /// True only once every queued item has run and Timer has passed Duration.
    /// </summary>
    public bool CanProcessTimelineTriggers() {
        return ActionQueueCounter >= ActionQueue.Count && this.Timer > Duration;
    }

    /// <summary>
    /// Hides the base member of the same name. True when the target's side differs from the side
    /// the action aims at: a player caster with AllAllies against an enemy gives false != true, so
    /// true.
    /// </summary>
    new protected bool IsOppositeOfBaseTarget(Monster target) {
        return (Caster.BelongsToPlayer == target.BelongsToPlayer) != (TargetType == ETargetType.AllAllies || TargetType == ETargetType.SelfOrOwner || TargetType == ETargetType.SingleAlly);
    }
    #endregion

    /// <summary>
    /// Cache filled by GetSubTypes.
    /// </summary>
    List<EActionSubType> subTypes;
    /// <summary>
    /// When caster is null, the cases that need one fall back to the action's Caster.
    /// </summary>
    public bool IsActionSubType(EActionSubType type, Monster caster = null) {
        switch (type) {
        case EActionSubType.Any:
            return true;
        case EActionSubType.DamagingAction:
            if (caster == null)
                caster = Caster;
            // A positive "Support Attacks" combat variable makes every action count as damaging,
            // so DamagingAction and NonDamagingAction can both be true.
            if (caster != null && CombatVariablesManager.Instance.GetVariable(caster, "Support Attacks") > 0) {
                return true;
            }

            return GetComponent<ActionDamage>() != null && TargetType != ETargetType.SelfOrOwner && TargetType != ETargetType.SingleAlly;
        case EActionSubType.NonDamagingAction:
            return GetComponent<ActionDamage>() == null || TargetType == ETargetType.SelfOrOwner || TargetType == ETargetType.SingleAlly;
        case EActionSubType.HealingAction:
            return GetComponent<ActionHeal>() != null;
        case EActionSubType.ShieldingAction:
            return GetComponent<ActionShield>() != null;
        case EActionSubType.SummonAction:
            return GetComponent<ActionSummon>() != null;
        case EActionSubType.BuffAction:
            ActionApplyBuff buffAct = GetComponent<ActionApplyBuff>();
            // GetComponent returns a single ActionApplyBuff, so only that one component decides
            // the buff and debuff cases.
            return buffAct != null ? buffAct.AppliesBuffType(EBuffType.Buff) : false;
        case EActionSubType.DebuffAction:
            ActionApplyBuff debuffAct = GetComponent<ActionApplyBuff>();
            return debuffAct != null ? debuffAct.AppliesBuffType(EBuffType.Debuff) : false;
        case EActionSubType.HealingOrShieldingAction:
            return GetComponent<ActionShield>() != null || GetComponent<ActionHeal>() != null;
        case EActionSubType.NonCookingConsumingAction:
            ActionApplyBuff cookAct = GetComponent<ActionApplyBuff>();
            if (caster == null)
                caster = Caster;
            // True unless the action's ActionApplyBuff consumes the cooking buff and the caster
            // currently holds at least one stack of it.
            return cookAct == null || cookAct.ConsumeBuff != Prefabs.Instance.CookingBuff || caster == null || caster.BuffManager.GetBuffStacks(Prefabs.Instance.CookingBuff.GetComponent<Buff>()) == 0;
        default:
            return false;
        }
    }

    /// <summary>
    /// A dedicated action must not be free, and when a caster is given it must not be an
    /// Aethermancer.
    /// </summary>
    public bool IsActionDedicationType(EDedicationType type, Monster caster = null) {
        switch (type) {
        case EDedicationType.Any:
            return true;
        case EDedicationType.DedicatedAction:
            return !IsFreeAction() && (caster == null || !caster.IsAethermancer);
        case EDedicationType.FreeAction:
            return IsFreeAction();
        default:
            return false;
        }
    }

    public override bool IsPurgeEnabler() {
        return GetComponent<ActionPurgeAether>() != null;
    }

    /// <summary>
    /// The list is computed once and kept; nothing here clears it, so later changes to Caster or
    /// combat variables do not change the result.
    /// </summary>
    public List<EActionSubType> GetSubTypes() {
        if (subTypes != null)
            return subTypes;

        subTypes = new List<EActionSubType>();
        foreach (EActionSubType subType in Enum.GetValues(typeof(EActionSubType))) {
            if (subType == EActionSubType.Any)
                continue;
            if (IsActionSubType(subType))
                subTypes.Add(subType);
        }


        return subTypes;
    }

    /// <summary>
    /// Called right before queue starts executing
    /// </summary>
    public virtual void StartAction(Monster Caster, ITargetable target, SkillInstance actionInstance) {
        // The parameter named Caster shadows the property; the assignments below store it on the
        // action.
        if (!CombatStateManager.Instance.IsPreview)
            Debug.Log(Caster.Name + (Caster.BelongsToPlayer ? "(player)" : "(enemy)") + " Start Action: " + GetName());
        this.Target = target;
        this.Caster = Caster;
        // Must follow the Caster assignment, because the reset walks the monsters opposite that
        // caster.
        ResetGetHitCounter();

        // In preview the caster's used-free-action state is left alone, so previews do not spend
        // the real free action, but the caster is still marked as performing a free action.
        if (IsFreeAction()) {
            if (!CombatStateManager.Instance.IsPreview)
                Caster.State.UsedFreeAction = true;
            Caster.State.IsFreeAction = true;
        }

        if (actionInstance.Corrupted.Value > 0) {
            Caster.ModifyCorruption(actionInstance.Corrupted.ValueInt, ECorruptionSource.Any, true);
        }

        // Every ActionModifier on the GameObject gets its start notification before the VFX is
        // configured.
        foreach (ActionModifier modifier in gameObject.GetComponents<ActionModifier>()) {
            modifier.StartAction();
        }

        if (ActionVFX != null) {
            // Kept alive with caster, base target and action set, so the effect can refer back to
            // this action while the queue runs.
            ActionVFX.DontAutoDestroy = true;
            ActionVFX.Caster = Caster;
            ActionVFX.BaseTarget = target;
            ActionVFX.Action = this;
        }
    }

    /// <summary>
    /// Zeroes GetHitCounter on every monster opposite the caster; it runs both when the action
    /// starts and when it finishes.
    /// </summary>
    public void ResetGetHitCounter() {
        foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(Caster))
            monster.GetHitCounter = 0;
    }

    /// <summary>
    /// Modifiers are notified before any registered listeners.
    /// </summary>
    public void OnCriticalHit(Monster target) {
        foreach (ActionModifier modifier in GetComponents<ActionModifier>()) {
            modifier.OnCriticalHit(target);
        }
        if (onCriticalHit != null)
            onCriticalHit.Invoke(target);
    }

    /// <summary>
    /// Null callbacks are ignored, and the event is created on the first registration.
    /// </summary>
    public void AddCriticalHitListener(UnityAction<Monster> call) {
        if (call == null)
            return;
        if (onCriticalHit == null)
            onCriticalHit = new UnityEvent<Monster>();
        onCriticalHit.AddListener(call);
    }

    public void RemoveCriticalHitListener(UnityAction<Monster> call) {
        if (call == null)
            return;
        if (onCriticalHit != null)
            onCriticalHit.RemoveListener(call);
    }

    /// <summary>
    /// Same order as OnCriticalHit: modifiers first, then listeners.
    /// </summary>
    public void OnCancelEnemyAction(Monster target) {
        foreach (ActionModifier modifier in GetComponents<ActionModifier>()) {
            modifier.OnCancelEnemyAction(target);
        }
        if (onCancelEnemyAction != null)
            onCancelEnemyAction.Invoke(target);
    }

    public void AddCancelEnemyActionListener(UnityAction<Monster> call) {
        if (call == null)
            return;
        if (onCancelEnemyAction == null)
            onCancelEnemyAction = new UnityEvent<Monster>();
        onCancelEnemyAction.AddListener(call);
    }

    public void RemoveCancelEnemyActionListener(UnityAction<Monster> call) {
        if (call == null)
            return;
        if (onCancelEnemyAction != null)
            onCancelEnemyAction.RemoveListener(call);
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: the owner's skill manager, a veto by any
    /// opposing monster, a spent free action, then every modifier; summons skip the aether check.
    /// </summary>
    public bool CanUseAction(SkillInstance actionInstance, bool includeAIActions = false) {
        Monster owner = actionInstance.Owner;
        if (!owner.SkillManager.CanUseAction(this))
            return false;

        if (CombatController.Instance.GetOppositeMonsters(owner).Any(enemy => !enemy.SkillManager.CanEnemyUseAction(actionInstance))) {
            return false;
        }

        // Uses the instance's free-action status, which can differ from this action's
        // IsFreeAction.
        if (owner.State.UsedFreeAction && actionInstance.IsFreeAction())
            return false;

        foreach (ActionModifier modifier in gameObject.GetComponents<ActionModifier>()) {
            if (!modifier.CanUseAction(owner))
                return false;
        }

        if (owner.IsSummon)
            return true;

        return CombatController.Instance.GetAether(owner).CanCast(owner, actionInstance.GetActionCost(), includeAIActions);
    }

    /// <summary>
    /// Every modifier must accept the caster and target pair; with no modifiers the action is
    /// always allowed.
    /// </summary>
    public bool CanUseActionOnTarget(Monster caster, Monster target) {
        foreach (ActionModifier modifier in gameObject.GetComponents<ActionModifier>()) {
            if (!modifier.CanUseActionOnTarget(caster, target)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the feedback from the first modifier that refuses the pair, or an empty string when
    /// none refuses.
    /// </summary>
    public string GetCantBeUsedFeedback(Monster caster, Monster target) {
        foreach (ActionModifier modifier in gameObject.GetComponents<ActionModifier>()) {
            if (!modifier.CanUseActionOnTarget(caster, target)) {
                return modifier.GetCantUseFeedback(caster, target);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Each modifier may reduce the given Aether in place.
    /// </summary>
    public void SubtractAdditionalConsumedAether(Aether aether) {
        foreach (ActionModifier modifier in gameObject.GetComponents<ActionModifier>()) {
            modifier.SubtractAdditionalConsumedAether(aether);
        }
    }


    /// <summary>
    /// All items whose Time is strictly below Timer run in the same frame, so a long frame can
    /// execute several items in queue order.
    /// </summary>
    public virtual void Update() {
        this.Timer += Time.deltaTime;

        while (ActionQueueCounter < ActionQueue.Count && this.Timer > ActionQueue[ActionQueueCounter].Time) {
            ActionQueue[ActionQueueCounter].Execute(this);
            ActionQueueCounter++;

            // After the last item runs, the caster's skill manager is told once that the effects
            // are done, unless the caster's action does not count as an action.
            if (ActionQueueCounter >= ActionQueue.Count && !TriggeredActionRegularCompleted) {
                TriggeredActionRegularCompleted = true;
                if (!Caster.State.DoesntCountsAsAction)
                    Caster.SkillManager.OnActionEffectsCompleted(this);
            }

        }

        // The queue only counts as empty once the combat timeline has no trigger below priority
        // 10; Duration is then replaced, even if it was larger, by Timer plus 0.3, or by Timer
        // alone when a summon trigger is pending.
        if (ActionQueueCounter >= ActionQueue.Count && !CombatTimeline.Instance.HasTriggerBelowPriority(10) && !queueEmpty) {
            queueEmpty = true;
            QueueEmpty();

            if (!CombatTimeline.Instance.HasSummonTrigger())
                Duration = this.Timer + 0.3f;
            else
                Duration = this.Timer;
        }

        // FinishAction runs on the first frame where Timer has reached the Duration set above.
        if (queueEmpty && this.Timer >= Duration) {
            FinishAction();
        }
    }

    /// <summary>
    /// Clears the sidekick-attack flag before notifying the skill manager, and does so even when
    /// the notification is skipped.
    /// </summary>
    public void QueueEmpty() {
        Caster.State.IsDoingSidekickAttack = false;
        if (!Caster.State.DoesntCountsAsAction) {
            Caster.SkillManager.OnActionQueueEmpty(this);
        }
    }

    /// <summary>
    /// Runs the whole queue at once in fixed 1/60-second steps, so each item runs on the first step
    /// where Timer exceeds its Time, at most one step late.
    /// </summary>
    public void ProgressPreviewQueue() {
        Timer = 0;
        ActionQueueCounter = 0;
        TriggeredActionRegularCompleted = false;
        const float DELTA_TIME = 1.0f / 60.0f;

        // An empty queue still reports completion immediately, so preview callers always get the
        // effects-completed call.
        if (ActionQueue.Count == 0) {
            TriggeredActionRegularCompleted = true;
            Caster.SkillManager.OnActionEffectsCompleted(this);
        }

        while (ActionQueueCounter < ActionQueue.Count) {
            Timer += DELTA_TIME;
            if (Timer > ActionQueue[ActionQueueCounter].Time) {
                ActionQueue[ActionQueueCounter].Execute(this);
                ActionQueueCounter++;
                if (ActionQueueCounter >= ActionQueue.Count && !TriggeredActionRegularCompleted) {
                    TriggeredActionRegularCompleted = true;
                    // Unlike Update, this reports completion even when the caster's action does
                    // not count as an action, and it never calls QueueEmpty or FinishAction.
                    Caster.SkillManager.OnActionEffectsCompleted(this);
                }
            }
        }
    }

    /// <summary>
    /// Clears both listener events, tells the caster's state the action is done, then resets hit
    /// counters; the GameObject is destroyed only outside preview.
    /// </summary>
    public void FinishAction() {
        if (!CombatStateManager.Instance.IsPreview)
            Debug.Log(Caster.Name + (Caster.BelongsToPlayer ? "(player)" : "(enemy)") + " Finish Action: " + GetName());

        onCriticalHit?.RemoveAllListeners();
        onCancelEnemyAction?.RemoveAllListeners();

        Caster.State.ActionFinished(this);

        ResetGetHitCounter();
        if (!CombatStateManager.Instance.IsPreview)
            Destroy(gameObject);
    }

    /// <summary>
    /// Builds a temporary SkillInstance for the owner, flagged as a summon action, and describes
    /// it.
    /// </summary>
    public string GetDescription(Monster owner) {
        SkillInstance instance = new SkillInstance(this, owner);
        instance.IsSummonAction = true;
        return GetDescription(instance);
    }

    /// <summary>
    /// Text starts with a corrupted prefix when the instance is corrupted; the override branch
    /// assigns the text, so the prefix stays only in the modifier branch.
    /// </summary>
    public override string GetDescription(SkillInstance instance) {
        string text = string.Empty;

        if (instance.Corrupted.ValueInt > 0) {
            text += Loca.TEXT_FORMAT("{{Corrupted}} {0}", instance.Corrupted.ValueInt) + Loca.Point;
        }

        if (DescriptionOverride != string.Empty) text = Loca.Localize(DescriptionOverride);
        else {
            ActionModifier[] allModifiers = GetComponents<ActionModifier>();
            for (int i = 0; i < allModifiers.Length; ++i) {
                string line = allModifiers[i].GetDescription(instance);
                if (line != string.Empty) {
                    // A separator goes in only between non-empty lines, as a newline or a space
                    // depending on the modifier being added.
                    if (text != string.Empty) text += allModifiers[i].ShouldAddNewLineBeforeDescription() ? "\n" : Loca.Space;
                    text += line;
                }
            }
        }

        // Free actions get a final line with the localized "Free Action" label in braces.
        if (instance.IsFreeAction()) {
            text += "\n{" + Loca.TEXT("Free Action") + "}.";
        }

        return text;
    }

    /// <summary>
    /// Requires an ActionSummon; Any matches it, the attacking and spellcasting types check the
    /// summon prefab's Summon flags, and other types give false.
    /// </summary>
    public override bool IsSummonEnabler(ESummonType summonType = ESummonType.Any) {
        ActionSummon actionSummon = GetComponent<ActionSummon>();
        if (actionSummon != null) {
            if (summonType == ESummonType.Any)
                return true;

            if (summonType == ESummonType.AttackingSummons && actionSummon.Summon.GetComponent<Summon>().IsAttackingSummon)
                return true;
            if (summonType == ESummonType.SpellcastingSummons && actionSummon.Summon.GetComponent<Summon>().IsSpellcastingSummon)
                return true;
        }


        return false;
    }

    /// <summary>
    /// Default attacks add the caster's extra default-attack elements; otherwise a sidekick attack
    /// adds the caster's elements for the Auto shift; without a caster nothing is added.
    /// </summary>
    private List<EElement> CheckElements() {
        if (Caster != null && ActionType == EActionType.DefaultAttack)
            return Caster.Stats.DefaultAttackAdditionalElements;
        if (Caster != null && Caster.State.IsDoingSidekickAttack) {
            return Caster.SkillManager.GetElements(EMonsterShift.Auto);
        }

        return new List<EElement>();
    }

    /// <summary>
    /// Adds the amount to the instance's Corrupted stat with the given reset type and sets its
    /// color, so the last call decides the color; the action itself is not changed.
    /// </summary>
    public void AddCorruptedToAction(SkillInstance instance, Monster sourceMonster, Referenceable source, int corruptionAmount, Color corruptionColor, EVariableResetType variableResetType) {
        instance.Corrupted.Add(sourceMonster, source, corruptionAmount, CombinedStat.EModifyType.Add, variableResetType);
        instance.CorruptionColor = corruptionColor;
    }

    /// <summary>
    /// Resets run state so the same instance can preview again: queue and counters, elements back
    /// to the snapshot, overrides and caster cleared, then every modifier resets its own preview
    /// state.
    /// </summary>
    public void ClearPreview() {
        Timer = 0; ActionQueueCounter = 0; TriggeredActionRegularCompleted = false;
        ActionQueue.Clear();
        elements.Clear();
        elements.AddRange(originalElements);
        FreeActionOverride = false;
        IsFinished = false;
        CostOverride = null;
        Caster = null;

        foreach (var modifier in GetComponents<ActionModifier>()) {
            modifier.ClearPreview();
        }
    }
}
