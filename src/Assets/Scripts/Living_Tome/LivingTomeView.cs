using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Living Tome above a monster: one slot per aether the tome can hold, filled as the owner consumes aether (PassiveLivingTome).
/// </summary>
public class LivingTomeView : MonoBehaviour
{
    public List<LivingTomeAether> AetherSlots;

    /// <summary>
    /// Fills as many slots of each element as the tome has collected of it.
    /// </summary>
    public void UpdateFilledState(PassiveInstance instance)
    {
        Dictionary<EElement, int> collected = new Dictionary<EElement, int>();
        foreach (LivingTomeAether slot in AetherSlots)
        {
            if (!collected.ContainsKey(slot.Element))
            {
                collected[slot.Element] = CombatVariablesManager.Instance.GetVariable(instance, ((int)slot.Element).ToString());
            }

            if (collected[slot.Element] > 0)
            {
                collected[slot.Element]--;
                if (!slot.IsFilled)
                {
                    slot.FillAether();
                }
            }
        }
    }

    public void ClearFilledState()
    {
        foreach (LivingTomeAether slot in AetherSlots)
        {
            slot.ClearAether();
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        foreach (LivingTomeAether slot in AetherSlots)
        {
            slot.Show();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
