/*
 * Runs the lurker encounter from dialogue. A reward amount is rolled on wake and handed to the
 * item dropper. Answering the question records the result and ends the event. The teeth reward is
 * spawned through the current interaction's dropper and reward object.
 */
using UnityEngine;


public class LurkerDialogueEventManager : NPCDialogueEventManager
{
    [Header("References - Self")]
    public GameObject RewardObject;
    public ItemDropper ItemDropper;

    [Header("Settings")]
    [SerializeField] private int RewardAmountMin;
    [SerializeField] private int RewardAmountMax;
    [Space]
    public int RewardAmount;

    void Awake()
    {
        // Rolls a reward between min and max inclusive. With min 3 and max 7 the difference is 4,
        // and a random value of 0.6 gives 2.4, rounded to 2, so the reward is 5.
        int difference = RewardAmountMax - RewardAmountMin;
        int randomAddition = Mathf.RoundToInt(Random.value * difference);
        RewardAmount = RewardAmountMin + randomAddition;
        ItemDropper.AmountToDrop = RewardAmount;
    }

    #region Methods - Interaction

    public void GrantLurkerTeeth()
    {
        // Acts on the current interaction rather than on this component; the cast throws if that
        // interaction isn't a lurker manager.
        LurkerDialogueEventManager lurkerManager = (LurkerDialogueEventManager)DialogueEventManager.CurrentInteraction;

        lurkerManager.RewardObject.SetActive(true);

        lurkerManager.ItemDropper.InstantiateLoot();
    }

    public void SetLurkerQuestionPassed(bool wasCorrect)
    {
        ExplorationController.Instance.SetPassedLurkerQuestion(wasCorrect);

        DialogueContainer currentDialogue = DialogueEventManager.CurrentInteraction.gameObject.GetComponent<DialogueInteractable>().Dialogue;
        ExplorationController.Instance.SetUnansweredLurkerQuestion(currentDialogue);

        EndEvent();
    }

    public void SetConditionIfNewQuestion()
    {
        LurkerDialogueEventManager lurkerManager = (LurkerDialogueEventManager)DialogueEventManager.CurrentInteraction;

        if (SaveFileManager.instance.WasLastLurkerQuestionCorrect())
        {
            lurkerManager.SetCurrentConditionSuccessful();
        }
        else
        {
            lurkerManager.SetCurrentConditionFailed();
        }
    }

    #endregion
}
