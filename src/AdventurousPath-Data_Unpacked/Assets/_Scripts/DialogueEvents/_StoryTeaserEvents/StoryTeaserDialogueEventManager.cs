/*
 * Forwards story teaser dialogue actions to the demo controller, and sets the dialogue display's
 * open and close timing.
 */
using UnityEngine;

public class StoryTeaserDialogueEventManager : DialogueEventManager
{
    public void StartSecondStoryTeaserPart()
    {
        StoryTeaserDemo.Instance.StartCombat();
    }

    public void StartBetweenDialogues(DialogueContainer dialogue)
    {
        // The next dialogue is set on the interaction before the demo part is started.
        CurrentInteraction.SetNextDialogue(dialogue);
        StoryTeaserDemo.Instance.StartBetweenDialoguesPart();
    }

    // Call before each part
    public void SetOpenAndCloseDuration(float duration)
    {
        UIController.Instance.DialogueDisplay.CloseDuration = duration;
        UIController.Instance.DialogueDisplay.OpenDuration = duration;
    }
}
