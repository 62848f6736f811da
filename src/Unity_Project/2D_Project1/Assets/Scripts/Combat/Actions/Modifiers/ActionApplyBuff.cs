/*
 * An action modifier that gives buffs from a configured list to monsters, either immediately or
 * through the owning action's timed queue. StartAction, the interrupt handler and the crit handler
 * each choose when buffs fire and for which targets; then QueueBuffsForSingleTarget or
 * ApplyBuffsInstantlyPerTarget computes stacks with GetStacks. Queued entries are BuffQueueItem
 * objects that call back into ApplyBuff when the action runs them, so ApplyType conditions are
 * checked at application time, not at queue time. GetDescription and its helpers build the tooltip
 * text from the same settings.
 */
using MEC;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActionApplyBuff : ActionModifier
{
    /// <summary>
    /// Each entry pairs a prefab that should carry a Buff component with a base stack count.
    /// Queuing skips entries whose prefab lacks the component and logs a warning.
    /// </summary>
    [SerializeField]
    private List<BuffDefine> Buffs;
    /// <summary>
    /// Selects both the trigger and the extra condition or stack rule. Most of the fields below are
    /// read only for the apply types named in their DrawIf lists.
    /// </summary>
    public EApplyType ApplyType;
    /// <summary>
    /// Passed with MultipleMonstersDelay to AddQueueEntryPerTarget on every path. The instant
    /// path's per-target callback receives it but does not use it.
    /// </summary>
    public float ApplyDelay = 0f;
    public float MultipleMonstersDelay = 0.15f;

    /// <summary>
    /// When set, the applied buff instance is tagged with this action as its source.
    /// AfflictionDebuff is excluded from the tagging.
    /// </summary>
    public bool IsRetaliate = false;

    /// <summary>
    /// When true, Target replaces the action's own target type, both for applying buffs and for the
    /// description text.
    /// </summary>
    public bool OverrideTarget;
    [DrawIf("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public ETargetType Target;

    [DrawIf("ApplyType", EApplyType.ConsumeAdditionalAether, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public EElement AdditionalAether;

    [DrawIfMulti("ApplyType", new object[] { EApplyType.IfTargetHasABuff, EApplyType.IfTargetHasFewerBuffStacks, EApplyType.PerConsumedOtherBuffIfTargetHasABuff, EApplyType.IfMainTargetHasABuff })]
    public GameObject TargetHasBuff;

    [DrawIfMulti("ApplyType", new object[] { EApplyType.PerConsumedOtherBuffOnCaster, EApplyType.PerConsumedOtherBuffIfTargetHasABuff })]
    public GameObject ConsumeBuff;

    /// <summary>
    /// Inclusive upper bound: with 2, a target holding exactly 2 stacks still gets the buffs, and
    /// one with 3 does not. A value of 0 also switches the description to the "Otherwise applies"
    /// form.
    /// </summary>
    [DrawIf("ApplyType", EApplyType.IfTargetHasFewerBuffStacks, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public int TargetHasBuffStacks;

    /// <summary>
    /// Read only by OnCancelEnemyAction and OnCriticalHit. The queued path computes a queue time
    /// per target; the instant path calls ApplyBuff directly.
    /// </summary>
    [DrawIfMulti("ApplyType", new object[] { EApplyType.OnCancel, EApplyType.OnCrit })]
    public bool ApplyInstantly;

    /// <summary>
    /// Divisor for PerTotalDebuffsOnAllMonsters in GetStacks. It must be non-zero, because integer
    /// division by zero throws.
    /// </summary>
    [DrawIf("ApplyType", EApplyType.PerTotalDebuffsOnAllMonsters, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public int PerDebuffStacks;

    /// <summary>
    /// Temporary applications add to the instance's TemporaryStacks and skip the consume step at
    /// the end of ApplyBuff.
    /// </summary>
    public bool IsTemporary;

    public override void StartAction()
    {
        // Interrupt-triggered and crit-triggered modifiers must not fire at action start; their
        // handlers queue them instead. An OnCancel modifier on a monster not owned by the player
        // fails TriggersOnInterrupt, so it applies here at start like a normal modifier.
        if (!TriggersOnInterrupt(Action.Caster) && ApplyType != EApplyType.OnCrit)
            AddBuffsToQueue();
    }

    public bool TriggersOnInterrupt(Monster caster)
    {
        // OnCancel counts as an interrupt trigger only for player-owned casters. StartAction and
        // GetDescription rely on the same check.
        return ApplyType == ActionApplyBuff.EApplyType.OnCancel && caster.BelongsToPlayer;
    }

    public override void OnCancelEnemyAction(Monster target)
    {
        if (TriggersOnInterrupt(Action.Caster))
        {
            if (ApplyInstantly)
                ApplyBuffsInstantly();
            else
                AddBuffsToQueue();
        }
    }

    public override void OnCriticalHit(Monster target)
    {
        if (ApplyType == EApplyType.OnCrit)
        {
            if (ApplyInstantly)
                ApplyBuffsInstantly();
            else
            {
                // On crit without an override, only the monster that was crit is queued, even if
                // the action hit several. GetDescription mirrors this by describing AllEnemies as
                // a single enemy.
                if (OverrideTarget)
                    AddQueueEntryPerTarget(QueueBuffsForSingleTarget, Target, ApplyDelay, MultipleMonstersDelay);
                else
                    QueueBuffsForSingleTarget(target, ApplyDelay);
            }
        }
    }

    private void AddBuffsToQueue()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(QueueBuffsForSingleTarget, Target, ApplyDelay, MultipleMonstersDelay);
        else
            AddQueueEntryPerTarget(QueueBuffsForSingleTarget, Action.Target, ApplyDelay, MultipleMonstersDelay);
    }

    private void ApplyBuffsInstantly()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(ApplyBuffsInstantlyPerTarget, Target, ApplyDelay, MultipleMonstersDelay);
        else
            AddQueueEntryPerTarget(ApplyBuffsInstantlyPerTarget, Action.Target, ApplyDelay, MultipleMonstersDelay);
    }
    /// <summary>
    /// Calls ApplyBuff straight away, so AddToQueue's zero-stack and main-target checks are not run
    /// on this path. ApplyBuff's own conditions still apply.
    /// </summary>
    private void ApplyBuffsInstantlyPerTarget(Monster target, float delay)
    {
        for (int i = 0; i < Buffs.Count; i++)
        {
            Buff buff = Buffs[i].Buff.GetComponent<Buff>();
            if (buff != null)
            {
                ApplyBuff(buff, target, GetStacks(Buffs[i], Action.Caster));
            }
        }
    }

    public List<BuffDefine> GetBuffs()
    {
        return Buffs;
    }

    /// <summary>
    /// Returns the raw configured Stacks of the first matching entry, without GetStacks bonuses or
    /// clamping. Returns 0 when the prefab is not listed.
    /// </summary>
    public int GetBuffStacks(GameObject buff)
    {
        foreach (BuffDefine buffDefine in Buffs)
        {
            if (buffDefine.Buff == buff)
                return buffDefine.Stacks;
        }
        return 0;
    }

    /// <summary>
    /// Unlike the queuing code, this reads BuffType without a null check on the Buff component.
    /// </summary>
    public bool AppliesBuffType(EBuffType buffType)
    {
        for (int i = 0; i < Buffs.Count; i++)
        {
            if (Buffs[i].Buff.GetComponent<Buff>().BuffType == buffType)
                return true;
        }
        return false;
    }

    public bool AppliesBuff(GameObject applyBuff)
    {
        for (int i = 0; i < Buffs.Count; i++)
        {
            if (Buffs[i].Buff == applyBuff)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Target sets come as either a single Monster or a MonsterList. Any other ITargetable yields
    /// false.
    /// </summary>
    public bool AppliesBuffToTarget(GameObject applyBuff, ITargetable targets, Monster target)
    {
        if (!AppliesBuff(applyBuff))
            return false;

        if (targets is Monster)
        {
            return (Monster)targets == target;
        }
        else
        {
            MonsterList monsterList = targets as MonsterList;
            if (monsterList != null)
            {
                return monsterList.Monsters.Contains(target);
            }
        }
        return false;
    }

    private void QueueBuffsForSingleTarget(Monster target, float delay)
    {
        if (ApplyType == EApplyType.PickRandomBuff)
        {
            // Returns before the random pick in preview, so previews queue nothing for this apply
            // type.
            if (CombatStateManager.Instance.IsPreview)
                return;

            BuffDefine buffDefine = null;
            Buff buff = null;
            // UnityEngine.Random.Range with ints excludes the upper bound, so the index runs from
            // 0 to Count-1.
            buffDefine = Buffs[UnityEngine.Random.Range(0, Buffs.Count)];
            buff = buffDefine.Buff.GetComponent<Buff>();

            // Stacks are computed now, at queue time. For the per-consumed types, the caster's
            // stack count is therefore read before ApplyBuff removes that buff.
            if (buff != null)
                AddToQueue(buff, GetStacks(buffDefine, Action.Caster), target, Action.GetActionQueueTime(target, delay));
            else
                Debug.LogWarning("ActionApplyBuff - no proper Buff prefab linked! Action: " + Action.GetName());
        }
        else
        {
            for (int i = 0; i < Buffs.Count; i++)
            {
                Buff buff = Buffs[i].Buff.GetComponent<Buff>();
                if (buff != null)
                    AddToQueue(buff, GetStacks(Buffs[i], Action.Caster), target, Action.GetActionQueueTime(target, delay));
                else
                    Debug.LogWarning("ActionApplyBuff - no proper Buff prefab linked! Action: " + Action.GetName());
            }
        }
    }

    public void AddToQueue(Buff buff, int stacks, Monster target, float timer)
    {
        // A zero from GetStacks, for example fewer total debuffs than PerDebuffStacks, queues
        // nothing.
        if (stacks == 0)
            return;

        // Checks the action's main target, cast to Monster, rather than the entry's target. Either
        // every entry for this action is queued or none is.
        if (ApplyType == EApplyType.IfMainTargetHasABuff && ((Monster)Action.Target).BuffManager.GetBuffStacks(TargetHasBuff.GetComponent<Buff>()) == 0)
            return;

        BuffQueueItem queueItem = new BuffQueueItem();
        queueItem.buff = buff;
        queueItem.Target = target;
        queueItem.stacks = stacks;
        // Binding ApplyBuff here defers all ApplyType condition checks until the queue executes
        // this entry.
        queueItem.BuffMethod = ApplyBuff;

        Action.AddToActionQueue(queueItem, timer);
    }

    // Per monster target
    private void ApplyBuff(Buff buff, Monster monster, int stacks)
    {
        // A skill on the receiving monster can veto the whole application before any condition
        // runs or any aether is consumed.
        if (monster.SkillManager.BlocksActionEffect(Action))
            return;

        if (ApplyType == EApplyType.IfAllAlliesHaveFullHealth)
        {
            foreach (Monster allyMonster in CombatController.Instance.GetAlliedMonsters(Action.Caster))
            {
                if (allyMonster.Stats.HealthPercent < 1f)
                    return;
            }
        }
        else if (ApplyType == EApplyType.ConsumeAdditionalAether)
        {
            // Runs once per target application, so an action hitting three monsters tries to
            // consume up to three of AdditionalAether. Each target after the aether runs out
            // receives nothing.
            if (CombatController.Instance.GetAether(Action.Caster).Aether.Get(AdditionalAether) > 0)
                CombatController.Instance.GetAether(Action.Caster).ConsumeAether(new Aether(AdditionalAether, 1), Action.Caster, null);
            else
                return;
        }
        else if (ApplyType == EApplyType.IfTargetHasABuff || ApplyType == EApplyType.PerConsumedOtherBuffIfTargetHasABuff)
        {
            if (monster.BuffManager.GetBuffStacks(TargetHasBuff.GetComponent<Buff>()) == 0)
                return;
        }
        else if (ApplyType == EApplyType.IfTargetHasFewerBuffStacks)
        {
            if (monster.BuffManager.GetBuffStacks(TargetHasBuff.GetComponent<Buff>()) > TargetHasBuffStacks)
                return;
        }
        else if (ApplyType == EApplyType.PerAetherConsumedByActionDamage)
        {
            // Multiplies the already bonus-adjusted stacks. Example: 2 stacks with 3 additional
            // aether consumed by ActionDamage gives 6.
            if (GetComponent<ActionDamage>().AdditionalAetherConsumed.TotalCurrentAether == 0)
                return;
            else
                stacks *= GetComponent<ActionDamage>().AdditionalAetherConsumed.TotalCurrentAether;
        }
        else if (ApplyType == EApplyType.IfTargetHasNoDebuffs)
        {
            if (monster.BuffManager.TotalDebuffCount > 0)
                return;
        }

        // Every condition above returns early on failure, so reaching this line means the
        // application passed all checks for its apply type.
        monster.BuffManager.AddBuff(buff, Action.Caster, Action, stacks);

        if (IsRetaliate && buff != Prefabs.Instance.AfflictionDebuff)
        {
            BuffInstance buffInstance = monster.BuffManager.GetBuff(buff);
            if (buffInstance != null)
            {
                // The source is looked up through WorldData by the action's ID rather than using
                // Action directly.
                buffInstance.ActionSource = WorldData.Instance.GetReferenceable(Action.ID) as BaseAction;

                // The breach flag is never set on previews.
                if (Action.Caster.State.ActionInstance.IsBreachTheVoid && !CombatStateManager.Instance.IsPreview)
                    buffInstance.IsBreachTheVoid = true;
            }
        }

        if (IsTemporary)
        {
            // The instance exists only if AddBuff produced one. The return skips the consume step
            // whether or not it was found.
            BuffInstance temporaryBuffInstance = monster.BuffManager.GetBuff(buff);
            if (temporaryBuffInstance != null)
                temporaryBuffInstance.TemporaryStacks += stacks;
            return;
        }

        if (ApplyType == EApplyType.PerConsumedOtherBuffOnCaster || ApplyType == EApplyType.PerConsumedOtherBuffIfTargetHasABuff)
            Action.Caster.BuffManager.RemoveBuff(ConsumeBuff.GetComponent<Buff>(), -1, true);
    }

    /// <summary>
    /// Gets the last buff queue item in the queue. Can return NULL.
    /// </summary>
    public BuffQueueItem GetLastBuffQueueItem()
    {
        // Scans backwards so the most recently added BuffQueueItem wins, passing over other kinds
        // of queue items.
        for (int i = Action.ActionQueue.Count - 1; i >= 0; i--)
        {
            if (Action.ActionQueue[i] is BuffQueueItem buffQueueItem)
            {
                return buffQueueItem;
            }
        }

        return null;
    }

    protected virtual int GetStacks(BuffDefine buffDefine, Monster caster)
    {
        // Example: Stacks 2 with 3 ConsumeBuff stacks on the caster gives 6. A caster with none
        // gives 0, which AddToQueue drops.
        if (ApplyType == EApplyType.PerConsumedOtherBuffOnCaster || ApplyType == EApplyType.PerConsumedOtherBuffIfTargetHasABuff)
            return buffDefine.Stacks * caster.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>());
        else if (ApplyType == EApplyType.PerTotalDebuffsOnAllMonsters)
        {
            int totalDebuffStacks = 0;
            // Counts debuffs on both sides of combat, allies of the caster first and then the
            // opposing monsters.
            foreach (Monster targetMonster in CombatController.Instance.GetAlliedMonsters(caster))
            {
                totalDebuffStacks += targetMonster.BuffManager.TotalDebuffCount;
            }

            foreach (Monster targetMonster in CombatController.Instance.GetOppositeMonsters(caster))
            {
                totalDebuffStacks += targetMonster.BuffManager.TotalDebuffCount;
            }

            // Integer division ignores buffDefine.Stacks. Example: 7 debuffs with PerDebuffStacks
            // 3 gives 2.
            return (totalDebuffStacks / PerDebuffStacks);
        }

        // Default rule: base stacks plus the caster's application bonus for this prefab, for
        // example 1 + 2 = 3. No MaxStacks clamping is done here.
        return buffDefine.Stacks + caster.Stats.GetBuffApplicationBonus(buffDefine.Buff);
    }

    public override string GetDescription(SkillInstance skillInstance)
    {
        // This apply type contributes no text through this path.
        if (ApplyType == EApplyType.PerAetherConsumedByActionDamage)
            return string.Empty;

        if (IsRetaliate && Buffs.Count > 0)
        {
            // Retaliation text describes only the first listed buff, using that buff's own
            // description.
            Buff buff = Buffs[0].Buff.GetComponent<Buff>();
            if (skillInstance.Action.TargetType == ETargetType.AllAllies)
                return Loca.TEXT("Allies gain:") + Loca.Space + Loca.QuotationMarks + buff.GetDescription(skillInstance) + Loca.QuotationMarks;
            else
                return buff.GetDescription(skillInstance);
        }

        // Falls back to the skill's action target type. The crit special case below checks this
        // component's Action instead.
        ETargetType targetType = OverrideTarget ? Target : skillInstance.Action.TargetType;

        string target = GetTargetString(targetType);
        if (ApplyType == EApplyType.OnCrit && !OverrideTarget && Action.TargetType == ETargetType.AllEnemies)
            target = GetTargetString(ETargetType.SingleEnemy);

        string buffs = GetBuffString(skillInstance);

        string addPrefix = string.Empty;

        if (ApplyType == EApplyType.IfTargetHasABuff || ApplyType == EApplyType.PerConsumedOtherBuffIfTargetHasABuff)
            target = Loca.TEXT_FORMAT("{0} with {1}", target, TargetHasBuff.GetComponent<Buff>().GetName());
        else if (ApplyType == EApplyType.IfTargetHasFewerBuffStacks && TargetHasBuffStacks > 0)
            target = Loca.TEXT_FORMAT("{0} if it has {1} or fewer {2} stacks", target, ColorCodes.InfoText(TargetHasBuffStacks), TargetHasBuff.GetComponent<Buff>().GetName());

        // The interrupt check uses the skill's owner, so the prefix only appears for player-owned
        // skills.
        if (TriggersOnInterrupt(skillInstance.Owner))
            addPrefix = Loca.TEXT("{On Interrupt:}") + Loca.Space;
        else if (ApplyType == ActionApplyBuff.EApplyType.OnCrit)
            addPrefix = Loca.TEXT("{On Crit:}") + Loca.Space;
        else if (ApplyType == EApplyType.ConsumeAdditionalAether)
            addPrefix = ColorCodes.InfoText(Loca.TEXT("Consumes 1 {Wild Aether}:")) + Loca.Space;

        // Branch order matters: the self-target form is tried before the zero-threshold
        // "Otherwise" form, so a self-targeted modifier with threshold 0 gets the self sentence.
        if (ApplyType == EApplyType.IfTargetHasFewerBuffStacks && targetType == ETargetType.SelfOrOwner)
            return Loca.TEXT_FORMAT("If this monster has {0} or fewer {1}, applies {2} to self.", ColorCodes.InfoText(TargetHasBuffStacks), TargetHasBuff.GetComponent<Buff>().GetName(), buffs) + GetAffix();
        else if (ApplyType == EApplyType.IfTargetHasFewerBuffStacks && TargetHasBuffStacks == 0)
            return Loca.TEXT_FORMAT("Otherwise applies {0}.", buffs) + GetAffix();
        else if (ApplyType == EApplyType.IfAllAlliesHaveFullHealth)
            return addPrefix + Loca.TEXT_FORMAT("Then, if all allies have full health, applies {0} to {1}.", buffs, target) + GetAffix();
        else if (ApplyType == EApplyType.PerAetherConsumedByActionDamage)
            return addPrefix + Loca.TEXT_FORMAT("Applies {0} to {1} for every Aether consumed.", buffs, target) + GetAffix();
        else if (ApplyType == EApplyType.PerConsumedOtherBuffOnCaster || ApplyType == EApplyType.PerConsumedOtherBuffIfTargetHasABuff)
        {
            string consumeBuffString = Loca.TEXT_FORMAT("{0} stacks", ConsumeBuff.GetComponent<Buff>().GetName());
            return addPrefix + Loca.TEXT_FORMAT("Consume all {0} to Apply {1} to {2} for each consumed stack.", consumeBuffString, buffs, target);
        }
        else if (ApplyType == EApplyType.PerTotalDebuffsOnAllMonsters)
        {
            // The live count is shown only during the combat loop and uses the first listed buff.
            // PerDebuffStacks must be non-zero here too.
            string additionalText = CombatStateManager.Instance.IsCombatLoop ? Loca.Space + "(" + ColorCodes.InfoText(GetStacks(Buffs[0], skillInstance.Owner)) + ")" : string.Empty;
            return addPrefix + Loca.TEXT_FORMAT("Applies {{1}} {0} for every {1} debuff stacks among all monsters in combat.", buffs, ColorCodes.InfoText(PerDebuffStacks)) + additionalText;
        }
        else if (ApplyType == EApplyType.IfMainTargetHasABuff)
        {
            string targetedMonster = GetTargetString(Action.TargetType);
            string buff = TargetHasBuff.GetComponent<Buff>().GetName();
            return addPrefix + Loca.TEXT_FORMAT("If {0} has {1}, apply {2} to {3}.", targetedMonster, buff, buffs, target);
        }
        else if (ApplyType == EApplyType.IfTargetHasNoDebuffs)
        {
            return addPrefix + Loca.TEXT_FORMAT("Then, if it has no [debuffs], applies {0} to it.", buffs);
        }

        return addPrefix + Loca.TEXT_FORMAT("Applies {0} to {1}.", buffs, target) + GetAffix();
    }

    public override bool ShouldAddNewLineBeforeDescription()
    {
        // These two apply types produce sentences that continue the previous line ("Then, if…",
        // "Otherwise…"), so no line break is inserted before them.
        if (ApplyType == EApplyType.IfTargetHasNoDebuffs)
            return false;
        else if (ApplyType == EApplyType.IfTargetHasFewerBuffStacks && TargetHasBuffStacks <= 0)
            return false;
        return true;
    }

    public string GetBuffString(SkillInstance skillInstance)
    {
        string buffAndStacks = string.Empty;
        // Joins entries as "A, 2 B and 1 C", using "or" for PickRandomBuff. Every entry after the
        // first always shows its count; the first shows one only when above 1.
        for (int i = 0; i < Buffs.Count; i++)
        {
            BuffDefine buffDefine = Buffs[i];
            if (i > 0 && i == Buffs.Count - 1)
                buffAndStacks += Loca.Space + (ApplyType == EApplyType.PickRandomBuff ? Loca.TEXT("or") : Loca.And) + Loca.Space;
            else if (i > 0)
                buffAndStacks += Loca.Comma + Loca.Space;

            buffAndStacks += GetStacksForDescription(buffDefine, skillInstance.Owner, i > 0);

            if (IsTemporary)
                buffAndStacks += buffDefine.Buff.GetComponent<Buff>().GetTemporaryName();
            else
                buffAndStacks += buffDefine.Buff.GetComponent<Buff>().GetName();
        }
        return buffAndStacks;
    }

    protected virtual string GetAffix()
    {
        return string.Empty;
    }

    protected virtual string GetStacksForDescription(BuffDefine buff, Monster caster, bool forceStackCount)
    {
        // Per-consumed types show the base Stacks, meaning stacks per consumed stack.
        // PerTotalDebuffsOnAllMonsters shows nothing because its count appears elsewhere in the
        // text.
        if (ApplyType == EApplyType.PerConsumedOtherBuffOnCaster || ApplyType == EApplyType.PerConsumedOtherBuffIfTargetHasABuff)
            return ColorCodes.InfoText(buff.Stacks) + Loca.Space;
        else if (ApplyType == EApplyType.PerTotalDebuffsOnAllMonsters)
            return string.Empty;
        else
        {
            if (forceStackCount || GetStacks(buff, caster) > 1)
                return ColorCodes.InfoText(GetStacks(buff, caster)) + Loca.Space;
            else
                return string.Empty;
        }
    }

    public enum EApplyType
    {
        /// <summary>
        /// Unity stores enum fields as integers. The explicit 6 leaves 5 unassigned and numbers
        /// every later member from it, so reordering members changes what existing serialized data
        /// means.
        /// </summary>
        AllListedBuffs,
        /// <summary>
        /// Pick 1 from the list of all buffs
        /// </summary>
        PickRandomBuff,
        /// <summary>
        /// Applies when the enemy monster action is interrupted
        /// </summary>
        OnCancel,
        /// <summary>
        /// Applies only if all allies have full health
        /// </summary>
        IfAllAlliesHaveFullHealth,
        /// <summary>
        /// Consumes 1 additional aether of the selected aether type; applies only if that aether was available
        /// </summary>
        ConsumeAdditionalAether,
        /// <summary>
        /// Applies only if the target has a specific buff
        /// </summary>
        IfTargetHasABuff = 6,
        /// <summary>
        /// Applies only if the target has no more than a specific number of stacks of a buff
        /// </summary>
        IfTargetHasFewerBuffStacks,
        /// <summary>
        /// Multiplies the stacks by the aether additionally consumed by the action damage
        /// </summary>
        PerAetherConsumedByActionDamage,
        /// <summary>
        /// Applies per stack of the consumed other buff
        /// </summary>
        PerConsumedOtherBuffOnCaster,
        /// <summary>
        /// Applies per stack of the consumed other buff on the caster, only if the target has a specific buff
        /// </summary>
        PerConsumedOtherBuffIfTargetHasABuff,
        /// <summary>
        /// Per X total debuffs on all allied and opposing monsters
        /// </summary>
        PerTotalDebuffsOnAllMonsters,
        /// <summary>
        /// Applies to main action target only if it has a specific buff, otherwise nothing
        /// </summary>
        IfMainTargetHasABuff,
        /// <summary>
        /// Applies only if the target has no debuffs
        /// </summary>
        IfTargetHasNoDebuffs,
        /// <summary>
        /// Applies Buffs on Critical Damage to target(s)
        /// </summary>
        OnCrit
    }

    public class BuffQueueItem : ActionQueueItem
    {
        /// <summary>
        /// Set from ApplyType's rules in AddToQueue.
        /// </summary>
        public Buff buff;
        public int stacks;
        public bool IsMultiplied = false;

        public ActionApplyBuff.ApplyBuffMethod BuffMethod;

        public override void Execute(BaseAction action)
        {
            // Target comes from the ActionQueueItem base and is assigned in AddToQueue. For
            // entries created there, BuffMethod is ApplyBuff.
            BuffMethod(buff, Target, stacks);
        }
    }

    public delegate void ApplyBuffMethod(Buff buff, Monster monster, int stacks);

    [Serializable]
    public class BuffDefine
    {
        public GameObject Buff;
        public int Stacks;

        public int GetStacks()
        {
            // A negative GetMaxStackCount means no cap. Otherwise the cap is MaxStacks, so Stacks
            // 5 with MaxStacks 3 returns 3.
            int maxStacks = Buff.GetComponent<Buff>().GetMaxStackCount() < 0 ? int.MaxValue : Buff.GetComponent<Buff>().MaxStacks;
            return (Stacks > maxStacks) ? maxStacks : Stacks;
        }

    }
}
