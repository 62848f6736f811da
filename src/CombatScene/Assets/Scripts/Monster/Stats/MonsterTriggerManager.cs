/*
 * Spawns floating trigger popups above a monster when a trait, equipment, perk, meta upgrade or
 * action-sourced buff fires. It keeps every popup it spawns in Triggers so that later popups can
 * be skipped as duplicates, placed side by side or pushed upward.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterTriggerManager : MonoBehaviour
{
    public List<MonsterTriggerView> Triggers { get; set; }
    public Monster Monster { get; set; }

    private void Start()
    {
        Triggers = new List<MonsterTriggerView>();
        Monster = GetComponent<Monster>();
    }

    public void ShowTrigger(SkillInstance triggerSource, int multiTriggerCounter = 1)
    {
        if (CombatStateManager.Instance.IsPreview)
            return;

        if (!ShouldShowTrigger(triggerSource))
            return;

        foreach (MonsterTriggerView trigger in Triggers)
        {
            // A popup from the same source that is younger than 0.6 seconds suppresses a new one,
            // so repeated firing in one burst shows only once.
            if (trigger.TriggerSource == triggerSource && trigger.TimeExisting < .6f)
            {
                return;
            }
        }

        MonsterTriggerView instance = Instantiate(Prefabs.Instance.MonsterTriggerView).GetComponent<MonsterTriggerView>();
        instance.Init(triggerSource, this, multiTriggerCounter);
        instance.transform.position = Monster.GetCenterPosition() + Monster.GetTopOffset() + instance.DefaultOffset;

        foreach (MonsterTriggerView trigger in Triggers)
        {
            // Popups spawned within 0.1 seconds of each other form a horizontal chain: the new one
            // attaches to a free end and shifts left by its offset times the chain length, e.g.
            // two neighbours move it two offsets left.
            if (trigger.TimeExisting < .1f && trigger.Neighbour == null)
            {
                trigger.SetNeighbour(instance);
                int neighbourCount = trigger.GetNeighbourCount();
                instance.transform.position = instance.transform.position + new Vector3(-instance.OffsetWhenMovedToTheSide * neighbourCount, 0, 0);
                break;
            }
        }
        foreach (MonsterTriggerView trigger in Triggers)
        {
            // Every popup outside the new popup's chain moves up to make room.
            if (!trigger.IsNeighbourOf(instance))
            {
                trigger.OffsetUpwards();
            }
        }

        Triggers.Add(instance);
        VFX.Play(Prefabs.Instance.VFXMonsterTrigger, Monster);
    }

    private bool ShouldShowTrigger(SkillInstance triggerSource)
    {
        if (triggerSource.Source is Trait || triggerSource.Source is Equipment || triggerSource.Source is Perk || triggerSource.Source is MetaUpgrade)
            return true;

        // A buff only shows when its instance records an action source.
        if (triggerSource.Source is Buff && ((BuffInstance)triggerSource).ActionSource != null)
            return true;

        return false;
    }
}
