/*
 * Gives the owner a rotating element. At each round start it runs ChangeElementAction as an
 * irregular action that picks a new random element, swaps in the matching buff from ElementBuffs
 * and stores the element index in this instance's combat variable. Actions of the stored element
 * then queue one Wild aether for the owner. The change is announced by a popup on a boss's first
 * round and by a short action title otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PassiveTidesOfTheVoid : PassiveEffect
{
    public BaseAction ChangeElementAction;
    public List<Buff> ElementBuffs;
    [LocalisationAttribute, TextArea(2, 5)]
    public string ChangeElementText;
    [LocalisationAttribute]
    public string ChangeElementTextShort;

    protected override float TriggerDuration { get { return 0.0f; } }

    public override void OnRoundStart(PassiveInstance instance)
    {
        // Only the instance whose target is its own owner starts the element change.
        if (instance.Target == instance.Owner)
        {
            QueueTrigger(StartChangeElementAction, instance, instance.Owner, TriggerPrioExtraAction, 0, 1);
        }
    }

    public override void OnActionStarted(PassiveInstance instance, BaseAction action)
    {
        // The variable holds the element index written by the change actions below.
        if (action.IsElement((EElement)CombatVariablesManager.Instance.GetVariable(instance, null, "")))
        {
            QueueTrigger(GainAetherTrigger, instance, instance.Owner, TriggerPrioAether);
        }
    }

    private void GainAetherTrigger(Monster target, PassiveInstance instance, int param)
    {
        CombatController.Instance.GetAether(target).GenerateAether(target, new Aether(EElement.Wild,1), 0f);
    }

    public void StartChangeElementAction(Monster monster, PassiveInstance instance, int param)
    {
        // If the irregular action starts, it is flagged as not counting as an action, and a
        // wait-finish trigger is added to the timeline.
        SkillInstance irregularAction = monster.State.StartIrregularAction(instance, ChangeElementAction, monster);
        if (irregularAction != null)
        {
            monster.State.DoesntCountsAsAction = true;
            CombatTimeline.Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(monster, null));
        }
    }

    public override void IrregularActionInstanciated(PassiveInstance instance, BaseAction action)
    {
        DelegateQueueItem.TriggerQueueItem triggerAction;

        // Only a boss in round 1 gets the full popup; every other case shows the short title.
        if (instance.Owner.MonsterKind == EMonsterKind.Boss && CombatTimeline.Instance.CurrentRound == 1)
        {
            triggerAction = ActionChangeElementWithMessage;
        }
        else
        {
            triggerAction = ActionChangeElement;
        }

        action.AddToActionQueue(triggerAction, action.Caster, 0.1f);
    }

    private void ActionChangeElementWithMessage(BaseAction action, Monster target)
    {
        // The queue callback receives only the action and target, so the instance is recovered
        // from the caster's trait that matches this component.
        PassiveInstance instance = action.Caster.SkillManager.GetTrait(GetComponent<Trait>());

        int newElement = GetNewElement(instance);

        RemoveAndApplyBuff(instance, newElement);

        // Storing the element after the buff swap makes it the value that OnActionStarted checks
        // and that GetNewElement rerolls away from.
        CombatVariablesManager.Instance.SetVariable(instance, newElement);

        string title = ColorCodes.InfoText(instance.Trait.GetName());
        string description = ColorCodes.ReplaceTextHighlights(String.Format(Loca.Localize(ChangeElementText), ColorCodes.ElementString((EElement)newElement)));
        PopupController.Instance.Open(title, description, null, null, true);
    }

    private void ActionChangeElement(BaseAction action, Monster target)
    {
        PassiveInstance instance = action.Caster.SkillManager.GetTrait(GetComponent<Trait>());

        int newElement = GetNewElement(instance);

        RemoveAndApplyBuff(instance, newElement);

        CombatVariablesManager.Instance.SetVariable(instance, newElement);

        string title = ColorCodes.ElementString((EElement)newElement);
        CombatUIController.Instance.ActionTitle.Show(String.Format(Loca.Localize(ChangeElementTextShort), title));
    }

    private int GetNewElement(PassiveInstance trait)
    {
        CombatVariable element = CombatVariablesManager.Instance.GetCombatVariable(trait, null, "");

        // Integer Random.Range excludes the maximum, so candidates are 0 to 3. For example, a
        // stored 2 yields 0, 1 or 3, and without a variable any of the four is accepted.
        int newValue = UnityEngine.Random.Range(0, 4);

        while (element != null && newValue == element.Value)
        {
            newValue = UnityEngine.Random.Range(0, 4);
        }

        return newValue;
    }

    private void RemoveAndApplyBuff(PassiveInstance trait, int newElement)
    {
        // Clears each element buff the owner holds before the new one is added.
        foreach(Buff buff in ElementBuffs)
        {
            if (trait.Owner.BuffManager.GetBuffStacks(buff) > 0)
            {
                trait.Owner.BuffManager.RemoveBuff(buff);
            }
        }

        // Indexing by element requires ElementBuffs to hold at least four entries in element-id
        // order.
        trait.Owner.BuffManager.AddBuff(ElementBuffs[newElement], trait.Owner, trait.Source);
    }
}
