/*
 * Queues a poise change per target and, when the entry runs, applies one of three modes chosen by
 * the nested EModifyType. The modes are a full reset, a fixed number of single removals, or a
 * removal count derived from Aether Blitz settings. Each removal takes the element with the most
 * poise at that moment and plays that element's VFX. The modifier supplies no tooltip text.
 */
using UnityEngine;

public class ActionModifyPoise : ActionModifier
{
    /// <summary>
    /// Nested enum; inside this class it hides any outer type of the same name.
    /// </summary>
    public enum EModifyType
    {
        ResetPoise,
        RemovePoise,
        RemovePoiseVoidBlitz,
    }

    public EModifyType ModifyType;

    /// <summary>
    /// Only RemovePoise reads this count.
    /// </summary>
    [DrawIf("ModifyType", EModifyType.RemovePoise)]
    public int ModifyAmount = 0;
    
    public float ApplyDelay = 0;
    
    public bool      OverrideTarget = false;
    
    [DrawIf("OverrideTarget", true)] 
    public ETargetType Target = ETargetType.SelfOrOwner;
    
    public override void StartAction()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(AddModifyPoiseToQueue, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(AddModifyPoiseToQueue, action.Target, ApplyDelay);
    }
    
    public void AddModifyPoiseToQueue(Monster target, float delay)
    {
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(ModifyPoise), target, actionQueueTime);
    }

    void ModifyPoise(BaseAction action, Monster target)
    {
        if (ModifyType == EModifyType.ResetPoise)
        {
            target.ResetPoise();
        }
        else if (ModifyType == EModifyType.RemovePoise)
        {
            // Each pass picks the highest element again, so with an amount of 2 the removals can
            // land on two different elements.
            for (int i = 0; i < ModifyAmount; i++)
            {
                EElement polarisetype = target.Turn.GetHighestPoiseElement(true);
                // The removal is credited to the Aethermancer, and the queued action is passed
                // along.
                target.Turn.RemovePoise(CombatController.Instance.Aethermancer, action, false, 0, new() { polarisetype });
                
                // The VFX array is indexed by the element's enum value, so it needs an entry for
                // every element that can be picked.
                VFX.Play(Prefabs.Instance.VFXRemovePoise[(int)polarisetype], target);
            }
        }
        else if (ModifyType == EModifyType.RemovePoiseVoidBlitz)
        {
            // For example, base damage 2 plus a void blitz bonus of 1, plus a height bonus of 1
            // when the player had height advantage, gives 4 removals.
            int poiseRemoveAmount = GameplaySettings.Instance.BaseAetherBlitzDamage + MonsterManager.Instance.AethermancerMonster.SkillManager.GetVoidBlitzBonus();

            if (CombatController.Instance.PlayerHadHeightAdvantage)
            {
                poiseRemoveAmount += GameplaySettings.Instance.AetherBlitzHeightAdvantageDamage;
            }
            
            for (int i = 0; i < poiseRemoveAmount; i++)
            {
                EElement polarisetype = target.Turn.GetHighestPoiseElement();
                target.Turn.RemovePoise(CombatController.Instance.Aethermancer, action, false, 0, new() { polarisetype });
                
                VFX.Play(Prefabs.Instance.VFXRemovePoise[(int)polarisetype], target);
            }
        }
    }
    
    public override string GetDescription(SkillInstance skillInstance)
    {
        return string.Empty;
    }
}
