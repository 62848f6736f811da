/*
 * Drives a two-character dialogue panel. Open shows the first node from the DialogueInteractable
 * and starts a timer that enables input only after OpenDuration. Each confirm runs the node's
 * close events, then either closes on the last node or passes the selected option to the
 * interactable and shows the node it returns. Close hides both sides, stops a pending open timer,
 * deactivates the object after CloseDuration unless another dialogue was opened meanwhile, and
 * invokes the close callback once. A null currentDialogue is the shared closed state that
 * OnConfirm, Close and the deactivation coroutine check.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Shows a dialogue: the two talking characters left and right, the text of the current node and its options.
/// Confirming picks the selected option (or continues) until the dialogue ends.
/// </summary>
public class DialogueDisplay : MonoBehaviour
{
    [Header("References - Self")]
    public DialogueCharacterDisplay LeftCharacter;
    public DialogueCharacterDisplay RightCharacter;

    public float OpenDuration { get; set; } = 0.3f;
    public float CloseDuration { get; set; } = 0.3f;

    private InputActions input;
    private DialogueInteractable currentDialogue;
    private DialogueDisplayData currentData;
    private UnityAction closeCallback;
    private bool isLastNode;
    private bool isAcceptingInput;
    private float optionsShownTime;
    private Coroutine openRoutine;

    private void Awake()
    {
        input = new InputActions();
        // Confirm is subscribed once here, but the action map is only enabled by
        // EnableInputAfterOpening, so presses during the open animation do nothing.
        input.Main.Confirm.started += _ => OnConfirmInput();
    }

    private void OnDestroy()
    {
        input.Disable();
        input.Dispose();
    }

    public void Open(DialogueInteractable dialogue, UnityAction closeCallback)
    {
        currentDialogue = dialogue;
        this.closeCallback = closeCallback;

        gameObject.SetActive(true);

        ShowData(dialogue.GetNextDialogue(), true);
        // For the first node, isLastNode comes from its options: a node with zero options ends the
        // dialogue on the next confirm.
        isLastNode = currentData.DialogueOptions.Length == 0;

        // Input is blocked again and any earlier open timer is replaced, so reopening during an
        // open animation waits the full OpenDuration again.
        isAcceptingInput = false;
        if (openRoutine != null)
        {
            StopCoroutine(openRoutine);
        }
        openRoutine = StartCoroutine(EnableInputAfterOpening());
    }

    public void Close()
    {
        if (currentDialogue == null)
        {
            return;
        }

        // Clearing currentDialogue first marks the display as closed, so repeated Close calls
        // return early and DeactivateAfterClosing can tell whether a new dialogue opened.
        currentDialogue = null;
        currentData = null;
        isAcceptingInput = false;
        input.Disable();

        // The dialogue may be closed while options are shown (a node event opened a shop or menu)
        LeftCharacter.SetDialogOptions(null);
        RightCharacter.SetDialogOptions(null);
        LeftCharacter.Hide(true);
        RightCharacter.Hide(true);

        if (openRoutine != null)
        {
            StopCoroutine(openRoutine);
            openRoutine = null;
        }
        StartCoroutine(DeactivateAfterClosing());

        // The field is cleared before the callback runs, so a callback that opens a new dialogue
        // keeps its own closeCallback and the old callback can't run twice.
        UnityAction callback = closeCallback;
        closeCallback = null;
        callback?.Invoke();
    }

    /// <summary>
    /// Continues the dialogue with the selected option (keyboard/gamepad confirm or a click on an option).
    /// </summary>
    public void OnConfirm()
    {
        if (currentDialogue == null || currentData == null)
        {
            return;
        }

        // Node close events run before the last-node check, so they fire on every confirm,
        // including the one that ends the dialogue.
        currentDialogue.TriggerNodeOnCloseEvents();

        if (isLastNode)
        {
            Close();
            return;
        }

        // Kept in a local so the code can detect whether SelectDialogueOption's events closed or
        // replaced currentDialogue.
        DialogueInteractable dialogue = currentDialogue;
        // A null options array counts as zero options.
        int optionsCount = currentData.DialogueOptions != null ? currentData.DialogueOptions.Length : 0;
        dialogue.SelectDialogueOption(GetSelectedDialogueOptionIndex(), optionsCount, out bool isEnd, out bool forceSkip);

        // The events of the node may have closed the dialogue already (shops, menus...)
        if (currentDialogue != dialogue)
        {
            return;
        }

        // Only an end that also forces a skip closes at once; a plain end shows one more node and
        // sets isLastNode, so the following confirm closes.
        if (isEnd && forceSkip)
        {
            Close();
            return;
        }

        isLastNode = isEnd;
        ShowData(dialogue.GetNextDialogue(), false);
    }

    public int GetSelectedDialogueOptionIndex()
    {
        DialogueCharacterDisplay speaker = GetSpeakingDisplay();
        // Falls back to index 0 when no node is shown.
        return speaker != null ? speaker.GetSelectedOption() : 0;
    }

    private void OnConfirmInput()
    {
        if (!isAcceptingInput)
        {
            return;
        }

        // Give the player a moment to read the options before one can be picked
        bool hasOptions = currentData != null && currentData.DialogueOptions != null && currentData.DialogueOptions.Length > 1;
        // The read delay applies only with more than one option; e.g. with a lock of 0.5 and
        // options shown at time 10.0, presses before 10.5 are ignored. Unscaled time keeps this
        // working at time scale 0.
        if (hasOptions && Time.unscaledTime - optionsShownTime < OptionsManager.Instance.DialogueOptionTimeLock)
        {
            return;
        }

        OnConfirm();
    }

    private void ShowData(DialogueDisplayData data, bool animate)
    {
        currentData = data;
        // Timestamp read by the option lock in OnConfirmInput; it restarts with every node shown.
        optionsShownTime = Time.unscaledTime;

        // ShowCharacterLeft picks the speaking side; the other side becomes the listener.
        DialogueCharacterDisplay speaker = data.ShowCharacterLeft ? LeftCharacter : RightCharacter;
        DialogueCharacterDisplay listener = data.ShowCharacterLeft ? RightCharacter : LeftCharacter;
        DialogueCharacter speakingCharacter = data.ShowCharacterLeft ? data.LeftCharacter : data.RightCharacter;
        DialogueCharacter listeningCharacter = data.ShowCharacterLeft ? data.RightCharacter : data.LeftCharacter;

        // When the speaking character is null, that display keeps the character it showed before.
        if (speakingCharacter != null)
        {
            speaker.SetCharacter(speakingCharacter);
        }

        // Choice events use the event text and option layout with its size flags; other nodes use
        // the normal dialogue box.
        if (data.IsChoiceEvent)
        {
            speaker.ShowChoiceEvent(animate, true);
            speaker.SetEventText(data.DialogueText, animate);
            speaker.SetEventOptions(data.DialogueOptions, data.AllOptionsSmall, data.LastOptionIsSmall);
        }
        else
        {
            speaker.ShowNormalDialogue(animate, true);
            speaker.SetDialogue(data.DialogueText, animate);
            speaker.SetDialogOptions(data.DialogueOptions);
        }

        // With no listening character, that side is hidden instead of shown as inactive.
        if (listeningCharacter != null)
        {
            listener.SetCharacter(listeningCharacter);
            listener.ShowInactive(animate, data.IsChoiceEvent);
        }
        else
        {
            listener.Hide(animate);
        }
    }

    private DialogueCharacterDisplay GetSpeakingDisplay()
    {
        if (currentData == null)
        {
            return null;
        }

        return currentData.ShowCharacterLeft ? LeftCharacter : RightCharacter;
    }

    private IEnumerator EnableInputAfterOpening()
    {
        // A realtime wait, so opening completes even at time scale 0.
        yield return new WaitForSecondsRealtime(OpenDuration);

        isAcceptingInput = true;
        input.Enable();
        // Cleared so that Close and Open know no timer is pending.
        openRoutine = null;
    }

    private IEnumerator DeactivateAfterClosing()
    {
        yield return new WaitForSecondsRealtime(CloseDuration);

        // Open doesn't stop this coroutine, so this check keeps a dialogue opened during the close
        // delay visible.
        if (currentDialogue == null)
        {
            gameObject.SetActive(false);
        }
    }
}
