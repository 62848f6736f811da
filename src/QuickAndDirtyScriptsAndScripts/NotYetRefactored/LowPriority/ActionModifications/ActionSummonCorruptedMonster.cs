/*
 * Turns the corruption on the action's target into a copy of that monster that fights on the enemy
 * side in one of two fixed slots. StartAction queues one SummonQueueItem per target after
 * SummonDelay, and when the queue runs it, the item finds this component and calls SummonMonster.
 * SummonMonster clears the target's corruption and spawns a fresh instance of the same monster. It
 * places the copy in whichever Chernobog slot, top or bottom, is still empty, and sizes its health
 * from the removed corruption. It then rebuilds the copy's skills, perks and buffs from the
 * original and adds the extra corruption perks and traits. The caster is always cast to Chernobog,
 * so the owner must be one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class ActionSummonCorruptedMonster : ActionModifier {
  public class SummonQueueItem : ActionQueueItem {
    public override void Execute(BaseAction action) {
      // The null-conditional makes the item do nothing if this component is missing from the
      // action; the item's own Target is not read, because SummonMonster takes its monster from
      // action.Target.
      action.GetComponent<ActionSummonCorruptedMonster>()?.SummonMonster(action, action.Caster);
    }
  }

  public float SummonDelay;

  public float HPMultiplier = 1.5f;

  public int MinimumSummonMonsterHealth = 1;

  public int MinimumSummonMonsterPoise = 1;

  public float PoiseDivider = 3f;

  public float PoiseCap = 16f;

  public Color ColorForCorruptedMonsters;

  public List<PerkInfos> AdditionalPerks;

  public List<Trait> AdditionalTraits;

  public override bool CanUseAction(Monster owner) {
    // A direct cast, so any owner that is not a Chernobog throws InvalidCastException here.
    Chernobog chernobog = (Chernobog)owner;
    // Usable while at least one of the two slots is empty; once both hold a monster, the action is
    // refused.
    if ((chernobog.TopCorruptedMonster == null) || (chernobog.BotCorruptedMonster == null)) {
      return true;
    }
    return false;
  }

  public override void StartAction() {
    // Previews return before queuing, so showing a preview never spawns a monster.
    if (IsPreview()) {
      return;
    }
    AddQueueEntryPerTarget(QueueSummon, action.Target, SummonDelay, 0.2f);
  }

  private void QueueSummon(Monster caster, float delay) {
    var queueitem = new SummonQueueItem();
    queueitem.Target = caster;
    action.AddToActionQueue(queueitem, delay);
  }

  public void SummonMonster(BaseAction action, Monster caster) {

    Monster monster = (Monster)action.Target;
    // Read before clearing, because this amount later sets the copy's health.
    int removedCorruption = monster.Stats.CurrentCorruption;
    monster.ModifyCorruption(-removedCorruption, ECorruptionSource.Any, false);

    // Decided before either slot is filled below: the top slot is used first, and the bottom slot
    // only when the top one is taken.
    bool isTop = ((Chernobog)caster).TopCorruptedMonster == null;

    // Instantiates the stored reference by ID rather than the live monster, so the copy starts
    // from base data and its state is rebuilt by hand below.
    Monster monsterComponent =
      Object.Instantiate(WorldData.Instance.GetReferenceable(monster.ID, false)).GetComponent<Monster>();
    monsterComponent.Shift = monster.Shift;
    monsterComponent.IsCopiedMonster = true;
    CombatController.Instance.Enemies.Add(monsterComponent);
    CombatController.Instance.AllMonsters.Add(monsterComponent);
    monsterComponent.BelongsToPlayer = false;
    // Registered in Enemies and AllMonsters before initialisation, and faces the caster's
    // direction.
    CombatController.Instance.InitMonster(monsterComponent, Action.Caster.MonsterDirection);
    monsterComponent.UseCustomCombatPosition = true;
    monsterComponent.CanResetOwnPoise = false;
    monsterComponent.CanGetMinions = false;
    monsterComponent.AI.ResetsPoiseNaturallyAfterTurnThree = false;
    monsterComponent.OverridePosition = (isTop)
      ? ((Chernobog)caster).TopCorruptedMonsterPosition
      : ((Chernobog)caster).BotCorruptedMonsterPosition;
    // Must follow the OverridePosition assignment so the placement lookup can use the chosen slot
    // position.
    monsterComponent.SetCombatPosition(CombatController.Instance.Placements
      .GetMonsterPosition(monsterComponent, 0, false, false));

    //Store new Monster for corruption outburst.
    if (isTop) {
      ((Chernobog)caster).TopCorruptedMonster = monsterComponent;
    }
    else {
      ((Chernobog)caster).BotCorruptedMonster = monsterComponent;
    }

    monsterComponent.Stats.HasBaseMaxHealthOverride = true;
    // Example: 7 corruption × 1.5 = 10.5, ceiling 11, so max health is 11; with 0 corruption the
    // result 0 is raised to MinimumSummonMonsterHealth.
    monsterComponent.Stats.BaseMaxHealthOverride
      = Math.Max((int)Math.Ceiling(removedCorruption * HPMultiplier), MinimumSummonMonsterHealth);
    // Recalculates the stats so the override takes effect before poise is derived from it.
    monsterComponent.Stats.Calculate(true);

    foreach (StaggerDefine newStagger in monsterComponent.SkillManager.StaggerDefines) {
      // Example: health 11 / PoiseDivider 3 = 3.67, ceiling 4 hits, never below
      // MinimumSummonMonsterPoise.
      int NewPoise =
        Math.Max((int)Math.Ceiling(monsterComponent.Stats.BaseMaxHealthOverride / PoiseDivider),
          MinimumSummonMonsterPoise);
      newStagger.SetHits(NewPoise, NewPoise);
    }
    // Remove AI actions
    monsterComponent.SkillManager.Actions.Clear();

    monsterComponent.SkillManager.Traits.Clear();

    monsterComponent.Stats.Perks.Clear();    

    // Cleared before relearning so the copy holds only the original's signature trait, assigned
    // below.
    monsterComponent.SkillManager.SignatureTraitInstance = null;
    // Copies each action the original currently knows, not the base prefab's list.
    monster.SkillManager.Actions.ForEach(skill => {
      monsterComponent.SkillManager.LearnSkill(skill.Action, notifyOthers: false);
    });
    
    //Learn the signature trait of the original monster.
    monsterComponent.SkillManager.SignatureTraitInstance = monsterComponent.SkillManager.LearnSkill(
        monster.SkillManager.GetSignatureTrait(EMonsterShift.Auto).GetComponent<BaseSkill>(), notifyOthers: false);;
    //Add all the monster perks
    monster.Stats.Perks.ForEach(perk => {
      // Keeps each perk's multiplier from the original.
      monsterComponent.Stats.AddPerk(perk.Perk, perk.Multiplier);
    });
    //Add buffs to the new corrupted monster
    monster.BuffManager.Buffs.ForEach(instance => {
      // Each buff is re-added with the same stack count, but with the copy as its source and this
      // action as the cause.
      monsterComponent.BuffManager.AddBuff(instance.Buff, monsterComponent, action, instance.Stacks);
    });
    //Add corruption perks
    foreach (PerkInfos addHealthModifier in AdditionalPerks) {
      monsterComponent.Stats.AddPerk(addHealthModifier);
    }

    //Add Corruption Traits
    foreach (Trait newTrait in AdditionalTraits) {
      monsterComponent.SkillManager.LearnSkill(newTrait.GetComponent<BaseSkill>(), notifyOthers: false);
    }

    // Runs after all learning so base skills are set up over the final skill set.
    monsterComponent.SkillManager.InitBaseSkills();

    CombatController.Instance.UpdateEnemyAuras();
    monsterComponent.SkillManager.OnCombatStart();

    // Tints the copy's sprite with the configured colour to mark it as corrupted.
    monsterComponent.Sprite.color = ColorForCorruptedMonsters;

    foreach (StaggerDefine StaggerPoiseOverride in monsterComponent.SkillManager.Stagger) {
      // Caps each stagger at PoiseCap, for example 20 max hits becomes 16 and 10 stays 10, and
      // makes it breakable by any element.
      int PoiseChange = (int)Math.Min(StaggerPoiseOverride.MaxHits, PoiseCap);
      StaggerPoiseOverride.SetHits(PoiseChange, PoiseChange);
      StaggerPoiseOverride.Element = EElement.Any;
    }
  }


  public override string GetDescription(SkillInstance skillInstance) {
    // A fixed placeholder text returned in place of a real description.
    return "You should not be able to see this. Please report this";

  }
}
