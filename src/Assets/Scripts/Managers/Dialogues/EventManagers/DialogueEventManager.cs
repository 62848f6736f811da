using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

#region CLAUDE_CONTEXT
// Assembly: Assembly-CSharp | Namespace: global | File: Assets/Scripts/Managers/Dialogues/EventManagers/DialogueEventManager.cs
// Declared types: class DialogueEventManager : MonoBehaviour
#endregion
public class DialogueEventManager : MonoBehaviour
{
    /// <summary>
    /// Holds one entry per choice plus that node's extra choice data. It can grow faster than
    /// PreviousSelectionIndex, so handlers index from the end.
    /// </summary>
    public List<object> PreviousSelection = new List<object>();
    public List<int> PreviousSelectionIndex = new List<int>();
    public int CurrentSelectionIndex;
    public List<object> CurrentOptions;
    public bool InteractionConditionSuccessful;
    public float CameraMoveDuration = 0.5f;
    public List<GameObject> CameraTargets;
    private Coroutine cameraTargetCoroutine;
    /// <summary>
    /// -1 means no camera target is followed.
    /// </summary>
    private int currentFollowIndex = -1;
    private Dictionary<DialogueNodeData, int> selectionCountDuringDialogue = new Dictionary<DialogueNodeData, int>();
    private Dictionary<DialogueNodeData, int> selectionIndexCountDuringDialogue = new Dictionary<DialogueNodeData, int>();

    /// <summary>
    /// Static and shared by every manager. Event handlers act on this rather than on the instance
    /// that received the call.
    /// </summary>
    public static DialogueEventManager CurrentInteraction { get; private set; }

    private void OnEnable()
    {
        // Requires a DialogueInteractable on the same object.
        GetComponent<DialogueInteractable>().OnStartInteraction.AddListener(UpdateCurrentInteraction);
    }

    public void UpdateCurrentInteraction()
    {
        CurrentInteraction = this;
        // Fresh maps, so go-back points from an earlier dialogue don't carry over.
        selectionCountDuringDialogue = new Dictionary<DialogueNodeData, int>();
        selectionIndexCountDuringDialogue = new Dictionary<DialogueNodeData, int>();
    }

    public void OffsetPosition(Vector3 offset)
    {
        CurrentInteraction.transform.position += offset;
    }

    public void FlipX()
    {
        CurrentInteraction.transform.localScale = new Vector3(CurrentInteraction.transform.localScale.x * -1, CurrentInteraction.transform.localScale.y, CurrentInteraction.transform.localScale.z);
    }

    public void FlipY()
    {
        CurrentInteraction.transform.localScale = new Vector3(CurrentInteraction.transform.localScale.x, CurrentInteraction.transform.localScale.y * -1, CurrentInteraction.transform.localScale.z);
    }

    public void SetActive(bool isActive)
    {
        CurrentInteraction.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// CheckIfCameraTargetIsValid returns true when the target is invalid, hence the early return.
    /// </summary>
    public void FollowTarget(int index)
    {
        // early out if index or camera target array is not valid
        if (CheckIfCameraTargetIsValid(index)) return;

        // if this rather uncommon case happens - use PositionOverride instead of a js Party
        if (CurrentInteraction.cameraTargetCoroutine != null)
        {
            Debug.LogError("Currently already following a target. Please cancel the follow before you select a new Target!");
            return;
        }
        // stop the current follow
        CameraController.Instance.StopFollowingTarget();

        // move to target using the moveWithDelay of the controller
        CurrentInteraction.currentFollowIndex = index;
        CurrentInteraction.cameraTargetCoroutine = CameraController.Instance.MoveToPosition(CurrentInteraction.CameraTargets[index].transform.position, CameraMoveDuration, true, false);
    }

    /// <summary>
    /// The index must match the one passed to FollowTarget. Otherwise the camera keeps its current
    /// target.
    /// </summary>
    public void StopFollowTarget(int index)
    {
        // early out if index or camera target array is not valid
        if (CheckIfCameraTargetIsValid(index)) return;

        // pressing f closer to the npc while moving closer and when the script carries multiple follows can result in the Camera still following them after this command
        // As such I will prevent this from running if the target we intend to stop is not the one we are currently following
        if (CurrentInteraction.currentFollowIndex != index)
        {
            Debug.LogError("This is not the index we are currently following!");
            return;
        }

        // follow the player again
        CameraController.Instance.StartFollowingTarget(false);

        // reset current index and stop the moveWithDelay function of the camera controller - if not nulled, follow is not possible again and causes the error at the top of the function
        CurrentInteraction.currentFollowIndex = -1;

        // Likely doesn't change much since the coroutine pretty much just follows until the player moves
        if (CurrentInteraction.cameraTargetCoroutine != null)
        {
            StopCoroutine(CurrentInteraction.cameraTargetCoroutine);
            CurrentInteraction.cameraTargetCoroutine = null;
        }
    }

    /// <summary>
    /// Returns true for an invalid target: a null list, or an index at or beyond Count.
    /// </summary>
    private bool CheckIfCameraTargetIsValid(int index)
    {
        if (CurrentInteraction.CameraTargets == null)
        {
            Debug.LogError("Camera Targets was null!");
            return true;
        }

        if (CurrentInteraction.CameraTargets.Count <= index)
        {
            Debug.LogError($"Camera Targets does not have enough Elements (currently: {CurrentInteraction.CameraTargets.Count}) for the index: {index}!");
            return true;
        }

        return false;
    }

    public void SetNextDialogue(DialogueContainer dialogue)
    {
        CurrentInteraction.GetComponent<DialogueInteractable>().Dialogue = dialogue;
    }

    public void SetCurrentSelectionIndex()
    {
        CurrentInteraction.CurrentSelectionIndex = UIController.Instance.DialogueDisplay.GetSelectedDialogueOptionIndex();
    }

    /// <summary>
    /// One choice adds one index entry but 1 + AdditionalChoiceData.Count selections. An option
    /// with two extras adds three selections.
    /// </summary>
    public void SetPreviousSelection()
    {
        // Get the current node
        DialogueNodeData currentNode = CurrentInteraction.gameObject.GetComponent<DialogueInteractable>().GetCurrentNode();

        // Sanity checks - if no index for the node was found or the node has no options - skip this
        if (CurrentInteraction.CurrentOptions.Count == 0 || CurrentInteraction.CurrentSelectionIndex >= CurrentInteraction.CurrentOptions.Count) return;

        // Get the selection index
        object currentOption = CurrentInteraction.CurrentOptions[CurrentInteraction.CurrentSelectionIndex];

        // save node index to index list
        CurrentInteraction.PreviousSelectionIndex.Add(CurrentInteraction.CurrentSelectionIndex);
        // save selection to list
        CurrentInteraction.PreviousSelection.Add(currentOption);
        // save additional node choices to list
        CurrentInteraction.PreviousSelection.AddRange(currentNode.AdditionalChoiceData);
    }

    public object GetPreviousChoice()
    {
        if (CurrentInteraction.PreviousSelection.Count == 0) return null;

        return CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];
    }

    public void ResetFormerSelections()
    {
        if (CurrentInteraction.PreviousSelection != null) CurrentInteraction.PreviousSelection.Clear();
        if (CurrentInteraction.PreviousSelectionIndex != null) CurrentInteraction.PreviousSelectionIndex.Clear();
        // also clear all exit points (fallback)
        if (CurrentInteraction.selectionCountDuringDialogue != null) CurrentInteraction.selectionCountDuringDialogue.Clear();
        if (CurrentInteraction.selectionIndexCountDuringDialogue != null) CurrentInteraction.selectionIndexCountDuringDialogue.Clear();
    }
    
    public void ResetCurrentSelection()
    {
        if (CurrentInteraction.CurrentOptions != null) CurrentInteraction.CurrentOptions.Clear();
    }

    /// <summary>
    /// Negative indexes count from the end: with 4 entries, -1 gives entry 3. Indexes past the end
    /// return null. Below -Count it throws.
    /// </summary>
    public object GetSelection(int index)
    {
        if (index > PreviousSelection.Count - 1) return null;
        else if (index < 0) return PreviousSelection[PreviousSelection.Count + index];
        return PreviousSelection[index];
    }

    public string GetSelectionString(int index)
    {
        return PreviousSelection[index].ToString();
    }

    public void SetCurrentConditionSuccessful()
    {
        CurrentInteraction.InteractionConditionSuccessful = true;
    }

    public void SetCurrentConditionFailed()
    {
        CurrentInteraction.InteractionConditionSuccessful = false;
    }

    public void DetermineCurrentConditionSuccessful(float chance)
    {
        // Random.value spans 0 to 1 inclusive, so a chance of 1 always succeeds and 0.25 succeeds
        // about a quarter of the time.
        CurrentInteraction.InteractionConditionSuccessful = Random.value <= chance;
    }

    /// <summary>
    /// The field must be a public int. Any other type falls into the catch, and a stored -1 reads
    /// the same as a failure.
    /// </summary>
    public int GetVariableInt(string variableName)
    {
        try
        {
            object variableType = (int)CurrentInteraction.GetType().GetField(variableName).GetValue(this);
            return (int)variableType;
        }
        catch
        {
            Debug.LogError("Dialogue Issue: Trying to access undefined variable \"" + variableName + "\"");
            return -1;
        }
    }

    public float GetVariableFloat(string variableName, bool percentage = false, int decimals = 0)
    {
        try
        {
            // 0.125 gives 12.5 with one decimal. With zero decimals it gives 12, because
            // MathF.Round rounds halves to even.
            if (percentage) return System.MathF.Round(((float)CurrentInteraction.GetType().GetField(variableName).GetValue(this)) * 100, decimals);
            return (float)CurrentInteraction.GetType().GetField(variableName).GetValue(this);
        }
        catch
        {
            Debug.LogError("Dialogue Issue: Trying to access undefined variable \"" + variableName + "\"");
            return -1;
        }
    }

    /// <summary>
    /// A public string field set to null returns null, not "Undefined".
    /// </summary>
    public string GetVariableString(string variableName)
    {
        try
        {
            object variableType = (string)CurrentInteraction.GetType().GetField(variableName).GetValue(this);
            return (string)variableType;
        }
        catch
        {
            Debug.LogError("Dialogue Issue: Trying to access undefined variable \"" + variableName + "\"");
            return "Undefined";
        }
    }

    public virtual void AssignDialogueVariables()
    {
    }

    public void UnlockNPC()
    {
        ProgressManager.Instance.UnlockNPC(CurrentInteraction.GetComponent<DialogueInteractable>().DialogueCharacter);
    }

    /// <summary>
    /// Only the first visit to a node records the list sizes, so going back always restores the
    /// state from that first arrival.
    /// </summary>
    public void TrackSelectionCount(DialogueNodeData nodeData)
    {
        if (nodeData != null && !selectionCountDuringDialogue.ContainsKey(nodeData)) selectionCountDuringDialogue.Add(nodeData, PreviousSelection.Count);
        if (nodeData != null && !selectionIndexCountDuringDialogue.ContainsKey(nodeData)) selectionIndexCountDuringDialogue.Add(nodeData, PreviousSelectionIndex.Count);
    }

    /// <summary>
    /// Nodes are matched by Guid, not reference. Both lists are cut back to the sizes recorded for
    /// that node: recorded 2 with 5 entries removes entries 4, 3 and 2.
    /// </summary>
    public void SetSelectionsOnGoBack(DialogueNodeData goBackToNode)
    {
        if (goBackToNode == null) return;
        List<DialogueNodeData> keys = selectionCountDuringDialogue.Keys.Where(x => x.Guid == goBackToNode.Guid).ToList();
        if (keys.Count > 0)
        {
            for (int start = selectionCountDuringDialogue[keys.First()], i = PreviousSelection.Count - 1; i >= start; i--)
            {
                PreviousSelection.RemoveAt(i);
            }
            int indexStart = selectionIndexCountDuringDialogue[keys.First()];
            PreviousSelectionIndex.RemoveRange(indexStart, PreviousSelectionIndex.Count - indexStart);
        }
    }
}
