/*
 * Posts a monster projectile's start, approach, impact, end and extra indexed sounds on the
 * projectile's own GameObject. Start caches the owning Monster from the sibling Projectile
 * component, and the impact sound reads that owner's current action.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wwise_MonsterProjectile : MonoBehaviour
{
    public AK.Wwise.Event ProjectileStartEvent;
    public AK.Wwise.Event PrjectileApproachEvent;
    public AK.Wwise.Event ProjectileHitEvent;
    public AK.Wwise.Event ProjectileEndEvent;
    public List<AK.Wwise.Event> AdditionalEvents;

    Monster owner;
    private void Start()
    {
        owner = GetComponent<Projectile>().GetOwner();
    } 
    public void PlayStartSFX()
    {
        PostWwiseEvent(ProjectileStartEvent);
    }
    public void PlayApproachSFX()
    {
        PostWwiseEvent(PrjectileApproachEvent);
    }
    public void PlayImpactSFX()
    {
        // The hit sound plays only while the owner's current action is a DefaultAttack; for any
        // other action nothing is posted.
        if (owner.State.ActionInstance.Action.IsActionType(EActionType.DefaultAttack))
        {
            Debug.Log(owner.State.ActionInstance.Action.IsActionType(EActionType.DefaultAttack));
            PostWwiseEvent(ProjectileHitEvent);
        }
    }
    public void PlayEndSFX()
    {
        PostWwiseEvent(ProjectileEndEvent);
    }
    public void PlayAdditionalEvent(int index)
    {
        // The index has to fall inside AdditionalEvents, because List indexing throws otherwise.
        PostWwiseEvent(AdditionalEvents[index]);
    }
    void PostWwiseEvent(AK.Wwise.Event wwiseEvent)
    {
        // An unassigned event is logged, while an assigned but invalid one is skipped without a
        // log.
        if (wwiseEvent != null)
        {
            if (wwiseEvent.IsValid())
                wwiseEvent.Post(gameObject);
        }
        else
            Debug.Log($"{gameObject} can not post {wwiseEvent}. It is probably not assigned");
    }
}
