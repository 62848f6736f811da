/*
 * Keeps one side's shared Aether pool during combat and decides how it grows and shrinks. At round
 * start, monsters are ordered by how much Aether their actions still lack, and each one generates
 * its round Aether with staggered delays. Undirected "Any" units are turned into the best-scored
 * element, passed through allied skill hooks and wild conversion, then added to the pool. CanCast
 * and GetFinalAetherCost check costs, ConsumeAether removes them, and PurgeAether strips pool
 * Aether, picking elements for undirected purges by an exhaustive search. Pool writes go through
 * Aether.Set, so during a preview they change only the preview counts.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Cinemachine;
using Random = UnityEngine.Random;

public class CombatAetherManager : MonoBehaviour
{
    /// <summary>
    /// Picks which side's monsters GetMonsters returns, and so whose actions drive the ratings
    /// below; only the player side also generates Aethermancer Aether.
    /// </summary>
    public bool IsPlayer { get; set; }
    /// <summary>
    /// The shared pool. It is created in Awake, so nothing may read it before that.
    /// </summary>
    public Aether Aether { get; set; }
    /// <summary>
    /// When true, OnRoundStart skips all base generation, both per monster and for the
    /// Aethermancer.
    /// </summary>
    public bool NoBaseAetherGeneration { get; set; }
    private Aether generatedLastTurn;
    private Aether generatedThisTurn;
    /// <summary>
    /// These events are raised only outside preview, except that EndOfCombatClear always raises
    /// OnAetherConsumed.
    /// </summary>
    public TotalAetherDelegate OnAetherGenerated { get; set; }
    public AetherDelegate OnAetherConsumed { get; set; }
    public AetherPurgedDelegate OnAetherPurged { get; set; }

    void Awake()
    {
        Aether = new Aether();
    }

    public delegate void AetherDelegate(Monster monster, EElement element, float delay, bool animate);
    public delegate void AetherPurgedDelegate(EElement element);
    public delegate void TotalAetherDelegate(Monster monster, Aether aether, float delay, bool animate);

    public void Clear()
    {
        
    }
    
    public void OnRoundStart(bool animate)
    {
        _ = CombatController.Instance.AllSummons;
        sortedList.Clear();
        sortedList.AddRange(CombatController.Instance.GetMonsters(IsPlayer));
        foreach (Monster monster in sortedList)
        {
            // The rating is the total shortfall from GetMaxMissingAether plus up to 0.5 of random
            // jitter. That jitter only breaks ties and near-ties; a full unit of shortfall always
            // outranks it.
            monster.GenerateAetherOrderRating = GetMaxMissingAether(monster) + Random.Range(0f, 0.5f);
        }
        // The comparison is reversed so the list sorts in descending order: the neediest monster
        // generates first and, through GenerateAether's ratings, sees the pool before the others
        // add to it.
        sortedList.Sort((monster1, monster2) =>
        {
            return monster2.GenerateAetherOrderRating.CompareTo(monster1.GenerateAetherOrderRating);
        });
        float startDelay = 0f;
        if (!NoBaseAetherGeneration)
        {
            foreach (Monster monster in sortedList)
            {
                GenerateStartRoundAetherForMonster(monster, startDelay);
                // Each monster's generation is scheduled 0.4 later than the one before. The
                // Aethermancer gets the delay left after the last monster.
                startDelay += 0.4f;
            }
        }

        if (IsPlayer && !NoBaseAetherGeneration)
        {
            GenerateAethermancerAether(startDelay);
        }
    }
    
    public void GenerateStartRoundAetherForMonster(Monster monster, float delay, Monster triggerSource = null)
    {
        // Monsters that cannot generate at round start also keep their wild conversion counter,
        // because the reset below is skipped.
        if (!monster.CanGenerateStartRoundAether)
        {
            return;
        }
        
        // This is the only place the counter is reset. It caps how many generated units
        // GenerateAether converts to Wild from here on.
        monster.Stats.WildConversionCounter = 0;
        // Example: AdditionalAetherPerTurn of 2 gives 3 undirected units, which GenerateAether
        // resolves to elements.
        int generatedAetherAmount = 1 + monster.Stats.AdditionalAetherPerTurn.ValueInt;
        GenerateAether(monster, new Aether(EElement.Any, generatedAetherAmount), delay, triggerSource);
    }

    /// <summary>
    /// Raises one consumed event per unit still in the pool, with no monster and no delay, before
    /// zeroing the counts.
    /// </summary>
    public void EndOfCombatClear()
    {
        for (int aetherIndex = 0; aetherIndex < Aether.AetherTypes; aetherIndex++)
        {
            int amount = Aether.Get(aetherIndex);
            for (int i = 0; i < amount; i++)
            {
                OnAetherConsumed?.Invoke(null, (EElement)aetherIndex, 0f, true);
            }
        }
        Aether.Clear();
    }

    /// <summary>
    /// Scores Fire, Water, Wind and Earth across all monsters of this side and gives the
    /// Aethermancer one unit of the best. Every score is at least 0.1, so one of the four always
    /// beats the starting -1.
    /// </summary>
    public void GenerateAethermancerAether(float delay)
    {
        EElement bestAetherElement = EElement.None;
        float bestAetherRating = -1;
        for (int aetherIndex = 0; aetherIndex < Aether.AetherMainTypes; aetherIndex++)
        {
            float aetherRating = GetAetherRatingForElementAllMonsters((EElement)aetherIndex, Aether.Empty);
            if (aetherRating > bestAetherRating)
            {
                bestAetherElement = (EElement)aetherIndex;
                bestAetherRating = aetherRating;
            }
        }

        Aether aetherhermancerAether = new Aether(bestAetherElement);
        GenerateAether(CombatController.Instance.Aethermancer, aetherhermancerAether, delay);
    }

    public void GenerateAether(Monster monster, Aether aether, float delay = 0f, Monster triggerAetherSource = null)
    {
        // Undirected units are resolved only outside preview. In a preview they stay as Any and
        // are added to the pool as such further down.
        if (!CombatStateManager.Instance.IsPreview)
        {
            for (int wildIndex = aether.Any-1; wildIndex >= 0; wildIndex--)
            {
                EElement bestAetherElement = EElement.Any;
                float bestAetherRating = -1;
                for (int aetherIndex = 0; aetherIndex < Aether.AetherMainTypes; aetherIndex++)
                {
                    float aetherRating = 0f;

                    // The aether being resolved is passed as the already-generated amount. Earlier
                    // picks therefore count: with fire 1 in the pool and 2 usable, the first unit
                    // scores fire 1 to 2, the second only 0.2 to 0.3.
                    aetherRating += GetAetherRatingForElement(monster, (EElement)aetherIndex, aether);
                    if (aetherRating > bestAetherRating)
                    {
                        bestAetherRating = aetherRating;
                        bestAetherElement = (EElement)aetherIndex;
                    }
                }
                // Any chosen element at or below Neutral moves one unit from Any into that
                // element; otherwise the unit stays undirected and an error is logged.
                if (bestAetherElement <= EElement.Neutral)
                {
                    aether.Modify(bestAetherElement, 1);
                    aether.Any -= 1;
                }
                else
                {
                    Debug.LogError("No best element for \"Any\" Aether was found therefore none was generated");
                }
            }
        }
        
        for (int aetherIndex = 0; aetherIndex < Aether.AetherTypes; aetherIndex++)
        {
            int amount = aether.Get(aetherIndex);
            if (amount > 0)
            {
                // The count is read before the loop, so the per-unit conversions below do not
                // change how often this element is visited.
                for (int i = 0; i < amount; i++)
                {
                    EElement element = (EElement)aetherIndex;
                    foreach (Monster alliedMonster in CombatController.Instance.GetAlliedMonsters(monster))
                    {
                        // An allied skill may swap the element by reference. The first ally that
                        // changes it moves the unit, and the remaining allies are not asked.
                        alliedMonster.SkillManager.OnTryToGenerateAether(ref element);
                        if ((int)element != aetherIndex)
                        {
                            aether.Modify(element, 1);
                            aether.Modify((EElement)aetherIndex, -1);
                            break;
                        }
                    }

                    // This step works on the element after any ally swap. While the monster's
                    // WildConversion stat exceeds its counter, the unit becomes Wild; with
                    // WildConversion 1 only the first non-Wild unit is converted.
                    if (element != EElement.Wild && monster.Stats.WildConversion.ValueInt > monster.Stats.WildConversionCounter)
                    {
                        aether.Modify(EElement.Wild, 1);
                        aether.Modify(element, -1);
                        monster.Stats.WildConversionCounter += 1;
                    }
                }
            }
        }

        // The generating monster's own hook runs before the allies' receive hooks, and both run
        // before anything reaches the pool.
        if (!monster.IsAethermancer)
        {
            monster.SkillManager.OnGenerateAether(aether, delay);
        }

        foreach (var ally in CombatController.Instance.GetAlliedMonsters(monster))
        {
            ally.SkillManager.OnReceiveAether(aether, delay);
        }

        for (int aetherIndex = 0; aetherIndex < Aether.AetherTypes; aetherIndex++)
        {
            int amount = aether.Get(aetherIndex);
            for (int i = 0; i < amount; i++)
            {
                // The pool is filled one unit at a time so each unit is credited separately.
                GenerateUncheckedAether(monster, (EElement)aetherIndex, triggerAetherSource);
            }
        }

        if (!CombatStateManager.Instance.IsPreview)
        {
            OnAetherGenerated?.Invoke(monster, aether, delay, true);
        }
    }

    /// <summary>
    /// The triggering monster, when given, is credited in Worthiness instead of the monster the
    /// Aether was generated for.
    /// </summary>
    private void GenerateUncheckedAether(Monster monster, EElement element = EElement.None, Monster triggerSource = null)
    {
        Aether.Modify(element, 1);
        if (triggerSource != null)
        {
            triggerSource.Worthiness.AetherGenerated += 1;
        }
        else
        {
            monster.Worthiness.AetherGenerated += 1;
        }
    }

    /// <summary>
    /// The score bands keep the order clear: an element the monster's actions still need always
    /// scores 1 to 2, above one it can use but already has (0.2 to 0.3), above one it cannot use
    /// (0.1 to 0.15). Randomness decides only within a band.
    /// </summary>
    private float GetAetherRatingForElement(Monster monster, EElement element, Aether alreadyGeneratedAether)
    {
        int useableAether = GetMaxUseableAetherForMonster(monster, element);
        if (Aether.Get(element) + alreadyGeneratedAether.Get(element) < useableAether)
        {
            return Random.Range(1f, 2f);
        }
        else if (useableAether > 0)
        {
            return Random.Range(0.2f, 0.3f);
        }
        else
        {
            return Random.Range(0.1f, 0.15f);
        }
    }
    
    private float GetAetherRatingForElementAllMonsters(EElement element, Aether alreadyGeneratedAether)
    {
        int useableAether = 0;
        foreach (Monster monster in CombatController.Instance.GetMonsters(IsPlayer))
        {
            useableAether += GetMaxUseableAetherForMonster(monster, element, alreadyGeneratedAether);
        }
        
        if (Aether.Get(element) + alreadyGeneratedAether.Get(element) < useableAether)
        {
            return Random.Range(1f, 2f);
        }
        else if (useableAether > 0)
        {
            return Random.Range(0.2f, 0.3f);
        }
        else
        {
            return Random.Range(0.1f, 0.15f);
        }
    }
    
    /// <summary>
    /// Adds the largest cost in this element among non-free actions to the largest among free
    /// actions. Example: non-free costs of fire 2 and fire 3 and a free cost of fire 1 give 4.
    /// </summary>
    private int GetMaxUseableAetherForMonster(Monster monster, EElement element, Aether alreadyGeneratedAether = null)
    {
        int highest = 0;
        int freeHighest = 0;

        foreach (SkillInstance action in monster.SkillManager.Actions)
        {
            if (action.IsFreeAction())
            {
                freeHighest = Mathf.Max(freeHighest, action.Action.GetCostForAetherGeneration().Get(element));
            }
            else
            {
                highest = Mathf.Max(highest, action.Action.GetCostForAetherGeneration().Get(element));
            }
        }
        
        return highest + freeHighest;
    }

    /// <summary>
    /// Only Fire, Water, Wind and Earth count, and surplus in one element never offsets a shortfall
    /// in another.
    /// </summary>
    private int GetMaxMissingAether(Monster monster)
    {
        int missingAether = 0;
        for (int element = 0; element < Aether.AetherMainTypes; element++)
        {
            missingAether += Mathf.Max(0, GetMaxUseableAetherForMonster(monster, (EElement)element) - Aether.Get(element));
        }

        return missingAether;
    }

    /// <summary>
    /// Moves any shortfall onto Wild, limited by the pool's Wild beyond what the cost already asks
    /// for. Example: pool fire 1 and wild 2, cost fire 3, gives wild 2 and fire 1.
    /// </summary>
    public Aether GetFinalAetherCost(Aether cost)
    {
        Aether finalCost = new();
        finalCost.Add(cost);
        for (int element = 0; element < Aether.AetherMainTypes; element++)
        {
            if (finalCost.Get(element) > Aether.Get(element))
            {
                int wildConversion = Mathf.Min(finalCost.Get(element) - Aether.Get(element), Aether.Wild - finalCost.Wild);
                finalCost.Add(new Aether(EElement.Wild, wildConversion));
                finalCost.Set(element, finalCost.Get(element) - wildConversion);
            }
        }

        // Each Neutral unit is replaced separately, and finalCost is passed in each time, so an
        // element chosen once has less surplus left for the next choice. If Any comes back, that
        // unit stays Neutral.
        for (int i = finalCost.Neutral - 1; i >= 0; i--)
        {
            EElement element = GetNeutralReplacement(finalCost);
            if (element != EElement.Any)
            {
                finalCost.Neutral -= 1;
                finalCost.Modify(element, 1);
            }
        }

        return finalCost;
    }

    public EElement GetNeutralReplacement(Aether cost)
    {
        return Utils.DetermineRated(Aether.ElementArray, EElement.Any,
            new Utils.RandomWeight<EElement>(element => NeutralReplacementRateMethod((int)element, cost)));
    }

    /// <summary>
    /// An element with no surplus over the cost scores -1. Otherwise the score is surplus plus 0.01
    /// for each unit of it in every action cost on this side, plus 1000 for non-Wild elements.
    /// Example: fire surplus 2 with side costs of 3 fire gives 1002.03, so Wild is chosen only when
    /// no main element has surplus.
    /// </summary>
    private float NeutralReplacementRateMethod(int element, Aether cost)
    {
        if (Aether.Get(element) - cost.Get(element) > 0)
        {
            float rating = element == 4 ? 0 : 1000f; //give wild a flat 0 to make sure it is at the lowest beginning point
            rating += Aether.Get(element) - cost.Get(element);
            foreach (Monster aim in CombatController.Instance.GetMonsters(IsPlayer))
            {
                foreach (SkillInstance skillInstance in aim.SkillManager.Actions)
                {
                    rating += skillInstance.Action.Cost.Get(element) * 0.01f; //Give a cheap priority to elements that might go towards casting other skills
                }
            }
            return rating;
        }
        
        return -1;
    }

    /// <summary>
    /// Works on a copy, so the pool itself is never changed. Passing aetherToUse lets callers test
    /// a hypothetical pool.
    /// </summary>
    public bool CanCast(Monster monster, Aether cost, bool includePickedAIActions = false, Aether aetherToUse = null, List<SkillInstance> pickedActionsToIgnore = null, bool useWildAether = true)
    {
        if (monster.IsSummon)
        {
            return true; // Summon Monsters just cast for free.
        }
        aetherToUse ??= Aether;
        Aether aether = new Aether();
        aether.Set(aetherToUse);

        // Costs of allies' picked actions are removed first, taking shortfalls out of Wild, unless
        // the action is in the ignore list or was already purged in preview.
        if (includePickedAIActions)
        {
            foreach (Monster alliedMonster in CombatController.Instance.GetAlliedMonsters(monster))
            {
                foreach (var pickedActionEntry in alliedMonster.AI.PickedActionList)
                {
                    if (pickedActionsToIgnore == null || !pickedActionsToIgnore.Contains(pickedActionEntry.Action))
                    {
                        if (!pickedActionEntry.PreviewPurged)
                        {
                            aether.Subtract(pickedActionEntry.Action.GetActionCost(), true);
                            pickedActionEntry.Action.Action.SubtractAdditionalConsumedAether(aether);
                        }
                    }
                }
            }
        }

        // Covers Fire through Wild. A shortfall fails if Wild may not be used, if the short
        // element is Wild, or if element plus Wild is still too little. Example: fire 1 and wild 2
        // against cost fire 2 leaves fire 0 and wild 1.
        for (int element = 0; element < Aether.AetherMainTypesAndWild; element++)
        {
            if (aether.Get(element) < cost.Get(element))
            {
                if (!useWildAether || element == (int)EElement.Wild || aether.Get(element) + aether.Get(EElement.Wild) < cost.Get(element))
                {
                    return false;
                }
                aether.Modify((EElement)element, -cost.Get(element), true);
            }
        }
        
        // Neutral cost can be paid from whatever is left of any type, including Neutral.
        return cost.Neutral <= aether.TotalCurrentAether;
    }

    /// <summary>
    /// Returns a copy of the pool in which each main element is raised by spare Wild up to its
    /// cost; Wild is left unchanged. Example: pool fire 1 and wild 3, cost fire 3 and wild 1, give
    /// 2 spare, so fire becomes 3.
    /// </summary>
    public Aether AetherAvailableForActionAfterWildAetherConsumption(Aether cost)
    {
        Aether result = new Aether(Aether);
        Aether costCopy = new Aether(cost);
        int freeWild = Math.Max(result.Wild - cost.Wild, 0);
        for (int element = 0; element < Aether.AetherMainTypes; element++)
        {
            if (costCopy.Get(element) > result.Get(element))
            {
                int wildConsumption = Math.Min(costCopy.Get(element) - result.Get(element), freeWild);
                result.Modify((EElement)element, wildConsumption);
                freeWild -= wildConsumption;
            }
        }

        return result;
    }

    /// <summary>
    /// Once the element runs out, this unit and all later ones in the loop take Wild instead. If
    /// Wild is empty too, the rest is dropped without an event.
    /// </summary>
    private void ConsumeAetherFinal(Monster monster, EElement element, float delay, int amount = 1)
    {
        for (int i = 0; i < amount; i++)
        {
            if (Aether.Get(element) <= 0)
            {
                element = EElement.Wild;
                if (Aether.Wild <= 0)
                {
                    return;
                }
            }
            
            Aether.Modify(element, -1);
            if (!CombatStateManager.Instance.IsPreview)
            {
                OnAetherConsumed?.Invoke(monster, element, delay, true);
            }
        }
    }
    
    /// <summary>
    /// The monster's consume hook runs before any unit is removed, and the loop bound is read again
    /// on every pass. Delays rise by 0.25 per unit across all elements.
    /// </summary>
    public void ConsumeAether(Aether aether, Monster monster, SkillInstance action = null)
    {
        monster.SkillManager.OnConsumeAether(aether, action);
        float delay = 0f;
        for (int element = 0; element < Aether.AetherTypes; element++)
        {
            for (int i = 0; i < aether.Get(element); i++)
            {
                ConsumeAetherFinal(monster, (EElement)element, delay);
                delay += 0.25f;
            }
        }
    }

    /// <summary>
    /// Undirected units are first turned into the best-scored concrete elements. Each element then
    /// loses at most what the pool holds, so the returned aether can ask for more than was actually
    /// removed.
    /// </summary>
    public Aether PurgeAether(Monster source, Monster target, BaseAction purgeAction, Aether purgeAether)
    {
        int purgeAny = purgeAether.Any;
        if (purgeAny > 0)
        {
            Aether purgeConversion = GetAetherToPurge(source, target, purgeAny);
            purgeAether.Any = 0;
            purgeAether.Add(purgeConversion);
        }

        if (purgeAether.TotalCurrentAether > 0)
        {
            for (int element = 0; element < Aether.AetherMainTypesAndWild; element++)
            {
                int purgeSlice = Math.Min(Aether.Get(element), purgeAether.Get(element));
                if (purgeSlice > 0)
                {
                    Aether.Modify((EElement)element, -purgeSlice);
                    for (int i = 0; i < purgeSlice; i++)
                    {
                        if (!CombatStateManager.Instance.IsPreview)
                        {
                            OnAetherConsumed?.Invoke(source, (EElement)element, 0f, true);
                            CosmeticVfxController.Instance.PlayEffect(source, CosmeticVfxController.Type.AetherPurge);
                            OnAetherPurged?.Invoke((EElement)element);
                        }
                        // The source's purge hook runs once per removed unit, in preview too,
                        // while events and effects are skipped in preview.
                        source.SkillManager.OnPurgeAether((EElement)element, target, purgeAction);
                    }
                }
            }

            // After removal, non-player monsters of this side, the target first, have their
            // previewed actions checked against the reduced pool.
            if (target != null && !target.BelongsToPlayer)
            {
                CheckPreviewActionStillUseable(source, target, purgeAction, Aether);
            }
            foreach (var monster in CombatController.Instance.GetMonsters(IsPlayer))
            {
                if (monster != target && !monster.BelongsToPlayer)
                {
                    CheckPreviewActionStillUseable(source, monster, purgeAction, Aether);
                }
            }
        }
        
        
        return purgeAether;
    }

    /// <summary>
    /// The interrupt effect plays once, but the cancel hooks and the ActionsPrevented tally run
    /// once per interrupted action the AI reports.
    /// </summary>
    private void CheckPreviewActionStillUseable(Monster source, Monster target, BaseAction purgeAction, Aether aether)
    {
        int count = target.AI.CheckPreviewActionIsStillUseable(source, aether);
        if (count > 0)
        {
            CosmeticVfxController.Instance.PlayEffect(target, CosmeticVfxController.Type.ActionInterrupted);
            for (int i = 0; i < count; i++)
            {
                source.SkillManager.OnCancelEnemy(target, purgeAction);
                source.Worthiness.ActionsPrevented++;
                if (purgeAction != null)
                {
                    purgeAction.OnCancelEnemyAction(target);
                }
            }
        }
    }

    /// <summary>
    /// The amount is capped at the pool's total so the search below asks for no more than exists.
    /// </summary>
    private Aether GetAetherToPurge(Monster source, Monster target, int amount)
    {
        Aether bestPurgeResult = new();
        float bestResultRating = -1f;
        amount = Math.Min(amount, Aether.TotalCurrentAether);
        CheckPurgeAetherRatings(source, target, new Aether(), amount, ref bestPurgeResult, ref bestResultRating);
        return bestPurgeResult;
    }

    private List<Monster> sortedList = new();

    /// <summary>
    /// Backtracking search: each level adds one unit of Fire through Wild if the pool can still
    /// cover it, recurses, then undoes the addition. Full selections are scored, and only a
    /// strictly higher score replaces the best, so on a tie the first selection found is kept.
    /// </summary>
    private void CheckPurgeAetherRatings(Monster source, Monster primaryTarget, Aether aetherToPurge, int remainingAmount, ref Aether bestPurgeResult, ref float bestResultRating)
    {
        if (remainingAmount > 0)
        {
            for (int element = 0; element < Aether.AetherMainTypesAndWild; element++)
            {
                aetherToPurge.Modify((EElement)element, 1);
                if (Aether.Get(element) >= aetherToPurge.Get(element))
                {
                    CheckPurgeAetherRatings(source, primaryTarget, aetherToPurge, remainingAmount - 1, ref bestPurgeResult, ref bestResultRating);
                }
                aetherToPurge.Modify((EElement)element, -1);
            }
        }
        else
        {
            float purgeRating = GetPurgeAetherRating(source, aetherToPurge, primaryTarget);
            if (purgeRating > bestResultRating)
            {
                bestResultRating = purgeRating;
                bestPurgeResult = new Aether(aetherToPurge);
            }
        }
    }

    /// <summary>
    /// Scores a purge against a simulated pool. An action it stops scores 3 on the main target and
    /// 1 on other non-player monsters; an action that survives scores 0.3 or 0.1 per purged unit
    /// that overlaps its cost.
    /// </summary>
    private float GetPurgeAetherRating(Monster source, Aether purgedAether, Monster primaryTarget)
    {
        Aether aether = new Aether();
        tempPurgedActionsList.Clear();
        aether.Set(Aether);
        aether.Subtract(purgedAether);
        float rating = 0f;

        if (!primaryTarget.BelongsToPlayer && primaryTarget.AI.PickedAction != null)
        {
            foreach (MonsterAI.PickedActionEntry pickedActionEntry in primaryTarget.AI.PickedActionList)
            {
                if (pickedActionEntry.Action.Action.ActionType == EActionType.DefaultAttack)
                    continue;
                
                // A stopped action stays in the ignore list, so its cost is not reserved when
                // later actions are checked. A surviving action is removed again, so its cost
                // stays reserved for those checks.
                tempPurgedActionsList.Add(pickedActionEntry.Action);
                if (!CanCast(primaryTarget, pickedActionEntry.Action.GetActionCost(), true, aether, tempPurgedActionsList))
                {
                    rating += 3f;
                }
                else
                {
                    rating += OverlappingAether(purgedAether, pickedActionEntry.Action) * 0.3f;
                    tempPurgedActionsList.Remove(pickedActionEntry.Action);
                }
            }
        }
        
        foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(source))
        {
            if (monster != primaryTarget && !monster.BelongsToPlayer)
            {
                foreach (MonsterAI.PickedActionEntry pickedActionEntry in monster.AI.PickedActionList)
                {
                    if (pickedActionEntry.Action.Action.ActionType == EActionType.DefaultAttack)
                        continue;

                    tempPurgedActionsList.Add(pickedActionEntry.Action);
                    if (!CanCast(monster, pickedActionEntry.Action.GetActionCost(), true, aether, tempPurgedActionsList))
                    {
                        rating += 1;
                    }
                    else
                    {
                        rating += OverlappingAether(purgedAether, pickedActionEntry.Action) * 0.1f;
                        tempPurgedActionsList.Remove(pickedActionEntry.Action);
                    }
                }
            }
        }

        for (int element = 0; element < Aether.AetherMainTypesAndWild; element++)
        {
            rating += Aether.Get(element) * -0.01f;
        }

        return rating;
    }

    /// <summary>
    /// Counts, over Fire through Wild, the purged units the action's cost would have needed.
    /// Example: cost fire 2 and purge fire 1 and water 1 give 1.
    /// </summary>
    private int OverlappingAether(Aether purgedAether, SkillInstance action)
    {
        int overlappingAether = 0;
        for (int element = 0; element < Aether.AetherMainTypesAndWild; element++)
        {
            overlappingAether += Mathf.Min(action.GetActionCost().Get(element), purgedAether.Get(element));
        }
        return overlappingAether;
    }

    /// <summary>
    /// Scratch list shared by the rating passes and cleared at the start of each one.
    /// </summary>
    private List<SkillInstance> tempPurgedActionsList = new();
}
