/*
 * Builds the queue of dialogue queues that a DialogueInteractable plays. In order, it adds an
 * optional pool dialogue from the character, a weighted random ordering of this component's
 * options, and the fixed dialogue. Picking draws without replacement, so after one generation only
 * the last option remains in DialogueOptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialoguePicker : MonoBehaviour
{
    [System.Serializable]
    public class DialogueOption
    {
        public DialogueContainer Dialogue;
        public int Probability;
    }

    public List<DialogueOption> DialogueOptions = new List<DialogueOption>();

    public void AddDialogueOption(DialogueContainer dialogue = null, int probability = 1)
    {
        DialogueOptions.Add(new DialogueOption { Dialogue = dialogue, Probability = probability });
        // Options stay sorted by ascending probability, which is the order PickDialogue walks them
        // in.
        OrderDialogueOptions();
    }

    public void DeleteDialogueOption(DialogueOption option)
    {
        DialogueOptions.Remove(option);
    }

    public void OrderDialogueOptions()
    {
        DialogueOptions = DialogueOptions.OrderBy(x => x.Probability).ToList();
    }

    public float GetPercentage(DialogueOption option)
    {
        float sum = 0;
        DialogueOptions.ForEach(x => sum += x.Probability);
        // For example, weights of 1 and 3 give 0.25 and 0.75.
        return option.Probability / sum;
    }

    public void PickDialogueForInteraction()
    {
        DialogueInteractable talkingComponent = GetComponent<DialogueInteractable>();
        // Returns early if there is no component or FullQueue is already built, so the queue is
        // built only once per interactable.
        if (talkingComponent == null || talkingComponent.FullQueue != null)
            return; 

        talkingComponent.FullQueue = new Queue<Queue<DialogueContainer>>();
        if (talkingComponent.UseDialoguePool)
        {
            Queue<DialogueContainer> poolDialogue = new Queue<DialogueContainer>();
            // A queue is added only if the character returns a non-null pool dialogue.
            DialogueContainer dialoguePoolOption = talkingComponent.DialogueCharacter.GetNextDialogue();

            if (dialoguePoolOption != null)
            {
                poolDialogue.Enqueue(dialoguePoolOption);
                talkingComponent.FullQueue.Enqueue(poolDialogue);
            }
        }
        if (talkingComponent.UseDialoguePicker)
            talkingComponent.FullQueue.Enqueue(GenerateDialogueQueue());

        if (talkingComponent.Dialogue != null)
        {
            Queue<DialogueContainer> queue = new Queue<DialogueContainer>();
            queue.Enqueue(talkingComponent.Dialogue);
            talkingComponent.FullQueue.Enqueue(queue);
        }
    }

    private Queue<DialogueContainer> GenerateDialogueQueue()
    {
        Queue<DialogueContainer> dialogueQueue = new Queue<DialogueContainer>();
        // The count is taken before picking because each pick shrinks DialogueOptions. With n
        // options the queue gets n dialogues, one per option.
        int totalSelections = DialogueOptions.Count;

        // Generation for the dialogue event group is stabilized before any random roll is made.
        LevelGenerator.Instance.StabilizeGeneration(of: GenerationGroup.DialogueEvents);
        for (int i = 0; i < totalSelections; ++i)
        {
            dialogueQueue.Enqueue(PickDialogue());
        }

        return dialogueQueue;
    }

    private DialogueContainer PickDialogue()
    {
        // The last remaining option is returned without being removed, so it stays in the list.
        if (DialogueOptions.Count is 1)
            return DialogueOptions[0].Dialogue;

        int sum = 0;
        DialogueOptions.ForEach(x => sum += x.Probability);

        // The roll falls between 0 and sum inclusive and is matched against cumulative weights.
        // With weights 1 and 3 (sum 4), a roll of 0 or 1 picks the first option. A roll of 2 to 4
        // drops to 1 to 3 after subtracting 1, and picks the second.
        int rollNumber = Mathf.RoundToInt(Random.value * sum);
        for (int index = 0; index < DialogueOptions.Count; ++index)
        {
            DialogueOption selectedOption = DialogueOptions[index];
            if (rollNumber <= selectedOption.Probability)
            {
                DialogueOptions.Remove(selectedOption);
                return selectedOption.Dialogue;
            }
            rollNumber -= selectedOption.Probability;
        }

        return null;
    }
}
