/*
 * Base entry for the combat trigger stack. Each trigger counts its Duration down on every Update
 * and reports finished at zero or below. It can also tell whether it is the trigger currently
 * active.
 */
using UnityEngine;

public class CombatStackTrigger
{
    #region PROPERTIES
    public float Delay { get; set; }

    public float Duration { get; set; }

    public bool Started { get; set; }

    public Monster Monster { get; set; }

    public float Priority { get; set; }

    public bool DontRemoveOnDeath { get; set; }

    public bool IsSummonAction { get; set; }
    #endregion

    #region METHODS

    /// <summary>
    /// Virtual function to overwrite in child classes
    /// </summary>
    public virtual void Start() { }
    /// <summary>
    /// Counts down by frame time. With Duration 0.5 at 60 fps, about 30 updates pass before
    /// IsFinished holds.
    /// </summary>
    public virtual void Update() { Duration -= Time.deltaTime; }

    /// <summary>
    /// Virtual function to overwrite in child classes
    /// </summary>
    public virtual bool IsFinished() { return Duration <= 0f; }

    public bool IsCurrentTrigger ()
    {
       
        // A trigger with no monster is current only when it sits at index 0 of the timeline's
        // shared stack. With a monster, the monster's CurrentTrigger decides instead.
        if (Monster == null)
        {
            if (CombatTimeline.Instance.TriggerStack[0] == this)
                return true;
        }
        else
        {
            if (Monster.CurrentTrigger == this)
                return true;
        }
       
        return false;
    }
    #endregion
}
