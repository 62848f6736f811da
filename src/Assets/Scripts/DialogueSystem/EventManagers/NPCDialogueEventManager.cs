/*
 * Provides the shared end-of-event flow for NPC dialogues. It pops the state layer, marks the
 * interactable used up, hides its minimap icon and swaps in the after-event dialogue. It then
 * records statistics by event kind and recalculates the stats of all active monsters. It also lets
 * dialogue resize the interaction trigger.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NPCDialogueEventManager : DialogueEventManager
{
    public DialogueContainer AfterEventDialogue;

    public override void AssignDialogueVariables()
    {
    }

    #region Methods - Interaction

    public virtual void EndEvent()
    {
        GameStateManager.Instance.RemoveStateLayer(this);

        DialogueInteractable dialogueInteractable = CurrentInteraction.gameObject.GetComponent<DialogueInteractable>();
        dialogueInteractable.WasUsedUp = true;
        Minimap.Instance.DisableInteractableIcon(CurrentInteraction.gameObject);
        // The after-event dialogue comes from the current interaction when it is an NPC manager,
        // otherwise from this component.
        NPCDialogueEventManager npcEventManager = CurrentInteraction as NPCDialogueEventManager;
        if (npcEventManager != null)
        {
            dialogueInteractable.Dialogue = npcEventManager.AfterEventDialogue;
        }
        else
        {
            dialogueInteractable.Dialogue = AfterEventDialogue;
        }

        if (CurrentInteraction is SmallEventDialogueEventManager)
        {
            SmallEventDialogueEventManager smallManager = CurrentInteraction as SmallEventDialogueEventManager;

            // Small event ID 1 is counted as an NPC interaction by character ID. Other small
            // events are counted as a small-event use, and only when CountStatisticOnEndEvent is
            // set.
            if (smallManager.SmallEventID == 1)
            {
                StatisticsManager.Instance.IncreaseStatistic(EStatistic.NPCInteraction, CurrentInteraction.GetComponent<DialogueInteractable>().DialogueCharacter.CharacterID);
            }
            else
            {
                // Hides the icon of the small event's first child, or of this component's own
                // object when it has no children.
                var interactableToDisable = smallManager.transform.childCount > 0
                ? smallManager.transform.GetChild(0).gameObject
                : base.gameObject;

                Minimap.Instance.DisableInteractableIcon(interactableToDisable);

                // Some Small Events (i.e. Obelisk only activate when used if amount of monster reached certain level)
                if (smallManager.CountStatisticOnEndEvent)
                {
                    StatisticsManager.Instance.IncreaseStatistic(EStatistic.SmallEventUsedCount,
                                                             ((SmallEventDialogueEventManager)CurrentInteraction).SmallEventID);
                }
            }

            smallManager.DisableHighlights(true);
        }
        else if (!(CurrentInteraction is CurrencyExchangeDialogueEventManager))
        {
            // Plain NPCs count an interaction; currency exchanges count nothing.
            StatisticsManager.Instance.IncreaseStatistic(EStatistic.NPCInteraction, CurrentInteraction.GetComponent<DialogueInteractable>().DialogueCharacter.CharacterID);
        }

        // Recalculates every active monster's stats so that changes made by the event take effect.
        MonsterManager.Instance.Active.ForEach(x => x.Stats.Calculate(true));
    }

    public void SetInteractionTriggerRadius(int newRadius)
    {
        List<CircleCollider2D> interactionColliders = new List<CircleCollider2D>(CurrentInteraction.gameObject.GetComponents<CircleCollider2D>().Where(x => x.isTrigger));

        // Only a single trigger circle is resized; zero or several triggers are logged and left
        // unchanged.
        if (interactionColliders.Count == 1)
        {
            interactionColliders.First().radius = (float)newRadius;
        }
        else
        {
            Debug.Log("Dialogue: Couldn't reset trigger, " + interactionColliders.Count.ToString() + " trigger found");
        }
    }

    #endregion
}
