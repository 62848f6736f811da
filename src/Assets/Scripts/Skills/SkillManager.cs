using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A foreach over this component is what produces the passive stream. One PassiveInstance object
/// can come out several times in a single pass, each time with its PassiveEffect field set to a
/// different effect. The field is overwritten on the next step, so it has to be read during the
/// step that yielded it.
/// </summary>
public class SkillManager : MonoBehaviour, IEnumerable<PassiveInstance>
{
    [Header("Base Information")]
    public EMonsterMainType MainType;
    /// <summary>
    /// Prefab whose Trait becomes the signature trait unless the active shift assigns
    /// SignatureTraitOverride. The replace menu and GetSkillTypeCount leave the signature out.
    /// </summary>
    public GameObject SignatureTrait;
    /// <summary>
    /// Type prefabs compared by reference in HasType. A non-null, non-empty shift override list
    /// replaces this one completely rather than adding to it.
    /// </summary>
    public List<GameObject> MonsterTypes;
    /// <summary>
    /// Base elements. GenerateDefaultAttackAether reads this list for its three-or-more test, but
    /// its per-element branch uses the shift-aware GetElements().
    /// </summary>
    public List<EElement> Elements;
    /// <summary>
    /// Stagger definitions returned by Stagger for every monster whose kind is not Boss.
    /// </summary>
    public List<StaggerDefine> StaggerDefines;
    /// <summary>
    /// Action prefabs learned by LearnBaseSkills after the default attack, unless the shift
    /// provides a non-empty StartActionsOverride.
    /// </summary>
    public List<GameObject> StartActions;
    /// <summary>
    /// When assigned, GetDefaultAttackPrefab returns this instead of the shared
    /// Prefabs.Instance.DefaultAttack.
    /// </summary>
    public GameObject DefaultAttackOverride;

    [Header("Elite and Boss Monsters")]
    public GameObject EliteTrait;
    /// <summary>
    /// Boss list used on even StaggerTypeCounter values, or always when BossAlternativeStagger is
    /// null or empty. GetOverworldDislayStagger always shows this list for bosses.
    /// </summary>
    public List<StaggerDefine> BossStagger;
    /// <summary>
    /// Second boss list used on odd StaggerTypeCounter values. OnCombatStart initializes it
    /// alongside the active list, so it already holds poise when the parity flips.
    /// </summary>
    public List<StaggerDefine> BossAlternativeStagger;

    [Header("Utility")]
    public bool ImpossibleToStagger;
    /// <summary>
    /// Makes GenerateDefaultAttackAether use a fixed preset instead of deriving the cost from
    /// elements.
    /// </summary>
    public bool AllAetherDefaultAttack;

    /// <summary>
    /// Backing field for Monster. It is filled by Awake or lazily by the getter.
    /// </summary>
    private Monster _monster;
    /// <summary>
    /// Picks the stagger list in play. Example: a boss with a non-empty alternative list and
    /// StaggerTypeCounter 3 gets BossAlternativeStagger, and with 4 it gets BossStagger. A non-boss
    /// gets StaggerDefines whatever the counter holds.
    /// </summary>
    public List<StaggerDefine> Stagger
    {
        get
        {
            if(Monster != null && Monster.MonsterKind == EMonsterKind.Boss)
            {
                if(BossAlternativeStagger != null && BossAlternativeStagger.Count > 0)
                {
                    if (StaggerTypeCounter % 2 == 0)
                    {
                        return BossStagger;
                    }
                    else
                    {
                        return BossAlternativeStagger;
                    }
                } else
                {
                    return BossStagger;
                }
            }

            return StaggerDefines;
        }
    }
    /// <summary>
    /// Learned actions in learn order. LearnBaseSkills puts the default attack first, and
    /// UpdateBaseSkillsForShift keeps only index 0 when it rebuilds.
    /// </summary>
    public List<SkillInstance> Actions { get; protected set; }
    /// <summary>
    /// Learned traits in learn order. Every add and remove through LearnSkill and UnlearnSkill is
    /// followed by Monster.Stats.Calculate.
    /// </summary>
    public List<PassiveInstance> Traits { get; protected set; }
    public PassiveInstance DynamicTutorialInstance { get; protected set; }
    /// <summary>
    /// Resolved from the same GameObject on first read when unset, so a read before Awake still
    /// finds the component.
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
        set
        {
            _monster = value;
        }
    }
    /// <summary>
    /// Rebuilds one reused buffer on every read, Actions first and then Traits. The same list
    /// object comes back each time and is cleared by the next read. A caller that keeps it, or
    /// reads Skills again while looping over it, sees its contents change.
    /// </summary>
    public List<SkillInstance> Skills
    {
        get
        {
            skillList.Clear();
            skillList.AddRange(Actions);
            skillList.AddRange(Traits);
            return skillList;
        }
    }
    public Dictionary<string, GameObject> References { get; protected set; }
    /// <summary>
    /// A SkillPicker component is added to this GameObject in Awake and kept here.
    /// </summary>
    public SkillPicker SkillPicker { get; protected set; }

    /// <summary>
    /// Set from the LearnSkill result by LearnBaseSkills and UpdateBaseSkillsForShift.
    /// UpdateBaseSkillsForShift compares its Trait.ID with the current signature to detect a
    /// change.
    /// </summary>
    public SkillInstance SignatureTraitInstance { get; set; }

    /// <summary>
    /// Only its parity matters in this class: even selects BossStagger, odd selects
    /// BossAlternativeStagger.
    /// </summary>
    public int StaggerTypeCounter { get; set; }

    /// <summary>
    /// Reusable buffer handed out by Skills, created in Awake.
    /// </summary>
    private List<SkillInstance> skillList;
    private Aether defaultAttackAether;

    /// <summary>
    /// Computed on first read and then cached. Later changes to Elements, the shift or
    /// AllAetherDefaultAttack do not recompute it.
    /// </summary>
    public Aether DefaultAttackAether {
        get {
            if (defaultAttackAether == null) {
                defaultAttackAether = GenerateDefaultAttackAether();
            }

            return defaultAttackAether;
        }
    }

    /// <summary>
    /// Creates the collections that the other methods assume are non-null. Cleanup, LearnSkill and
    /// Skills throw on null lists if they are called before this runs.
    /// </summary>
    void Awake()
    {
        Actions = new List<SkillInstance>();
        Traits = new List<PassiveInstance>();

        Monster = GetComponent<Monster>();

        References = new Dictionary<string, GameObject>();

        // AddComponent runs each time Awake runs, so every SkillManager brings its own
        // SkillPicker.
        SkillPicker = gameObject.AddComponent<SkillPicker>();

        skillList = new List<SkillInstance>();
    }

    /// <summary>
    /// Resets the loadout to base skills with default arguments, so an elite trait learned earlier
    /// is not relearned. InitBaseSkills runs at the end through LearnBaseSkills.
    /// </summary>
    public void Cleanup()
    {
        Actions.Clear();
        Traits.Clear();

        LearnBaseSkills();
    }

    /// <summary>
    /// Each shift getter asks Monster.GetShiftOverride for the variant. A list override counts only
    /// when it is non-null and non-empty, so an empty override falls back to the base list instead
    /// of clearing it.
    /// </summary>
    public List<GameObject> GetStartingActions(EMonsterShift shift = EMonsterShift.Auto)
    {
        MonsterShift variant = Monster.GetShiftOverride(shift);
        if (variant != null && variant.StartActionsOverride != null && variant.StartActionsOverride.Count > 0)
        {
            return variant.StartActionsOverride;
        }
        else
        {
            return StartActions;
        }
    }

    public GameObject GetSignatureTrait(EMonsterShift shift = EMonsterShift.Auto)
    {
        MonsterShift variant = Monster.GetShiftOverride(shift);
        // Only a null check applies here: any assigned override prefab replaces the base signature
        // trait.
        if (variant != null && variant.SignatureTraitOverride != null)
        {
            return variant.SignatureTraitOverride;
        }
        else
        {
            return SignatureTrait;
        }
    }

    public GameObject GetResetPoiseAction(EMonsterShift shift = EMonsterShift.Auto)
    {
        MonsterShift variant = Monster.GetShiftOverride(shift);

        // Force the Casual behaviour, since it needed in a few moments on Pandora
        if(GameSettingsController.Instance.AccessibilityDisableResetActions)
        {
            return Prefabs.Instance.ResetPoiseActionCasual;
        }

        // After the accessibility switch, the precedence is the shift override, then the AI's
        // ResetAction, then the shared default prefab.
        if (variant != null && variant.ResetPoiseActionOverride != null)
        {
            return variant.ResetPoiseActionOverride;
        }
        else if (Monster.AI != null && Monster.AI.ResetAction != null)
        {
            return Monster.AI.ResetAction;
        }
        else
        {
            return Prefabs.Instance.ResetPoiseAction;
        }
    }

    public EMonsterMainType GetMainType(EMonsterShift shift = EMonsterShift.Auto)
    {
        MonsterShift variant = Monster.GetShiftOverride(shift);
        // An enum override has no null state, so the ChangeMainType flag decides whether
        // MainTypeOverride applies.
        if (variant != null && variant.ChangeMainType)
        {
            return variant.MainTypeOverride;
        } else
        {
            return MainType;
        }
    }

    public List<GameObject> GetMonsterTypes(EMonsterShift shift = EMonsterShift.Auto)
    {
        MonsterShift variant = Monster.GetShiftOverride(shift);
        if (variant != null && variant.MonsterTypesOverride != null && variant.MonsterTypesOverride.Count > 0)
        {
            return variant.MonsterTypesOverride;
        } else
        {
            return MonsterTypes;
        }
    }

    public List<EElement> GetElements(EMonsterShift shift = EMonsterShift.Auto)
    {
        MonsterShift variant = Monster.GetShiftOverride(shift);
        if (variant != null && variant.ElementsOverride != null && variant.ElementsOverride.Count > 0)
        {
            return variant.ElementsOverride;
        }
        else
        {
            return Elements;
        }
    }

    /* Gets an action instance with a specific action
       prefab. If the isTemporary field is set to false (as per
       default), this will only return non-temporary action instances.
       Temporary action instances are handled by the monster's
       battle rounds and not stored in this component. */
    public SkillInstance GetAction(BaseAction actionPrefab, bool isTemporary = false)
    {
        // Matches by Source ID and by the exact IsTemporary value, returning the first hit in list
        // order. An instance whose Source is null yields a null ID and never matches.
        foreach (SkillInstance instance in Actions)
        {
            if (instance.Source?.ID == actionPrefab.ID && instance.IsTemporary == isTemporary)
            {
                return instance;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first trait whose Source ID equals the prefab's ID. Disabled traits are found as
    /// well.
    /// </summary>
    public PassiveInstance GetTrait(Trait traitPrefab)
    {
        foreach (PassiveInstance instance in Traits)
        {
            if (instance.Source.ID == traitPrefab.ID)
            {
                return instance;
            }
        }
        return null;
    }

    /// <summary>
    /// Searches only this monster's own Traits, not perks, equipment or buffs, and needs an exact
    /// runtime type: a subclass of passiveType does not match.
    /// </summary>
    public PassiveEffect GetPassiveEffect(Type passiveType)
    {
        foreach(PassiveInstance instance in Traits) {
            foreach(PassiveEffect effect in instance.PassiveEffectList)
            {
                if(effect.GetType() == (passiveType))
                {
                    return effect;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Traits are searched before Actions, so a trait is returned when a trait and an action share
    /// an ID.
    /// </summary>
    public SkillInstance GetSkill(int skillId)
    {
        foreach (PassiveInstance instance in Traits)
        {
            if (instance.Source.ID == skillId)
            {
                return instance;
            }
        }
        foreach (SkillInstance instance in Actions)
        {
            if (instance.Source.ID == skillId)
            {
                return instance;
            }
        }
        return null;
    }

    /// <summary>
    /// The index counts only entries the replace menu can show. Example: Traits [signature, A, B]
    /// with index 1 skips the signature, gives A counter 0 and returns B. An index past the last
    /// eligible entry returns null.
    /// </summary>
    public SkillInstance GetSkillForRepaceMenu(int index, bool isTrait)
    {
        int counter = 0;
        if (isTrait)
        {
            foreach (SkillInstance skill in Traits)
            {
                // The signature is matched by GameObject against the signature prefab for the Auto
                // shift.
                if (skill.Trait.gameObject == GetSignatureTrait())
                {
                    continue;
                }

                if (counter == index)
                {
                    return skill;
                }
                counter++;
            }
        }
        else
        {
            foreach (SkillInstance skill in Actions)
            {
                // Temporary actions and the default attack are not offered for replacement.
                if (skill.IsTemporary || skill.Action.IsActionType(EActionType.DefaultAttack))
                {
                    continue;
                }

                if (counter == index)
                {
                    return skill;
                }
                counter++;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts the same entries GetSkillForRepaceMenu can return, so valid indices run from 0 to
    /// this count minus one. The trait branch matches the signature by Trait ID rather than by
    /// GameObject.
    /// </summary>
    public int GetSkillTypeCount(bool isTrait)
    {
        int counter = 0;
        if (isTrait)
        {
            foreach (SkillInstance skill in Traits)
            {
                if (skill.Trait.ID != GetSignatureTrait().GetComponent<Trait>().ID)
                {
                    counter++;
                }
                
            }
        }
        else
        {
            foreach (SkillInstance skill in Actions)
            {
                if (skill.IsTemporary || skill.Action.IsActionType(EActionType.DefaultAttack))
                {
                    continue;
                }
                counter++;
            }
        }
        return counter;
    }

    /// <summary>
    /// Initializes the inspector StaggerDefine objects in place, using the level and kind passed in
    /// rather than the monster's own. For a boss it shows BossStagger whatever StaggerTypeCounter
    /// holds. The poise written here stays on those objects until the next Init call, such as the
    /// ones in OnCombatStart.
    /// </summary>
    public List<StaggerDefine> GetOverworldDislayStagger(EMonsterKind monsterKind, int level)
    {
        List<StaggerDefine> displayStaggerDefines = monsterKind == EMonsterKind.Boss ? BossStagger : StaggerDefines;
        foreach (StaggerDefine stagger in displayStaggerDefines)
        {
            if (!ImpossibleToStagger)
            {
                stagger.Init(GetPoiseAmount(stagger, level, monsterKind));
            }
            else
            {
                stagger.Init(int.MaxValue);
            }
        }
        return displayStaggerDefines;
    }

    /// <summary>
    /// Walks each monster from GetIterateMonster and reads, in order: its perks, its equipment and
    /// that equipment's affixes, the PerksForOwner of each attached summon, and its traits. During
    /// an unfinished combat it also reads its buffs. Active boons and unlocked meta upgrades follow
    /// once. Every source gets Target set to this monster and is bracketed by
    /// StartIteration/EndIteration. It is yielded once per effect that passes
    /// EvaluateSkillCondition, with PassiveEffect set to that effect.
    /// </summary>
    public IEnumerator<PassiveInstance> GetEnumerator()
    {
        int monsterCounter = 0;
        Monster currentMonster = GetIterateMonster(ref monsterCounter);

        while (currentMonster != null)
        {
            foreach (PerkInstance passive in currentMonster.Stats.Perks)
            {
                // Perks already on PassivesTriggerStack are skipped for this whole pass.
                if (CombatController.Instance.PassivesTriggerStack.Contains(passive))
                    continue;

                passive.StartIteration();
                // Target is the monster whose event is being dispatched, not the perk's owner.
                // Ownership stays in Owner, which the aura check reads.
                passive.Target = Monster;

                foreach (PassiveEffect passiveEffect in passive.PassiveEffectList)
                {
                    if (EvaluateSkillCondition(passiveEffect, passive))
                    {
                        passive.PassiveEffect = passiveEffect;
                        // Execution pauses at each yield until the caller's foreach advances, so
                        // EndIteration runs only after the caller has taken every effect of this
                        // instance.
                        yield return passive;
                    }
                }

                passive.EndIteration();
                   
            }

            // Equipment yields its own effects first, then each affix's effects. The equipment's
            // EndIteration waits until all affixes are done.
            if (currentMonster.Equipment.Equipment != null && !CombatController.Instance.PassivesTriggerStack.Contains(currentMonster.Equipment.Equipment)){
                EquipmentInstance equipment = currentMonster.Equipment.Equipment;
                equipment.StartIteration();
                equipment.Target = Monster;

                foreach (PassiveEffect passiveEffect in equipment.PassiveEffectList)
                {
                    if (EvaluateSkillCondition(passiveEffect, equipment))
                    {
                        equipment.PassiveEffect = passiveEffect;
                        yield return equipment;
                    }
                }

                // Affixes are not checked against PassivesTriggerStack, and here Target is set
                // before StartIteration.
                foreach(PerkInstance passive in equipment.Affixes)
                {
                    passive.Target = Monster;
                    passive.StartIteration();

                    foreach (PassiveEffect passiveEffect in passive.PassiveEffectList)
                    {
                        if (EvaluateSkillCondition(passiveEffect, passive))
                        {
                            passive.PassiveEffect = passiveEffect;
                            yield return passive;
                        }
                    }

                    passive.EndIteration();
                }

                equipment.EndIteration();
            }

            // Only each attached summon's PerksForOwner are read in this loop. Its Stats are cast
            // with as to MonsterStatsSummon.
            foreach(Summon summon in currentMonster.AttachedSummons)
            {
                foreach (PerkInstance passive in (summon.Stats as MonsterStatsSummon).PerksForOwner)
                {
                    if (CombatController.Instance.PassivesTriggerStack.Contains(passive))
                        continue;

                    passive.StartIteration();
                    passive.Target = Monster;

                    foreach (PassiveEffect passiveEffect in passive.PassiveEffectList)
                    {
                        if (EvaluateSkillCondition(passiveEffect, passive))
                        {
                            passive.PassiveEffect = passiveEffect;
                            yield return passive;
                        }
                    }

                    passive.EndIteration();
                }
            }

            foreach (PassiveInstance passive in currentMonster.SkillManager.Traits)
            {
                // Traits are the only source that is also skipped when IsDisabled is set.
                if (CombatController.Instance.PassivesTriggerStack.Contains(passive) || passive.IsDisabled)
                    continue;

                passive.StartIteration();
                passive.Target = Monster;

                foreach (PassiveEffect passiveEffect in passive.PassiveEffectList)
                {
                    if (EvaluateSkillCondition(passiveEffect, passive))
                    {
                        passive.PassiveEffect = passiveEffect;
                        yield return passive;
                    }
                }

                passive.EndIteration();
            }

            // Buffs count only in combat and while the combat state ID is below CombatFinished,
            // which relies on EState values being ordered by the comparison.
            if(GameStateManager.Instance.IsCombat && CombatStateManager.Instance.State.CurrentState.ID < CombatStateManager.EState.CombatFinished)
            {
                // Indices run from the end, so removing the buff currently being yielded, or one
                // after it, does not skip a buff still to be visited. A foreach over the list
                // would throw on such a change.
                for (int i = currentMonster.BuffManager.Buffs.Count - 1; i >= 0; i--)
                {
                    BuffInstance buff = currentMonster.BuffManager.Buffs[i];
                    if (CombatController.Instance.PassivesTriggerStack.Contains(buff))
                        continue;

                    buff.StartIteration();
                    buff.Target = Monster;

                    foreach (PassiveEffect passiveEffect in buff.PassiveEffectList)
                    {
                        if (EvaluateSkillCondition(passiveEffect, buff))
                        {
                            buff.PassiveEffect = passiveEffect;
                            yield return buff;
                        }
                    }

                    buff.EndIteration();
                }
            }


            // The cursor advances only after every source of the current monster has been
            // exhausted.
            currentMonster = GetIterateMonster(ref monsterCounter);
        }
        
        // Boons and meta upgrades are yielded once after the monster loop rather than once per
        // monster, with Target still this monster. Neither is checked against
        // PassivesTriggerStack.
        if(ExplorationController.Instance.ActiveBoonInstances != null)
        {
            // Count is read on each pass, so boons appended during the iteration are visited too.
            for (int i = 0; i < ExplorationController.Instance.ActiveBoonInstances.Count; i++)
            {
                BoonInstance boonInstance = ExplorationController.Instance.ActiveBoonInstances[i];
                boonInstance.StartIteration();
                boonInstance.Target = Monster;

                foreach (PassiveEffect passiveEffect in boonInstance.PassiveEffectList)
                {
                    if (EvaluateSkillCondition(passiveEffect, boonInstance))
                    {
                        boonInstance.PassiveEffect = passiveEffect;
                        yield return boonInstance;
                    }
                }

                boonInstance.EndIteration();
            }
        }

        if(ProgressManager.Instance.UnlockedMetaUpgrades != null)
        {
            foreach (MetaUpgradeInstance instance in ProgressManager.Instance.UnlockedMetaUpgrades)
            {
                instance.StartIteration();
                instance.Target = Monster;

                foreach (PassiveEffect passiveEffect in instance.PassiveEffectList)
                {
                    if (EvaluateSkillCondition(passiveEffect, instance))
                    {
                        instance.PassiveEffect = passiveEffect;
                        yield return instance;
                    }
                }

                instance.EndIteration();
            }
        }
    }

    /// <summary>
    /// An effect passes when this monster is affected by its AuraType coming from the instance's
    /// Owner. Monster.AffectedByAura decides which owners reach which monsters.
    /// </summary>
    private bool EvaluateSkillCondition(PassiveEffect effect, PassiveInstance instance)
    {
        return Monster.AffectedByAura(effect.AuraType, instance.Owner);
    }

    /// <summary>
    /// Cursor driven by counter. In combat it returns allies for counters 0 to allies-1, then
    /// opposites, then null. Outside combat it returns this monster once. Example: 2 allies and 3
    /// opposites give allies[0], allies[1] and opposites[0..2] for counters 0 to 4, and null at 5.
    /// Both lists are fetched again on every call.
    /// </summary>
    private Monster GetIterateMonster(ref int counter)
    {
        if (GameStateManager.Instance.IsCombat)
        {
            int countAllies = CombatController.Instance.GetAlliedMonsters(Monster).Count;
            int countOpposites = CombatController.Instance.GetOppositeMonsters(Monster).Count;
            if (counter  < countAllies)
            {
                return CombatController.Instance.GetAlliedMonsters(Monster)[counter++];
            }
            else if (counter < countAllies + countOpposites)
            {
                return CombatController.Instance.GetOppositeMonsters(Monster)[counter++ - countAllies];
            }
        }
        else
        {
            if(counter == 0)
            {
                counter++;
                return Monster;
            }
        }
        return null;
    }

    /// <summary>
    /// Non-generic form required by IEnumerable; it returns the same iterator.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Wraps a prefab component in a new instance owned by this monster, applies the enhanced flag
    /// and passes it to the instance overload. The new instance is returned even when that overload
    /// declines to store it.
    /// </summary>
    public SkillInstance LearnSkill(BaseSkill skill, bool isEnhanced = false, int index = -1, bool notifyOthers = true)
    {

        SkillInstance instance;
        if (skill is Trait t)
        {
            // Traits become PassiveInstance so they land in Traits and reach the enumerator.
            instance = new PassiveInstance(skill as Trait, Monster);
            instance.SetEnhanced(isEnhanced);

            LearnSkill(instance, index, notifyOthers);
            return instance;
        }
        else
        {
            instance = new SkillInstance(skill as BaseAction, Monster);
            instance.SetEnhanced(isEnhanced);
            LearnSkill(instance, index, notifyOthers);
            return instance;
        }
    }

    /// <summary>
    /// index applies only to actions; traits are always appended. With notifyOthers false,
    /// OnLearnSkill is skipped; otherwise it calls OnLearnSkill on every passive in scope.
    /// </summary>
    public void LearnSkill(SkillInstance instance, int index = -1, bool notifyOthers = true)
    {
        if (instance == null || instance.Source == null)
        {
            // Attempted to learn skill without a "Skill" component. We skip this to prevent errors.
            return;
        }

        // Learn the enhanced variant instead of the skill if the instance is marked as enhanced
        if (instance.IsEnhanced && instance.Skill.EnhancedVersion != null)
        {
            // Source is replaced before the instance is stored, so later lookups by ID see the
            // enhanced prefab's ID and not the base one.
            instance.Source = instance.Skill.EnhancedVersion.GetComponent<BaseSkill>();
            instance.Multiplier = 1f; // Calibrate enhanced skill strength to be the skill's default strength
        }

        if(instance is PassiveInstance trait)
        {
            Traits.Add(trait);
            // Stats are recalculated after each trait is added, matching the recalculation in
            // UnlearnSkill.
            Monster.Stats.Calculate();
        }
        else
        {
            if (index != -1)
            {
                // Insert needs 0 <= index <= Actions.Count. Any other value except -1 throws
                // ArgumentOutOfRangeException.
                Actions.Insert(index, instance);
            }
            else
            {
                Actions.Add(instance);
            }
        }

        // A mismatch is only logged, and the skill stays learned.
        if(instance.Owner != Monster)
        {
            Debug.LogError("The owner of the Skillinstance the monster just learned is different from the Monster who learns it. This should not be the case! Please contact a programmer regarding this.");
        }

        if (notifyOthers) OnLearnSkill(instance);
    }

    /* Checks if the skill is already part of this monster's skill
       loadout.
       Please note: This check does not consider skill level. If
       a monster has a higher level version of the skill, but not
       the lower version, this method will still consider the higher
       level version to be known */
    public bool HasSkill(BaseSkill skill)
    {
        // Compares component references, so a different prefab object is not a match. A skill that
        // is neither a Trait nor a BaseAction returns false.
        Trait trait = skill as Trait;
        BaseAction action = skill as BaseAction;
        if (trait != null)
        {
            foreach (PassiveInstance instance in Traits)
            {
                if (instance.Trait == trait)
                {
                    return true;
                }
            }
        } else if(action != null)
        {
            foreach (SkillInstance instance in Actions)
            {
                if (instance.Action == action)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void UnlearnSkill(SkillInstance instance)
    {
        // Remove works by reference and does nothing when the instance is absent.
        // CombatVariablesManager is notified in both cases.
        if(instance is PassiveInstance trait)
        {
            Traits.Remove(trait);
            Monster.Stats.Calculate();
        }
        else
        {
            Actions.Remove(instance);
        }

        CombatVariablesManager.Instance.OnSkillUnlearned(instance);
    }

    public GameObject GetDefaultAttackPrefab()
    {
        if(DefaultAttackOverride != null)
        {
            return DefaultAttackOverride;
        }
        else
        {
            return Prefabs.Instance.DefaultAttack;
        }
    }

    /// <summary>
    /// The default attack is learned first so it sits at Actions[0], which UpdateBaseSkillsForShift
    /// keeps. Monsters that are neither player-owned nor summons get the reset poise action next.
    /// Then come the starting actions for Monster.Shift, the signature trait and, if requested, the
    /// elite trait. InitBaseSkills runs last, after all of these are in place. Nothing is cleared
    /// first, so a second call adds duplicates; Cleanup clears before calling it.
    /// </summary>
    public void LearnBaseSkills(bool learnEliteTrait = false, bool learnChampionTrait = false)
    {
        LearnSkill(GetDefaultAttackPrefab().GetComponent<BaseAction>());

        if(!Monster.BelongsToPlayer && !Monster.IsSummon)
        {
            GameObject actionPrefab = Monster.SkillManager.GetResetPoiseAction();
            LearnSkill(actionPrefab.GetComponent<BaseAction>());
        }

        // Starting actions are resolved for Monster.Shift, while the signature trait lookup uses
        // the Auto default.
        foreach (GameObject action in GetStartingActions(Monster.Shift))
        {
            LearnSkill(action.GetComponent<BaseAction>());
        }

        if (GetSignatureTrait() != null)
        {
            SignatureTraitInstance = LearnSkill(GetSignatureTrait().GetComponent<BaseSkill>());
        }

        if (learnEliteTrait && EliteTrait != null)
        {
            LearnSkill(EliteTrait.GetComponent<BaseSkill>());
        }

        InitBaseSkills();
    }

    /// <summary>
    /// Re-syncs the loadout after a shift change. A different signature trait ID clears every
    /// trait, not just the signature, relearns only the new signature and reruns InitBaseSkills.
    /// For actions, if any current starting action is missing, all actions after index 0 are
    /// removed and the starting actions are relearned, so only Actions[0] survives the rebuild.
    /// </summary>
    public void UpdateBaseSkillsForShift()
    {
        if(GetSignatureTrait() == null)
        {
            // This only logs. signatureTrait then resolves to null, so the trait swap below is
            // skipped.
            Debug.Log("Signature trait issue for monster! " + Monster.Name);
        }

        BaseSkill signatureTrait = GetSignatureTrait() != null ? GetSignatureTrait().GetComponent<BaseSkill>() : null;
        if (signatureTrait != null && SignatureTraitInstance.Trait.ID != signatureTrait.ID)
        {
            Traits.Clear();
            SignatureTraitInstance = LearnSkill(signatureTrait);
            InitBaseSkills();
        }

        bool needsReInit = false;
        foreach (GameObject action in GetStartingActions(Monster.Shift))
        {
            if (GetAction(action.GetComponent<BaseAction>()) == null)
            {
                needsReInit = true;
                break;
            }
        }

        if (needsReInit)
        {
            Actions.RemoveRange(1, Actions.Count - 1);
            foreach (GameObject action in GetStartingActions(Monster.Shift))
            {
                LearnSkill(action.GetComponent<BaseAction>());
            }
        }
    }

    /// <summary>
    /// Calls InitMonster for every instance-effect pair the enumerator yields. In combat this
    /// includes the passives of allies and enemies whose aura reaches this monster.
    /// </summary>
    public void InitBaseSkills()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.InitMonster(skill);
        }
    }

    /// <summary>
    /// Same scope and exact-type rule as GetPassiveEffect, reduced to a bool.
    /// </summary>
    public bool HasPassiveEffect(Type traitType)
    {
        foreach(PassiveInstance instance in Traits)
        {
            foreach(PassiveEffect effect in instance.PassiveEffectList)
            {
                if(effect.GetType() == (traitType))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Like most dispatchers below, this forwards one hook per yielded pair. The hook receives the
    /// instance whose PassiveEffect and Target the enumerator set for that step.
    /// </summary>
    public void OnCalculateStats()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnCalculateStats(skill);
        }
    }

    public void OnCalculateStatsLate()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnCalculateStatsLate(skill);
        }
    }

    public void OnRunStart()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnRunStart(skill);
        }
    }

    /// <summary>
    /// Enemy poise is initialized before any passive runs its OnCombatStart. BossAlternativeStagger
    /// is initialized as well as the active list, so it holds poise before the parity first selects
    /// it. Player monsters skip the poise setup and the health bar refresh.
    /// </summary>
    public void OnCombatStart()
    {
        if (!Monster.BelongsToPlayer)
        {
            foreach (StaggerDefine stagger in Stagger)
            {
                if (!ImpossibleToStagger)
                {
                    stagger.Init(GetPoiseAmount(stagger));
                }
                else
                {
                    stagger.Init(int.MaxValue);
                }
            }
            if(BossAlternativeStagger != null)
            {
                foreach (StaggerDefine stagger in BossAlternativeStagger)
                {
                    if (!ImpossibleToStagger)
                    {
                        stagger.Init(GetPoiseAmount(stagger));
                    }
                    else
                    {
                        stagger.Init(int.MaxValue);
                    }
                }
            }
            
            // Refreshed after the poise Init calls above.
            Monster.EnemyMonsterHUD.EnemyMonsterHealthBar.UpdateHealthBar();
        }

        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnCombatStart(skill);
        }
    }

    /// <summary>
    /// Scales Hits by the AI's level multiplier, truncates toward zero, then adds a flat bonus on
    /// Mythic, with a separate setting for bosses and deities. Example: Hits 3 and multiplier 1.5
    /// give (int)4.5 = 4, plus MythicPoiseIncrease for a normal monster on Mythic.
    /// </summary>
    public int GetPoiseAmount(StaggerDefine staggerDefine, int level, EMonsterKind monsterKind)
    {
        int mythicBonus = 0;
        if(ExplorationController.Instance.Difficulty == EDifficulty.Mythic)
        {
            if(monsterKind == EMonsterKind.Boss || monsterKind == EMonsterKind.Deity)
            {
                mythicBonus = GameplaySettings.Instance.MythicBossPoiseIncrease;
            } else
            {
                mythicBonus = GameplaySettings.Instance.MythicPoiseIncrease;
            }
        }

        return (int)(staggerDefine.Hits * Monster.AI.GetPoiseMultiplier(level)) + mythicBonus;
    }

    /// <summary>
    /// Uses the monster's own level and kind, unlike the overworld display, which passes them in.
    /// </summary>
    public int GetPoiseAmount(StaggerDefine staggerDefine)
    {
        return GetPoiseAmount(staggerDefine, Monster.Level, Monster.MonsterKind);
    }

    /// <summary>
    /// Action instances get their round-start call before any passive hook runs.
    /// </summary>
    public void OnRoundStart()
    {
        foreach (SkillInstance skill in Actions)
        {
            skill.OnRoundStart();
        }

        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnRoundStart(skill);
        }
    }

    public void OnRoundStartLate()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnRoundStartLate(skill);
        }
    }

    public void OnTurnStart()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnTurnStart(skill);
        }

        // Aethermancers are excluded. Others schedule one AddAgeStack call on the timeline
        // whenever the HasAging combat variable is positive, with the 0.4 and 10 arguments passed
        // through.
        if(!Monster.IsAethermancer && CombatVariablesManager.Instance.GetVariable(Monster, "HasAging") > 0)
        {
            CombatTimeline.Instance.AddCombatTrigger(AddAgeStack, Monster, 0.4f, 10);
        }
    }

    public void OnEnemyTurnStart()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnEnemyTurnStart(skill);
        }
    }

    /// <summary>
    /// Pushes back the first timeline trigger this monster has had since the last pause by
    /// triggerDelay. It then raises the caller's triggerDelay by 0.1 through ref, so repeated calls
    /// space their triggers further apart. Nothing changes when no trigger exists.
    /// </summary>
    private void AddDelayToFirstTrigger(ref float triggerDelay) 
    {

        CombatStackTrigger firstTrigger = CombatTimeline.Instance.GetFirstTriggerForMonsterSincePause(Monster);
        if (firstTrigger != null)
        {
            firstTrigger.Delay += triggerDelay;
            triggerDelay += 0.1f;
        }
    }

    /// <summary>
    /// Timeline callback scheduled by OnTurnStart. It adds one AgeBuff to the monster the timeline
    /// passes in.
    /// </summary>
    private void AddAgeStack(Monster target)
    {
        target.BuffManager.AddBuff(Prefabs.Instance.AgeBuff.GetComponent<Buff>(), target);
    }

    public void OnTurnEnd()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnTurnEnd(skill);
        }
    }

    public void OnRoundEnd()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnRoundEnd(skill);
        }
    }

    /// <summary>
    /// Passives get their combat-end hook before each learned action's OnCombatEnd.
    /// </summary>
    public void OnCombatEnd()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnCombatEnd(skill);
        }
        foreach (SkillInstance action in Actions)
        {
            action.OnCombatEnd();
        }
    }

    /// <summary>
    /// After its own passives, every opposing monster runs OnEnemyActionStarted, and each of them
    /// enumerates its own passive scope.
    /// </summary>
    public void OnActionStarted(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnActionStarted(skill, action);
        }
        foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(Monster))
        {
            monster.SkillManager.OnEnemyActionStarted(action);
        }
    }

    public void OnEnemyActionStarted(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnEnemyActionStarted(skill, action);
        }
    }

    public void OnActionEffectsCompleted(BaseAction action)
    {
        // A summon's completed action is first reported to its owner's SkillManager, before this
        // monster's passives react.
        if (action.Caster.IsSummon)
        {
            (action.Caster as Summon).SummonOwner.SkillManager.OnSummonActionEffectsCompleted(action.Caster, action);
        }

        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnActionEffectsCompleted(skill, action);
        }
    }

    public void OnActionQueueEmpty(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnActionQueueEmpty(skill, action);
        }
    }

    /// <summary>
    /// Passives react first, then every opposing monster, then every action instance whose
    /// Action.ID equals the finished action's ID. Duplicates of one action therefore all get
    /// OnActionEnd.
    /// </summary>
    public void OnActionFinished(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnActionFinished(skill, action);
        }

        foreach (Monster enemy in CombatController.Instance.GetOppositeMonsters(Monster))
        {
            enemy.SkillManager.OnEnemyActionFinished(action);
        }

        foreach (SkillInstance skillInstance in Actions)
        {
            if (action.ID == skillInstance.Action.ID)
            {
                skillInstance.OnActionEnd();
            }
        }
    }

    public void OnActionFinishedLate(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnActionFinishedLate(skill, action);
        }
    }

    /// <summary>
    /// Only the stagger list currently selected by Stagger has PreviewPoise reset to CurrentPoise.
    /// </summary>
    public void ClearPreview()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.ClearPreview(skill);
        }

        foreach(StaggerDefine staggerDefine in Stagger)
        {
            staggerDefine.PreviewPoise = staggerDefine.CurrentPoise;
        }
    }

    public void OnEnemyActionFinished(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnEnemyActionFinished(skill, action);
        }
    }

    /// <summary>
    /// Stops at the first passive that reports a critical and removes that instance from
    /// PassivesTriggerStack before returning, so later passives are not asked. TryDodging,
    /// BlocksActionEffect, PreventDeath, the Can* checks and the targeting redirects use the same
    /// early exit and removal.
    /// </summary>
    public bool IsHitCritical(BaseAction action, Monster target, Referenceable source)
    {
        foreach (PassiveInstance skill in this)
        {
            if(skill.PassiveEffect.IsHitCritical(skill, action, target, source))
            {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts at 0 and folds each effect's chance into the total through
    /// Utils.DiminishingMultiplication, in enumeration order.
    /// </summary>
    public float GetAdditionalCritChance(Monster target)
    {
        float critChance = 0;
        foreach (PassiveInstance skill in this)
        {
            critChance = Utils.DiminishingMultiplication(critChance, skill.PassiveEffect.GetAdditionalCritChance(skill, target));
        }

        return critChance;
    }

    /// <summary>
    /// Returns nothing. Each effect works on the CombinedStat passed in.
    /// </summary>
    public void GetDamageBonusForTarget(BaseAction action, CombinedStat damage, Monster target, Referenceable source, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.GetDamageBonusForTarget(action, damage, skill, target, source, elements);
        }
    }

    /// <summary>
    /// Returns false at the first effect that refuses, and true when no passive refuses or none are
    /// yielded.
    /// </summary>
    public bool OnTryToAddToTargets()
    {
        foreach (PassiveInstance skill in this)
        {
            if (!skill.PassiveEffect.OnTryToAddToTargets(skill))
            {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return false;
            }
        }

        return true;
    }

    public void OnHitEnemyEarly(BaseAction action, Monster target, CombinedStat damage, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnHitEnemyEarly(skill, action, target, damage, elements);
        }
    }

    /// <summary>
    /// For each passive, OnHitEnemy runs first and then, on a critical, OnTriggerCritical, before
    /// the next passive is reached.
    /// </summary>
    public void OnHitEnemy(BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnHitEnemy(skill, action, source, target, damage, isCritical, elements);
            if (isCritical)
            {
                skill.PassiveEffect.OnTriggerCritical(skill, action, target, damage);
            }
        }

        if (action != null && action.gameObject.scene.name == null)
        {
            // This is for the ESSENCE management of tutorial. The action currently sent from DamageController is not instantiated.
            return;
        }

        // When the damage source is a Buff, the monsters opposite the target, not opposite this
        // monster, receive OnEnemyDotDamage.
        if (source is Buff buff)
        {
            foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(target))
            {
                monster.SkillManager.OnEnemyDotDamage(source as Buff, target);
            }
        }

    }

    public void OnPostHitEnemy(BaseAction action, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnPostHitEnemy(skill, action, target, damage, isCritical, elements);
        }
    }

    public void OnDodgeHit(Monster attacker)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnDodgeHit(skill, attacker);
        }
    }

    /// <summary>
    /// Sums every effect's extra stagger. Zero means no passive added any.
    /// </summary>
    public int GetAdditionalStagger(Monster attacker, BaseAction action, List<EElement> elements, CombinedStat triggeringDamage)
    {
        int fillAmount = 0;
        foreach (PassiveInstance skill in this)
        {
            fillAmount += skill.PassiveEffect.GetAdditionalStagger(skill, attacker, action, elements,triggeringDamage);
        }

        return fillAmount;
    }

    public void OnStaggerEnemy(Monster enemy, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnStaggerEnemy(skill, enemy, elements);
        }
    }

    /// <summary>
    /// After its own passives, the cancelled enemy's passives hear OnGetCancelled with this monster
    /// as the source.
    /// </summary>
    public void OnCancelEnemy(Monster enemy, BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnCancelEnemy(skill, enemy, action);
        }

        enemy.SkillManager.OnGetCancelled(Monster);
    }

    public void OnGetCancelled(Monster cancelSource)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnGetCancelled(skill, cancelSource);
        }
    }

    public void OnRemovePoise(Monster enemy, int poise)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnRemovePoise(skill, enemy, poise);
        }
    }

    public void OnBeingHitEarly(BaseAction action, CombinedStat damage, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnBeingHitEarly(skill, action, damage, elements);
        }
    }

    public void OnBeingHit(BaseAction action, CombinedStat damage)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnBeingHit(skill, action, damage);
        }
    }

    public void OnAbsorbShield(int absorbedShieldAmount)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnAbsorbShield(skill, absorbedShieldAmount);
        }
    }
    public void WasHitThroughShield(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.WasHitThroughShield(skill, action);
        }
    }

    public void OnTakeDamageEarly(CombinedStat damage, Monster sourceMonster)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnTakeDamageEarly(skill, damage, sourceMonster);
        }
    }

    public void OnTakeDamage(CombinedStat damage)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnTakeDamage(skill, damage);
        }
    }

    /// <summary>
    /// source is cast with as to BaseAction for the critical hook, so a source that is not an
    /// action passes null there.
    /// </summary>
    public void OnHealTarget(Monster target, Referenceable source, CombinedStat healAmount, bool isCritical)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnHealTarget(skill, source, target, healAmount);
            if (isCritical)
            {
                skill.PassiveEffect.OnTriggerCritical(skill, source as BaseAction, target, healAmount);
            }
        }
    }

    public void OnGetHealed(CombinedStat healAmount)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnGetHealed(skill, healAmount);
        }
    }

    public void OnReceiveShield(CombinedStat shieldAmount)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnReceiveShield(skill, shieldAmount);
        }
    }

    public void OnApplyShield(CombinedStat shieldAmount, Monster target)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnApplyShield(skill, shieldAmount, target);
        }
    }

    public void OnPostHealTarget(Monster target, Referenceable source, CombinedStat healAmount, bool isCritical)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnPostHealTarget(skill, source, target, healAmount);
        }
    }

    /// <summary>
    /// stacks is passed by ref through every effect in turn, so each one sees the count left by the
    /// previous one.
    /// </summary>
    public void OnApplyBuffEarly(Monster target, Buff buff, ref int stacks, Referenceable source)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnApplyBuffEarly(skill, target, buff, ref stacks, source);
        }
    }

    public void OnApplyBuff(Monster target, Buff buff, int stacks)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnApplyBuff(skill, target, buff, stacks);
        }
    }

    public void OnGainBuff(Buff buff, int stacks, Monster source)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnGainBuff(skill, buff, stacks, source);
        }
    }

    /// <summary>
    /// Before the passive hooks run, the combat variable named by the buff name plus "Consumed" is
    /// raised by stacks. Example: consuming 2 stacks of a buff named X adds 2 to "XConsumed".
    /// </summary>
    public void OnConsumeBuff(Buff buff, int stacks)
    {
        CombatVariablesManager.Instance.IncreaseVariable(null, Monster, buff.Name + "Consumed", stacks);
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnConsumeBuff(skill, buff, stacks);
        }
    }

    public void OnLoseBuff(Buff buff, int stacks)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnLoseBuff(skill, buff, stacks);
        }
    }

    public void OnCleanseBuff(Buff buff)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnCleanseBuff(skill, buff);
        }
    }

    public void OnSummonActionEffectsCompleted(Monster summon, BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnSummonActionEffectsCompleted(skill, summon, action);
        }
    }

    /// <summary>
    /// Forwards to OnSummon_OwnerTrigger, the owner-side hook for a new summon.
    /// </summary>
    public void OnGettingSummon(Monster summon)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnSummon_OwnerTrigger(skill, summon);
        }
    }

    public void OnSummon(Monster target, Monster summon)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnSummon(skill, target, summon);
        }
    }

    public void OnSummonDeath(Monster summon)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnSummonDeath(skill, summon);
        }
    }

    public void OnGenerateAether(Aether aether, float delay)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnGenerateAether(skill, aether, delay);
        }
    }

    public void OnReceiveAether(Aether aether, float delay)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnReceiveAether(skill, aether, delay);
        }
    }

    /// <summary>
    /// element is passed by ref through every effect, so a later effect sees any change an earlier
    /// one made.
    /// </summary>
    public void OnTryToGenerateAether(ref EElement element)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnTryToGenerateAether(skill, ref element);
        }
    }

    /// <summary>
    /// Returns true at the first effect that dodges, after removing that instance from
    /// PassivesTriggerStack.
    /// </summary>
    public bool TryDodging(BaseAction action, CombinedStat damage)
    {
        foreach (PassiveInstance skill in this)
        {
            if(skill.PassiveEffect.OnTryDodging(skill, action, damage)) {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return true;
            }
        }

        return false;
    }

    public void OnConsumeAether(Aether consumedAether, SkillInstance action = null)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnConsumeAether(skill, consumedAether, action);
        }
    }

    public void OnPurgeAether(EElement purgedAether, Monster target, BaseAction purgeAction)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnPurgeAether(skill, purgedAether, target, purgeAction);
        }
    }

    public int GetTotalAetherModifierForElement(Aether aether, EElement element)
    {
        int bonus = 0;
        foreach (PassiveInstance skill in this)
        {
            bonus += skill.PassiveEffect.GetTotalAetherModifierForElement(skill, aether, element);
        }

        return bonus;
    }

    /// <summary>
    /// Each effect receives the list returned by the previous one, and the final list is returned.
    /// </summary>
    public List<EElement> GetAdditionalConsumeAetherForAction(List<EElement> consumeAetherElements)
    {
        foreach (PassiveInstance skill in this)
        {
            consumeAetherElements = skill.PassiveEffect.GetAdditionalConsumeAetherForAction(skill, consumeAetherElements);
        }

        return consumeAetherElements;
    }

    /// <summary>
    /// Same chaining as above: each effect may replace the Aether that the next one receives.
    /// </summary>
    public Aether GetAetherToConsume(Aether aether)
    {
        foreach (PassiveInstance skill in this)
        {
            aether = skill.PassiveEffect.GetAetherToConsume(skill, aether);
        }

        return aether;
    }

    public bool BlocksActionEffect(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            if(skill.PassiveEffect.BlocksActionEffect(skill, action)) {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only if every yielded effect allows the action. The first refusing instance is removed
    /// from PassivesTriggerStack.
    /// </summary>
    public bool CanUseAction(BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            if(!skill.PassiveEffect.CanUseAction(skill, action)) {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return false;
            }
        }

        return true;
    }

    public bool CanEnemyUseAction(SkillInstance actionInstance)
    {
        foreach (PassiveInstance skill in this)
        {
            if (!skill.PassiveEffect.CanEnemyUseAction(skill, actionInstance))
            {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return false;
            }
        }
        return true;
    }

    public void OnDyingFinished()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnDyingFinished(skill);
        }
    }

    public void OnEnemyDeath(Monster enemy)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnEnemyDeath(skill, enemy);
        }
    }

    public void OnAllyDeath(Monster ally)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnAllyDeath(skill, ally);
        }
    }

    /// <summary>
    /// This overload asks passives whether a buff may be applied. CanApplyBuff(EBuffType, int)
    /// further down counts buff-applying skills instead.
    /// </summary>
    public bool CanApplyBuff(Buff buff)
    {
        foreach (PassiveInstance skill in this)
        {
            if(!skill.PassiveEffect.CanApplyBuff(skill, buff))
            {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The first effect that prevents death ends the search and is removed from
    /// PassivesTriggerStack.
    /// </summary>
    public bool PreventDeath()
    {
        foreach (PassiveInstance skill in this)
        {
            if(skill.PassiveEffect.PreventDeath(skill))
            {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lets allies redirect an attack aimed at this monster. Each other ally's passives are asked
    /// in turn, and the first answer that is neither null nor this monster wins. Otherwise this
    /// monster stays the target.
    /// </summary>
    public Monster TryToTarget(Monster attacker, BaseAction action)
    {
        foreach (Monster monster in CombatController.Instance.GetAlliedMonsters(Monster))
        {
            if(monster != Monster)
            {
                Monster target = monster.SkillManager.TryToTargetOther(attacker, action);
                if(target != Monster && target != null)
                {
                    return target;
                }
            }
        }

        return Monster;
    }

    /// <summary>
    /// Asked on behalf of an ally. It returns the first non-null redirect an effect offers, or
    /// null.
    /// </summary>
    public Monster TryToTargetOther(Monster attacker, BaseAction action)
    {
        foreach (PassiveInstance skill in this)
        {
            Monster target = skill.PassiveEffect.TryToTargetOther(skill, attacker, action);
            if (target != null)
            {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return target;
            }
        }
        return null;
    }

    /// <summary>
    /// Same redirect search as TryToTarget, but for the jump animation only; this monster is passed
    /// on as the intended target.
    /// </summary>
    public Monster TryToJumpOnEnemy_AnimationOnly(Monster attacker)
    {
        foreach (Monster monster in CombatController.Instance.GetAlliedMonsters(Monster))
        {
            if (monster != Monster)
            {
                Monster target = monster.SkillManager.TryToJumpOnEnemyOther_AnimationOnly(attacker, Monster);
                if (target != Monster && target != null)
                {
                    return target;
                }
            }
        }

        return Monster;
    }

    public Monster TryToJumpOnEnemyOther_AnimationOnly(Monster attacker, Monster target)
    {
        foreach (PassiveInstance skill in this)
        {
            Monster animationTarget = skill.PassiveEffect.TryToJumpOnEnemy_AnimationOnlyOther(skill, attacker, target);
            if (animationTarget != null)
            {
                CombatController.Instance.PassivesTriggerStack.Remove(skill);
                return animationTarget;
            }
        }
        return null;
    }

    /// <summary>
    /// Nothing happens when the caster's current action is a retaliation, so a retaliation neither
    /// fires OnGettingAttacked nor provokes another OnRetaliate.
    /// </summary>
    public void OnGettingAttacked(BaseAction action)
    {
        bool asRetaliate = action.Caster.State.IsRetaliateAction;

        if (!asRetaliate)
        {
            foreach (PassiveInstance skill in this)
            {
                skill.PassiveEffect.OnGettingAttacked(skill, action);
            }

            OnRetaliate(action, action.Caster);
        }
    }

    /// <summary>
    /// Aethermancer attackers and a monster staggered this turn cause an early return. A null or
    /// same-side attacker is swapped for an enemy picked by health, and with no enemies left
    /// nothing happens.
    /// </summary>
    public void OnRetaliate(BaseAction action, Monster attacker)
    {
        if(attacker != null && attacker.IsAethermancer)
        {
            return;
        }

        if (Monster.Turn.WasStaggered)
        {
            return;
        }

        if (attacker == null || attacker.BelongsToPlayer == Monster.BelongsToPlayer)
        {
            if (CombatController.Instance.GetOppositeMonsters(Monster).Count == 0)
            {
                return;
            }
            // Utils.DetermineRated chooses among the opposite monsters using each one's
            // HealthPercent as the rating.
            attacker = Utils.DetermineRated(CombatController.Instance.GetOppositeMonsters(Monster), (Monster enemy) => enemy.Stats.HealthPercent);
        }

        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnRetaliate(skill, action, attacker);
        }
    }

    public void OnDotDamage(Buff buff, CombinedStat totalDamage, Monster triggerMonster, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnDotDamage(skill, buff, totalDamage, triggerMonster, elements);
        }
    }

    public void OnDotDamageLate(Buff buff, CombinedStat totalDamage, int nonStaggerDamage, Monster triggerMonster)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnDotDamageLate(skill, buff, totalDamage, nonStaggerDamage, triggerMonster);
        }
    }

    public void OnDotDamageHit(Buff buff, CombinedStat totalDamage, Monster triggerMonster, List<EElement> elements)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnDotDamageHit(skill, buff, totalDamage, triggerMonster, elements);
        }
    }

    public void OnTriggerBuff(Buff buff, SkillInstance triggerSource)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnTriggerBuff(skill, buff, triggerSource);
        }
    }

    public void OnTriggerForce(BaseAction action, Monster target)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnTriggerForce(skill, action, target);
        }
    }

    /// <summary>
    /// Only acts if this monster currently holds the buff. It calls every PassiveEffect component
    /// on the buff's GameObject directly, bypassing the enumerator, its aura check and
    /// PassivesTriggerStack.
    /// </summary>
    public void TriggerBuffEffect(GameObject buff, SkillInstance triggerSource)
    {
        BuffInstance buffInstance = Monster.BuffManager.GetBuff(buff.GetComponent<Buff>());
        if(buffInstance != null)
        {
            PassiveEffect[] effects = buffInstance.Buff.gameObject.GetComponents<PassiveEffect>();
            foreach (PassiveEffect effect in effects)
            {
                effect.TriggerBuffEffect(buffInstance, triggerSource);
            }
        }
    }

    public void OnEnemyDotDamage(Buff buff, Monster trigger)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnEnemyDotDamage(skill, buff, trigger);
        }
    }

    /// <summary>
    /// The first effect that forbids the roll is removed from PassivesTriggerStack and ends the
    /// check.
    /// </summary>
    public bool CanRollSkill(BaseSkill skill)
    {
        foreach (PassiveInstance instance in this)
        {
            if(!instance.PassiveEffect.CanRollSkill(instance, skill))
            {
                CombatController.Instance.PassivesTriggerStack.Remove(instance);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Called by LearnSkill unless notifyOthers is false, after the new instance is already stored.
    /// </summary>
    public void OnLearnSkill(SkillInstance skill)
    {
        foreach (PassiveInstance instance in this)
        {
            instance.PassiveEffect.OnLearnSkill(instance, skill);
        }
    }

    /// <summary>
    /// Sums every effect's modifier. The result can be negative if effects return negative values.
    /// </summary>
    public int GetConsumalbeMaxChargesModifier(ConsumableInstance consumable)
    {
        int modifier = 0;
        foreach (PassiveInstance instance in this)
        {
            modifier += instance.PassiveEffect.GetConsumalbeMaxChargesModifier(instance, consumable);
        }

        return modifier;
    }

    public int GetConsumableExtraHealing(ActionHeal actionHeal)
    {
        int modifier = 0;
        foreach (PassiveInstance instance in this)
        {
            modifier += instance.PassiveEffect.GetConsumableExtraHealing(instance, actionHeal);
        }

        return modifier;
    }

    public int GetDiscountedItemBonus()
    {
        int bonus = 0;

        foreach (PassiveInstance instance in this)
        {
            bonus += instance.PassiveEffect.GetDiscountedItemsBonus(instance);
        }

        return bonus;
    }
    public int GetAdditionalMerchantSlots()
    {
        int bonus = 0;

        foreach (PassiveInstance instance in this)
        {
            bonus += instance.PassiveEffect.GetAdditionalMerchantSlots(instance);
        }

        return bonus;
    }

    public int GetVoidBlitzBonus()
    {
        int bonus = 0;

        foreach (PassiveInstance instance in this)
        {
            bonus += instance.PassiveEffect.GetVoidBlitzBonus(instance);
        }

        return bonus;
    }

    public int GetNewMementoWorthinessBonus()
    {
        int bonus = 0;

        foreach (PassiveInstance instance in this)
        {
            bonus += instance.PassiveEffect.GetNewMementoWorthinessBonus(instance);
        }

        return bonus;
    }

    public int GetBonusEXPAfterBoss()
    {
        int bonus = 0;

        foreach (PassiveInstance instance in this)
        {
            bonus += instance.PassiveEffect.GetBonusEXPAfterBoss(instance);
        }

        return bonus;
    }

    public void OnCapturedMonster(Monster monster)
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnCapturedMonster(skill, monster);
        }
    }

    public int GetBonusGoldAfterBoss()
    {
        int bonus = 0;

        foreach (PassiveInstance instance in this)
        {
            bonus += instance.PassiveEffect.GetBonusGoldAfterBoss(instance);
        }

        return bonus;
    }

    /// <summary>
    /// Looks for a PassiveRunBonus of the given type among all yielded effects. It returns at the
    /// first match without touching PassivesTriggerStack.
    /// </summary>
    public bool HasPassiveRunBonus(PassiveRunBonus.EBonusType bonusType)
    {
        foreach (PassiveInstance instance in this)
        {
            if(instance.PassiveEffect is PassiveRunBonus passiveRunBonus && passiveRunBonus.BonusType == bonusType)
            {
                return true;
            }
        }
        return false;
    }

    public void OnMonsterMeal(MonsterMealInteractable monsterMeal)
    {
        foreach (PassiveInstance instance in this)
        {
            instance.PassiveEffect.OnMonsterMeal(instance, monsterMeal);
        }
    }

    public void OnSavegameLoaded()
    {
        foreach (PassiveInstance skill in this)
        {
            skill.PassiveEffect.OnSavegameLoaded(skill);
        }
    }

    /// <summary>
    /// The three-or-more test reads the base Elements field, while the per-element branch reads the
    /// shift-aware GetElements(). Example: elements [Fire, Water] give one Fire and one Water, and
    /// any list of three or more gives a single Wild.
    /// </summary>
    private Aether GenerateDefaultAttackAether() {
        Aether retVal = new Aether();

        if (AllAetherDefaultAttack) {
            // Hard set to serve Yahya. No need to support in general implementation, Yahya doesn't get new elements.
            retVal = new Aether(1, 1, 1, 1, 0, 0, 0);
        }  else if (Elements.Count >= 3) {
            // The first element, any element works, assumes the first in the element list is more valuable
            retVal.Modify(EElement.Wild, 1);
        } else {
            foreach (EElement element in GetElements()) {
                retVal.Modify(element, 1);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Builds a fresh Aether on each call and adds the cached default amounts into it, then the
    /// per-stat extras.
    /// </summary>
    public Aether GetDefaultAttackAether() {
        Aether retVal = new Aether();

        retVal.Add(DefaultAttackAether);
        
        // Each list entry adds one, so an element listed twice adds two.
        foreach(EElement element in Monster.Stats.DefaultAttackAdditionalAetherToAdd) {
            retVal.Modify(element, 1);
        }

        return retVal;
    }

    /// <summary>
    /// True if any listed element is effective against any entry in the active Stagger list. An
    /// empty elements list returns false.
    /// </summary>
    public bool IsWeakToElements(List<EElement> elements) {
        foreach (StaggerDefine stagger in Monster.SkillManager.Stagger) {
            foreach (EElement element in elements) {
                if (stagger.IsElementEffective(element)) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds CurrentPoise once per matching stagger-element pair. Example: one stagger with 5 poise
    /// that both listed elements affect contributes 10.
    /// </summary>
    public int GetTotalPoiseByElements(List<EElement> elements) {
        int retVal = 0;
        foreach (StaggerDefine stagger in Monster.SkillManager.Stagger) {
            foreach (EElement element in elements) {
                if (stagger.IsElementEffective(element)) {
                    retVal += stagger.CurrentPoise;
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Temporary actions are ignored. amount 0 or less is always satisfied, even with no actions.
    /// </summary>
    public bool HasActionType(EActionType actionType, int amount)
    {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if (actionInstance.Action.IsActionType(actionType))
            {
                counter++;
            }
        }

        return counter >= amount;
    }

    public bool HasActionSubType(EActionSubType eActionSubType, EDedicationType dedicationType, int amount)
    {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if (actionInstance.Action.IsActionSubType(eActionSubType) && actionInstance.Action.IsActionDedicationType(dedicationType))
            {
                counter++;
            }
        }

        return counter >= amount;
    }

    public bool HasActionTypeSubtype(EActionType type, EActionSubType subType, int amount)
    {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if (actionInstance.Action.IsActionType(type, subType))
            {
                counter++;
            }
        }

        return counter >= amount;
    }
    public bool HasSummonAction(int amount)
    {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if (actionInstance.Action.IsSummonEnabler()) // Subtype not necessary
            {
                counter++;
            }
        }

        return counter >= amount;
    }
    /// <summary>
    /// Counts per effect rather than per trait, so one trait with two summon-enabling effects
    /// counts 2. Disabled traits are included.
    /// </summary>
    public bool HasSummonTrait(int amount)
    {
        int counter = 0;
        foreach (PassiveInstance instance in Traits)
        {
            foreach (PassiveEffect passiveEffect in instance.PassiveEffectList)
            {

                if (passiveEffect.IsSummonEnabler()) // Subtype not necessary
                {
                    counter++;
                }
            }
        }

        return counter >= amount;
    }

    public bool HasDamagingSummonAction(int amount)
    {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if (actionInstance.Action.IsSummonEnabler(ESummonType.AttackingSummons))
            {
                counter++;
            }
        }

        return counter >= amount;
    }
    public bool HasDamagingSummonTrait(int amount)
    {
        int counter = 0;
        foreach (PassiveInstance instance in Traits)
        {
            foreach (PassiveEffect passiveEffect in instance.PassiveEffectList)
            {
                if (passiveEffect.IsSummonEnabler(ESummonType.AttackingSummons)) // Subtype not necessary
                {
                    counter++;
                }
            }
        }

        return counter >= amount;
    }

    /// <summary>
    /// With damagingAction true, only actions of subtype DamagingAction that carry the element
    /// count.
    /// </summary>
    public bool HasElementAction(EElement element, int amount, bool damagingAction = false)
    {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if (actionInstance.Action.Elements.Contains(element))
            {
                if(!damagingAction)
                {
                    counter++;
                }
                else
                {
                    if (actionInstance.Action.IsActionSubType(EActionSubType.DamagingAction))
                    {
                        counter++;
                    }
                }

            }
        }

        return counter >= amount;
    }

    /// <summary>
    /// Counts every applied-buff prefab of the type across non-temporary actions and all traits.
    /// Example: one action applying two such buffs counts 2.
    /// </summary>
    public bool CanApplyBuff(EBuffType buffType, int amount) {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
            {
                continue;
            }

            foreach (GameObject applicationBuffPrefab in actionInstance.Action.AppliedBuffs)
            {
                Buff buff = applicationBuffPrefab.GetComponent<Buff>();
                if (buff.BuffType == buffType)
                {
                    counter += 1;
                }
            }
        }

        foreach (PassiveInstance actionInstance in Traits)
        {
            foreach (GameObject applicationBuffPrefab in actionInstance.Trait.AppliedBuffs)
            {
                Buff buff = applicationBuffPrefab.GetComponent<Buff>();
                if (buff.BuffType == buffType)
                {
                    counter += 1;
                }
            }
        }
        return counter >= amount;
    }

    public bool CanApplyDamagingBuff(int amount) {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
            {
                continue;
            }

            foreach (GameObject applicationBuffPrefab in actionInstance.Action.AppliedBuffs)
            {
                Buff buff = applicationBuffPrefab.GetComponent<Buff>();
                if (buff.IsDamagingBuff)
                {
                    counter += 1;
                }
            }
        }

        foreach (PassiveInstance actionInstance in Traits)
        {
            foreach (GameObject applicationBuffPrefab in actionInstance.Trait.AppliedBuffs)
            {
                Buff buff = applicationBuffPrefab.GetComponent<Buff>();
                if (buff.IsDamagingBuff)
                {
                    counter += 1;
                }
            }
        }
        return counter >= amount;
    }

    /// <summary>
    /// Each skill counts at most once, however often the prefab appears in its AppliedBuffs.
    /// </summary>
    public bool CanApplySpecificBuff(GameObject buff, int amount) {
        int counter = 0;
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if(actionInstance.Action.AppliedBuffs.Contains(buff))
            {
                counter += 1;
            }
        }

        foreach (PassiveInstance actionInstance in Traits)
        {
            if (actionInstance.Trait.AppliedBuffs.Contains(buff))
            {
                counter += 1;
            }
        }
        return counter >= amount;
    }

    /// <summary>
    /// Actions count only through an ActionTriggerBuff component on the action, and traits only
    /// through a PassiveTriggerBuffEffect aimed at the same prefab.
    /// </summary>
    public bool CanTriggerSpecificBuff(GameObject buff)
    {
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            ActionTriggerBuff actionBuff = actionInstance.Action.GetComponent<ActionTriggerBuff>();

            if (actionBuff != null && actionBuff.Buff == buff)
            {
                return true;
            }
        }

        foreach (PassiveInstance actionInstance in Traits)
        {
            foreach (PassiveEffect passiveEffect in actionInstance.PassiveEffectList)
            {
                if (passiveEffect is PassiveTriggerBuffEffect effect && effect.BuffToTriggerEffect == buff)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Non-temporary actions are checked before traits, and the first purge enabler found returns
    /// true.
    /// </summary>
    public bool HasPurgeEnabler()
    {
        foreach (SkillInstance actionInstance in Actions)
        {
            if (actionInstance.IsTemporary)
                continue;

            if (actionInstance.Action.IsPurgeEnabler())
            {
                return true;
            }

        }

        foreach (PassiveInstance instance in Traits)
        {
            if (instance.Trait.IsPurgeEnabler())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the shift-aware type list and compares prefab references.
    /// </summary>
    public bool HasType(GameObject type)
    {
        return GetMonsterTypes().Contains(type);
    }
}
