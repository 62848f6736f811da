/*
 * Turns a combat action into timed damage hits and up to two extra damage and stagger bonuses, and
 * builds the matching tooltip text. StartAction runs first: FillDamageQueue queues one
 * DamageQueueItem per hit and per target, each carrying base damage from GetDamage and stagger
 * computed at that moment. It then notifies the targets and, for ConsumeAether, records and spends
 * the caster's aether. Later, OnHit adds the per-target bonus damage to each landing hit, so that
 * bonus reads state at hit time. Subclasses change the hit count, base damage or queueing by
 * overriding the virtual hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ActionDamage : ActionModifier
{
    /// <summary>
    /// ConsumeAether, PerAether, PerBuff, PerDebuff, Shield and OnEnemyHasShield scale or gate
    /// bonus damage through ComputeAdditionalDamage. OnCrit and OnFirstHitCrit are read only
    /// through the OnCrit getters, and only from the primary slot.
    /// </summary>
    public enum EAdditionalDamageType
    {
        None = 0,
        ConsumeAether = 1,
        PerAether = 8,
        PerBuff = 2,
        PerDebuff = 3,
        Shield = 4,
        OnCrit = 5,
        OnFirstHitCrit = 6,
        OnEnemyHasShield = 7
    }

    public int Damage = 1;
    public float ApplyDelay = 0f;
    public int HitCount = 1;
    public float BetweenHitsDelay = .4f;
    public float MultipleEnemiesDelay = .2f;
    public float AdditionalCritChance = 0f;
    public bool FirstHitAllwaysCritical = false;
    public int DamagePreview { get; set; }
    public int HitCounter { get; set; }
    /// <summary>
    /// Filled by StartAction with the amount taken from each consumed element. It stays null unless
    /// the primary slot is ConsumeAether, and the ConsumeAether bonus is then 0.
    /// </summary>
    public Aether AdditionalAetherConsumed { get; set; }

    [Header("Additional Damage - 1")]
    public int AdditionalDamage = 0;
    public int AdditionalStagger = 0;
    public EAdditionalDamageType AdditionalDamageType = EAdditionalDamageType.None;
    [DrawIfMulti("AdditionalDamageType", EAdditionalDamageType.ConsumeAether, EAdditionalDamageType.PerAether)]
    [FormerlySerializedAs("AetherToConsume")]
    public List<EElement> AetherToCheck = new List<EElement>();
    [DrawIfMulti("AdditionalDamageType", EAdditionalDamageType.PerBuff, EAdditionalDamageType.PerDebuff)]
    public List<Buff> BuffsToCheck = new List<Buff>();
    [DrawIf("AdditionalDamageType", EAdditionalDamageType.PerBuff, DrawIfAttribute.DisablingType.DontDraw)]
    public bool UseCoreBuffsInstead = false;
    [DrawIf("AdditionalDamageType", EAdditionalDamageType.PerDebuff, DrawIfAttribute.DisablingType.DontDraw)]
    public bool UseCoreDebuffsInstead = false;

    [Header("Additional Damage - 2")]
    public int SecondaryAdditionalDamage = 0;
    public int SecondaryAdditionalStagger = 0;
    public EAdditionalDamageType SecondaryAdditionalDamageType = EAdditionalDamageType.None;
    [DrawIf("SecondaryAdditionalDamageType", EAdditionalDamageType.ConsumeAether, DrawIfAttribute.DisablingType.DontDraw)]
    public List<EElement> SecondaryAetherToConsume = new List<EElement>();
    [DrawIfMulti("SecondaryAdditionalDamageType", EAdditionalDamageType.PerBuff, EAdditionalDamageType.PerDebuff)]
    public List<Buff> SecondaryBuffsToCheck = new List<Buff>();
    [DrawIf("SecondaryAdditionalDamageType", EAdditionalDamageType.PerBuff, DrawIfAttribute.DisablingType.DontDraw)]
    public bool SecondaryUseCoreBuffsInstead = false;
    [DrawIf("SecondaryAdditionalDamageType", EAdditionalDamageType.PerDebuff, DrawIfAttribute.DisablingType.DontDraw)]
    public bool SecondaryUseCoreDebuffsInstead = false;

    public override void StartAction()
    {
        // The queue is filled before the ConsumeAether spend below, so ConsumeAether stagger,
        // counted from the caster's current aether in CalculateTotalAdditionalStagger, still sees
        // the aether that is about to be consumed.
        FillDamageQueue();
        // Critical-hit counters on every opposing monster and on the caster are zeroed each time
        // an action starts.
        foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(Action.Caster))
        {
            monster.Stats.TempReceivedForceCriticals = 0;
        }
        Action.Caster.Stats.TempForceCritical = 0;

        // The target is either a single Monster or a MonsterList. Anything else fails the cast in
        // the else branch.
        if (Action.Target is Monster)
        {
            ((Monster)Action.Target).SkillManager.OnGettingAttacked(Action);
        }
        else
        {
            MonsterList group = (MonsterList)Action.Target;
            for (int i = 0; i < group.Monsters.Count; i++)
            {
                group.Monsters[i].SkillManager.OnGettingAttacked(Action);
            }
        }


        if (AdditionalDamageType == EAdditionalDamageType.ConsumeAether)
        {
            AdditionalAetherConsumed = new Aether();
            // Each listed element is recorded at its full current amount, then spent in one
            // ConsumeAether call. With 3 fire and an element list of [Fire],
            // AdditionalAetherConsumed holds 3 fire, and the bonus later becomes AdditionalDamage
            // * 3.
            foreach (var element in GetConsumeAetherElements())
            {
                AdditionalAetherConsumed.Modify(element, CombatController.Instance.GetAether(Action.Caster).Aether.Get(element), false);
            }
            CombatController.Instance.GetAether(Action.Caster).ConsumeAether(AdditionalAetherConsumed, Action.Caster);
        }
    }

    /// <summary>
    /// Sums the caster's current aether over the list. Any adds the GetAll total. Entries are
    /// counted on their own, so [Fire, Fire] with 2 fire gives 4.
    /// </summary>
    private int GetTotalCountFromElements(List<EElement> elements, BaseAction action)
    {
        int totalElementCount = 0;

        foreach (var element in elements)
        {
            if (element == EElement.Any)
            {
                totalElementCount += CombatController.Instance.GetAether(action.Caster).Aether.GetAll(true);
            }
            else
            {
                totalElementCount += CombatController.Instance.GetAether(action.Caster).Aether.Get(element);
            }

        }
        return totalElementCount;
    }

    protected virtual int GetDamage(Monster caster)
    {
        return Damage;
    }

    protected virtual int GetHitCount()
    {
        return HitCount;
    }

    /// <summary>
    /// Each hit k queues one item per target, so HitCount 2 against a group of 3 queues 6 items.
    /// Only base damage is fixed here. Per-target bonus damage is added later in OnHit. A single
    /// target uses a fixed 0.15 for the last timing argument, while groups use
    /// MultipleEnemiesDelay.
    /// </summary>
    protected virtual void FillDamageQueue()
    {
        for (int k = 0; k < GetHitCount(); k++)
        {
            List<EElement> hitElements = Action.Elements;

            if (Action.Target is Monster)
            {
                Monster monster = (Monster)Action.Target;
                int additionalStaggerOnCrit = GetAdditionalStaggerPerTarget(monster);
                var getDamage = GetDamage(Action.Caster);
                AddDamageToQueue(monster, Action, getDamage, Action.GetActionQueueTime(monster, ApplyDelay, BetweenHitsDelay, 0.15f), hitElements, additionalStaggerOnCrit);
            }
            else
            {
                MonsterList group = (MonsterList)Action.Target;
                for (int i = 0; i < group.Monsters.Count; i++)
                {
                    Monster monster = group.Monsters[i];
                    int additionalStaggerOnCrit = GetAdditionalStaggerPerTarget(monster);
                    var getDamage = GetDamage(Action.Caster);
                    AddDamageToQueue(monster, Action, getDamage, Action.GetActionQueueTime(monster, ApplyDelay, BetweenHitsDelay, MultipleEnemiesDelay), hitElements, additionalStaggerOnCrit);
                }
            }
        }
    }

    /// <summary>
    /// Acts only on hits whose source is this action. The sum of both bonus slots for this target
    /// is added as a flat modifier. A total of zero or less adds nothing.
    /// </summary>
    public virtual void OnHit(Referenceable source, CombinedStat damage, Monster target)
    {
        if (source == Action)
        {

            int additionalDamageOnCrit = GetAdditionalDamagePerTarget(target);
            if (additionalDamageOnCrit > 0)
            {
                damage.Add(Action.Caster, Action, additionalDamageOnCrit, CombinedStat.EModifyType.Add, EVariableResetType.Never);
            }
        }
    }

    public virtual void OnPostHit(Referenceable source, Monster target)
    {

    }

    /// <summary>
    /// When there is a caster, its skill manager may change the element list. Without one,
    /// AetherToCheck is used as it stands.
    /// </summary>
    private List<EElement> GetConsumeAetherElements()
    {
        if (Action.Caster != null)
        {
            return Action.Caster.SkillManager.GetAdditionalConsumeAetherForAction(AetherToCheck);
        }
        return AetherToCheck;
    }

    /// <summary>
    /// Only for a primary ConsumeAether slot: each AetherToCheck element in the given Aether is set
    /// to zero by subtracting its current amount.
    /// </summary>
    public override void SubtractAdditionalConsumedAether(Aether aether)
    {
        if (AdditionalDamageType == EAdditionalDamageType.ConsumeAether)
        {
            foreach (var element in AetherToCheck)
            {
                aether.Modify(element, -aether.Get(element));
            }
        }
    }

    /// <summary>
    /// Adds both bonus slots for one target. Example: primary PerDebuff 2 on a target with 3
    /// matching stacks gives 6; secondary OnEnemyHasShield 5 against a shielded target adds 5, for
    /// 11.
    /// </summary>
    public int GetAdditionalDamagePerTarget(Monster target)
    {
        return 0 + ComputeAdditionalDamage(target, AdditionalDamage, AdditionalDamageType, UseCoreBuffsInstead, UseCoreDebuffsInstead, BuffsToCheck, AetherToCheck) +
            ComputeAdditionalDamage(target, SecondaryAdditionalDamage, SecondaryAdditionalDamageType, SecondaryUseCoreBuffsInstead, SecondaryUseCoreDebuffsInstead,
            SecondaryBuffsToCheck, SecondaryAetherToConsume);
    }

    /// <summary>
    /// OnCrit, OnFirstHitCrit and None fall through to 0 here. Only the PerDebuff and
    /// OnEnemyHasShield branches read the target.
    /// </summary>
    private int ComputeAdditionalDamage(Monster target, int additionalDamage, EAdditionalDamageType additionalDamageType,
        bool useCoreBuffsInstead, bool useCoreDebuffsInstead, List<Buff> buffsToCheck, List<EElement> aetherToConsume)
    {
        if (additionalDamageType == EAdditionalDamageType.PerDebuff)
        {
            return CalculateAdditionalDamageFromDebuffs(target, useCoreDebuffsInstead, buffsToCheck, additionalDamage);
        }

        if (additionalDamageType == EAdditionalDamageType.ConsumeAether)
        {
            return CalculateAdditionalDamageFromConsumeAether(GetConsumeAetherElements(), additionalDamage);
        }

        if (additionalDamageType == EAdditionalDamageType.PerAether)
        {
            return CalculateAdditionalDamageFromAether(aetherToConsume, additionalDamage);

        }

        if (additionalDamageType == EAdditionalDamageType.PerBuff)
        {
            return CalculateAdditionalDamageFromBuffs(useCoreBuffsInstead, buffsToCheck, additionalDamage);
        }

        if (additionalDamageType == EAdditionalDamageType.Shield)
        {
            return CalculateAdditionalDamageFromShield(additionalDamage);
        }

        if (additionalDamageType == EAdditionalDamageType.OnEnemyHasShield)
        {
            return CalculateAdditionalDamageOnEnemyShield(target, additionalDamage);
        }
        return 0;
    }

    /// <summary>
    /// For a summon caster, the default returns its SummonOwner, so shield and buff bonuses read
    /// the owner's state.
    /// </summary>
    private Monster GetCaster(bool getOwnerIfSummon = true)
    {
        if (getOwnerIfSummon)
        {
            if (action.Caster.IsSummon)
            {
                return ((Summon)action.Caster).SummonOwner;
            }
            else
            {
                return action.Caster;
            }
        }
        else
        {
            return action.Caster;
        }
    }

    private static int CalculateAdditionalDamageOnEnemyShield(Monster target, int additionalDamage)
    {
        if (target.Shield <= 0)
        {
            return 0;
        }
        return additionalDamage;
    }

    /// <summary>
    /// Bonus is AdditionalDamage times the owner's shield. With 1 per point and 7 shield the bonus
    /// is 7, which with Damage 0 is the case GetDescription words as damage equal to the shield.
    /// </summary>
    private int CalculateAdditionalDamageFromShield(int additionalDamage)
    {
        int shield = GetCaster(true).Shield;
        return additionalDamage * shield;
    }

    /// <summary>
    /// Counts stacks on the caster, or its owner for a summon, of every buff in either the core
    /// buff list or the configured list, then multiplies. Example: 2 + 1 stacks at 3 each gives 9.
    /// </summary>
    private int CalculateAdditionalDamageFromBuffs(bool useCoreBuffs, List<Buff> buffsToCheck, int additionalDamage)
    {
        int buffCount = 0;
        foreach (Buff buff in useCoreBuffs ? GameController.Instance.Prefabs.AllBuffs : buffsToCheck)
        {
            buffCount += GetCaster(true).BuffManager.GetBuffStacks(buff);
        }

        return additionalDamage * buffCount;
    }

    private int CalculateAdditionalDamageFromConsumeAether(List<EElement> aetherToConsume, int additionalDamage)
    {
        return AdditionalAetherConsumed != null ? additionalDamage * AdditionalAetherConsumed.TotalCurrentAether : 0;

    }

    /// <summary>
    /// Counts aether the caster currently holds, without spending it, unlike ConsumeAether.
    /// </summary>
    private int CalculateAdditionalDamageFromAether(List<EElement> aetherToCount, int additionalDamage)
    {
        int availableAether = GetTotalCountFromElements(aetherToCount, action);
        return additionalDamage * availableAether;
    }

    /// <summary>
    /// Counts stacks on the target, not the caster. With the core flag set, every entry of the
    /// global debuff list is checked.
    /// </summary>
    private int CalculateAdditionalDamageFromDebuffs(Monster target, bool useCoreDebuffsBuffsInstead, List<Buff> buffsToCheck, int additionalDamage)
    {
        int debuffCount = 0;
        foreach (Buff debuff in useCoreDebuffsBuffsInstead ? GameController.Instance.Prefabs.AllDebuffs : buffsToCheck)
        {
            debuffCount += target.BuffManager.GetBuffStacks(debuff);
        }

        int totalAdditonalDamage = additionalDamage * debuffCount;
        return totalAdditonalDamage;
    }
    /// <summary>
    /// Reads the primary slot only. OnFirstHitCrit pays out only while HitCounter is 0, and
    /// ClearPreview resets it to 0.
    /// </summary>
    public int GetAdditionalDamageOnCrit()
    {
        if (AdditionalDamageType == EAdditionalDamageType.OnCrit)
        {
            return AdditionalDamage;
        }
        else if (AdditionalDamageType == EAdditionalDamageType.OnFirstHitCrit && HitCounter == 0)
        {
            return AdditionalDamage;
        }
        return 0;
    }

    /// <summary>
    /// Each slot gets its buff flag when it is PerBuff and its debuff flag otherwise. The flag only
    /// matters for PerBuff and PerDebuff.
    /// </summary>
    private int GetAdditionalStaggerPerTarget(Monster target)
    {
        return CalculateTotalAdditionalStagger(target, AdditionalStagger, AdditionalDamageType, AdditionalDamageType == EAdditionalDamageType.PerBuff ? UseCoreBuffsInstead : UseCoreDebuffsInstead, BuffsToCheck) +
            CalculateTotalAdditionalStagger(target, SecondaryAdditionalStagger, SecondaryAdditionalDamageType, SecondaryAdditionalDamageType == EAdditionalDamageType.PerBuff ? SecondaryUseCoreBuffsInstead : SecondaryUseCoreDebuffsInstead, SecondaryBuffsToCheck);
    }

    /// <summary>
    /// PerAether, OnEnemyHasShield and the crit types add no stagger through this path.
    /// </summary>
    private int CalculateTotalAdditionalStagger(Monster target, int additionalStagger, EAdditionalDamageType additionalDamageType, bool useCoreDebuffsInstead, List<Buff> buffsToCheck)
    {
        if (additionalDamageType == EAdditionalDamageType.PerDebuff)
        {
            return CalculateAdditionalStaggerFromDebuffs(target, useCoreDebuffsInstead, buffsToCheck, additionalStagger);
        }

        if (additionalDamageType == EAdditionalDamageType.Shield)
        {
            return CalculateStaggerFromShield(additionalStagger);
        }

        if (additionalDamageType == EAdditionalDamageType.ConsumeAether)
        {
            int availableAether = GetTotalCountFromElements(GetConsumeAetherElements(), Action);
            return CalculateStaggerFromAether(availableAether, additionalStagger);
        }

        if (additionalDamageType == EAdditionalDamageType.PerBuff)
        {
            return CalculateAdditionalStaggerFromBuffs(useCoreDebuffsInstead, buffsToCheck, additionalStagger);
        }

        return 0;
    }

    /// <summary>
    /// Unlike the damage version, stacks are read from the caster itself, not from a summon's
    /// owner.
    /// </summary>
    private int CalculateAdditionalStaggerFromBuffs(bool useCoreDebuffsInstead, List<Buff> buffsToCheck, int additionalStagger)
    {
        int buffCount = 0;
        foreach (Buff buff in useCoreDebuffsInstead ? GameController.Instance.Prefabs.AllBuffs : buffsToCheck)
        {
            buffCount += action.Caster.BuffManager.GetBuffStacks(buff);
        }

        return buffCount * additionalStagger;
    }

    private int CalculateStaggerFromAether(int availableAether, int additionalStagger)
    {
        return availableAether * additionalStagger;
    }

    private int CalculateStaggerFromShield(int additionalStagger)
    {
        return additionalStagger * GetCaster(true).Shield;
    }

    private int CalculateAdditionalStaggerFromDebuffs(Monster target, bool useCoreDebuffsInstead, List<Buff> buffsToCheck, int additionalStagger)
    {
        int debuffCount = 0;
        foreach (Buff debuff in useCoreDebuffsInstead ? GameController.Instance.Prefabs.AllDebuffs : buffsToCheck)
        {
            debuffCount += target.BuffManager.GetBuffStacks(debuff);
        }
        return additionalStagger * debuffCount;
    }

    public int GetAdditionalStaggerOnCrit()
    {
        if (AdditionalDamageType == EAdditionalDamageType.OnCrit)
        {
            return AdditionalStagger;
        }
        else if (AdditionalDamageType == EAdditionalDamageType.OnFirstHitCrit && HitCounter == 0)
        {
            return AdditionalStagger;
        }
        return 0;
    }

    /// <summary>
    /// Uses the HitCount field, not GetHitCount, so subclasses that change the hit count override
    /// this too.
    /// </summary>
    public virtual int GetVFXSpawnCount()
    {
        return HitCount;
    }

    /// <summary>
    /// The item is returned so callers can adjust it after it has been queued at hitTime.
    /// </summary>
    public DamageQueueItem AddDamageToQueue(Monster target, Referenceable source, int baseDamage, float hitTime, List<EElement> elements, int additionalStagger)
    {
        DamageQueueItem item = new DamageQueueItem(Action.Caster, target, baseDamage, elements, source, null);
        item.AdditionalStagger = additionalStagger;
        Action.AddToActionQueue(item, hitTime);

        return item;
    }

    public override void ClearPreview()
    {
        HitCounter = 0;
    }

    /// <summary>
    /// Builds "N x D damage against T", with D including the owner's damage bonus and base damage
    /// modifier. With elements, they are joined by "/" into the text. The bonus-slot lines are
    /// appended at the end.
    /// </summary>
    public override string GetDescription(SkillInstance skillInstance)
    {
        CombinedStat getDescriptionDamage = GetDescriptionDamage(skillInstance);
        getDescriptionDamage.Add(skillInstance.Owner.Stats.BaseDamageModifier);
        string targetString = GetTargetString(skillInstance.Action.TargetType);

        string hitCountDescription = Loca.TEXT_FORMAT("{0} x {1} damage against {2}.", ColorCodes.InfoText(HitCount.ToString()), ColorCodes.InfoText(getDescriptionDamage.ValueInt), targetString);
        if (skillInstance.Action.Elements.Count > 0)
        {
            string elementDescription = "";
            for (int i = 0; i < skillInstance.Action.Elements.Count; i++)
            {
                if (i != 0)
                {
                    elementDescription += "/";
                }
                EElement element = skillInstance.Action.Elements[i];
                elementDescription += ColorCodes.ElementString(element, false);
            }
            hitCountDescription = Loca.TEXT_FORMAT("{0} x {1} {3} damage against {2}.", ColorCodes.InfoText(HitCount.ToString()), ColorCodes.InfoText(getDescriptionDamage.ValueInt), targetString, elementDescription);

        }

        // A shield-only attack (Damage 0) returns a single sentence and skips the crit and bonus
        // lines.
        if (AdditionalDamageType == EAdditionalDamageType.Shield && Damage == 0)
        {
            return Loca.TEXT_FORMAT("Deals damage to {0} equal to the amount of {{Shield}} on this monster.", targetString);
        }

        if (AdditionalCritChance > 0f)
        {
            // The chance is shown as a percentage, so 0.25 is shown as 25%. The first-hit-critical
            // line is shown only when there is no extra crit chance.
            hitCountDescription += Loca.NewLine + Loca.TEXT_FORMAT("+{0} {{Crit Chance}}.", ColorCodes.InfoText((AdditionalCritChance * 100f).ToString() + "%"));
        }
        else if (FirstHitAllwaysCritical)
        {
            hitCountDescription += Loca.NewLine + Loca.TEXT("First [Hit] is a {Critical Hit}.");
        }

        hitCountDescription += FormatAdditionalDamageDescription(skillInstance, targetString, AdditionalDamage, AdditionalStagger,
            AdditionalDamageType, UseCoreBuffsInstead, UseCoreDebuffsInstead, BuffsToCheck, AetherToCheck);

        hitCountDescription += FormatAdditionalDamageDescription(skillInstance, targetString, SecondaryAdditionalDamage, SecondaryAdditionalStagger, SecondaryAdditionalDamageType,
            SecondaryUseCoreBuffsInstead, SecondaryUseCoreDebuffsInstead, SecondaryBuffsToCheck, SecondaryAetherToConsume);

        return hitCountDescription;
    }

    /// <summary>
    /// Returns one line for a bonus slot, mostly starting with a newline. Shield and
    /// OnEnemyHasShield start with a space instead. A set type that produces no text reaches the
    /// error log below, for example ConsumeAether with no damage and no matching ActionApplyBuff,
    /// or PerDebuff with zero stagger.
    /// </summary>
    private string FormatAdditionalDamageDescription(SkillInstance skillInstance, string targetString, int additionalDamage, int additionalStagger,
        EAdditionalDamageType additionalDamageType, bool useCoreBuffsInstead, bool useCoreDebuffsInstead, List<Buff> buffsToCheck, List<EElement> aetherToConsume)
    {
        if (additionalDamageType == EAdditionalDamageType.ConsumeAether)
        {
            string aetherElements = "";
            var applyBuffComponent = GetComponent<ActionApplyBuff>();

            // The element list comes from the skill instance owner's skill manager, matching what
            // GetConsumeAetherElements gives at run time, and is joined with "+".
            var consumeAetherElements = skillInstance.Owner.SkillManager.GetAdditionalConsumeAetherForAction(AetherToCheck);
            for (int i = 0; i < consumeAetherElements.Count; i++)
            {
                if (i != 0)
                {
                    aetherElements += "+";
                }
                EElement element = consumeAetherElements[i];
                aetherElements += ColorCodes.ElementString(element, true);
            }

            if (additionalDamage > 0)
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("Consumes all {0} [Aether]: +{1} damage and +{2} {{Poise Damage}} for each.", aetherElements, ColorCodes.InfoText(additionalDamage.ToString()), ColorCodes.InfoText(additionalStagger.ToString()));
            }
            else if (applyBuffComponent != null && applyBuffComponent.ApplyType == ActionApplyBuff.EApplyType.PerAetherConsumedByActionDamage)
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("Consumes all {0} [Aether]: +{1} {{Poise Damage}} and applies {2} for each.", aetherElements, ColorCodes.InfoText(additionalStagger.ToString()), applyBuffComponent.GetBuffString(skillInstance));
            }

        }
        else if (additionalDamageType == EAdditionalDamageType.PerBuff)
        {
            string buffString = "";
            int buffCount = (useCoreBuffsInstead ? GameController.Instance.Prefabs.AllBuffs.Count : buffsToCheck.Count);
            // Names are joined as a list ending in "or": three buffs A, B, C give "A, B or C", and
            // one gives just "A".
            for (int i = 0; i < buffCount; i++)
            {
                if (i != 0)
                {
                    if (i + 1 < buffCount)
                    {
                        buffString += ", ";
                    }
                    else
                    {
                        buffString += " or ";
                    }
                }
                Buff buff = useCoreBuffsInstead ? GameController.Instance.Prefabs.AllBuffs[i] : buffsToCheck[i];
                buffString += buff.GetName(true);
            }

            if (additionalStagger > 0)
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("+{0} damage and +{1} {{Poise Damage}} for every stack of {2}.", ColorCodes.InfoText(additionalDamage.ToString()), ColorCodes.InfoText(additionalStagger.ToString()), buffString);
            }
            else
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("+{0} damage for every stack of {1}.", ColorCodes.InfoText(additionalDamage.ToString()), buffString);
            }
        }
        else if (additionalDamageType == EAdditionalDamageType.PerDebuff)
        {
            string debuffString = "";
            int debuffCount = (useCoreDebuffsInstead ? GameController.Instance.Prefabs.AllDebuffs.Count : buffsToCheck.Count);
            for (int i = 0; i < debuffCount; i++)
            {
                if (i != 0)
                {
                    if (i + 1 < debuffCount)
                    {
                        debuffString += ", ";
                    }
                    else
                    {
                        debuffString += " or ";
                    }
                }

                Buff debuff = useCoreDebuffsInstead ? GameController.Instance.Prefabs.AllDebuffs[i] : buffsToCheck[i];
                debuffString += debuff.GetName(true);
            }

            if (additionalDamage > 0 && additionalStagger > 0)
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("+{0} damage and +{1} {{Poise Damage}} for every stack of {2} on target enemy.", ColorCodes.InfoText(additionalDamage.ToString()), ColorCodes.InfoText(additionalStagger.ToString()), debuffString);
            }
            else if (additionalStagger > 0)
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("+{0} {{Poise Damage}} for every stack of {1} on target enemy.", ColorCodes.InfoText(additionalStagger.ToString()), debuffString);
            }
        }
        else if (additionalDamageType == EAdditionalDamageType.OnCrit)
        {
            if (additionalDamage > 0)
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("{{Critical Hits}} deal {0} additional damage.", ColorCodes.InfoText(additionalDamage));
            }
        }
        else if (additionalDamageType == EAdditionalDamageType.OnFirstHitCrit)
        {
            if (additionalStagger > 0)
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("On first [Hit] [Crit]: +{0} {{Poise Damage}}.", ColorCodes.InfoText(additionalStagger));
            }
        }
        else if (additionalDamageType == EAdditionalDamageType.Shield)
        {
            return Loca.Space + Loca.TEXT_FORMAT("Deals additional damage equal to the amount of {{Shield}} on this monster.", targetString);
        }
        else if (additionalDamageType == EAdditionalDamageType.OnEnemyHasShield)
        {
            return Loca.Space + Loca.TEXT_FORMAT("Deals {0} additional damage if the target has a {{Shield}}.", ColorCodes.InfoText(additionalDamage.ToString()));
        }
        else if (additionalDamageType == EAdditionalDamageType.PerAether)
        {
            if (aetherToConsume.Contains(EElement.Any))
            {
                return Loca.NewLine + Loca.TEXT_FORMAT("Deals {0} additional damage for each {{Aether}} of any element.", ColorCodes.InfoText(additionalDamage.ToString()));
            }
            else
            {
                string aetherElements = "";
                for (int i = 0; i < aetherToConsume.Count; i++)
                {
                    if (i != 0)
                    {
                        aetherElements += "+";
                    }
                    EElement element = aetherToConsume[i];
                    aetherElements += ColorCodes.ElementString(element, false);
                }
                return Loca.NewLine + Loca.TEXT_FORMAT("Deals {1} additional damage for each {0} [Aether]", aetherElements, ColorCodes.InfoText(additionalDamage.ToString()));
            }
        }


        if (additionalDamageType != EAdditionalDamageType.None)
        {
            Debug.LogError("No additional damage description found for " + additionalDamageType.ToString());
        }

        return string.Empty;

    }

    /// <summary>
    /// Starts from GetDamage for the owner. The owner's damage bonus for the action's elements is
    /// added unless the action targets self or owner, or is a summon action.
    /// </summary>
    protected CombinedStat GetDescriptionDamage(SkillInstance skillInstance)
    {
        CombinedStat combinedDamage = new CombinedStat();
        combinedDamage.Add(skillInstance.Owner, skillInstance.Source, GetDamage(skillInstance.Owner));

        if (Action.TargetType != ETargetType.SelfOrOwner && !skillInstance.IsSummonAction)
        {
            skillInstance.Owner.Stats.GetDamageBonus(combinedDamage, skillInstance.GetActionElements());
        }

        return combinedDamage;
    }

}
