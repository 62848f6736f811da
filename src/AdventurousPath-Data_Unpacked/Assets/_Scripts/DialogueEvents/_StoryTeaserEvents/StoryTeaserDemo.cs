using System.Collections;
using UnityEngine;

// Drives the story teaser demo: a dialogue, a combat and further dialogue parts in between
public class StoryTeaserDemo : MonoBehaviour
{
    public static StoryTeaserDemo Instance { get; private set; }

    [Header("References")]
    public DialogueInteractable StoryDialogue;
    public MonsterGroup StoryEncounter;

    [Header("Settings")]
    public float BetweenDialoguesDuration = 1f;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void StartCombat()
    {
        StoryEncounter.StartCombat(false, null, true);
    }

    public void StartBetweenDialoguesPart()
    {
        StartCoroutine(BetweenDialogues());
    }

    private IEnumerator BetweenDialogues()
    {
        // wait for the running dialogue to close, then start the next part of it
        yield return new WaitUntil(() => GameStateManager.Instance.IsExploring);
        yield return new WaitForSeconds(BetweenDialoguesDuration);
        StoryDialogue.StartBaseInteraction();
    }
}
