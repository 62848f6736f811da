/*
 * Every frame, mirrors the combat variables marked as displayed for one side as a row of trait
 * counters. Variables without a target appear on both sides. Counters are created on demand and
 * never destroyed, and unused ones are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatVariablesView : UIDisableBaseClass
{
    public float DistanceBetweenCounters = 40;
    public GameObject TraitCounterPrefab;
    public bool DisplaysPlayerTraits = true;
    private List<TraitCounter> Counters = new List<TraitCounter>();
    void Update()
    {
        int counterIndex = 0;
        foreach (var variable in CombatVariablesManager.Instance.Variables)
        {
            if (variable.IsDisplayed && (variable.Target == null || variable.Target.BelongsToPlayer == DisplaysPlayerTraits))
            {
                // A new counter goes at counterIndex times the spacing, e.g. the third one at 80
                // with the default of 40.
                if (counterIndex >= Counters.Count)
                {
                    GameObject counterGO = GameObject.Instantiate(TraitCounterPrefab, this.transform, true);
                    counterGO.transform.localPosition = new Vector3(counterIndex * DistanceBetweenCounters, 0, 0);
                    Counters.Add(counterGO.GetComponent<TraitCounter>());
                }

                // A variable missing its target or skill is switched off for good and takes no
                // slot, though a counter may already have been created for that slot.
                if (variable.Target == null || variable.Skill == null)
                    variable.IsDisplayed = false;
                else
                {
                    Counters[counterIndex].Show(variable);
                    counterIndex++;
                }
            }
        }

        for (int i = counterIndex; i < Counters.Count; ++i)
            Counters[i].Hide();

        // Runs after Show and Hide, so CanShow has the final say over whether any counter sprite
        // renders.
        Utils.SetAllSpriteRendererEnabled(gameObject, CanShow);
    }
}
