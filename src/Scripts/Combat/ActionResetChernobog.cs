/*
 * Resets stagger state on a Chernobog target and its attached parts, then tries to respawn an arm.
 * The reset runs from a queue entry scheduled per target. The target must be a Chernobog, since
 * each access casts it.
 */
using UnityEngine;

public class ActionResetChernobog : ActionModifier
{
    public float ApplyDelay = 0;
    
    public override void StartAction()
    {
        AddQueueEntryPerTarget(AddModifyPoiseToQueue, action.Target, ApplyDelay);
    }
    
    public void AddModifyPoiseToQueue(Monster target, float delay)
    {
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(ResetPoiseAndSpawnArms), target, actionQueueTime);
    }
    
    void ResetPoiseAndSpawnArms(BaseAction action, Monster target)
    {
        ResetPoiseForTarget(target);

        // Each part is reset only if present; absent parts are skipped.
        var backArm = ((Chernobog)target).BackArm;
        if (backArm != null)
        {
            ResetPoiseForTarget(backArm);
        }
        
        var frontArm = ((Chernobog)target).FrontArm;
        if (frontArm != null)
        {
            ResetPoiseForTarget(frontArm);
        }
        
        var topCorrupted = ((Chernobog)target).TopCorruptedMonster;
        if (topCorrupted != null)
        {
            ResetPoiseForTarget(topCorrupted);
        }
        
        var botCorrupted = ((Chernobog)target).BotCorruptedMonster;
        if (botCorrupted != null)
        {
            ResetPoiseForTarget(botCorrupted);
        }
        
        ((Chernobog)target).RespawnOneArmIfPossible();
    }

    /// <summary>
    /// Clears the staggered flags, stops the monster's color tween, increments StaggerTypeCounter
    /// and refills every stagger entry to its MaxHits. It then rebuilds the poise view, which
    /// requires an enemy HUD.
    /// </summary>
    private static void ResetPoiseForTarget(Monster target)
    {
        target.Turn.WasStaggered = false;
        target.Turn.SpentTurnStaggered = false;
        ColorTween.EndTween(target.gameObject, false);
        target.SkillManager.StaggerTypeCounter++;
        foreach (var stagger in target.SkillManager.Stagger)
        {
            stagger.Init(stagger.MaxHits);
        }
        target.EnemyMonsterHUD.EnemyMonsterHealthBar.PoiseView.Init(target);
    }
    
    public override string GetDescription(SkillInstance skillInstance)
    {
        return string.Empty;
    }
}
