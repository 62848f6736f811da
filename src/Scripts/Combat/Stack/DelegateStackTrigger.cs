/*
 * Wraps a callback of one of five signatures so it can sit on the combat trigger stack and run
 * when started. Each constructor stores one delegate together with the arguments that signature
 * needs. Start passes those stored arguments to whichever delegate is set. The inherited Duration
 * countdown then decides when the trigger finishes.
 */
using System.Collections.Generic;
using UnityEngine;

public class DelegateStackTrigger : CombatStackTrigger
{
    #region DELEGATES
    /// <summary>
    /// The five signatures differ only in what follows the acting monster: nothing, a target and
    /// multiplier, a target and passive instance, that plus an element list, or a target and
    /// action.
    /// </summary>
    public delegate void StackTriggerFunction(Monster monster);
    public delegate void StackTriggerFunction2(Monster monster, Monster target, float multiplier);
    public delegate void StackTriggerFunction3(Monster monster, Monster target, PassiveInstance instance);
    public delegate void StackTriggerFunction4(Monster monster, Monster target, PassiveInstance instance, List<EElement> elements);
    public delegate void StackTriggerFunction5(Monster monster, Monster target, BaseAction action);
    #endregion

    /// <summary>
    /// Stored call arguments. Each constructor fills only the ones its delegate uses, so the others
    /// keep their defaults of null or 0.
    /// </summary>
    Monster target;
    float multiplier;
    PassiveInstance instance;
    List<EElement> elements;
    BaseAction action;
    #region PROPERTIES
    public StackTriggerFunction Function { get; protected set; }
    public StackTriggerFunction2 Function2 { get; protected set; }
    public StackTriggerFunction3 Function3 { get; protected set; }
    public StackTriggerFunction4 Function4 { get; protected set; }
    public StackTriggerFunction5 Function5 { get; protected set; }
    #endregion

    /// <summary>
    /// Like each constructor here, this sets just one Function property, so Start picks exactly
    /// that delegate. Priority stays 0 and Started stays false.
    /// </summary>
    public DelegateStackTrigger(StackTriggerFunction function, Monster monster, float duration)
    {
        Duration = duration;
        Function = function;
        Monster = monster;
    }
    public DelegateStackTrigger(StackTriggerFunction2 function, Monster monster,  Monster target, float multiplier, float duration)
    {
        Duration = duration;
        Function2 = function;
        this.target = target;
        this.multiplier = multiplier;
        Monster = monster;
    }
    public DelegateStackTrigger(StackTriggerFunction3 function, Monster monster, Monster target, PassiveInstance instance,  float duration)
    {
        Duration = duration;
        Function3 = function;
        this.target = target;
        this.instance = instance;
        Monster = monster;
    }
    public DelegateStackTrigger(StackTriggerFunction4 function, Monster monster, Monster target, PassiveInstance instance, List<EElement> elements, float duration)
    {
        Duration = duration;
        Function4 = function;
        this.target = target;
        this.instance = instance;
        this.elements = elements;
        Monster = monster;
    }

    public DelegateStackTrigger(StackTriggerFunction5 function, Monster monster, Monster target, BaseAction action, float duration)
    {
        Duration = duration;
        Function5 = function;
        this.target = target;
        this.action = action;
        Monster = monster;
    }

    public override void Start()
    {
        // Delegates are checked in order from Function to Function5. If a subclass sets more than
        // one through the protected setters, only the first non-null one runs.
        if (Function != null)
            Function(Monster);
        else if (Function2 != null)
            Function2(Monster, target, multiplier);
        else if (Function3 != null)
            Function3(Monster, target, instance);
        else if (Function4 != null)
            Function4(Monster, target, instance, elements);
        else if (Function5 != null)
            Function5(Monster, target, action);
        else
            Debug.LogWarning($"No Function was set for the Delegate Stack Trigger! Instance: {instance}; ");
    }
}
