/*
 * Scatters loot around its object. InstantiateLoot spawns AmountToDrop copies of ItemToDrop at
 * this position and launches each with a random direction and force, posting the Wwise event once
 * per item.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Interactable))]
public class ItemDropper : MonoBehaviour
{
    public CollectibleLoot ItemToDrop;
    public float MinDropDistance = 16;
    public float MaxDropDistance = 48;
    public int AmountToDrop = 3;

    public AK.Wwise.Event wwiseEvent;

    public void InstantiateLoot()
    {
        if (ItemToDrop == null)
        {
            return;
        }

        for (int i = 0; i < AmountToDrop; i++)
        {
            CollectibleLoot item = Instantiate(ItemToDrop, transform.position, Quaternion.identity);
            // The direction comes from inside the unit circle and may be shorter than 1. The force
            // is a float between MinDropDistance and MaxDropDistance.
            Vector2 dropDirection = UnityEngine.Random.insideUnitCircle;
            float dropForce = UnityEngine.Random.Range(MinDropDistance, MaxDropDistance);

            item.Drop(dropDirection, dropForce);
            PlayWwiseEvent();
        }
    }

    private void PlayWwiseEvent()
    {
        // An assigned but invalid event is skipped silently; only a missing event is logged.
        if (wwiseEvent != null)
        {
            if (wwiseEvent.IsValid())
            {
                wwiseEvent.Post(gameObject);
            }
        }
        else
        {
            Debug.Log($"{gameObject.name} has no wwise event attached to it");
        }
    }
}
