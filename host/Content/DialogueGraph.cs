using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Host
{
    /// <summary>
    /// Assembles a DialogueContainer asset the way the game's dialogue graph editor saves one: DialogueNodeData sub-assets with
    /// their texts, speakers, flags, conditions and inspector-set UnityEvents, and NodeLinkData from an entry node ("START") to
    /// the first node and between the nodes (the first link is the entry's).
    /// </summary>
    public class DialogueGraph
    {
        private const string EntryGuid = "ENTRY";
        private readonly DialogueContainer container;
        private int nodeCount;

        public DialogueGraph(string name, int id, int priority = 0, bool canBeRepeated = false)
        {
            container = ScriptableObject.CreateInstance<DialogueContainer>();
            container.name = name;
            Serialized.Set(container, "ID", id);
            Serialized.Set(container, "priority", priority);
            Serialized.Set(container, "canBeRepeated", canBeRepeated);
        }

        public DialogueContainer Container => container;

        /// <summary>A node spoken by the character. Options of a node are the nodes it links to.</summary>
        public DialogueNodeData Node(DialogueCharacter character, string text, bool isChoiceEvent = false)
        {
            DialogueNodeData node = ScriptableObject.CreateInstance<DialogueNodeData>();
            node.name = container.name + "_" + (++nodeCount);
            node.Guid = container.name + "-" + nodeCount;
            node.DialogueCharacter = character;
            node.DialogueText = text;
            node.IsChoiceEvent = isChoiceEvent;
            node.Position = new Vector2(nodeCount * 200f, 0f);
            container.DialogueNodeData.Add(node);
            return node;
        }

        /// <summary>A node that the dialogue multiplies into one option per choice ({option} is replaced by the choice's name).</summary>
        public DialogueNodeData Multiplicator(DialogueCharacter character, string text, DialogueNodeData.DialogueMultiplicatorType type, int choiceCount,
            EElement element = EElement.None, bool basedOnPreviousSelection = false)
        {
            DialogueNodeData node = Node(character, text);
            node.IsMultiplicatorNode = true;
            node.MultiplicatorType = type;
            node.MultiplicatorChoiceCount = choiceCount;
            node.MultiplicatorElement = element;
            node.BasedOnPreviousSelection = basedOnPreviousSelection;
            return node;
        }

        /// <summary>Links the entry to the node (several entry links: the first node whose conditions hold, auto-pick ones first).</summary>
        public DialogueGraph Start(DialogueNodeData node)
        {
            container.NodeLinks.Add(new NodeLinkData { BaseNodeGuid = EntryGuid, PortName = "Next", TargetNodeGuid = node.Guid });
            return this;
        }

        /// <summary>Links the nodes in a chain: each leads to the next.</summary>
        public DialogueGraph Chain(params DialogueNodeData[] nodes)
        {
            for (int i = 0; i + 1 < nodes.Length; i++)
                Link(nodes[i], nodes[i + 1]);
            return this;
        }

        /// <summary>Links the node to each of the targets (its options).</summary>
        public DialogueGraph Link(DialogueNodeData from, params DialogueNodeData[] targets)
        {
            foreach (DialogueNodeData target in targets)
                container.NodeLinks.Add(new NodeLinkData { BaseNodeGuid = from.Guid, PortName = "Option " + container.NodeLinks.Count, TargetNodeGuid = target.Guid });
            return this;
        }

        /// <summary>A "Go back to" link: the option returns to an earlier node.</summary>
        public DialogueGraph GoBack(DialogueNodeData from, DialogueNodeData to)
        {
            container.NodeLinks.Add(new NodeLinkData { BaseNodeGuid = from.Guid, PortName = "Go back to", TargetNodeGuid = to.Guid });
            return this;
        }

        /// <summary>An event the node fires when it is opened (set in the inspector: a persistent call).</summary>
        public static DialogueNodeData OnOpen(DialogueNodeData node, UnityAction call)
        {
            UnityEventTools.AddPersistentListener(node.OnOpenDialogueNode, call);
            return node;
        }

        /// <summary>An event the node fires when it is left.</summary>
        public static DialogueNodeData OnClose(DialogueNodeData node, UnityAction call)
        {
            UnityEventTools.AddPersistentListener(node.OnCloseDialogueNode, call);
            return node;
        }

        /// <summary>A condition the node needs to be shown.</summary>
        public static DialogueNodeData Condition(DialogueNodeData node, DialogueNodeCondition.DialogueConditionType type, int minCount = 0)
        {
            node.Conditions.Add(new DialogueNodeCondition { ConditionType = type, MinCount = minCount });
            return node;
        }

        /// <summary>The dialogue needs another dialogue to have been played (or not).</summary>
        public DialogueGraph Requires(DialogueContainer dialogue, bool played = true)
        {
            List<DialogueContainer.RequiredDialogue> list = (List<DialogueContainer.RequiredDialogue>)typeof(DialogueContainer)
                .GetField("requiredDialogues", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(container);
            list.Add(new DialogueContainer.RequiredDialogue { Dialogue = dialogue, PlayStatus = played });
            return this;
        }
    }
}
