/*
 * Executes a queued action by passing it and Target to TriggerQueueItemDelegate, which must be
 * assigned before Execute runs.
 */
using UnityEngine;

public class DelegateQueueItem : ActionQueueItem
{
    public delegate void TriggerQueueItem(BaseAction action, Monster target);
    public TriggerQueueItem TriggerQueueItemDelegate { get; set; }

    public override void Execute(BaseAction action)
    {
        TriggerQueueItemDelegate(action, Target);
    }
}
