/*
 * Tracks the buffs and debuffs on one monster as BuffInstance entries, each holding a stack count,
 * and runs gains, removals and lifecycle cleanups against that list. AddBuff turns placeholder
 * buffs (the affliction debuff and buffs with a RandomBuff) into concrete ones by calling itself.
 * It then checks resistance, adds stacks up to the buff's cap and notifies the skill managers of
 * both monsters; RemoveBuff is the path that the timed removals go through. The combat, turn and
 * action hooks are driven from outside in order: StartCombat fills the affliction pool,
 * StartAction marks temporary stacks and OnTurnEnd strips them. Previews snapshot the list with
 * StartPreview and restore it with ClearPreview, and several steps skip random rolls or events
 * while CombatStateManager reports a preview.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffManager : MonoBehaviour
{
  public Monster Monster { get; private set; }
  public delegate void OnBuffChangedMethod(BuffInstance buffInstance);
  public OnBuffChangedMethod OnBuffAdded;
  public OnBuffChangedMethod OnBuffRemoved;

  private List<BuffInstance> buffs;

  /// <summary>
  /// Snapshot of the buff list taken by StartPreview and written back by ClearPreview; it holds the
  /// same instance references.
  /// </summary>
  private List<BuffInstance> tempBuffs;

  // Wenn der Monstar ein Summon ist und Buffs hinzugefügt werden, werden diese auf den Owner gesetzt
  public List<BuffInstance> Buffs
  {
    get
    {
      if (Monster.IsSummon) return Monster.BuffManager.buffs;
      else return buffs;
    }
  }

  /// <summary>
  /// Pool of debuffs that an affliction applied by this monster can turn into; StartCombat rebuilds
  /// it, and AddBuff reads it from the source monster's manager.
  /// </summary>
  public List<Buff> PossibleAfflictionBuffs {  get; set; }
  /// <summary>
  /// The previous combat's pool, kept so StartCombat can fall back to it when no ally contributes
  /// an affliction buff.
  /// </summary>
  private List<Buff> previosPossibleAfflictionBuffs { get; set; }

  /// <summary>
  /// Sums the stacks of buff-type entries, so a buff at 3 stacks and one at 2 give 5, while
  /// TotalDifferentBuffs gives 2 for the same list.
  /// </summary>
  public int TotalBuffCount
  {
    get
    {
      int totalStacks = 0;
      foreach (BuffInstance buffInstance in buffs)
      {
        if (buffInstance.BuffType == EBuffType.Buff)
        {
          totalStacks += buffInstance.Stacks;
        }
      }
      return totalStacks;
    }
  }

  public int TotalDifferentBuffs
  {
    get
    {
      int count = 0;
      foreach (BuffInstance buffInstance in buffs)
      {
        if (buffInstance.BuffType == EBuffType.Buff)
        {
          count++;
        }
      }
      return count;
    }
  }

  /// <summary>
  /// Same stack sum as TotalBuffCount, taken over debuff-type entries.
  /// </summary>
  public int TotalDebuffCount
  {
    get
    {
      int totalStacks = 0;
      foreach (BuffInstance buffInstance in buffs)
      {
        if (buffInstance.BuffType == EBuffType.Debuff)
        {
          totalStacks += buffInstance.Stacks;
        }
      }
      return totalStacks;
    }
  }

  public int TotalDifferentDebuffs
  {
    get
    {
      int count = 0;
      foreach (BuffInstance buffInstance in buffs)
      {
        if (buffInstance.BuffType == EBuffType.Debuff)
        {
          count++;
        }
      }
      return count;
    }
  }

  private void Awake()
  {
    Monster = GetComponent<Monster>();
    buffs = new List<BuffInstance>();
    tempBuffs = new List<BuffInstance>();
    PossibleAfflictionBuffs = new List<Buff>();
    previosPossibleAfflictionBuffs = new List<Buff>();
  }

  /// <summary>
  /// Searches by reference and returns null when the buff is absent; AddBuff only creates an
  /// instance when this returns null, so each buff has a single entry.
  /// </summary>
  public BuffInstance GetBuff(Buff buff)
  {
    foreach (BuffInstance buffInstance in buffs)
    {
      if (buffInstance.Buff == buff)
      {
        return buffInstance;
      }
    }

    return null;
  }

  /// <summary>
  /// Returns 0 for an absent buff, so callers can treat a missing buff and an empty one alike.
  /// </summary>
  public int GetBuffStacks(Buff buff)
  {
    foreach (BuffInstance buffInstance in buffs)
    {
      if (buffInstance.Buff == buff)
      {
        return buffInstance.Stacks;
      }
    }

    return 0;
  }

  /// <summary>
  /// Counts stacks, not entries, across every instance whose buff has the given type.
  /// </summary>
  public int GetBuffTypeStacks(EBuffType eBuffType)
  {
    int totalBuffStacks = 0;
    foreach (BuffInstance buffInstance in buffs)
    {
      if (buffInstance.Buff.BuffType == eBuffType)
      {
        totalBuffStacks += buffInstance.Stacks;
      }
    }
    return totalBuffStacks;
  }
  /// <summary>
  /// Rolls a fresh debuff from AllDebuffs for each stack and adds it one stack at a time, so 3
  /// stacks may end as one debuff at 2 stacks and another at 1.
  /// </summary>
  public void AddRandomCoreDebuff(Monster sourceMonster, Referenceable source, int stacks)
  {
      for (int i = 0; i < stacks; i++)
      {
          Buff randomCoreDebuff = Utils.DetermineRandom(Prefabs.Instance.AllDebuffs);
          AddBuff(randomCoreDebuff, sourceMonster, source, 1);
      }
  }
  /// <summary>
  /// The gate order matters: aethermancers and monsters that cannot gain effects return before any
  /// roll, and resistance is checked only after placeholders are resolved, so each concrete buff
  /// gets its own resist check.
  /// </summary>
  public void AddBuff(Buff buff, Monster sourceMonster, Referenceable source = null, int stacks = 1)
  {
    if (Monster.IsAethermancer)
    {
      return;
    }

    if (!Monster.CanGainBuffsAndDebuffs)
    {
        return;
    }

    // Apply correct Affliction
    if (buff == Prefabs.Instance.AfflictionDebuff && !CombatStateManager.Instance.IsPreview)
    {
      // Each stack rolls a concrete debuff from the source monster's pool, and identical rolls are
      // grouped, so 3 stacks rolling A, B, A become one call for A with 2 stacks and one for B
      // with 1. During a preview this branch is skipped and the placeholder affliction itself is
      // added.
      Dictionary<Buff, int> buffsToAdd = new Dictionary<Buff, int>();
      for (int i = 0; i < stacks; i++)
      {
        Buff buffToAdd = Utils.DetermineRandom(sourceMonster.BuffManager.PossibleAfflictionBuffs);
        
        if(buffsToAdd.ContainsKey(buffToAdd))
        {
          buffsToAdd[buffToAdd] += 1;
        }
        else
        {
          buffsToAdd.Add(buffToAdd, 1);
        }
      }

      foreach(var buffToAdd in buffsToAdd)
      {
        AddBuff(buffToAdd.Key, sourceMonster, source, buffToAdd.Value);
      }

      return;
    }

    // Each stack of a RandomBuff placeholder picks a concrete buff and adds it on its own. When
    // the pick is the power buff, a temporary stack is also recorded, which StartAction and
    // OnTurnEnd later strip after a damaging action.
    if (buff.RandomBuff != null && !CombatStateManager.Instance.IsPreview)
    {
      for (int i = 0; i < stacks; i++)
      {
        Buff randomBuff = buff.RandomBuff.GetRandomBuff(Monster);
        AddBuff(randomBuff, sourceMonster, source, 1);

        if(randomBuff.gameObject == Prefabs.Instance.PowerBuff)
        {
            BuffInstance randomBuffInstance = GetBuff(randomBuff);
            if (randomBuffInstance != null)
              randomBuffInstance.TemporaryStacks += 1;
        }
      }

      return;
    }


    // Check if can add buff
    if (!Monster.SkillManager.CanApplyBuff(buff))
    {
      // A resisted buff only shows the text: no stacks are added, no hooks fire and stats are not
      // recalculated.
      Monster.Numbers.ShowText(Loca.TEXT("Resisted"), EDamageNumberType.Text);
      return;
    }

    //Inform source for early buff calls
    if (sourceMonster != null)
      sourceMonster.SkillManager.OnApplyBuffEarly(Monster, buff, ref stacks, source);

    // Show debuffs
    if (buff.BuffType == EBuffType.Debuff)
    {
      // Only debuffs pop a number here. By this point stacks already reflects any change made by
      // the source's early hook, which receives it by ref.
      Monster.Numbers.ShowBuff(buff, stacks);
    }

    // Runs the buff's own apply logic once per call, before the instance exists or its stacks
    // rise.
    buff.ApplyBuff(Monster);

    BuffInstance buffInstance = GetBuff(buff);
    // Hinzufügen?
    if (buffInstance == null)
    {
      buffInstance = new BuffInstance(buff, Monster);
      // New entries start at 0 stacks; the loop below fills them and records one source per added
      // stack.
      buffInstance.Stacks = 0;
      buffs.Add(buffInstance);

      // Trigger OnBuffAdded
      if(!CombatStateManager.Instance.IsPreview)OnBuffAdded?.Invoke(buffInstance);
    }

    // A max of -1 means there is no cap; otherwise stacks stop at the cap. With a cap of 5, 4
    // stacks held and 3 requested, only one stack is added, yet the hooks below still receive 3.
    for (int i = 0; i < stacks; i++)
    {
      if (buffInstance.Buff.GetMaxStackCount() == -1 || buffInstance.Stacks < buffInstance.Buff.GetMaxStackCount())
      {
        buffInstance.Stacks += 1;
        buffInstance.AddBuffSource(sourceMonster);
      }
    }

    if (sourceMonster != null)
      // Notify Skills from other monsters
      sourceMonster.SkillManager.OnApplyBuff(Monster, buff, stacks);

    Monster.SkillManager.OnGainBuff(buff, stacks, sourceMonster);

    // Stats are recalculated after every add that gets this far, so stat-changing buffs take
    // effect at once.
    Monster.Stats.Calculate(true);
  }

  /// <summary>
  /// A stackCount of -1 removes every stack. Removing more stacks than are held drives Stacks to 0
  /// or below, which drops the entry; the temporary and end-of-turn counts shrink by the same
  /// amount but are clamped at 0. Skill hooks fire even when stacks remain, and an absent buff only
  /// triggers the stat recalculation.
  /// </summary>
  public void RemoveBuff(Buff buff, int stackCount = 1, bool isConsume = false)
  {
    foreach (BuffInstance buffinstance in buffs)
    {
      if (buffinstance.Buff == buff)
      {
        if (stackCount == -1)
        {
          stackCount = buffinstance.Stacks;
        }
        // Sources are trimmed only when some were recorded.
        if(buffinstance.BuffSources.Count > 0)
          buffinstance.RemoveBuffSources(stackCount);
        buffinstance.Stacks -= stackCount;

        if (buffinstance.TemporaryStacks > 0)
        {
          buffinstance.TemporaryStacks = Mathf.Max(0, buffinstance.TemporaryStacks - stackCount);
        }

        if (buffinstance.BuffsToBeRemovedOnTurnEnd > 0)
        {
          buffinstance.BuffsToBeRemovedOnTurnEnd = Mathf.Max(0, buffinstance.BuffsToBeRemovedOnTurnEnd - stackCount);
        }

        if (buffinstance.Stacks <= 0)
        {
          // Trigger OnBuffRemoved
          if(!CombatStateManager.Instance.IsPreview) OnBuffRemoved?.Invoke(buffinstance);

          // Buff entfernen
          buffs.Remove(buffinstance);
        }

        if (isConsume)
        {
          Monster.SkillManager.OnConsumeBuff(buff, stackCount);
        }

        Monster.SkillManager.OnLoseBuff(buff, stackCount);
        // The entry may just have been removed from the list being enumerated, so leaving the loop
        // here keeps the enumerator from advancing over the changed list.
        break;
      }
    }

    Monster.Stats.Calculate(true);
  }

  /// <summary>
  /// Prefers a random crowd-control entry of the given type and falls back to any entry of that
  /// type. Only one stack is removed, and OnCleanseBuff fires for it. Returns the buff that was
  /// touched, or null when nothing matched or during a preview, where nothing changes.
  /// </summary>
  public Buff RemoveRandomBuff(EBuffType buffType)
  {
    if (CombatStateManager.Instance.IsPreview) return null;

    BuffInstance buffInstance = Utils.DetermineRandom(buffs, buff => buff.BuffType == buffType && buff.Buff.IsCrowdControl);

    if (buffInstance != null)
    {
      RemoveBuff(buffInstance.Buff);
      Monster.SkillManager.OnCleanseBuff(buffInstance.Buff);
      return buffInstance.Buff;
    }
    else
    {
      BuffInstance buffInstance2 = Utils.DetermineRandom(buffs, buff => buff.BuffType == buffType);
      if (buffInstance2 != null)
      {
        RemoveBuff(buffInstance2.Buff);
        Monster.SkillManager.OnCleanseBuff(buffInstance2.Buff);
      }

      if (buffInstance2 == null)
        return null;
      return buffInstance2.Buff;
    }
  }

  /// <summary>
  /// Fires OnBuffRemoved for every entry, without the preview check or skill hooks that RemoveBuff
  /// uses, then empties the list.
  /// </summary>
  public void RemoveAllBuffs()
  {
    foreach (BuffInstance buffInstance in buffs)
    {
      // Trigger OnBuffRemoved
      OnBuffRemoved?.Invoke(buffInstance);
    }

    buffs.Clear();

    Monster.Stats.Calculate(true);
  }

  public void OnTurnStart()
  {
    // remove buffs marked with remove at roundstart
    for (int i = buffs.Count - 1; i >= 0; i--)
    {
      // Walking from the end keeps indices valid when RemoveBuff drops an entry; all stacks go,
      // and the removal counts as a consume.
      if (buffs[i].Buff.RemoveAtRoundStart)
      {
        RemoveBuff(buffs[i].Buff, -1, true);
      }
    }
  }

  public void OnTurnEnd()
  {
    // remove buffs that are marked to be removed at the end of the turn
    for (int i = buffs.Count - 1; i >= 0; i--)
    {
      // StartAction copied the temporary count here, and only that many stacks are removed, so a
      // buff at 3 stacks with 1 temporary keeps 2.
      if (buffs[i].BuffsToBeRemovedOnTurnEnd > 0)
      {
        RemoveBuff(buffs[i].Buff, buffs[i].BuffsToBeRemovedOnTurnEnd, true);
      }
    }
  }

  public void StartAction(BaseAction action)
  {
    // Only damaging actions outside a preview mark temporary stacks, and each such action
    // overwrites the marked count rather than adding to it.
    if (action.IsActionSubType(EActionSubType.DamagingAction) && !CombatStateManager.Instance.IsPreview)
    {
      // mark stacks to be removed at the end of the turn
      foreach (BuffInstance buffInstance in buffs)
      {
        if (buffInstance.TemporaryStacks > 0)
        {
          buffInstance.BuffsToBeRemovedOnTurnEnd = buffInstance.TemporaryStacks;
        }
      }
    }
  }

  public void FinishAction()
  {
    // remove buffs marked with RemoveAfterAction
    for (int i = buffs.Count - 1; i >= 0; i--)
    {
      // Same backward walk as OnTurnStart, for buffs that end after the monster acts.
      if (buffs[i].Buff.RemovedAfterMonsterAction)
      {
        RemoveBuff(buffs[i].Buff, -1, true);
      }
    }
  }

  public void StartCombat()
  {
    // The current pool is saved first, because the rebuild clears it and may find nothing.
    previosPossibleAfflictionBuffs.Clear();
    previosPossibleAfflictionBuffs.AddRange(PossibleAfflictionBuffs);
    PossibleAfflictionBuffs.Clear();

    // Each monster type of each ally contributes its associated buff when that buff is an
    // affliction debuff, without duplicates; missing type entries are logged and skipped.
    foreach (Monster monsters in CombatController.Instance.GetAlliedMonsters(Monster))
    {
      foreach(var type in monsters.SkillManager.GetMonsterTypes())
      {
        if (type == null)
        {
          Debug.LogWarning("WARNING - " + Monster.GetName() + "'s Monster Types contain empty or missing elements");
          continue;
        }

        Buff buff = type.GetComponent<MonsterType>().AssociatedBuff;

        if (buff != null && buff.IsAfflictionDebuff && !PossibleAfflictionBuffs.Contains(buff))
        {
          PossibleAfflictionBuffs.Add(buff);
        }
      }

      // Add Altar Bleed as potential Affliction if own skill can apply it
      if(Monster.SkillManager.CanApplySpecificBuff(Prefabs.Instance.BleedDebuff, 1) && !PossibleAfflictionBuffs.Contains(Prefabs.Instance.BleedDebuff.GetComponent<Buff>()))
      {
        // This check looks at this monster's own skills, so it gives the same answer on every pass
        // of the ally loop, and the Contains guard adds bleed only once.
        PossibleAfflictionBuffs.Add(Prefabs.Instance.BleedDebuff.GetComponent<Buff>());
      }
    }

    // The fallback order is the previous combat's pool, else poison alone, so the pool ends
    // non-empty and affliction rolls have a candidate.
    if (PossibleAfflictionBuffs.Count == 0)
    {
      if (previosPossibleAfflictionBuffs.Count > 0)
      {
        PossibleAfflictionBuffs.AddRange(previosPossibleAfflictionBuffs);
      }
      else
    {
        PossibleAfflictionBuffs.Add(Prefabs.Instance.PoisonDebuff.GetComponent<Buff>());
      }
    }



  }

  /// <summary>
  /// Clears the list without OnBuffRemoved events and cleans the HUD directly, through the enemy
  /// health bar's buff view or the player HUD depending on ownership.
  /// </summary>
  public void EndCombat()
  {
    // Remove all Buffs
    buffs.Clear();

    if (!Monster.BelongsToPlayer)
      Monster.EnemyMonsterHUD.EnemyMonsterHealthBar.BuffView.CleanUp();
    else
      Monster.PlayerMonsterHUD.CleanUp();

    Monster.Stats.Calculate(true);
  }

  /// <summary>
  /// Must run before ClearPreview, because ClearPreview replaces the list with this snapshot;
  /// without one it empties the buffs.
  /// </summary>
  public void StartPreview()
  {
      tempBuffs.Clear();
      tempBuffs.AddRange(buffs);
  }

  public void ClearPreview()
  {
      buffs.Clear();
      buffs.AddRange(tempBuffs);
      tempBuffs.Clear();
      // Restoring the list brings back entries removed during the preview; then each restored
      // instance gets its own ClearPreview call.
      for (int i = 0; i < buffs.Count; i++)
      {
      buffs[i].ClearPreview();
      }
  }
}
