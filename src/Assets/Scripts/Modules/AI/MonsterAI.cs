/*
 * Drives a combat monster's decisions. SetupForCombat levels the monster, learns its scripted
 * actions and traits, and adds perks. PickAction then walks the Scripting list in priority order
 * and queues the first usable action, with its best-rated target, into PickedActionList. That list
 * is the state the rest of the class shares: PickPoiseResetAction appends a reset entry at the
 * end, OnStagger and CheckPreviewActionIsStillUseable remove, replace or only flag entries
 * depending on whether combat is in preview, and StartPickedAction consumes the head entry.
 * MonsterAIAction and MonsterAIActionCondition decide which action and target pairs are allowed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class MonsterAI : MonoBehaviour
{
    /// <summary>
    /// Fetches the Monster component on first read, so code that runs before Awake still gets a
    /// value; Awake assigns it again through the private setter.
    /// </summary>
    public Monster Monster
    {
        get
        {
            if (_monster == null)
            {
                _monster = GetComponent<Monster>();
            }
            return _monster;
        }
        private set
        {
            _monster = value;
        }
    }
    [FormerlySerializedAs("Spells")]
    public GameObject ResetAction;
    /// <summary>
    /// When true, ShouldResetPoise forces a poise reset from round RESET_ACTION_TURN on, for
    /// monsters whose StaggerTypeCounter is zero.
    /// </summary>
    public bool ResetsPoiseNaturallyAfterTurnThree = true;
    /// <summary>
    /// Skips the fallback entry added by SetupDefaultAttackScripting, so PickAction can come back
    /// empty when no scripted action qualifies.
    /// </summary>
    public bool CannotUseDefaultAttack;
    public bool ExcludedFromTurnOrder;
    public List<MonsterAITrait> Traits;
    /// <summary>
    /// Order is priority. PickAction takes the first entry that is usable and has a target,
    /// UpdateTemporaryActions inserts temporary actions at the front, and the default attack is
    /// appended at the end.
    /// </summary>
    public List<MonsterAIAction> Scripting;
    /// <summary>
    /// Activated in every combat. The tier 2 and tier 3 lists are added on top when BiomeTier
    /// exceeds 1 and 2, and ChampionPerks only for boss-kind monsters.
    /// </summary>
    public List<PerkInfos> VoidPerks;
    public List<PerkInfos> VoidPerksTier2;
    public List<PerkInfos> VoidPerksTier3;
    public List<PerkInfos> ChampionPerks;
    /// <summary>
    /// The head of PickedActionList is the next action StartPickedAction runs; both this and
    /// PickedTarget return null when the queue is empty.
    /// </summary>
    public SkillInstance PickedAction
    {
        get
        {
            if (PickedActionList.Count <= 0) return null;
            return PickedActionList[0].Action;
        }
    }
    public ITargetable PickedTarget
    {
        get
        {
            if (PickedActionList.Count <= 0) return null;
            return PickedActionList[0].Target;
        }
    }

    /// <summary>
    /// Queue of planned actions with their targets, filled by PickAction and PickPoiseResetAction
    /// and consumed from index 0. It is created in Awake and is null before that.
    /// </summary>
    public List<PickedActionEntry> PickedActionList { get; private set; }

    /// <summary>
    /// Counts queued entries that are not poise resets. Example: two attacks plus a reset give 2.
    /// </summary>
    public int PreviewActionCount
    {
        get
        {
            int result = 0;
            foreach (PickedActionEntry entry in PickedActionList)
            {
                if (!entry.Action.Action.IsResetPoiseAction()) result++;
            }
            return result;
        }
    }

    /// <summary>
    /// True when any queued entry is a poise reset. OnStagger checks it after its loop to decide
    /// whether to drop or flag the last entry.
    /// </summary>
    public bool IsGoingToResetPoise
    {
        get
        {
            foreach (var item in PickedActionList)
            {
                if (item.Action.Action.IsResetPoiseAction()) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Upper bound of the random term in RateTarget. For damage actions that term is replaced by a
    /// health-based term of the same scale.
    /// </summary>
    public const float MAX_AI_VARIATION = 0.1f;
    /// <summary>
    /// Added to the rating of the preferred monster passed to PickAction or PickTarget.
    /// </summary>
    public const float PREFERRED_TARGET_ADDITION = 0.8f;
    /// <summary>
    /// Round from which ShouldResetPoise can force a reset.
    /// </summary>
    public const int RESET_ACTION_TURN = 3;

    private Monster _monster;
    /// <summary>
    /// Buffer returned by GetPossibleTargets. It is cleared on each call, so a caller must finish
    /// with one result before requesting another.
    /// </summary>
    private List<ITargetable> PossibleTargets;
    private List<Monster> TempTargetList;
    private List<Monster> OverrideTargetList;
    private List<float> ComponentRatings;
    private List<float> ComponentRatingWeights;
    private delegate float RatePerMonsterDelegate(Monster monster, SkillInstance action);

    /// <summary>
    /// Creates the working lists. PickedActionList and the target buffer stay null until this runs,
    /// so no picking can happen before Awake.
    /// </summary>
    private void Awake()
    {
        Monster = GetComponent<Monster>();

        PossibleTargets = new List<ITargetable>();
        TempTargetList = new List<Monster>();
        OverrideTargetList = new List<Monster>();
        ComponentRatings = new List<float>();
        ComponentRatingWeights = new List<float>();
        PickedActionList = new List<PickedActionEntry>();
    }

    /// <summary>
    /// Prepares the monster for the current encounter, in this order: level from the encounter,
    /// base skills (boss encounters pass true for both flags), scripted actions matching the
    /// monster's shift, traits filtered by difficulty and shift, the default attack as the last
    /// scripting entry, then perks. Each call appends another default attack entry to Scripting.
    /// </summary>
    public void SetupForCombat()
    {
        int level = CombatController.Instance.CurrentEncounter.Level;
        Monster.LevelManager.SetLevel(level);

        if (CombatController.Instance.CurrentEncounter.IsBossEncounter)
        {
            Monster.SkillManager.LearnBaseSkills(true, true);
        }
        else
        {
            Monster.SkillManager.LearnBaseSkills(false, false);
        }
        Monster.SkillManager.InitBaseSkills();
        
        foreach (MonsterAIAction action in Scripting)
        {
            // Entries whose MonsterShift conditions don't match this monster's shift are neither
            // learned nor marked temporary, but they stay in Scripting.
            if (!action.EvaluateShiftCondition(Monster)) continue;
            BaseAction inst = action.Action.GetComponent<BaseAction>();
            if (inst.GetComponent<ActionUnleashTome>() != null) //I cant have a tome action since monsters have the action duration relative to how far into an area they are so instead im just gonna set it as a temp action
            {
                action.IsTemporary = true;
            }
            else
            {
                // Actions already among the starting actions for this shift are not learned a
                // second time.
                if (inst != null && !Monster.SkillManager.GetStartingActions(Monster.Shift).Contains(action.Action))
                {
                    Monster.SkillManager.LearnSkill(inst, false, -1);
                }
            }
        }
        
        if (Traits != null)
        {
            foreach (MonsterAITrait trait in Traits)
            {
                // A trait is skipped below its minimum difficulty, when its prefab is missing or
                // has no Trait component, or when its shift restriction doesn't match.
                if (ExplorationController.Instance.Difficulty < trait.MinDifficulty) continue;
                if (trait.Trait == null) continue;
                if (trait.HasShiftRestriction)
                {
                    if (trait.ShiftRestriction != Monster.Shift) continue;
                }
                Trait traitPrefab = trait.Trait.GetComponent<Trait>();
                if (traitPrefab != null)
                {
                    Monster.SkillManager.LearnSkill(traitPrefab, false, -1);
                }
            }
        }

        // Appended after the scripted entries, so the default attack is the lowest-priority choice
        // in PickAction.
        SetupDefaultAttackScripting();

        // Default perks are refreshed before the encounter-specific perks are added on top.
        Monster.Stats.UpdateDefaultPerks();

        ActivatePerks(VoidPerks);

        // Tier perks stack: at BiomeTier 3 the tier 2 and tier 3 lists are both active, along with
        // VoidPerks.
        if (GameStateManager.Instance.BiomeTier > 1)
        {
            ActivatePerks(VoidPerksTier2);
        }
        if (GameStateManager.Instance.BiomeTier > 2)
        {
            ActivatePerks(VoidPerksTier3);
        }

        if (Monster.MonsterKind == EMonsterKind.Boss)
        {
            ActivatePerks(ChampionPerks);
        }

        SetupDamagePerks();
    }

    /// <summary>
    /// Adds at most one damage perk. Its multiplier is half the level, rounded down by integer
    /// division, plus a Mythic bonus from the second biome tier on. Example: level 7 on Mythic in
    /// tier 3 gives 3 plus MythicDamageIncrease3rdBiome; level 1 on a lower difficulty gives 0, and
    /// no perk is added.
    /// </summary>
    protected void SetupDamagePerks()
    {
        int damageIncrease = 0;
        if (Monster.Level > 1) damageIncrease += Monster.Level / 2;

        if (ExplorationController.Instance.Difficulty == EDifficulty.Mythic)
        {
            // Only the highest matching tier bonus applies; the two settings don't stack.
            if (GameStateManager.Instance.BiomeTier >= 3)
            {
                damageIncrease += GameplaySettings.Instance.MythicDamageIncrease3rdBiome;
            }
            else if (GameStateManager.Instance.BiomeTier >= 2)
            {
                damageIncrease += GameplaySettings.Instance.MythicDamageIncrease2ndBiome;
            }
        }

        if (damageIncrease > 0)
        {
            Monster.Stats.Perks.Add(new PerkInstance(Prefabs.Instance.PerkDamage.GetComponent<Perk>(), Monster, damageIncrease));
        }
    }

    /// <summary>
    /// A level below 1, including the default -1, means the monster's own level. Example: level 5
    /// gives 1 + 4 * 0.175 = 1.7, and level 1 gives 1.0.
    /// </summary>
    public float GetPoiseMultiplier(int level = -1)
    {
        if (level < 1) level = Monster.Level;
        //PoiseMultiplier per level is by default 17.5%
        return 1.0f + (level - 1) * 0.175f;
    }

    /// <summary>
    /// Adds one PerkInstance per entry, using the entry's multiplier. Entries are not checked for
    /// duplicates, so a perk listed twice is added twice.
    /// </summary>
    public void ActivatePerks(List<PerkInfos> perks)
    {
        for (int i = 0; i < perks.Count; i++)
        {
            PerkInfos entry = perks[i];
            Perk perk = entry.Perk.GetComponent<Perk>();
            Monster.Stats.Perks.Add(new PerkInstance(perk, Monster, entry.Multiplier));
        }
    }

    /// <summary>
    /// Wraps the default attack prefab in a MonsterAIAction with no conditions, so
    /// EvaluateConditions returns true for any target.
    /// </summary>
    public void SetupDefaultAttackScripting()
    {
        if (!CannotUseDefaultAttack)
        {
            var root = new MonsterAIAction();
            root.Action = Monster.SkillManager.GetDefaultAttackPrefab();
            Scripting.Add(root);
        }
    }

    /// <summary>
    /// Returns the first queued action that is neither a default attack nor a default action, or
    /// null when the queue holds only those.
    /// </summary>
    public SkillInstance GetFirstNonDefaultAttackPickedAction()
    {
        foreach (PickedActionEntry entry in PickedActionList)
        {
            if (entry.Action.Action.ActionType != EActionType.DefaultAttack
                && entry.Action.Action.ActionType != EActionType.DefaultAction)
            {
                return entry.Action;
            }
        }
        return null;
    }

    /// <summary>
    /// Applies the cost of a stagger to the queue: at most one unflagged free action and one other
    /// unflagged entry, taken in queue order, plus the trailing poise reset entry if one is queued.
    /// In preview, entries are only flagged, so indices and list length stay unchanged; in real
    /// combat they are removed.
    /// </summary>
    public void OnStagger()
    {
        if (CombatStateManager.Instance.IsPreview)
        {
            bool hadFreeAction = false;
            bool hadNonFreeAction = false;

            for (int i = 0; i < PickedActionList.Count; i++)
            {
                PickedActionEntry item = PickedActionList[i];

                if (!item.CanBeUsedWhenStaggered)
                {
                    // Once the free slot has been used, the next unflagged entry takes the other
                    // slot, free or not. Example: with unflagged free A, free B and attack C, A
                    // and B are affected and C stays.
                    if (!hadFreeAction && item.Action.IsFreeAction())
                    {
                        SetPickedActionPreviewStaggered(i);
                        hadFreeAction = true;
                    }
                    else if (!hadNonFreeAction)
                    {
                        SetPickedActionPreviewStaggered(i);
                        hadNonFreeAction = true;
                    }
                }
            }

            if (IsGoingToResetPoise)
            {
                // Flags the last entry, which is where PickPoiseResetAction appends the reset
                // action.
                SetPickedActionPreviewStaggered(PickedActionList.Count - 1);
            }
        }
        else
        {
            bool hadFreeAction = false;
            bool hadNonFreeAction = false;

            for (int i = 0; i < PickedActionList.Count; i++)
            {
                PickedActionEntry item = PickedActionList[i];

                if (!item.CanBeUsedWhenStaggered)
                {
                    if (!hadFreeAction && item.Action.IsFreeAction())
                    {
                        PickedActionList.RemoveAt(i);
                        hadFreeAction = true;
                        // Steps back so the entry that slid into index i is still examined.
                        i--;
                    }
                    else if (!hadNonFreeAction)
                    {
                        PickedActionList.RemoveAt(i);
                        hadNonFreeAction = true;
                        i--;
                    }
                }
            }

            if (IsGoingToResetPoise)
            {
                // Removes the last entry, which is where PickPoiseResetAction appends the reset.
                PickedActionList.RemoveAt(PickedActionList.Count - 1);
            }
        }
    }

    /// <summary>
    /// Scratch list passed to CanCast, cleared and refilled for each entry so each check sees
    /// exactly one action.
    /// </summary>
    private List<SkillInstance> tempPurgeActionList = new List<SkillInstance>();

    /// <summary>
    /// Rechecks every queued non-default action against the given aether with CanCast. Outside
    /// preview, an action that can no longer be cast is dropped if it is free and swapped for the
    /// default attack otherwise. In preview it is flagged as purged unless it is already flagged
    /// not useable. Returns how many entries were dropped, replaced or newly flagged.
    /// </summary>
    public int CheckPreviewActionIsStillUseable(Monster purgeSource, Aether aether)
    {
        int stillThere = 0;
        for (int i = 0; i < PickedActionList.Count; i++)
        {
            PickedActionEntry entry = PickedActionList[i];
            if (entry.Action.Action.ActionType != EActionType.DefaultAttack
                && entry.Action.Action.ActionType != EActionType.DefaultAction)
            {
                tempPurgeActionList.Clear();
                tempPurgeActionList.Add(entry.Action);

                if (!CombatController.Instance.GetAether(Monster).CanCast(Monster, entry.Action.GetActionCost(), true, aether, tempPurgeActionList, true))
                {

                    if (!CombatStateManager.Instance.IsPreview)
                    {
                        if (entry.Action.IsFreeAction())
                        {
                            PickedActionList.RemoveAt(i);
                            // Only the removal branch steps back; a replacement keeps the list
                            // length.
                            i--;
                        }
                        else ReplacePickedActionByDefaultAttack(i);

                        stillThere++;
                    }
                    else if (!entry.PreviewNotUseable)
                    {
                        SetPickedActionPreviewPurged(i);
                        stillThere++;
                    }
                }
            }
        }
        return stillThere;
    }

    //Needs to be reset after combat or when new actions are picked
    public void ClearPreviewsActionsNotUseable()
    {
        // Clears the purged, staggered and forced-staggered flags on every entry; no entry is
        // removed.
        for (int i = 0; i < PickedActionList.Count; i++)
        {
            ClearPickedActionPreview(i);
        }
    }

    /// <summary>
    /// Keeps the queue position and, for single-enemy actions, the old target. Any other target
    /// type gets a fresh PickTarget call for the default attack without scripting conditions, which
    /// also raises that target's PickedAsTargetCount and sets LastAITarget.
    /// </summary>
    public void ReplacePickedActionByDefaultAttack(int actionIndex)
    {
        PickedActionEntry oldEntry = PickedActionList[actionIndex];

        ITargetable newTarget = null;

        //If action is single target, the new target is the old target. Otherwise we need to pick one.
        if (oldEntry.Action.Action.TargetType == ETargetType.SingleEnemy)
        {
            newTarget = oldEntry.Target;
        }
        else
        {
            newTarget = PickTarget(Monster.SkillManager.GetDefaultAttackPrefab().GetComponent<BaseAction>(), null, null);
        }

        PickedActionEntry newEntry = new PickedActionEntry(Monster.SkillManager.GetAction(Monster.SkillManager.GetDefaultAttackPrefab().GetComponent<BaseAction>()), newTarget);
        PickedActionList[actionIndex] = newEntry;
    }

    /// <summary>
    /// Flags an entry in place without removing it, so preview can show it as purged while indices
    /// stay valid.
    /// </summary>
    public void SetPickedActionPreviewPurged(int actionIndex)
    {
        var entry = PickedActionList[actionIndex];
        entry.PreviewPurged = true;
        PickedActionList[actionIndex] = entry;
    }

    /// <summary>
    /// Sets the raw stagger flag. PreviewStaggered still reads false for entries with
    /// CanBeUsedWhenStaggered, unless ForcePreviewStaggered is set.
    /// </summary>
    public void SetPickedActionPreviewStaggered(int actionIndex)
    {
        var entry = PickedActionList[actionIndex];
        entry.PreviewStaggered = true;
        PickedActionList[actionIndex] = entry;
    }

    public void ClearPickedActionPreview(int actionIndex)
    {
        var entry = PickedActionList[actionIndex];
        entry.PreviewPurged = false;
        entry.PreviewStaggered = false;
        entry.ForcePreviewStaggered = false;
        PickedActionList[actionIndex] = entry;
    }

    //Just here for readability sake
    public List<PickedActionEntry> PickFreeAction(Monster preferedMonsterToTarget = null, List<BaseAction> actionsToChooseFrom = null, int index = -1)
    {
        return PickAction(true, preferedMonsterToTarget, actionsToChooseFrom, index);
    }
    /// <summary>
    /// Walks Scripting in order, queues the first action that passes every filter and gets a
    /// non-null target, then stops. A negative index appends; otherwise the entry is inserted at
    /// index. Returns the entries this call added, which can be an empty list.
    /// </summary>
    public List<PickedActionEntry> PickAction(bool isFreeAction = false, Monster preferedMonsterToTarget = null, List<BaseAction> actionsToChooseFrom = null, int index = -1)
    {
        List<PickedActionEntry> result = new List<PickedActionEntry>();
        foreach (MonsterAIAction entry in Scripting)
        {
            BaseAction action = entry.Action.GetComponent<BaseAction>();

            if (!Monster.IsSummon)
            {
                // Non-summons never queue the same non-default action twice with the same
                // temporary flag. Summons skip this check and the CanUseAction check below.
                if (HasPickedThisAction(action, entry.IsTemporary)) continue;
            }

            // When a choice list is given, only actions whose ID appears in it are considered.
            if (actionsToChooseFrom != null && actionsToChooseFrom.All(compareAction => compareAction.ID != action.ID)) continue;

            SkillInstance actionInstance = Monster.SkillManager.GetAction(action, entry.IsTemporary);
            if (actionInstance == null) continue;
            // Free and regular actions are picked by separate calls, so a mismatch moves on to the
            // next entry.
            if (actionInstance.IsFreeAction() != isFreeAction) continue;
            if (!Monster.IsSummon)
            {
                if (!action.CanUseAction(actionInstance, true)) continue;
            }

            // The entry's conditions are applied per target inside PickTarget, so an action is
            // skipped only when no target satisfies them.
            ITargetable target = PickTarget(action, entry, preferedMonsterToTarget);
            if (target != null)
            {
                PickedActionEntry pickedEntry = new PickedActionEntry(actionInstance, target);
                if (index < 0)
                {
                    PickedActionList.Add(pickedEntry);
                }
                else
                {
                    PickedActionList.Insert(index, pickedEntry);
                }

                result.Add(pickedEntry);
                break;
            }
        }

        //Even without a reset poise refresh, if you used two actions you should get an extra turn
        if (!isFreeAction && result.Count > 0 && Monster.GetsAdditionalTurn && PickedActionList.Count < 2 && !Monster.Turn.SkipNextTurn)
        {
            result.AddRange(PickAction(false, preferedMonsterToTarget, actionsToChooseFrom, index < 0 ? index : index + 1));
        }

        return result;
    }

    public void PickPoiseResetAction()
    {
        //Purposely not using GetAether.CanCast.
        //If a monster would normally not be able to cast a spell because of lack of Aether, lower than x amount of Aether is still allowed to use this action.
        //This is to prevent a boss battle from being completely stuck somehow because a boss doesnt have the required aether to cast this action.
        if (ShouldResetPoise())
        {
            // The reset entry is appended with the monster itself as target, so it comes after any
            // actions already queued.
            GameObject resetPoiseAction = Monster.SkillManager.GetResetPoiseAction();
            SkillInstance resetPoiseActionInstance = Monster.SkillManager.GetAction(resetPoiseAction.GetComponent<BaseAction>());

            // A missing Action logs an error and queues nothing.
            if (resetPoiseActionInstance.Action == null)
            {
                Debug.LogError("Tried to add a reset action where the Action is null for " + Monster.Name);
                return;
            }

            PickedActionList.Add(new PickedActionEntry(resetPoiseActionInstance, Monster));
        }
    }

    /// <summary>
    /// Drops monsters the action can't be used on and targets that fail the scripting conditions,
    /// then keeps the candidate with the highest RateTarget score. The comparison is strict, so
    /// ties go to the earlier candidate. A chosen monster gets its PickedAsTargetCount raised and
    /// becomes LastAITarget, which lowers its rating on later picks. Returns null when no candidate
    /// qualifies.
    /// </summary>
    public ITargetable PickTarget(BaseAction action, MonsterAIAction actionScripting, Monster preferedMonsterToTarget = null)
    {
        List<ITargetable> possibleTargets = GetPossibleTargets(action);
        float bestRating = float.MinValue;
        ITargetable target = null;

        foreach (ITargetable monster in possibleTargets)
        {
            if (monster is Monster && !action.CanUseActionOnTarget(Monster, (Monster)monster)) continue;
            if (actionScripting != null && !actionScripting.EvaluateConditions(Monster, monster)) continue;
            float rating = RateTarget(action, monster, preferedMonsterToTarget);
            if (rating > bestRating)
            {
                bestRating = rating;
                target = monster;
            }
        }

        if (target != null && target is Monster)
        {
            ((Monster)target).PickedAsTargetCount++;
            CombatController.Instance.LastAITarget = (Monster)target;
        }
        return target;
    }

    /// <summary>
    /// Matches by action and temporary flag. Entries whose action is the default attack prefab
    /// never match, so the default attack can fill several slots.
    /// </summary>
    private bool HasPickedThisAction(BaseAction action, bool isTemporary)
    {
        foreach (PickedActionEntry entry in PickedActionList)
        {
            if (entry.Action.Action == action && entry.Action.Action.gameObject != Monster.SkillManager.GetDefaultAttackPrefab() && entry.Action.IsTemporary == isTemporary)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scores a target for an action; a higher score wins. Non-monster targets and non-damage
    /// actions get only the random variance plus the preferred bonus.
    /// </summary>
    private float RateTarget(BaseAction action, ITargetable target, Monster preferedMonsterToTarget = null)
    {
        float aiVariance = Random.Range(0.0f, MAX_AI_VARIATION);
        float currentAddition = 0.0f;

        if (target is Monster)
        {
            Monster monsterToRate = (Monster)target;

            if (preferedMonsterToTarget == monsterToRate)
            {
                currentAddition += PREFERRED_TARGET_ADDITION;
            }

            // For damage actions the random variance is replaced by missing health times 0.1.
            // Example: HealthPercent 0.4 gives 0.06.
            if (action.GetComponent<ActionDamage>() != null)
            {
                aiVariance = (1.0f - monsterToRate.Stats.HealthPercent) * MAX_AI_VARIATION;

                if (!monsterToRate.BelongsToPlayer)
                {
                    // Monsters not belonging to the player score 1.0 plus the extras when they are
                    // weak to the action's elements and not staggered, 0.6 plus the extras when
                    // staggered, and only the extras otherwise.
                    if (!monsterToRate.Turn.WasStaggered && monsterToRate.SkillManager.IsWeakToElements(action.Elements))
                    {
                        return 1.0f + aiVariance + currentAddition;
                    }
                    else if (monsterToRate.Turn.WasStaggered)
                    {
                        return 0.6f + aiVariance + currentAddition;
                    }
                    return aiVariance + currentAddition;
                }
                else
                {
                    // Player monsters start at 1000, far above the other cases. That base drops by
                    // 0.2 for each earlier pick, and by 0.5 if the monster was the last AI target
                    // or 0.2 if not. Example: picked twice, last target, full health gives 1000 -
                    // 0.4 - 0.5 = 999.1.
                    float lastTargetAddition = monsterToRate == CombatController.Instance.LastAITarget ? 0.5f : 0.2f;
                    return 1000.0f - (monsterToRate.PickedAsTargetCount * 0.2f) - lastTargetAddition + aiVariance + currentAddition;
                }
            }
        }

        return aiVariance + currentAddition;
    }

    private bool ShouldResetPoise()
    {
        // Monsters that can't reset their own poise never do.
        if (!Monster.CanResetOwnPoise) return false;

        //After Turn 3 always reset poise, except when its only a Monster with 1 Stagger Type. Monsters with 1 stagger type can never cast spells so careful
        if (CombatTimeline.Instance.CurrentRound >= RESET_ACTION_TURN && Monster.SkillManager.StaggerTypeCounter == 0 && ResetsPoiseNaturallyAfterTurnThree)
        {
            return true;
        }

        // Otherwise a reset is chosen only after a turn spent staggered.
        return Monster.Turn.SpentTurnStaggered;
    }

    /// <summary>
    /// Retargets queued entries whose monster target is dead or no longer valid. It rates
    /// candidates without a preferred monster and without scripting conditions, and leaves group
    /// and self targets alone. When no candidate exists the old target is kept. Unlike PickTarget,
    /// it doesn't update LastAITarget.
    /// </summary>
    public void UpdatePickedTargets()
    {
        //Can be called after a target died in case there were multiple
        for (int i = 0; i < PickedActionList.Count; i++)
        {
            var entry = PickedActionList[i];

            if (entry.Target is Monster)
            {
                Monster newTarget = ((Monster)(entry.Target));

                if (newTarget.IsDead || !entry.Action.Action.CanUseActionOnTarget(Monster, newTarget))
                {
                    List<ITargetable> possibleTargets = GetPossibleTargets(entry.Action.Action);
                    var bestRating = float.MinValue;
                    ITargetable newMonsterTarget = null;

                    foreach (ITargetable monsterToCheck in possibleTargets)
                    {
                        float rating = RateTarget(entry.Action.Action, monsterToCheck);
                        if (rating > bestRating)
                        {
                            bestRating = rating;
                            newMonsterTarget = monsterToCheck;
                        }
                    }

                    if (newMonsterTarget != null)
                    {
                        newTarget = (Monster)newMonsterTarget;
                        newTarget.PickedAsTargetCount++;
                    }
                }

                entry.Target = newTarget;
                PickedActionList[i] = entry;
            }
        }
    }

    /// <summary>
    /// Runs the head of the queue. A subselection action is first swapped for the sub-action the AI
    /// chooses and retargeted. A dead or invalid monster target is then replaced by the best-rated
    /// candidate. When none exists, the entry is dropped and the method recurses on the next entry,
    /// or ends the monster's turn when the queue is empty.
    /// </summary>
    public void StartPickedAction()
    {
        ITargetable targetToUseAction = PickedTarget;
        ITargetable targetOfMonster = PickedTarget;

        if (PickedAction.Action.GetComponent<ActionSubselection>() != null)
        {
            SkillInstance subAction = PickedAction.Action.GetComponent<ActionSubselection>().GetAISubaction();
            var entry = PickedActionList[0];
            entry.Action = subAction;
            // PickTarget gets no scripting here, so the sub-action's target ignores the original
            // entry's conditions.
            entry.Target = PickTarget(subAction.Action, null);
            PickedActionList[0] = entry;
        }

        if (PickedTarget is Monster)
        {
            Monster newMonsterTarget = (Monster)PickedTarget;

            if (newMonsterTarget.IsDead || !PickedAction.Action.CanUseActionOnTarget(Monster, newMonsterTarget))
            {
                List<ITargetable> possibleTargets = GetPossibleTargets(PickedAction.Action);
                var bestRating = float.MinValue;
                ITargetable newTarget = null;

                foreach (ITargetable monsterToCheck in possibleTargets)
                {
                    float rating = RateTarget(PickedAction.Action, monsterToCheck);
                    if (rating > bestRating)
                    {
                        bestRating = rating;
                        newTarget = monsterToCheck;
                    }
                }

                if (newTarget != null)
                {
                    newMonsterTarget = (Monster)newTarget;
                    newMonsterTarget.PickedAsTargetCount++;
                }
                else
                {
                    //Just skip this action if there is no target for it
                    //Should never happen cause if we have a monster thats about to select a target he will always have an action that can be used on that target
                    PickedActionList.RemoveAt(0);

                    //When there is no action skip this monster
                    if (PickedActionList.Count == 0)
                    {
                        // Finishes the turn and removes the monster from the timeline; the combat
                        // state is set to Idle only outside preview.
                        Monster.Turn.FinishedTurn = true;
                        CombatTimeline.Instance.RemoveMonster(Monster);

                        if (!CombatStateManager.Instance.IsPreview)
                        {
                            CombatStateManager.Instance.State.SetState(CombatStateManager.EState.Idle);
                        }
                    }
                    else
                    {
                        StartPickedAction();
                    }

                    return;
                }
            }
            targetOfMonster = newMonsterTarget;
            // TryToTarget on the target's skill manager may return a different target to hit,
            // while targetOfMonster keeps the monster that was chosen.
            targetToUseAction = newMonsterTarget.SkillManager.TryToTarget(Monster, PickedAction.Action);
        }
        else
        {
            targetToUseAction = PickedTarget;
        }

        // Captured before StartAction, so the reset check and the removal below refer to the
        // action that was started.
        var pickedAction = PickedAction;
        Monster.State.StartAction(PickedAction, targetToUseAction, targetOfMonster);

        if (pickedAction.Action.IsResetPoiseAction())
        {
            //We dont want to count a reset action as a turn of the monster
            Monster.State.DoesntCountsAsAction = true;
        }

        // The head is removed only if it still holds the started action; otherwise the list is
        // left as it is.
        if (PickedActionList.Count > 0 && PickedActionList[0].Action == pickedAction)
        {
            PickedActionList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Single-target types list each valid monster separately, and group types add one list object
    /// standing for the whole group. Unknown types leave the result empty, which makes target
    /// picking return null.
    /// </summary>
    private List<ITargetable> GetPossibleTargets(BaseAction action)
    {
        PossibleTargets.Clear();

        switch (action.TargetType)
        {
            case ETargetType.SingleEnemy:

                List<Monster> possibleTargets = CombatController.Instance.GetOppositeMonsters(Monster);
                foreach (Monster monster in possibleTargets)
                {
                    if (action.CanUseActionOnTarget(Monster, monster))
                    {
                        PossibleTargets.Add(monster);
                    }
                }
                break;
            case ETargetType.AllEnemies:

                MonsterList monsterList = CombatController.Instance.GetOppositeMonsterList(Monster);
                PossibleTargets.Add(monsterList);
                break;
            case ETargetType.SingleAlly:

                List<Monster> possibleAllyTargets = CombatController.Instance.GetAlliedMonsters(Monster);
                foreach (Monster monster in possibleAllyTargets)
                {
                    if (action.CanUseActionOnTarget(Monster, monster))
                    {
                        PossibleTargets.Add(monster);
                    }
                }
                break;
            case ETargetType.SelfOrOwner:
                // Summons target their owner instead of themselves.
                ITargetable target = Monster.IsSummon ? ((Summon)Monster).SummonOwner : Monster;
                PossibleTargets.Add(target);
                break;
            case ETargetType.AllAllies:
                PossibleTargets.Add(CombatController.Instance.GetAlliedMonsterList(Monster));
                break;
            case ETargetType.AllMonsters:
                PossibleTargets.Add(CombatController.Instance.TargetAllMonsters);
                break;
            default:

                break;
        }

        return PossibleTargets;
    }

    #region Temporary Skills
    /// <summary>
    /// Brings Scripting in line with the skill manager's current actions. Removal runs backwards so
    /// RemoveAt doesn't shift unvisited entries; any entry, temporary or not, whose action the
    /// skill manager no longer returns is dropped. New temporary actions are inserted at the front,
    /// so PickAction tries them before the scripted entries.
    /// </summary>
    public void UpdateTemporaryActions()
    {
        //Remove all past temporary actions
        for (int i = Scripting.Count - 1; i >= 0; i--)
        {
            MonsterAIAction action = Scripting[i];
            if (Monster.SkillManager.GetAction(action.Action.GetComponent<BaseAction>(), action.IsTemporary) == null)
            {
                Scripting.RemoveAt(i);
            }
        }

        foreach (SkillInstance action in Monster.SkillManager.Actions)
        {
            if (action.IsTemporary && CanUseTemporaryAction(action))
            {
                MonsterAIAction aiAction = new MonsterAIAction();
                aiAction.Action = action.Action.gameObject;
                aiAction.IsTemporary = true;
                Scripting.Insert(0, aiAction);
            }
        }
    }

    private bool CanUseTemporaryAction(SkillInstance actionInstance)
    {
        // Reset-turn actions are never added, nor actions that already have a Scripting entry with
        // the same temporary flag.
        if (actionInstance.Action.GetComponent<ActionResetTurn>() != null) return false;
        return !HasScriptingForAction(actionInstance);
    }

    private bool HasScriptingForAction(SkillInstance action)
    {
        foreach (MonsterAIAction scriptingEntry in Scripting)
        {
            if (scriptingEntry.Action == action.Action.gameObject && scriptingEntry.IsTemporary == action.IsTemporary)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    /// <summary>
    /// Trait prefab granted in SetupForCombat from MinDifficulty on. ShiftRestriction is drawn in
    /// the inspector and checked only when HasShiftRestriction is set.
    /// </summary>
    [System.Serializable]
    public class MonsterAITrait
    {
        public GameObject Trait;
        public EDifficulty MinDifficulty;

        public bool HasShiftRestriction = false;
        [DrawIf("HasShiftRestriction", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public EMonsterShift ShiftRestriction;
    }

    /// <summary>
    /// A queued action with its target, plus flags used by preview. It is a class, so entries read
    /// from PickedActionList are shared references, and the write-backs after edits store the same
    /// object.
    /// </summary>
    public class PickedActionEntry
    {
        public SkillInstance Action;
        public ITargetable Target;
        public bool CanBeUsedWhenStaggered;
        public bool PreviewPurged;
        private bool previewStaggered;
        public bool PreviewStaggered
        {
            // Reads true when the raw flag is set and the entry can't be used while staggered, or
            // whenever ForcePreviewStaggered is set, since && binds tighter than ||. Example: raw
            // flag true with CanBeUsedWhenStaggered true reads false unless forced.
            get { return previewStaggered && CanBeUsedWhenStaggered == false || ForcePreviewStaggered; } set { previewStaggered = value; }
        }

        /// <summary>
        /// In preview an entry is not useable if it is purged or staggered;
        /// CheckPreviewActionIsStillUseable doesn't flag such entries again.
        /// </summary>
        public bool PreviewNotUseable => PreviewPurged || PreviewStaggered;
        public bool ForcePreviewStaggered { get; set; }

        public PickedActionEntry(SkillInstance action, ITargetable target) 
        { 
            this.Action = action; 
            this.Target = target; 
            CanBeUsedWhenStaggered = false;
            PreviewPurged = false;
            PreviewStaggered = false;
        }
    }
}

/// <summary>
/// One Scripting entry: an action prefab with its conditions. IsTemporary is an auto-property, so
/// Unity doesn't serialize it; code sets it for tome actions and for the skill manager's temporary
/// actions.
/// </summary>
[System.Serializable]
public class MonsterAIAction
{
    public GameObject Action;
    public List<MonsterAIActionCondition> Conditions;

    public bool IsTemporary { get; set; }

    /// <summary>
    /// Evaluates all the conditions and returns true if a monster can use this action for the given target
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public bool EvaluateConditions(Monster source, ITargetable target)
    {
        // Every non-OR condition must pass, and the first failure returns false at once. If any OR
        // conditions exist, at least one of them must pass. Example: A, OR B, OR C passes when A
        // holds and B or C holds.
        bool hadOrCondition = false;
        bool fulfilledOrCondition = false;

        // A null list means no restrictions.
        if (Conditions == null) return true;
        foreach (MonsterAIActionCondition condition in Conditions)
        {
            if (condition.OrCondition) hadOrCondition = true;

            if (condition.Evaluate(Action, source, target))
            {
                if (condition.OrCondition) fulfilledOrCondition = true;
            }
            else if (!condition.OrCondition) return false;
        }

        //If there is any or conditions and none of them are true then return false.
        if (hadOrCondition && !fulfilledOrCondition) return false;

        return true;
    }

    /// <summary>
    /// Looks only at MonsterShift conditions, and every one of them must match. SetupForCombat uses
    /// this to skip actions meant for another shift.
    /// </summary>
    public bool EvaluateShiftCondition(Monster monster)
    {
        foreach (MonsterAIActionCondition condition in Conditions)
        {
            if (condition.Condition == MonsterAIActionCondition.ECondition.MonsterShift)
            {
                if (monster.Shift != condition.MonsterShift) return false;
            }
        }

        return true;
    }
}

[System.Serializable]
public class MonsterAIActionCondition
{
    public enum ECondition
    {
        UseOnce,
        HealthBelowPercent,
        HasDebuffAmount,
        CasterHealthBelowPercent,
        BiomeTierEqualAbove,
        DontConsumeWildAether,
        CombatTurnEqualAbove,
        MonsterShift,
        NoOtherMonsterPicksThisAction,
    }

    public ECondition Condition;
    /// <summary>
    /// Threshold for the percent, count, tier and round conditions; the inspector shows it only for
    /// those.
    /// </summary>
    [DrawIfMulti("Condition", ECondition.HealthBelowPercent, ECondition.HasDebuffAmount, ECondition.CasterHealthBelowPercent, ECondition.BiomeTierEqualAbove, ECondition.CombatTurnEqualAbove)]
    public float Value;
    /// <summary>
    /// Puts the condition in the OR group that EvaluateConditions handles separately.
    /// </summary>
    public bool OrCondition;
    [DrawIfMulti("Condition", ECondition.MonsterShift)]
    public EMonsterShift MonsterShift;

    /// <summary>
    /// Checks one condition for the action, the caster and the target. Conditions that don't apply
    /// to the target's type, and unknown conditions, return true.
    /// </summary>
    public bool Evaluate(GameObject action, Monster source, ITargetable target)
    {
        switch (Condition)
        {
            // Fails once the caster's ActionsUsed holds an action from the same prefab.
            case ECondition.UseOnce:
                foreach (BaseAction actionUsed in source.State.ActionsUsed)
                {
                    if (actionUsed.gameObject == action)
                    {
                        return false;
                    }
                }
                break; ;
            case ECondition.HealthBelowPercent:
                if (target is Monster)
                {
                    return ((Monster)target).Stats.HealthPercent < Value;
                }
                else if (target is MonsterList)
                {
                    // For a group, the average health of its monsters is compared. Example: 0.2
                    // and 0.6 average 0.4, which passes a Value of 0.5.
                    float averagePercent = 0;
                    int monsterCount = 0;
                    foreach (Monster monster in ((MonsterList)target).Monsters)
                    {
                        averagePercent += monster.Stats.HealthPercent;
                        monsterCount++;
                    }
                    averagePercent /= monsterCount;
                    return averagePercent < Value;
                }
                break;
            case ECondition.HasDebuffAmount:
                // Debuffs are summed over a group, so a Value of 3 passes for three monsters with
                // one debuff each.
                int amountToCheck = 0;
                if (target is Monster)
                {
                    amountToCheck += ((Monster)target).BuffManager.TotalDebuffCount;
                }
                else if (target is MonsterList)
                {
                    foreach (Monster monster in ((MonsterList)target).Monsters)
                    {
                        amountToCheck += monster.BuffManager.TotalDebuffCount;
                    }
                }
                return amountToCheck >= Value;
            case ECondition.CasterHealthBelowPercent:
                return source.Stats.HealthPercent < Value;
            case ECondition.BiomeTierEqualAbove:
                return GameStateManager.Instance.BiomeTier >= Value;
            case ECondition.DontConsumeWildAether:
                // Passes when the caster's aether CanCast returns true for the action's base Cost.
                return CombatController.Instance.GetAether(source).CanCast(source, action.GetComponent<BaseAction>().Cost);
            case ECondition.CombatTurnEqualAbove:
                return CombatTimeline.Instance.CurrentRound >= Value;
            case ECondition.MonsterShift:
                return source.Shift == MonsterShift;
            // Fails when any other allied monster with an AI already has this action prefab
            // queued, so allies picking one after another don't double up.
            case ECondition.NoOtherMonsterPicksThisAction:
                foreach (var monster in CombatController.Instance.GetAlliedMonsters(source))
                {
                    if (monster == source) continue;
                    if (monster.AI != null)
                    {
                        foreach (var entry in monster.AI.PickedActionList)
                        {
                            if (entry.Action.Action.gameObject == action) return false;
                        }
                    }
                }
                return true;
            default:
                break;
        }

        return true;
    }
}
