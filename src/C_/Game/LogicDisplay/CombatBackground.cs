/*
 * Switches the combat backdrop: exactly one background object from a serialized list is active at
 * a time, chosen by index or by the area it is tagged with.
 */
using System;
using UnityEngine;

public class CombatBackground : MonoBehaviour
{
    [SerializeField] private CombatBackgroundInstance[] backgrounds;

    public void SetBackgroundActive(EArea area)
    {
        SetBackgroundActive(GetAreaIndex(area));
    }
    
    public void SetBackgroundActive(int index)
    {
        // Every background is turned off first, so a previously active one never stays on
        // alongside the new one.
        DeactivateAllBackgrounds();
        backgrounds[index].BackgroundObject.SetActive(true);
    }

    public System.Collections.Generic.List<string> GetAvailableBackgroundNames()
    {
        var result = new System.Collections.Generic.List<string>();
        foreach (var inst in backgrounds)
        {
            result.Add(inst.BackgroundObject.name);
        }
        return result;
    }

    private void DeactivateAllBackgrounds()
    {
        foreach (var combatBackgroundInstance in backgrounds)
        {
            combatBackgroundInstance.BackgroundObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the first instance whose Areas list contains the area.
    /// </summary>
    private int GetAreaIndex(EArea area)
    {
        foreach (var combatBackgroundInstance in backgrounds)
        {
            foreach (var backgroundArea in combatBackgroundInstance.Areas)
            {
                if (backgroundArea == area)
                {
                    return Array.IndexOf(backgrounds, combatBackgroundInstance);
                }
            }
        }
        Debug.LogWarning(
            $"No background for area {area} has been specified. Activating default");
        // An area with no match falls back to index 1, so the list needs at least two entries.
        return 1;
    }

    [Serializable]
    public class CombatBackgroundInstance
    {
        [field: SerializeField] public EArea[] Areas { get; private set; }
        [field: SerializeField] public GameObject BackgroundObject { get; private set; }
    }
}
