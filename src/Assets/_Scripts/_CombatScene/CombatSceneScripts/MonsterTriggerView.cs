/*
 * Shows a short-lived icon above a monster for a triggered equipment, buff or skill, plays a Wwise
 * sound when it spawns, and destroys itself once VisibleDuration has passed. Init picks the sprite
 * and sets up the repeat counter. Views can be linked through Neighbour, and side offsets pass
 * along that chain. Update counts the lifetime and takes the view out of its manager's Triggers
 * list before destroying it.
 */
using System.Collections.Generic;
using AK.Wwise;
using TMPro;
using UnityEngine;
public class MonsterTriggerView : MonoBehaviour
{
    public float VisibleDuration;
    public float TimeExisting { get; set; }
    public SpriteRenderer Icon;
    public AK.Wwise.Event WwiseEvent;
    public int OffsetWhenMovedTop;
    public int OffsetWhenMovedToTheSide;
    public Vector3 DefaultOffset;
    public MonsterTriggerView Neighbour { get; set; }
    public MonsterTriggerManager TriggerManager { get; set; }
    public SkillInstance TriggerSource { get; set; }
    public GameObject WhiteCircle;
    public GameObject FullCircle;
    public TextMeshPro MultiTriggerCounter;
    
    public void Init(SkillInstance triggerSource, MonsterTriggerManager manager, int multiTriggerCounter)
    {
        TriggerManager = manager;
        TriggerSource = triggerSource;
        // The icon is chosen in this order: equipment uses its own icon or the fallback, buffs use
        // the action source's big icon or their own, and any other source tries the skill icon,
        // then the monster's trigger icon, then the fallback.
        if (triggerSource is EquipmentInstance equipment)
        {
            if (equipment.Equipment.Icon != null)
            {
                Icon.sprite = equipment.Equipment.Icon;
            }
            else
            {
                Icon.sprite = Prefabs.Instance.TraitTriggerFallback;
            }
            
            // Only the two SpriteRenderer components are removed, so equipment triggers show no
            // circles while the circle GameObjects stay in place.
            Destroy(WhiteCircle.GetComponent<SpriteRenderer>());
            Destroy(FullCircle.GetComponent<SpriteRenderer>());
        }
        else if(triggerSource is BuffInstance buff)
        {
            if (buff.ActionSource != null)
            {
                Icon.sprite = buff.ActionSource.GetBigIcon();
            }
            else
            {
                Icon.sprite = buff.GetIcon();
            }
        }
        else if (triggerSource.Skill != null && triggerSource.Skill.Icon != null)
        {
            Icon.sprite = triggerSource.Skill.Icon;
        }
        else if (manager.Monster.MonsterTriggerIcon != null)
        {
            Icon.sprite = manager.Monster.MonsterTriggerIcon;
        }
        else
        {
            Icon.sprite = Prefabs.Instance.TraitTriggerFallback;
        }

        // A count of 3 shows "3x". A count of 1 or less hides the text object.
        if (multiTriggerCounter > 1)
        {
            MultiTriggerCounter.text = multiTriggerCounter + "x";
        }
        else
        {
            MultiTriggerCounter.gameObject.SetActive(false);
        }
        PlaySound(manager.Monster.gameObject);
    }
    
    private void PlaySound(GameObject target)
    {
        // With no valid event set, nothing is posted and the missing event is only logged.
        if (WwiseEvent.IsValid())
            WwiseEvent.Post(target);
        else
            Debug.Log(gameObject + " has no Wwise Event set!");
    }

    public void SetNeighbour(MonsterTriggerView neighbour)
    {
        Neighbour = neighbour;
        OffsetForNeighbour();
    }

    /// <summary>
    /// Moves this view right by OffsetWhenMovedToTheSide, then recurses into Neighbour, so every
    /// view further along the chain shifts by the same amount.
    /// </summary>
    public void OffsetForNeighbour()
    {
        transform.position += new Vector3(OffsetWhenMovedToTheSide,0,0);
        if (Neighbour != null)
        {
            Neighbour.OffsetForNeighbour();
        }
    }
    public void OffsetUpwards()
    {
        // Also adds 1 on z.
        transform.position += new Vector3(0f, OffsetWhenMovedTop, 1);
    }
    public int GetNeighbourCount()
    {
        if (Neighbour == null)
        {
            return 0;
        }

        // For example, a view with two views chained after it returns 6, and a view with none
        // returns 0.
        return Neighbour.GetNeighbourCount() + 3; //3 is how many we need to switch to the other display
    }

    /// <summary>
    /// Walks the chain and returns true if other appears anywhere after this view. When Neighbour
    /// is null, the result is true only if other is also null.
    /// </summary>
    public bool IsNeighbourOf(MonsterTriggerView other)
    {
        if (Neighbour != null && Neighbour != other)
        {
            return Neighbour.IsNeighbourOf(other);
        }

        return Neighbour == other;
    }

    private void Update()
    {
        TimeExisting += Time.deltaTime;
        if (TimeExisting >= VisibleDuration)
        {
            // Removing the view first keeps the manager's list from holding a view whose
            // GameObject is destroyed at the end of this frame.
            TriggerManager.Triggers.Remove(this);
            Destroy(gameObject);
        }
    }
}
