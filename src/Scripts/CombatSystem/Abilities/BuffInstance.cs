using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps separate real and preview copies of stacks and sources, so combat previews never change
/// the real values.
/// </summary>
public class BuffInstance : PassiveInstance
{
    public override List<PassiveEffect> PassiveEffectList => Buff.PassiveEffectList;
    
    private List<Monster> buffSources;
    private List<Monster> previewBuffSources;

    //Different since each preview get its own number that is independent from the actual number
    private int stacks;
    private int previewStacks;
    private int temporaryStacks;
    
    //Temporary list for counting sources
    private List<Monster> sourceCountTempList = new List<Monster>(); 

    public EBuffType BuffType => Buff.BuffType;
    /// <summary>
    /// Returns the preview list while a preview runs, otherwise the real one.
    /// </summary>
    public List<Monster> BuffSources => CombatStateManager.Instance.IsPreview ? previewBuffSources : buffSources;

    public BaseAction ActionSource { get; set; } = null;

    public BuffInstance(Buff source, Monster owner) : base(source, owner)
    {
        buffSources = new List<Monster>();
        previewBuffSources = new List<Monster>();
    }

    public bool IsAttackElement()
    {
        foreach (var effect in PassiveEffectList)
        {
            if (effect is PassiveElementConversion)
                return true;
        }

        return false;
    }

    public void AddBuffSource(Monster monster)
    {
        //The preview list is always updated, the actual list only outside of preview
        previewBuffSources.Add(monster);
        if (!CombatStateManager.Instance.IsPreview)
        {
            buffSources.Add(monster);
        }
    }

    public void RemoveBuffSources(int count)
    {
        //The preview list is always updated, the actual list only outside of preview
        previewBuffSources.RemoveRange(0, Mathf.Min(count, previewBuffSources.Count));
        if (!CombatStateManager.Instance.IsPreview)
        {
            // Sources are removed from the front, oldest first, capped at the list length.
            buffSources.RemoveRange(0, Mathf.Min(count, buffSources.Count));
        }
        
    }

    /// <summary>
    /// Returns the source that appears most often. Ties go to the one seen first, and the result is
    /// null with no sources. The temp list is reused to avoid allocating on each call.
    /// </summary>
    public Monster GetMainSource()
    {
        sourceCountTempList.Clear();
        Monster mainSource = null;
        int mainSourceCount = 0;

        foreach (var source in BuffSources)
        {
            if (sourceCountTempList.Contains(source))
                continue;
            
            int sourceCount = BuffSources.Where(x => x == source).Count();
            sourceCountTempList.Add(source);
            
            if (sourceCount > mainSourceCount)
            {
                mainSource = source;
                mainSourceCount = sourceCount;
            }
        }

        return mainSource;
    }

    public override int Stacks
    {
        get
        {
            if(CombatStateManager.Instance.IsPreview)
                return previewStacks;
            return stacks;
        }
        set
        {
            //Preview has to be updated before checking if it's previewed, otherwise it would only be updated during preview!
            previewStacks = value;
            if (!CombatStateManager.Instance.IsPreview)
            {
                stacks = value;
            }
        }
        
    }

    public int BuffsToBeRemovedOnTurnEnd { get; set; } = 0;

    /// <summary>
    /// Writes during preview are dropped and there is no preview copy, so preview reads see the
    /// real value.
    /// </summary>
    public int TemporaryStacks
    {
        get => temporaryStacks;
        set
        {
            if (!CombatStateManager.Instance.IsPreview)
                temporaryStacks = value;
        }
    }

    /// <summary>
    /// Resets the preview state to the real values, discarding any preview changes.
    /// </summary>
    public void ClearPreview()
    {
        previewStacks = stacks;
        previewBuffSources.Clear(); 
        previewBuffSources.AddRange(buffSources);
    }
}
