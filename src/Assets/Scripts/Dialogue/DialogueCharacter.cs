/*
 * A ScriptableObject asset for one dialogue character, holding its localised name, sprites, type
 * and pool of dialogue containers. GetNextDialogue gets its candidates from GetPossibleDialogues.
 * For a lurker still owed a question, that is only the unanswered question; otherwise it is the
 * pool entries whose own availability check passes. An empty result triggers one reset through
 * DialogueManager before giving up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName ="Custom/Dialogue/Character", fileName = "Character_Name")]
public class DialogueCharacter : ScriptableObject
{
    [SerializeField]
    private int ID;

    [SerializeField]
    [Localisation]
    private string characterName;

    [SerializeField]
    private Sprite characterSprite;

    [SerializeField]
    private Sprite explorationSprite;

    [SerializeField]
    private List<DialogueContainer> dialoguePool;

    [SerializeField]
    private DialogueContainer DialogueToUnlock;

    [SerializeField]
    private EDialogueCharacterType characterType;

    /// <summary>
    /// Resolves the stored name through Loca.TEXT on each read, while UnlocalizedCharacterName
    /// returns the stored value unchanged.
    /// </summary>
    public string CharacterName => Loca.TEXT(characterName);

    public Sprite CharacterSprite => characterSprite;
    public Sprite ExplorationSprite => explorationSprite;

    public bool IsMainCharacter => characterName.Contains("Siriux");

    /// <summary>
    /// Only used in Editor at the moment.
    /// </summary>
    public string UnlocalizedCharacterName => characterName;

    public int CharacterID => ID;

    public EDialogueCharacterType CharacterType => characterType;

    public DialogueCharacter(string characterName)
    {
        this.characterName = characterName;
    }

    public DialogueContainer GetNextDialogue()
    {
        var possibleDialogues = GetPossibleDialogues();

        // When nothing is possible, the repeatable pool is reset once and the query repeated; null
        // means the reset still produced no candidate.
        if (possibleDialogues.Count == 0)
        {
            DialogueManager.Instance.ResetRepeatableDialoguePoolFor(this);
            possibleDialogues = GetPossibleDialogues();

            if (possibleDialogues.Count == 0)
                return null;
        }

        // Ascending order puts the highest priority last, and only entries tied with it are kept,
        // so priorities 1, 3, 3 leave the two 3s.
        possibleDialogues = possibleDialogues.OrderBy(x => x.Priority).ToList();

        var highestPrio = possibleDialogues.Last().Priority;
        possibleDialogues = possibleDialogues.Where(x => x.Priority == highestPrio).ToList();

        // Picks among the tied candidates by rounding a random fraction of the last index; with
        // two candidates, a value below 0.5 gives index 0.
        return possibleDialogues[Mathf.RoundToInt(Random.value * (possibleDialogues.Count - 1))];
    }

    public bool DialoguePoolContains(int id)
    {
        // A missing pool counts as holding no IDs.
        if (dialoguePool == null)
            return false;

        return dialoguePool.Any(x => x.Id == id);
    }

    public bool CanBeUnlockedViaDialogue(out DialogueContainer dialogue)
    {
        dialogue = DialogueToUnlock;
        return dialogue != null;
    }

    public DialogueContainer GetDialogueToUnlock()
    {
        return DialogueToUnlock;
    }

    public List<int> GetAllDialoguePoolIDs()
    {
        var _return = new List<int>();

        for (int i = 0; i < dialoguePool.Count; i++)
        {
            _return.Add(dialoguePool[i].Id);
        }

        return _return;
    }

    private List<DialogueContainer> GetPossibleDialogues(bool forceRefresh = false)
    {
        // A lurker that has not passed its last question is limited to the unanswered question ID
        // from the save file.
        if (characterType == EDialogueCharacterType.Lurker && !ExplorationController.Instance.HasPassedLastLurkerQuestion())
        {
            int questionID = SaveFileManager.instance.GetUnansweredLurkerQuestionID();
            var dialogue = dialoguePool.Where(x => x.Id == questionID).ToList();

            // An ID of -1, or one absent from this pool, is logged and falls through to the
            // regular pool instead of returning an empty list.
            if (questionID == -1 || dialogue.Count == 0)
            {
                Debug.Log("Issue loading lurker question with ID: " + questionID);
            }
            else
                return dialogue;
        }

        // forceRefresh is passed on to each container's own availability check.
        return dialoguePool.Where(x => x.CheckIfRegularDialoguePossible(forceRefresh)).ToList();
    }
}
