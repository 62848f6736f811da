/*
 * Schedules adding the Buff from the RedirectBuff prefab to each target, using ApplyDelay directly
 * as the queue time.
 */
using UnityEngine;

public class ActionProtect : ActionModifier
{
    public GameObject RedirectBuff;

    public float      ApplyDelay     = 0;
    
    public bool      OverrideTarget = false;
    
    [DrawIf("OverrideTarget", true)] 
    public ETargetType Target = ETargetType.SelfOrOwner;
    
    public override void StartAction()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(AddRedirectQueueEntry, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(AddRedirectQueueEntry, action.Target, ApplyDelay);
    }
    
    private void AddRedirectQueueEntry(Monster target, float delay)
    {
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(RedirectNextAttack), target, ApplyDelay);
    }

    void RedirectNextAttack(BaseAction action, Monster monster)
    {
        // RedirectBuff must carry a Buff component; that component is handed to the monster's
        // BuffManager, with no new instance created here.
        Buff instantiateAndInit = RedirectBuff.GetComponent<Buff>();

        monster.BuffManager.AddBuff(instantiateAndInit, monster, action);
    }

    public override string GetDescription(SkillInstance skillInstance)
    {
        return Loca.TEXT("Redirects the next attack which would target your allies to this monster.");
    }
}
