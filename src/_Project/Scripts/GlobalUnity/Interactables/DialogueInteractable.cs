/*
 * Runs a branching conversation for an interactable object and keeps it in step with the dialogue
 * UI. On start it picks a dialogue container, either through a picker component or from a queue of
 * chained event dialogues. It then finds a start node whose conditions pass, works out which
 * characters appear on which side, and opens the dialogue UI under an InMenu state layer. The UI
 * then moves through the conversation with GetNextDialogue, SelectDialogueOption, SelectGoBack and
 * the node event triggers, all of which read and replace the shared currentNode and
 * currentNodeOptions. Each step copies the reachable nodes whose conditions pass, fills number
 * placeholders, and can expand a multiplicator node into generated choices built from monsters,
 * perks, items and similar objects; the selections are recorded on
 * DialogueEventManager.CurrentInteraction so later nodes can read them back. SaveInteraction and
 * LoadInteraction persist the used-up flag plus extra data for small events.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Michsky.MUIP;
using System;
using System.Linq;

/// <summary>
/// Unity adds a DialogueEventManager when this component is added; AssignEventDetection and
/// LoadInteraction fetch it from the same object with GetComponent.
/// </summary>
[RequireComponent(typeof(DialogueEventManager))]
public class DialogueInteractable : Interactable
{
    [Header("Dialogue Options")]
    public DialogueContainer Dialogue;
    /// <summary>
    /// The outer queue is the chain of dialogue steps and each inner queue holds alternatives for
    /// one step. PickDialogueFromQueue takes the first alternative whose
    /// CheckIfEventDialoguePossible passes, or takes a lone alternative without checking. A null or
    /// empty queue means Dialogue plays on its own.
    /// </summary>
    public Queue<Queue<DialogueContainer>> FullQueue;
    /// <summary>
    /// When either this flag or UseDialoguePool is set, StartInteraction asks a DialoguePicker on
    /// the same object to choose the dialogue before anything else runs. This happens only while
    /// the interactable is not used up.
    /// </summary>
    public bool UseDialoguePicker;
    /// <summary>
    /// Set by AssignDialogue; LoadInteraction reads its CharacterType when deciding whether to
    /// reset progress in the ShopTutorial area.
    /// </summary>
    public DialogueCharacter DialogueCharacter;
    public bool UseDialoguePool;


    [Header("Dialogue Type")]
    public InteractableType InteractableType;
    /// <summary>
    /// When the dialogue UI closes, a one-time dialogue is marked used up and can no longer be
    /// interacted with; otherwise canBeInteracted is set back to true.
    /// </summary>
    public bool OneTimeDialogue;
    /// <summary>
    /// Selects the localized prompt returned by InteractionText.
    /// </summary>
    public InteractionType InteractionType;

    #region Getter & Setter 

    public override float TargetingPriorityIncrease
    {
        get
        {
            return .2f;
        }
    }
    #endregion Getter & Setter

    #region Fields

    /// <summary>
    /// The node being displayed. GetNextDialogue and the event triggers dereference it, and it
    /// becomes null when the player's choice ends the dialogue.
    /// </summary>
    private DialogueNodeData currentNode;
    /// <summary>
    /// The condition-checked copies reachable from currentNode, in the order shown as options;
    /// GetNextNode(int) indexes into this list with the player's selection.
    /// </summary>
    private List<DialogueNodeData> currentNodeOptions;

    /// <summary>
    /// True when the container has one distinct speaker, in which case GetNextDialogue shows only
    /// that speaker's portrait.
    /// </summary>
    private bool isMonologue;

    /// <summary>
    /// The main character chosen by FindMainCharacter for this session. It can be null, and it is
    /// removed from npcs.
    /// </summary>
    private DialogueCharacter siriux;
    /// <summary>
    /// The last non-main speaker seen, kept so that lines spoken by the main character still show
    /// the NPC opposite.
    /// </summary>
    private DialogueCharacter currentNPC;

    /// <summary>
    /// The distinct speakers other than siriux. When the opening dialogue is followed by a chained
    /// one, IsNextDialogueMonologue also adds that container's speakers here.
    /// </summary>
    private List<DialogueCharacter> npcs;

    private bool ShowMonologueCharacterLeft = true;
    /// <summary>
    /// When true, GetNextDialogue places siriux on the left and the NPC on the right; when false,
    /// the sides are swapped.
    /// </summary>
    private bool ShowSiriuxLeft = true;

    /// <summary>
    /// Links whose port carries this name point back to earlier nodes. Forward traversal skips
    /// them, and they are used only through IsGoBackPossible and SelectGoBack.
    /// </summary>
    private string goBackPortName = "Go back to";

    #endregion Fields

    #region Public Methods

    /// <summary>
    /// Prepares a whole conversation session: optional picker, base start, dialogue variables,
    /// halting monsters and player, queue pick, start node, speaker layout, and finally the UI plus
    /// state layer. The order matters because the start node and the speakers are taken from
    /// Dialogue after any pick has replaced it.
    /// </summary>
    protected override void StartInteraction()
    {
        if (!WasUsedUp)
        {
            // If neither flag is set, or no DialoguePicker component exists, the current Dialogue
            // is played; the missing component is only logged as an error.
            if (UseDialoguePool || UseDialoguePicker)
            {
                if (GetComponent<DialoguePicker>() == null)
                {
                    Debug.LogError("Dialogue Issue: Trying to use Dialogue Picker, please assign script to prop: " + gameObject.name);
                }
                else
                {
                    DialoguePicker picker = GetComponent<DialoguePicker>();
                    if (picker != null)
                    {
                        picker.PickDialogueForInteraction();
                    }
                }
            }
        }

        base.StartInteraction();

        // GetComponentInChildren also searches this object itself, so the required
        // DialogueEventManager satisfies it.
        gameObject.GetComponentInChildren<DialogueEventManager>().AssignDialogueVariables();

        //Disable monsterfollowing of all monstergroups
        ExplorationController.Instance.StopMonsterGroupsFromChasing();

        //Tell player movementcontroller to stop movement ; set target & direction accordingly 
        if (PlayerMovementController.Instance != null)
            PlayerMovementController.Instance.StopMovement(true, true, GetInteractablePosition() - PlayerMovementController.Instance.transform.position);

        // Consumes the first step of FullQueue, if one exists. When no alternative in that step is
        // possible, Dialogue keeps its previous value.
        if (PickDialogueFromQueue(out DialogueContainer newDialogue))
        {
            Dialogue = newDialogue;
            Debug.Log("Selected dialogue: " + Dialogue.name);
        }

        #region Determining start node
        // The first link's base node is treated as the entry point, so Dialogue.NodeLinks must not
        // be empty. Every link sharing that base is a start candidate.
        NodeLinkData startLink = Dialogue.NodeLinks[0];

        List<NodeLinkData> linkData = Dialogue.NodeLinks.Where(x => x.BaseNodeGuid == startLink.BaseNodeGuid).ToList();
        // Cleared before any traversal so that multiplicator nodes do not read selections left
        // over from an earlier session.
        DialogueEventManager.CurrentInteraction.ResetFormerSelections();

        // With a single entry link, the target is used without checking its conditions. With
        // several, SelectStartNode filters them by conditions and the autopick flag.
        if (linkData.Count == 1)
        {
            currentNode = Dialogue.DialogueNodeData.Find(x => x.Guid == startLink.TargetNodeGuid);
        }
        else
        {
            currentNode = SelectStartNode(linkData);
        }
        #endregion Determining start node

        // assignEvents is true here, so a multiplicator node among the first options gets its
        // selection-recording listeners attached.
        currentNodeOptions = GetNextNode(currentNode, out _, true);

        //assign npc to dialogue
        HashSet<DialogueCharacter> characters = new HashSet<DialogueCharacter>();
        // The HashSet collects each distinct speaker in the whole container, the main character
        // included. For example, nodes spoken by A, A and B give a count of 2, so the session is
        // not a monologue.
        Dialogue.DialogueNodeData.ForEach(x => characters.Add(x.DialogueCharacter));
        isMonologue = characters.Count == 1;

        npcs = characters.ToList();

        // A single-speaker opening dialogue that leads into a multi-speaker chained dialogue is
        // laid out as a conversation, because the chained dialogue plays in the same session. The
        // checks short-circuit, so IsNextDialogueMonologue runs only when the queue holds a step;
        // as a side effect it appends the chained container's speakers to npcs.
        if (isMonologue && IsOpeningDialogue() && !IsNextDialogueMonologue())
        {
            isMonologue = false;
        }

        // Removes the duplicates that the append above can introduce.
        npcs = npcs.Distinct().ToList();

        // Looks for a main character in this container first, then in the chained dialogue; the
        // result can be null.
        siriux = FindMainCharacter(ref characters, IsOpeningDialogue());

        //after siriux, there should only be one character count!
        npcs.Remove(siriux);

        // The state layer is owned by this object. The close callback below removes it again and
        // decides whether the interactable can be reused.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, exitAction: null, reentry: false, forceOpen: false);
        UIController.Instance.SetDialogueVisibility(true, this, () =>
        {
            GameStateManager.Instance.RemoveStateLayer(this);
            if (!OneTimeDialogue)
                canBeInteracted = true;
            else
            {
                WasUsedUp = true;
                canBeInteracted = false;
            }
        });

        // In the PilgrimsRest scene the interactable is marked used up as soon as it starts. A
        // later start then skips the picker, and the next load applies the used-up handling.
        if (!WasUsedUp && SceneLoader.Instance.CurrentSceneType == ESceneType.PilgrimsRest)//delete dialogue in PilgrimsRest after first interaction
        {
            WasUsedUp = true;
        }
    }

    public void ForceStart()
    {
        this.StartBaseInteraction();
    }

    /// <summary>
    /// Restores the saved used-up flag and then repeats the side effects that the original
    /// play-through caused. Small-event data is read only when the InteractableType is SmallEvent.
    /// </summary>
    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        WasUsedUp = loadedData.WasUsedUp;

        if (WasUsedUp)
        {
            //Experimental fix to pass tutorial if player moved through tutorial without finishing it
            if (ExplorationController.Instance != null && ExplorationController.Instance.CurrentArea == EArea.ShopTutorial)
            {
                // Progress is reset unless the character type is Ivy and no Dialogue is assigned.
                // The early return also skips the NPC, tutorial and small-event restoration below.
                if (DialogueCharacter != null)
                {
                    if (DialogueCharacter.CharacterType != EDialogueCharacterType.Ivy || Dialogue != null)//Fixes case where interaction 
                    {
                        WasUsedUp = false;//Will allow player to interact with dialogue again
                        return;//Return dialogue to default to make player go through
                    }
                }
            }

            // One-time dialogues become non-interactable again, and small-event highlights are
            // turned off.
            if (OneTimeDialogue) SetInteractable(false);
            SmallEventDialogueEventManager smallEvent = GetComponent<SmallEventDialogueEventManager>();
            if (smallEvent != null)
            {
                smallEvent.DisableHighlights(false);
            }
        }

        if (WasUsedUp)
        {
            // An NPC manager swaps in its after-event dialogue and hides the minimap icon; a
            // tutorial manager activates the player follower instead.
            DialogueEventManager dialogueEventManager = gameObject.GetComponent<DialogueEventManager>();

            if (dialogueEventManager is NPCDialogueEventManager)
            {
                NPCDialogueEventManager npc = dialogueEventManager as NPCDialogueEventManager;
                Dialogue = npc.AfterEventDialogue;
                Minimap.Instance.DisableInteractableIcon(gameObject);
            }
            else if (dialogueEventManager is TutorialDialogueEventManager)
            {
                PlayerFollower.Instance.ActivateFollower();
            }
        }

        if (InteractableType == global::InteractableType.SmallEvent)
        {
            SmallEventDialogueEventManager e = GetComponent<SmallEventDialogueEventManager>();
            if (e != null)
            {
                if (e.ElementalChallengeElement != EElement.None)
                {
                    // Requires loadedData to be a SerializableDialogueInteractable, which
                    // SaveInteraction writes for small events. Each saved try is replayed once, so
                    // a saved Amount of 3 sets Tries to 3 and calls
                    // IncreaseElementalChallengeChance three times.
                    int triesToLoad = ((SerializableDialogueInteractable)loadedData).Amount;

                    e.Tries = triesToLoad;

                    for (int i = 0; i < triesToLoad; i++)
                        e.IncreaseElementalChallengeChance();
                }
                else if (e.SmallEventID == 1)
                {
                    // Restores the NPC chosen for event 1, and its after-event dialogue once used.
                    int characterID = ((SerializableDialogueInteractable)loadedData).SelectedNPCID;
                    e.LoadNPC(characterID);

                    if (WasUsedUp)
                    {
                        Dialogue = e.AfterEventDialogue;
                    }
                }
                else if (e.SmallEventID == 7 && WasUsedUp)
                {
                    e.MoveDoor(e);
                }
                else
                {
                    // Any other small event is handled only when it is a used soul lantern, whose
                    // visuals are turned off.
                    if (e is SoulLanternDialogueEventManager && WasUsedUp)
                    {
                        SoulLanternDialogueEventManager cast = e as SoulLanternDialogueEventManager;
                        cast.SetVisuals(false, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one record to the list matching InteractableType. Campfire and any other type save
    /// nothing.
    /// </summary>
    public override void SaveInteraction(GameData data)
    {
        switch (InteractableType)
        {
            case global::InteractableType.MinorEvent:
                SerializableInteractable serializableData = new SerializableInteractable
                {
                    WasUsedUp = this.WasUsedUp,
                };

                data.Interactables.BasicInteractables.Add(serializableData);
                break;
            case global::InteractableType.SmallEvent:
                // Amount starts at 0 and is overwritten only for elemental challenges. The
                // elemental check comes before the ID 1 check, in the same order that
                // LoadInteraction reads them back.
                SerializableDialogueInteractable serializableDataEvent = new SerializableDialogueInteractable
                {
                    WasUsedUp = this.WasUsedUp,
                    Amount = 0,
                };


                SmallEventDialogueEventManager smallEvent = GetComponent<SmallEventDialogueEventManager>();
                if (smallEvent != null)
                {
                    if (smallEvent.ElementalChallengeElement != EElement.None)
                    {
                        serializableDataEvent.Amount = smallEvent.Tries;
                    }
                    else if (smallEvent.SmallEventID == 1)
                    {
                        // For event 1, SelectedNPC must be set by the time of saving.
                        serializableDataEvent.SelectedNPCID = smallEvent.SelectedNPC.Character.CharacterID;
                    }
                }

                data.Interactables.SmallEventInteractables.Add(serializableDataEvent);
                break;
            case global::InteractableType.NPC:
                // NPC records carry only the used-up flag; Amount is always 0.
                SerializableDialogueInteractable serializableDataNPC = new SerializableDialogueInteractable
                {
                    WasUsedUp = this.WasUsedUp,
                    Amount = 0,
                };

                data.Interactables.DialogueInteractables.Add(serializableDataNPC);
                break;
            case global::InteractableType.Campfire:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Advances through the public GetNextNode and invokes OnFinishInteraction when the dialogue
    /// has ended. The selection count is then tracked for currentNode, which is null when the
    /// chosen option ended the conversation.
    /// </summary>
    public void SelectDialogueOption(int selectedIndex, int optionsCount, out bool isEnd, out bool forceSkip)
    {
        GetNextNode(selectedIndex, out isEnd, out forceSkip);
        if (isEnd)
        {
            OnFinishInteraction?.Invoke();
        }

        DialogueEventManager.CurrentInteraction.TrackSelectionCount(currentNode);
    }

    /// <summary>
    /// Builds what the UI shows for currentNode. On-open events fire on every call, so calling this
    /// twice for one node fires them twice.
    /// </summary>
    public DialogueDisplayData GetNextDialogue()
    {
        TriggerNodeOnOpenEvents();
        DialogueCharacter left;
        DialogueCharacter right;
        bool showCharacterLeft;

        // Nodes whose raw text holds an {int placeholder are copies whose LocalizedText already
        // carries the rolled number from GetNextNode. Localizing them again would bring the
        // placeholder back, so they are skipped.
        if (!currentNode.DialogueText.Contains("{int"))
            currentNode.LocalizedText = Loca.Localize(currentNode.DialogueText);

        string text = currentNode.GetDialogueText();
        List<string> dialogueOptionsList = new List<string>();
        currentNodeOptions.ForEach(x => dialogueOptionsList.Add(x.GetDialogueText()));
        string[] options = dialogueOptionsList.ToArray();

        // In a monologue only one portrait is shown: the main character on the left, or any other
        // speaker on the right.
        if (isMonologue)
        {
            if (currentNode.DialogueCharacter == siriux)
            {
                left = currentNode.DialogueCharacter;
                right = null;
                showCharacterLeft = true;
            }
            else
            {
                left = null;
                right = currentNode.DialogueCharacter;
                showCharacterLeft = false;
            }
        }
        else
        {
            // In a conversation both portraits are shown. showCharacterLeft is true only when the
            // main character is speaking and siriux sits on the left; this requires
            // currentNode.DialogueCharacter to be non-null.
            if (ShowSiriuxLeft)
            {
                left = siriux;
                right = GetNextNPC();
            }
            else
            {
                left = GetNextNPC();
                right = siriux;
            }
            showCharacterLeft = currentNode.DialogueCharacter.IsMainCharacter && ShowSiriuxLeft;
        }

        return new DialogueDisplayData(left, right, text, showCharacterLeft, options.ToArray(), currentNode.IsChoiceEvent, currentNode.AllOptionsSmall, currentNode.LastOptionIsSmall, currentNode.EnableMonsterDetails);
    }

    /// <summary>
    /// Trigger all events in the DialogueNodeData that are supposed to be trigger once the given node has been entered in this DialogueContainer.
    /// </summary>
    public void TriggerNodeOnOpenEvents()
    {
        // GetNextDialogue calls this for each displayed node. GetNextNode(int) calls it, together
        // with the close trigger, on a chosen option that is skipped rather than shown.
        currentNode.OnOpenDialogueNode.Invoke();
    }

    /// <summary>
    /// Trigger all events in the DialogueNodeData that are supposed to be trigger once the given node has been left in this DialogueContainer.
    /// </summary>
    public void TriggerNodeOnCloseEvents()
    {
        // AssignEventDetection hangs selection-recording listeners on this event, so closing a
        // node is what stores the player's pick.
        currentNode.OnCloseDialogueNode.Invoke();
    }
    #endregion Public Methods

    #region Private Methods
    #region Node Functions
    /// <summary>
    /// Collects, in link order, every target node whose conditions pass. The first autopick node
    /// wins; otherwise the first valid node is used, and if none passes, First throws
    /// InvalidOperationException. Several valid nodes without an autopick node only produce a log
    /// message.
    /// </summary>
    private DialogueNodeData SelectStartNode(List<NodeLinkData> nodeLinks)
    {
        List<DialogueNodeData> nodes = new List<DialogueNodeData>();
        for (int i = 0; i < nodeLinks.Count; i++)
        {
            NodeLinkData link = nodeLinks[i];
            Dialogue.DialogueNodeData.Where(x => x.Guid == link.TargetNodeGuid).ToList().ForEach(x =>
            {
                if (x.CheckConditions())
                {
                    nodes.Add(x);
                }
            });
        }

        List<DialogueNodeData> autoNodes = nodes.Where(x => x.AutopickIfChoice == true).ToList();
        if (autoNodes.Count == 0 && nodes.Count > 1)
        {
            Debug.Log("Potential issue in dialogue: Multiple valid entry nodes, might require manual fix for dialogue: " + Dialogue.name);
        }
        return autoNodes.Count != 0 ? autoNodes.First() : nodes.First();
    }

    /// <summary>
    /// Chooses the portrait shown opposite siriux. With one NPC it is returned directly. Otherwise
    /// a non-main speaker becomes currentNPC, and a main-character line keeps the previous NPC or
    /// looks ahead for the first one. For example, lines by A, siriux and B show A, A and B on the
    /// NPC side.
    /// </summary>
    private DialogueCharacter GetNextNPC()
    {
        if (npcs.Count == 1)
        {
            return npcs[0];
        }

        if (currentNode.DialogueCharacter != siriux)
        {
            currentNPC = currentNode.DialogueCharacter;
        }
        else if (currentNPC == null)
        {
            currentNPC = GetFirstNPCInDialogue(currentNode);
        }

        return currentNPC;
    }

    /// <summary>
    /// Recursive function to find the first node after the given node that has the possibility to be spoken by an NPC and not by Siriux.
    /// </summary>
    /// <param name="currentNode"></param>
    /// <returns></returns>
    private DialogueCharacter GetFirstNPCInDialogue(DialogueNodeData currentNode)
    {
        List<DialogueNodeData> nextNodes = Dialogue.NodeLinks.Where(x => x.BaseNodeGuid == currentNode.Guid && x.PortName != goBackPortName).SelectMany(l => Dialogue.DialogueNodeData.Where(n => n.Guid == l.TargetNodeGuid)).ToList();

        DialogueNodeData result = nextNodes.Find(x => !x.DialogueCharacter.IsMainCharacter);
        if (result != null)
        {
            return result.DialogueCharacter;
        }
        else
        {
            return nextNodes.Count > 0 ? GetFirstNPCInDialogue(nextNodes[0]) : null;
        }
    }

    /// <summary>
    /// afterChoice is worked out from the node being left. If that node offered two or more options
    /// or is a choice event, the selected node is a choice line that is not displayed itself: its
    /// open and close events fire at once and the dialogue moves on to its first follow-up. For
    /// example, with options [Yes, No] and index 1, the No node's events fire and currentNode
    /// becomes No's first successor. selectedIndex must lie inside currentNodeOptions.
    /// </summary>
    public List<DialogueNodeData> GetNextNode(int selectedIndex, out bool isEnd, out bool forceSkip)
    {
        bool afterChoice = currentNodeOptions.Count >= 2 || currentNode.IsChoiceEvent;
        forceSkip = false;

        currentNode = currentNodeOptions[selectedIndex];
        // The private overload can flip isEnd back to false and return the start of the next
        // chained dialogue, so an end here is not always final.
        currentNodeOptions = GetNextNode(currentNode, out isEnd, true);

        if (afterChoice)
        {
            TriggerNodeOnOpenEvents();
            TriggerNodeOnCloseEvents();
            if (!isEnd)
            {
                currentNode = currentNodeOptions[0];
                currentNodeOptions = GetNextNode(currentNode, out isEnd, true);
            }
            else
            {
                // The choice has no follow-up, so the UI is told to skip, currentNode is cleared,
                // and null is returned in place of options.
                forceSkip = true;
                currentNode = null;
                return null;
            }
        }
        return currentNodeOptions;
    }

    /// <summary>
    /// Jumps back to an earlier node. The recorded selections are rewound before the options are
    /// recomputed, because multiplicator expansion reads the last selection index.
    /// </summary>
    public List<DialogueNodeData> SelectGoBack(DialogueNodeData goBackToNode)
    {
        currentNode = goBackToNode;

        DialogueEventManager.CurrentInteraction.SetSelectionsOnGoBack(goBackToNode);

        currentNodeOptions = GetNextNode(goBackToNode, out _, true);
        return currentNodeOptions;
    }
    public DialogueNodeData GetCurrentNode()
    {
        return currentNode;
    }


    /// <summary>
    /// The container decides reachability from currentNode and supplies the target node.
    /// </summary>
    public bool IsGoBackPossible(out DialogueNodeData goBackToNode)
    {
        return Dialogue.IsGoBackPossible(currentNode, out goBackToNode);
    }

    /// <summary>
    /// If there is exactly one next node available, which is a valid DialogueNodeData (-> all conditions are fulfilled) this is returned.
    /// Otherwise the dialogue is halted and the user should decide.
    /// </summary>
    private List<DialogueNodeData> GetNextNode(DialogueNodeData startNode, out bool isEnd, bool assignEvents = false)
    {
        List<NodeLinkData> linkData = Dialogue.NodeLinks.Where(x => x.BaseNodeGuid == startNode.Guid && x.PortName != goBackPortName).ToList();
        List<DialogueNodeData> nodeData = new List<DialogueNodeData>();

        DialogueEventManager.CurrentInteraction.ResetCurrentSelection();

        ///Check for reasons not to use the found nodes and store them in the dialogueNodeData list
        foreach (var linkEntry in linkData)
        {
            nodeData.AddRange(Dialogue.DialogueNodeData.Where(x => linkEntry.TargetNodeGuid == x.Guid));

        }



        foreach (var node in nodeData)
        {
            // Localizes the raw target nodes themselves, before any copy is made.
            node.LocalizedText = Loca.Localize(node.DialogueText);
        }

        isEnd = nodeData.Count == 0;
        // No targets means this container has finished and it is marked as played. If the next
        // queued step is an event dialogue, Dialogue switches to the picked container and that
        // container's start node is returned as a single option with isEnd false, so the session
        // continues without closing. Each such switch consumes one queue step.
        if (isEnd)
        {
            //Mark as played
            Dialogue.MarkAsPlayed();
            if (IsOpeningDialogue())
            {
                //Next is event dialogue -> switch dialogue container first:
                if (PickDialogueFromQueue(out DialogueContainer selectedDialgoue))
                {
                    Dialogue = selectedDialgoue;
                }

                isEnd = false;
                return new List<DialogueNodeData>() { SelectStartNode(Dialogue.NodeLinks.Where(x => x.BaseNodeGuid == Dialogue.NodeLinks[0].BaseNodeGuid).ToList()) };

            }
        }

        if (!isEnd)
        {
            // Only the first multiplicator node among the targets is expanded; see
            // GetNextMultiplatorNodes.
            if (nodeData.Where(x => x.IsMultiplicatorNode == true).ToList().Count > 0)
            {
                GetNextMultiplatorNodes(startNode, ref nodeData, assignEvents);
            }
        }

        List<DialogueNodeData> validNodes = new List<DialogueNodeData>();
        for (int i = 0; i < nodeData.Count; i++)
        {
            DialogueNodeData node = nodeData[i];
            //keep copies of nodes which have passed conditions
            if (node.CheckConditions())
            {
                // Instantiate clones the node, so text changes made for this visit do not alter
                // the node in the container. LocalizedText is copied onto the clone explicitly.
                DialogueNodeData nodeCopy = Instantiate(node);
                nodeCopy.LocalizedText = node.LocalizedText;
                validNodes.Add(nodeCopy);
            }
        }

        //proccess injecting variables into scripts
        for (int i = 0; i < validNodes.Count; i++)
        {
            var currentNode = validNodes[i];
            // The placeholder has the form {int_BASE_MAX}. For "Pay {int_10_50} gold": baseValue
            // is the text between "{int_" and the next underscore, 10; maxValue is the text up to
            // the next closing brace, 50. StabilizeGeneration(500) runs before Random.value is
            // read, calculatedID lands in 10..50 (for example 37), it is recorded in
            // PreviousSelection, and the text becomes "Pay 37 gold". Only the first placeholder in
            // each node is replaced.
            if (currentNode.LocalizedText.Contains("{int_"))
            {

                int baseValueLength = "{int_".Length;
                int baseValueStart = currentNode.LocalizedText.IndexOf("{int_");
                int baseValueEnd = currentNode.LocalizedText.IndexOf("_", baseValueStart + baseValueLength);

                int baseValue = int.Parse(currentNode.LocalizedText.Substring(baseValueStart + baseValueLength, baseValueEnd - baseValueStart - baseValueLength));
                int valueLength = baseValueEnd + 1;

                int maxValue = int.Parse(currentNode.LocalizedText.Substring(valueLength, currentNode.LocalizedText.IndexOf("}", valueLength) - valueLength));
                LevelGenerator.Instance.StabilizeGeneration(baseValue * maxValue);
                int calculatedID = baseValue + Mathf.RoundToInt(UnityEngine.Random.value * (maxValue - baseValue));
                DialogueEventManager.CurrentInteraction.PreviousSelection.Add(calculatedID);

                currentNode.LocalizedText = currentNode.LocalizedText.Remove(baseValueStart, currentNode.LocalizedText.IndexOf("}", baseValueStart) - baseValueStart + 1);
                currentNode.LocalizedText = currentNode.LocalizedText.Insert(baseValueStart, calculatedID.ToString());
            }
        }

        // When any valid node is flagged autopick, only those nodes are returned and the rest are
        // dropped.
        List<DialogueNodeData> autoNodes = validNodes.Where(x => x.AutopickIfChoice == true).ToList();

        if (autoNodes.Count > 0)
            return autoNodes;
        else
            return validNodes;
    }

    /// <summary>
    /// Replaces the first multiplicator node with its generated nodes and puts them in front of the
    /// remaining ordinary targets. For example, [Leave, Multi] expanding to three options gives
    /// [Opt1, Opt2, Opt3, Leave]. nodeData is passed by ref because the list object is rebuilt.
    /// </summary>
    private void GetNextMultiplatorNodes(DialogueNodeData selectionStartNode, ref List<DialogueNodeData> nodeData, bool assignEvents)
    {
        List<DialogueNodeData> multipliedData = MultiplyNextNode(nodeData.Where(x => x.IsMultiplicatorNode == true).ToList()[0]);

        if (assignEvents)
            AssignEventDetection(selectionStartNode, ref multipliedData);

        nodeData.Remove(nodeData.First(x => x.IsMultiplicatorNode == true));

        //Add multiplied node at the top
        List<DialogueNodeData> tmp = new List<DialogueNodeData>(nodeData);
        nodeData = new List<DialogueNodeData>(multipliedData);
        nodeData.AddRange(tmp);
    }

    /// <summary>
    /// Makes one copy of baseNode for each selected option. Null options and equipment slots
    /// without equipment are skipped. The full selected list is stored as the interaction's
    /// CurrentOptions.
    /// </summary>
    private List<DialogueNodeData> MultiplyNextNode(DialogueNodeData baseNode)
    {
        // The last recorded selection index, or 0 when none exists, is added to 60 and passed to
        // StabilizeGeneration before the options are rolled.
        int prevIndex = DialogueEventManager.CurrentInteraction.PreviousSelectionIndex.Count > 0 ? DialogueEventManager.CurrentInteraction.PreviousSelectionIndex[^1] : 0;

        LevelGenerator.Instance.StabilizeGeneration(60 + prevIndex);
        List<object> allPossibleOptions = GetPossibleNodeOptions(baseNode);
        List<object> selectedOptions = GetSelectedNodeOptions(baseNode, allPossibleOptions);

        List<DialogueNodeData> results = new List<DialogueNodeData>();

        DialogueEventManager.CurrentInteraction.CurrentOptions = selectedOptions;

        for (int i = 0; i < selectedOptions.Count; i++)
        {
            if (selectedOptions[i] == null) continue;

            if (selectedOptions[i] is EquipmentManager && ((EquipmentManager)selectedOptions[i]).GetEquipment() == null)
            {
                continue;
            }

            DialogueNodeData newNodeData = Instantiate(baseNode);
            newNodeData.LocalizedText = baseNode.LocalizedText;
            // {option} always takes the option's display name; {monster} and {perk} are filled
            // only when the option has the matching type.
            newNodeData.LocalizedText = newNodeData.LocalizedText.Replace("{option}", GetNodeOptionText(selectedOptions[i]));

            //Add other special node replacements in here -> eg. {perk}, {monster}, ...
            if (newNodeData.LocalizedText.Contains("{monster}"))
            {
                if (selectedOptions[i] is EquipmentManager)
                {
                    newNodeData.LocalizedText = newNodeData.LocalizedText.Replace("{monster}", ((EquipmentManager)selectedOptions[i]).Monster.GetName());
                }
            }

            if (newNodeData.LocalizedText.Contains("{perk}"))
            {
                if (selectedOptions[i] is Monster)
                {
                    List<PerkInstance> selectablePerks = ((Monster)selectedOptions[i]).Stats.Perks.Where(x => !x.IsTemporary).ToList();

                    // Picks one non-temporary perk at index round(value × (count − 1)); with 4
                    // perks that is index 0 to 3. The pick is recorded both in PreviousSelection
                    // and on the node for later evaluation. It requires at least one non-temporary
                    // perk.
                    PerkInstance perk = selectablePerks[Mathf.RoundToInt(UnityEngine.Random.value * (selectablePerks.Count - 1))];
                    //print / store values for later evaluations
                    DialogueEventManager.CurrentInteraction.PreviousSelection.Add(perk);
                    newNodeData.AdditionalChoiceData.Add(perk);
                    newNodeData.LocalizedText = newNodeData.LocalizedText.Replace("{perk}", perk.GetShortDescription());
                }
            }

            results.Add(newNodeData);
        }
        return results;
    }

    /// <summary>
    /// Builds the unfiltered pool for the node's MultiplicatorType. Types whose branch does not
    /// match the BasedOnPreviousSelection setting fall through to an empty list. Branches that read
    /// GetPreviousChoice cast it to Monster, EquipmentManager and so on, so the previous choice
    /// must have that type.
    /// </summary>
    private List<object> GetPossibleNodeOptions(DialogueNodeData baseNode)
    {
        switch (baseNode.MultiplicatorType)
        {
            case DialogueNodeData.DialogueMultiplicatorType.PlayerMonster:
                //NOTE: Could be expanded by a filter - eg. only include monster without an equipment
                List<Monster> monstersByElement = new List<Monster>();
                // The element filter applies only for None, Wind, Fire or Earth. A monster passes
                // if its Auto-shift elements contain that element or Wild; any other element keeps
                // all active monsters. The container's RequiredMonsterLevel, when above 0, further
                // removes lower-level monsters.
                if (baseNode.MultiplicatorElement == EElement.None || baseNode.MultiplicatorElement == EElement.Wind || baseNode.MultiplicatorElement == EElement.Fire || baseNode.MultiplicatorElement == EElement.Earth)
                {
                    monstersByElement = new List<Monster>(MonsterManager.Instance.Active.Where(x => x.SkillManager.GetElements(EMonsterShift.Auto).Contains(baseNode.MultiplicatorElement) || x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild)));
                }
                else
                {
                    monstersByElement = new List<Monster>(MonsterManager.Instance.Active);
                }
                if (Dialogue.RequiredMonsterLevel > 0)
                {
                    return new List<object>(monstersByElement.Where(x => x.Level >= Dialogue.RequiredMonsterLevel));
                }
                else
                {
                    return new List<object>(monstersByElement);
                }

            case DialogueNodeData.DialogueMultiplicatorType.PlayerMonsterWithMinLevel:
                List<object> monstersWithMinLevel = new List<object>();
                if (baseNode.MultiplicatorElement == EElement.None || baseNode.MultiplicatorElement == EElement.Wind || baseNode.MultiplicatorElement == EElement.Fire || baseNode.MultiplicatorElement == EElement.Earth)
                {
                    // Same element rule as above, combined with the node's own
                    // MultiplicatorMinimum level.
                    monstersWithMinLevel = new List<object>(MonsterManager.Instance.Active.Where(x => x.Level >= baseNode.MultiplicatorMinimum && (x.SkillManager.GetElements(EMonsterShift.Auto).Contains(baseNode.MultiplicatorElement) || x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild))));
                }
                else
                {
                    monstersWithMinLevel = new List<object>(MonsterManager.Instance.Active.Where(x => x.Level >= baseNode.MultiplicatorMinimum));
                }
                return monstersWithMinLevel;
            case DialogueNodeData.DialogueMultiplicatorType.Perk:
                if (baseNode.BasedOnPreviousSelection)
                {
                    // With a previous selection the pool is that monster's perks. Otherwise it is
                    // the event perk list, minus the perk picked just before when that pick was a
                    // PerkInstance.
                    return new List<object>(((Monster)DialogueEventManager.CurrentInteraction.GetPreviousChoice()).Stats.Perks);
                }
                List<PerkInfos> allPerks = new List<PerkInfos>(Prefabs.Instance.InteractableEventPerks);
                if (DialogueEventManager.CurrentInteraction.GetPreviousChoice() is PerkInstance)
                {
                    PerkInstance selected = (PerkInstance)DialogueEventManager.CurrentInteraction.GetPreviousChoice();
                    allPerks = new List<PerkInfos>(allPerks.Where(x => selected.Perk != x.Perk.GetComponent<Perk>()));
                }
                return new List<object>(allPerks);

            case DialogueNodeData.DialogueMultiplicatorType.Action:
                if (baseNode.BasedOnPreviousSelection)
                {
                    // Temporary actions and default attacks are excluded from the previous
                    // monster's actions.
                    return new List<object>(((Monster)DialogueEventManager.CurrentInteraction.GetPreviousChoice()).SkillManager.Actions.Where(x => !x.IsTemporary && !(x.Action.ActionType == EActionType.DefaultAttack)));
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.Trait:
                if (baseNode.BasedOnPreviousSelection)
                {
                    Monster monster = (Monster)DialogueEventManager.CurrentInteraction.GetPreviousChoice();
                    // The previous monster's traits, minus its signature trait for the Auto shift.
                    List<PassiveInstance> currentTraits = new List<PassiveInstance>(monster.SkillManager.Traits);
                    PassiveInstance signatureTraitInstance = monster.SkillManager.GetTrait(monster.SkillManager.GetSignatureTrait(EMonsterShift.Auto).GetComponent<Trait>());
                    currentTraits.Remove(signatureTraitInstance);
                    return new List<object>(currentTraits);
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.Elements:
                if (baseNode.BasedOnPreviousSelection)
                {
                    Monster monster = (Monster)DialogueEventManager.CurrentInteraction.GetPreviousChoice();
                    List<object> elements = new List<object>();
                    // A Wild monster gets every elemental affinity perk. Otherwise each of its
                    // elements indexes the affinity perk list by the element's enum value.
                    if (monster.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild))
                    {
                        elements = new List<object>(Prefabs.Instance.ElementalAffinityPerks);
                    }
                    else
                    {
                        monster.SkillManager.GetElements(EMonsterShift.Auto).ForEach(x => elements.Add(Prefabs.Instance.ElementalAffinityPerks[(int)x]));
                    }
                    return elements;
                }
                return new List<object>(Prefabs.Instance.ElementalAffinityPerks);

            case DialogueNodeData.DialogueMultiplicatorType.Consumables:
            case DialogueNodeData.DialogueMultiplicatorType.ConsumablesUpgraded:
                List<Consumable> possibleConsumables = new List<Consumable>(ItemManager.Instance.GetConsumablesForArea());
                object previousChoice = DialogueEventManager.CurrentInteraction.GetPreviousChoice();
                //Check if previous choice was also a consumable -> then duplicates are not allowed
                if (previousChoice != null && previousChoice is ConsumableInstance)
                {
                    ConsumableInstance previousConsumable = (ConsumableInstance)DialogueEventManager.CurrentInteraction.GetPreviousChoice();
                    // The previously chosen consumable type is removed from the pool, so the same
                    // consumable is not offered twice in a row.
                    possibleConsumables = possibleConsumables.Where(x => x != previousConsumable.Consumable).ToList();
                }
                return new List<object>(possibleConsumables);

            case DialogueNodeData.DialogueMultiplicatorType.PlayerEquipment:
                List<object> possibleOptions = new List<object>();
                // Adds each active monster's equipment slot, empty ones included; MultiplyNextNode
                // later skips the empty ones.
                MonsterManager.Instance.Active.ForEach(x => possibleOptions.Add(x.Equipment));
                return possibleOptions;
            case DialogueNodeData.DialogueMultiplicatorType.EquipmentAny:
                if (!baseNode.BasedOnPreviousSelection)
                {
                    return new List<object>(ItemManager.Instance.GetEquipmentWithRarities());
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.EquipmentCommon:
                if (!baseNode.BasedOnPreviousSelection)
                {
                    return new List<object>(ItemManager.Instance.GetEquipments(ERarity.Common));
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.EquipmentRare:
                if (!baseNode.BasedOnPreviousSelection)
                {
                    return new List<object>(ItemManager.Instance.GetEquipments(ERarity.Rare));
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.EquipmentEpic:
                if (!baseNode.BasedOnPreviousSelection)
                {
                    return new List<object>(ItemManager.Instance.GetEquipments(ERarity.Epic));
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.PlayerArtifact:
                return InventoryManager.Instance.GetConsumablesOfType(EConsumableType.Artifact).ToList<object>();
            case DialogueNodeData.DialogueMultiplicatorType.RandomAffixBasedOnMonster:
                if (baseNode.BasedOnPreviousSelection)
                {
                    EquipmentManager previousEquipmentChoice = (EquipmentManager)DialogueEventManager.CurrentInteraction.GetPreviousChoice();

                    // Rolls 3 random affixes for the chosen equipment using the rare affix chance.
                    // The monster-based variant passes the equipment's owner, while the team-based
                    // variant below passes null.
                    return new List<object>(previousEquipmentChoice.Equipment.GetRandomAffixes(previousEquipmentChoice.Equipment.Owner, 3, GameplaySettings.Instance.KnightUpgradeRareAffixChance));
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.RandomAffixBasedOnTeam:
                if (baseNode.BasedOnPreviousSelection)
                {
                    return new List<object>(((EquipmentManager)DialogueEventManager.CurrentInteraction.GetPreviousChoice()).Equipment.GetRandomAffixes(null, 3, GameplaySettings.Instance.KnightUpgradeRareAffixChance));
                }
                break;
            case DialogueNodeData.DialogueMultiplicatorType.MonsterSoulType:
                return new List<object>(((SmallEventDialogueEventManager)DialogueEventManager.CurrentInteraction).RolledTypeBoni);
            case DialogueNodeData.DialogueMultiplicatorType.MonsterTypeBoon:
                return new List<object>(((SmallEventDialogueEventManager)DialogueEventManager.CurrentInteraction).GetMonsterTypeBoons());
            case DialogueNodeData.DialogueMultiplicatorType.TormentsBlessingPerk:
                return new List<object>(GetTormentsBlessingPerks());
            case DialogueNodeData.DialogueMultiplicatorType.NectarPerks:
                return new List<object>(GetNectarPerks());
            case DialogueNodeData.DialogueMultiplicatorType.MonsterType:
                if (baseNode.BasedOnPreviousSelection)
                {
                    Monster previousMonster = (Monster)DialogueEventManager.CurrentInteraction.GetPreviousChoice();

                    List<MonsterType> monsterTypes = new List<MonsterType>();
                    previousMonster.SkillManager.GetMonsterTypes(EMonsterShift.Auto).ForEach(x => monsterTypes.Add(x.GetComponent<MonsterType>()));

                    return new List<object>(monsterTypes);
                }
                break;
            default:
                break;
        }

        return new List<object>();
    }

    /// <summary>
    /// Builds the cross product of curses and blessings. Each entry takes the curse as its first
    /// perk with the curse's multiplier, and holds [blessing, curse] as its PerkInfos. For example,
    /// 2 curses and 3 blessings give 6 merged perks.
    /// </summary>
    private List<MergedPerkInstance> GetTormentsBlessingPerks()
    {
        List<PerkInfos> curses = ItemManager.Instance.GetAllCurseAffixes();

        List<PerkInfos> blessings = ItemManager.Instance.GetAvailableRareAffixesForTeam();

        List<MergedPerkInstance> mergedPerks = new List<MergedPerkInstance>();

        for (int i = 0; i < curses.Count; i++)
        {
            for (int j = 0; j < blessings.Count; j++)
            {
                Perk firstPerk = curses[i].Perk.GetComponent<Perk>();
                float firstMultiplier = curses[i].Multiplier;

                List<PerkInfos> secondPerkInfos = new List<PerkInfos>() { blessings[j], curses[i] };
                MergedPerkInstance newPerk = new MergedPerkInstance(firstPerk, null, firstMultiplier, secondPerkInfos);

                mergedPerks.Add(newPerk);
            }
        }

        return mergedPerks;
    }
    private List<PerkInfos> GetNectarPerks()
    {
        // Requires the current interaction to be a NectarDialogueEventManager; the cast fails
        // otherwise.
        return new List<PerkInfos>(((NectarDialogueEventManager)DialogueEventManager.CurrentInteraction).GetOfferedPerks());
    }

    #endregion Node Functions

    /// <summary>
    /// For multiplicator nodes: Take the possible outcomes and determine the selected options on which new nodes are based.
    /// </summary>
    /// <param name="baseNode"></param>
    /// <param name="allPossibleOptions"></param>
    /// <returns></returns>
    private List<object> GetSelectedNodeOptions(DialogueNodeData baseNode, List<object> allPossibleOptions)
    {
        // Options are drawn at random without replacement, and plain data objects are turned into
        // instances owned by the AethermancerMonster. allPossibleOptions is consumed by the draw.
        List<object> options = new List<object>();
        // The node's choice count is clamped to the pool size: asking for 3 from a pool of 2 gives
        // 2, and an empty pool gives 0.
        int maxCount = Mathf.Clamp(baseNode.MultiplicatorChoiceCount, 0, allPossibleOptions.Count);

        // Generated accessories ignore the pool apart from its size. Each rarity is weighted by
        // the current tier's Common, Rare and Epic chances, and earlier picks are excluded so the
        // same accessory is not offered twice.
        if (!baseNode.BasedOnPreviousSelection && baseNode.MultiplicatorType == DialogueNodeData.DialogueMultiplicatorType.EquipmentAny)
        {
            TilemapTier tier = LevelGenerator.Instance.GetCurrentTierSettings();
            List<Equipment> previouslySelected = new List<Equipment>();
            for (int i = 0; i < maxCount; i++)
            {
                ERarity rarity = (ERarity)Utils.DetermineRandomWeighted(new float[] { tier.KnightCommonDropChance, tier.KnightRareDropChance, tier.KnightEpicDropChance });
                Equipment randomEquipment = ItemManager.Instance.GetRandomEquipment(Equipment.EEquipmentType.Accessory, rarity, previouslySelected);
                options.Add(new EquipmentInstance(randomEquipment, MonsterManager.Instance.AethermancerMonster, 1, true, GameplaySettings.Instance.LootDropRareAffixChance));
                previouslySelected.Add(randomEquipment);
            }
            return options;
        }

        for (int i = 0; i < maxCount && allPossibleOptions.Count > 0; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, allPossibleOptions.Count);
            object selectedOption = allPossibleOptions[randomIndex];

            if (selectedOption is MergedPerkInstance)
            {
                MergedPerkInstance selected = (MergedPerkInstance)selectedOption;
                selectedOption = selected;

                // Every other merged option that shares a curse or blessing with the pick is
                // removed, so later draws do not repeat an affix. The pick's index is then looked
                // up again because the removals shift the list. For example, picking curse 1 +
                // blessing 2 also removes curse 1 + blessing 3 and curse 2 + blessing 2.
                List<object> duplicates = new List<object>();
                //Check if duplicates exist
                for (int l = 0; l < allPossibleOptions.Count; l++)
                {
                    MergedPerkInstance duplicate = allPossibleOptions[l] as MergedPerkInstance;
                    if (duplicate != null)
                    {
                        for (int k = 0; k < selected.PerkInfos.Count; k++)
                        {
                            if (duplicate.PerkInfos.Contains(selected.PerkInfos[k]))
                            {
                                duplicates.Add(duplicate);//it contains at least one of the same affixes -> duplicate = true
                                break;
                            }
                        }
                    }
                }
                duplicates.Remove(selectedOption);
                allPossibleOptions.RemoveAll(duplicates.Contains);

                randomIndex = allPossibleOptions.IndexOf(selectedOption);
            }
            else if (selectedOption is PerkInfos)
            {
                PerkInfos selected = (PerkInfos)selectedOption;
                selectedOption = new PerkInstance(selected.Perk.GetComponent<Perk>(), MonsterManager.Instance.AethermancerMonster, selected.Multiplier);
            }
            else if (selectedOption is Equipment)
            {
                selectedOption = new EquipmentInstance(selectedOption as Equipment, MonsterManager.Instance.AethermancerMonster, 1, true, 0);
            }
            else if (selectedOption is Boon)
            {
                selectedOption = new BoonInstance(selectedOption as Boon, MonsterManager.Instance.AethermancerMonster);
            }
            else if (selectedOption is Consumable)
            {
                selectedOption = new ConsumableInstance(selectedOption as Consumable);
                //special case: If {consumablesUpgraded} node is selected, then the newly created consumable need to upgraded
                if (baseNode.MultiplicatorType == DialogueNodeData.DialogueMultiplicatorType.ConsumablesUpgraded)
                {
                    ConsumableInstance previousConsumable = (ConsumableInstance)DialogueEventManager.CurrentInteraction.GetPreviousChoice();
                    ((ConsumableInstance)selectedOption).UpgradeConsumable(1 + (previousConsumable?.AdditionalCharges ?? 0));
                }
            }

            options.Add(selectedOption);
            // Removes the drawn entry from the pool so that it cannot be drawn again.
            allPossibleOptions.RemoveAt(randomIndex);
        }
        return options;
    }

    /// <summary>
    /// Tests the option's runtime type in a fixed order, and the first match supplies the name. An
    /// EquipmentManager must hold equipment, and any unmatched type yields "Unknown".
    /// </summary>
    public static string GetNodeOptionText(object option)
    {

        if (option is Monster)
        {
            return ((Monster)option).GetName();
        }
        else if (option is MergedPerkInstance)
        {
            return ((MergedPerkInstance)option).GetShortDescription();
        }
        else if (option is PerkInstance)
        {
            return ((PerkInstance)option).GetShortDescription();
        }
        else if (option is PerkInfos)
        {
            return ((PerkInfos)option).Perk.GetComponent<Perk>().GetName();
        }
        else if (option is SkillInstance)
        {
            return ((SkillInstance)option).GetName();
        }
        else if (option is PassiveInstance)
        {
            return ((PassiveInstance)option).GetName();
        }
        else if (option is ConsumableInstance)
        {
            return ((ConsumableInstance)option).GetName();
        }
        else if (option is EquipmentManager)
        {
            return ((EquipmentManager)option).GetEquipment().GetName();
        }
        else if (option is Consumable)
        {
            return ((Consumable)option).GetName();
        }
        else if (option is string)
        {
            return (string)option;
        }
        else if (option is Equipment)
        {
            return ((Equipment)option).GetName();
        }
        else if (option is MonsterType)
        {
            return ((MonsterType)option).GetName();
        }
        else if (option is Boon)
        {
            return ((Boon)option).GetName();
        }

        return "Unknown";
    }

    /// <summary>
    /// Replaces both values; omitting the character sets DialogueCharacter to null.
    /// </summary>
    public void AssignDialogue(DialogueContainer dialogue, DialogueCharacter dialogueCharacter = null)
    {
        Dialogue = dialogue;
        DialogueCharacter = dialogueCharacter;
    }
    #endregion Private Methods

    #region Event Detection
    /// <summary>
    /// Clears the runtime listeners on the node's close event and attaches the manager's handlers.
    /// The start node records the chosen index and the previous selection, and the first generated
    /// node records the previous selection. RemoveAllListeners leaves listeners set in the
    /// inspector in place.
    /// </summary>
    private void AssignEventDetection(DialogueNodeData selectionStartNode, ref List<DialogueNodeData> choiceNodes)
    {
        DialogueEventManager dialogueEventManager = GetComponent<DialogueEventManager>();

        selectionStartNode.OnCloseDialogueNode.RemoveAllListeners();
        selectionStartNode.OnCloseDialogueNode.AddListener(dialogueEventManager.SetCurrentSelectionIndex);
        selectionStartNode.OnCloseDialogueNode.AddListener(dialogueEventManager.SetPreviousSelection);

        if (choiceNodes.Count > 0)
        {
            choiceNodes[0].OnCloseDialogueNode.RemoveAllListeners();
            choiceNodes[0].OnCloseDialogueNode.AddListener(dialogueEventManager.SetPreviousSelection);
        }
    }
    #endregion Event Detection

    #region Multi Dialogue Handling
    /// <summary>
    /// Dequeues one step whenever the queue is non-empty, even when none of its alternatives is
    /// possible, and consumes the alternatives it inspects. A step with a single alternative is
    /// taken without checking it.
    /// </summary>
    private bool PickDialogueFromQueue(out DialogueContainer selectedDialogue)
    {
        selectedDialogue = null;

        if (FullQueue == null || FullQueue.Count == 0)
            return false;

        Queue<DialogueContainer> queue = FullQueue.Dequeue();

        //If there is only one element in the list, no selection is needed.
        if (queue.Count == 1)
        {
            selectedDialogue = queue.Dequeue();
            return true;
        }

        int count = queue.Count;
        for (int i = 0; i < count; i++)
        {
            DialogueContainer newDialogue = queue.Dequeue();
            if (newDialogue.CheckIfEventDialoguePossible())
            {
                selectedDialogue = newDialogue;
                Debug.Log("Choosen dialogue: " + selectedDialogue.name);
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Reports whether the first alternative of the next queued step is an event dialogue, without
    /// dequeuing that step. That inner queue must not be empty, since Peek throws on an empty
    /// queue.
    /// </summary>
    private bool IsOpeningDialogue()
    {
        if (FullQueue != null && FullQueue.Count > 0)
        {
            Queue<Queue<DialogueContainer>> copyOfFullQueue = new Queue<Queue<DialogueContainer>>(FullQueue);
            Queue<DialogueContainer> queueContainer = FullQueue.Peek();

            FullQueue = copyOfFullQueue;
            return queueContainer.Peek().IsEventDialogue;
        }

        return false;

    }

    //Returns the first possible dialogue of the next chained up dialogue event
    private DialogueContainer GetNextConnectedDialogue()
    {
        Queue<DialogueContainer> nextQueue = new Queue<DialogueContainer>(FullQueue.Peek());
        int count = nextQueue.Count;
        for (int i = 0; i < count; i++)
        {
            DialogueContainer newDialogue = nextQueue.Dequeue();

            if (newDialogue.CheckIfEventDialoguePossible())
                return newDialogue;
        }
        return null;
    }

    /// <summary>
    /// A chained dialogue with no possible alternative counts as a monologue. Otherwise its
    /// distinct speakers are appended to npcs, and the result is true only when there is exactly
    /// one.
    /// </summary>
    private bool IsNextDialogueMonologue()
    {
        DialogueContainer container = GetNextConnectedDialogue();
        if (container == null)
        {
            return true;
        }

        HashSet<DialogueCharacter> characters = new HashSet<DialogueCharacter>();
        container.DialogueNodeData.ForEach(x => characters.Add(x.DialogueCharacter));
        npcs.AddRange(characters);

        return characters.Count == 1;
    }

    /// <summary>
    /// Returns a main character from this container when one speaks; because a HashSet has no
    /// defined order, any of several could be returned. Otherwise, when the next step is an event
    /// dialogue, it returns the first main-character speaker there, or else null.
    /// </summary>
    private DialogueCharacter FindMainCharacter(ref HashSet<DialogueCharacter> characters, bool isOpeningDialogue)
    {
        //Afflictor Fights
        if (characters.Where(x => x.IsMainCharacter).ToArray().Length > 0)
        {
            return characters.First(x => x.IsMainCharacter);
        }

        //Campfire / Torment's blessing wrong dialogue display -> happens only in monologues
        if (IsOpeningDialogue())
        {
            DialogueCharacter temp = GetNextConnectedDialogue()?.DialogueNodeData.Find(x => x.DialogueCharacter.IsMainCharacter)?.DialogueCharacter;
            if (temp != null)
            {
                return temp;
            }
        }

        return null;
    }
    #endregion Multi Dialogue Handling

    /// <summary>
    /// Maps InteractionType to a localized prompt; any other type logs an error and returns an
    /// empty string.
    /// </summary>
    public override string InteractionText()
    {
        switch (InteractionType)
        {
            case InteractionType.Talk:
                return Loca.TEXT("Talk");
            case InteractionType.Interact:
                return Loca.TEXT("Interact");
            default:
                Debug.LogError("No Text has been set for the Interaction Type: " + InteractionType);
                return "";
        }
    }
}
