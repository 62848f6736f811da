/*
 * A ScriptableObject that holds one dialogue graph (nodes plus named links between node Guids)
 * together with the requirements that decide whether the dialogue may start. Two independent gates
 * read global singleton managers: CheckIfEventDialoguePossible tests team and inventory
 * thresholds, while CheckIfRegularDialoguePossible tests play history, area, prerequisite
 * dialogues, statistics and team composition. MarkAsPlayed writes the play history through
 * DialogueManager that the regular gate later reads. IsGoBackPossible follows a "Go back to" link
 * and may redirect to an autopicked child node, which is returned as a cloned copy with random
 * number tags already filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodecksRuntime;

[Serializable]
public class DialogueContainer : ScriptableObject
{
    [Header("Settings")]
    [SerializeField] private int ID;
    [SerializeField] private int priority;
    [SerializeField] private bool canBeRepeated;
    /// <summary>
    /// When set, MarkAsPlayed records the dialogue only once ExplorationController reports the last
    /// lurker question as passed.
    /// </summary>
    [SerializeField] private bool markReadAfterQuestionPassed;
    /// <summary>
    /// Exposed as IsEventDialogue; CheckIfRegularDialoguePossible rejects any dialogue with this
    /// set.
    /// </summary>
    [SerializeField] private bool canConnectToOpeningDialogue;
    /// <summary>
    /// Each entry requires that dialogue's played state to equal PlayStatus, so false demands it
    /// has not been played yet.
    /// </summary>
    [SerializeField] private List<RequiredDialogue> requiredDialogues;
    [SerializeField] private List<RequiredStatistic> requiredStatistics;
    /// <summary>
    /// Null or empty allows every area; otherwise the current area must be listed.
    /// </summary>
    [SerializeField] private List<EArea> possibleLocations;
    [SerializeField] private bool allowAllRunLocations;
    [SerializeField] private Monster monsterRequiredInTeam;
    /// <summary>
    /// Compared by reference against every entry of each team skill's Types; skillTypeRequiredCount
    /// is how many matches are needed across the whole team.
    /// </summary>
    [SerializeField] private GameObject skillTypeRequiredInTeam;
    [SerializeField] private int skillTypeRequiredCount;

    /// <summary>
    /// Each value here disables its check when left at 0; all are read by
    /// CheckIfEventDialoguePossible.
    /// </summary>
    [Header("Event Conditions")]
    public int RequiredMonsterLevel;
    public int RequiredMonsterCount;
    public int RequiredMonsterEquipmentCount;
    public int RequiredPlayerItemCount;
    public int RequiredMonsterWorthinessUnder;

    public bool IsEventDialogue => canConnectToOpeningDialogue;
    public bool CanBeRepeated => canBeRepeated;
    public int Priority => priority;
    public int Id => ID;

    /// <summary>
    /// Directed edges between DialogueNodeData Guids; a PortName equal to goBackPortName marks a
    /// back link rather than a forward choice.
    /// </summary>
    public List<NodeLinkData> NodeLinks = new List<NodeLinkData>();
    public List<DialogueNodeData> DialogueNodeData = new List<DialogueNodeData>();

    [Serializable]
    public class RequiredDialogue
    {
        public DialogueContainer Dialogue;
        public bool PlayStatus;
    }

    [Serializable]
    public class RequiredStatistic
    {
        public EStatistic StatisticType;
        public int MinCount;
        public UnityEngine.Object DetailsObject;
        public EPortalCustomization detailsEPortalCustomization;
    }

    /// <summary>
    /// Empties NodeLinks only; DialogueNodeData is left as it is.
    /// </summary>
    public void Clear()
    {
        NodeLinks.Clear();
    }

    /// <summary>
    /// All enabled conditions must hold; e.g. RequiredMonsterLevel 5 passes as soon as any one
    /// active monster is level 5 or higher.
    /// </summary>
    public bool CheckIfEventDialoguePossible()
    {
        if (RequiredMonsterLevel != 0 && MonsterManager.Instance.Active.Find(x => x.Level >= RequiredMonsterLevel) == null)
        {
            return false;
        }

        if (RequiredMonsterCount != 0 && MonsterManager.Instance.Active.Count < RequiredMonsterCount)
        {
            return false;
        }

        // Works as a flag: any nonzero value fails the check if even one active monster has no
        // equipment.
        if (RequiredMonsterEquipmentCount != 0)
        {
            if(MonsterManager.Instance.Active.Find(x => x.Equipment.GetEquipment() == null))
            {
                return false;
            }
        }

        // Counts only Artifact consumables in the inventory.
        if(RequiredPlayerItemCount != 0 && InventoryManager.Instance.GetConsumablesOfType(EConsumableType.Artifact).Count < RequiredPlayerItemCount)
        {
            return false;
        }

        // Passes when at least one active monster has worthiness strictly below the threshold.
        if(RequiredMonsterWorthinessUnder != 0 && MonsterManager.Instance.Active.Find(x => x.Worthiness.WorthinessLevel < RequiredMonsterWorthinessUnder) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false at the first failed requirement, so the cheap play-history and area checks run
    /// before the statistic and team scans.
    /// </summary>
    public bool CheckIfRegularDialoguePossible(bool forceRefresh)
    {
        bool hasToBeTriggered = true;
        bool alreadyPlayed = DialogueManager.Instance.HasDialogueBeenPlayed(this);
        // Rejects event dialogues, non-repeatable dialogues already played, and repeatable ones
        // already played during the current round.
        if(canConnectToOpeningDialogue || (!canBeRepeated & alreadyPlayed) || (canBeRepeated & alreadyPlayed && DialogueManager.Instance.HasDialogueBeenPlayedThisRound(this)))
        {
            return false;
        }

        if (possibleLocations != null && possibleLocations.Count > 0 && !possibleLocations.Contains(ExplorationController.Instance.CurrentArea))
        {
            return false;
        }

        if (allowAllRunLocations && ExplorationController.Instance.CurrentArea == EArea.Run)
        {
            return false;
        }

        for (int i = 0; i < requiredDialogues.Count; i++)
        {
            var requirementDialogue = requiredDialogues[i];
            if(requirementDialogue.PlayStatus != DialogueManager.Instance.HasDialogueBeenPlayed(requirementDialogue.Dialogue))
            {
                return false;
            }
        }

        for (int i = 0; i < requiredStatistics.Count; i++)
        {
            var requirement = requiredStatistics[i];
            if (!CheckStatisticRequirement(requirement))
            {
                return false;
            }
        }

        if (monsterRequiredInTeam != null && !MonsterManager.Instance.HasMonster(monsterRequiredInTeam))
        {
            return false;
        }

        // Scans team skills until the running count of matching types equals
        // skillTypeRequiredCount; e.g. a count of 2 passes once two matching types are found, even
        // on one monster. Because equality is tested right after each increment, a count of 0 is
        // never reached.
        if(skillTypeRequiredInTeam != null)
        {
            bool skillTypeFound = false;
            int count = 0;
            for (int i = 0; i < MonsterManager.Instance.Active.Count; i++)
            {
                var s = MonsterManager.Instance.Active[i].GetComponent<SkillManager>().Skills;
                for (int j = 0; j < s.Count; j++)
                {
                    var skill = s[j];
                    for (int k = 0; k < skill.Skill.Types.Count; k++)
                    {
                        if(skill.Skill.Types[k] == skillTypeRequiredInTeam)
                        {
                            count++;
                            if(count == skillTypeRequiredCount)
                            {
                                skillTypeFound = true;
                                break;
                            }
                        }
                    }
                    if (skillTypeFound)
                    {
                        break;
                    }
                }
                if (skillTypeFound)
                {
                    break;
                }
            }

            if (!skillTypeFound)
            {
                return false;
            }
        }

        return hasToBeTriggered;
    }

    /// <summary>
    /// With markReadAfterQuestionPassed unset, the dialogue is recorded immediately.
    /// </summary>
    public void MarkAsPlayed()
    {
        if (!markReadAfterQuestionPassed || ExplorationController.Instance.HasPassedLastLurkerQuestion())
        {
            DialogueManager.Instance.MarkDialoguePlayed(this);
        }
    }

    /// <summary>
    /// Port name that marks a back link in NodeLinks.
    /// </summary>
    private string goBackPortName = "Go back to";

    /// <summary>
    /// Uses only the first back link leaving goBackFrom, then lets CheckGoBackAutoRedirection swap
    /// the target for an autopicked child; returns true whenever a back link exists.
    /// </summary>
    public bool IsGoBackPossible(DialogueNodeData goBackFrom, out DialogueNodeData goBackTo)
    {
        goBackTo = null;
        List<NodeLinkData> matchingNodeLinks = NodeLinks.Where(x => x.BaseNodeGuid == goBackFrom.Guid && x.PortName == goBackPortName).ToList();
        if (matchingNodeLinks.Count > 0)
        {
            goBackTo = DialogueNodeData.Find(x => x.Guid == matchingNodeLinks.First().TargetNodeGuid);
            DialogueNodeData redirectedNode;
            if (CheckGoBackAutoRedirection(goBackTo, out redirectedNode))
            {
                goBackTo = redirectedNode;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true with a cloned child of directConnectedNode when a child reached through a
    /// forward port passes its conditions and has AutopickIfChoice set.
    /// </summary>
    private bool CheckGoBackAutoRedirection(DialogueNodeData directConnectedNode, out DialogueNodeData redirectedNode)
    {
        redirectedNode = null;
        List<NodeLinkData> matchingNodeLinks = NodeLinks.Where(x => x.BaseNodeGuid == directConnectedNode.Guid && x.PortName != goBackPortName).ToList();
        List<DialogueNodeData> dialoguesToRandomlyPick = new List<DialogueNodeData>();

        foreach (NodeLinkData linkData in matchingNodeLinks)
        {
            dialoguesToRandomlyPick.AddRange(DialogueNodeData.Where(x => linkData.TargetNodeGuid == x.Guid));
        }

        // Writes LocalizedText onto the shared node assets themselves, before any cloning.
        foreach (DialogueNodeData node in dialoguesToRandomlyPick)
        {
            node.LocalizedText = Loca.Localize(node.DialogueText);
        }

        // Check
        List<DialogueNodeData> filteredConditionNodes = new List<DialogueNodeData>();
        for (int i = 0; i < dialoguesToRandomlyPick.Count; i++)
        {
            DialogueNodeData node = dialoguesToRandomlyPick[i];
            
            if (node.CheckConditions())
            {
                // Passing nodes are cloned so that the tag replacement below edits the copies and
                // not the assets; LocalizedText is a plain property that Unity does not serialize,
                // so Instantiate leaves it out and it is copied by hand.
                DialogueNodeData newNode = ScriptableObject.Instantiate(node);
                newNode.LocalizedText = node.LocalizedText;
                filteredConditionNodes.Add(newNode);
            }
        }

        // Randomized inserts
        for (int i = 0; i < filteredConditionNodes.Count; i++)
        {
            DialogueNodeData node = filteredConditionNodes[i];
            
            // Resolves only the first "{int_A_B}" tag per node; e.g. "{int_3_7}" gives start 3 and
            // end 7.
            if (node.LocalizedText.Contains("{int_"))
            {
                int placeHolderLength = "{int_".Length;
                int indexOfTagStart = node.LocalizedText.IndexOf("{int_");
                int indexOfConfigSplit = node.LocalizedText.IndexOf("_", indexOfTagStart + placeHolderLength);

                int startTagValue = int.Parse(node.LocalizedText.Substring(indexOfTagStart + placeHolderLength, indexOfConfigSplit - indexOfTagStart - placeHolderLength));
                int indexOfEndOfRandomRange = indexOfConfigSplit + 1;
                int endTagValue = int.Parse(node.LocalizedText.Substring(indexOfEndOfRandomRange, node.LocalizedText.IndexOf("}", indexOfEndOfRandomRange) - indexOfEndOfRandomRange));
                
                // stabilize
                LevelGenerator.Instance.StabilizeGeneration((startTagValue * endTagValue));

                // Yields a whole number from start to end inclusive, 3 to 7 in the example, with
                // the two ends less likely because of rounding.
                int value = startTagValue + Mathf.RoundToInt(UnityEngine.Random.value * (endTagValue - startTagValue));
                // Every filtered node that has a tag adds one entry here, whether or not it is
                // picked afterwards.
                DialogueEventManager.CurrentInteraction.PreviousSelection.Add(value);

                node.LocalizedText = node.LocalizedText.Remove(indexOfTagStart, node.LocalizedText.IndexOf("}", indexOfTagStart) - indexOfTagStart + 1);
                node.LocalizedText = node.LocalizedText.Insert(indexOfTagStart, value.ToString());
            }
        }

        // if user can auto pick a dialogue, use those instead of the ones above and pick the first
        List<DialogueNodeData> nodesToAuto = filteredConditionNodes.Where(x => x.AutopickIfChoice).ToList();
        if(nodesToAuto.Count > 0)
        {
            redirectedNode = nodesToAuto.First();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns the requirement into a key for StatisticsManager: a monster ID, a monster type, an NPC
    /// ID, a portal customization, a biome LevelID, a small event ID, or 0 for statistics kept as
    /// one global total.
    /// </summary>
    private bool CheckStatisticRequirement(RequiredStatistic requiredStatistic)
    {
        switch (requiredStatistic.StatisticType)
        {
            case EStatistic.MonstersRevived:
            case EStatistic.EnemyMonsterKilled:
            case EStatistic.PlayerMonsterKilledByMonster:
            case EStatistic.RunDefeatedByEnemyMonster:
                // The casts throw if DetailsObject is not of the kind the statistic expects.
                int monsterID = ((GameObject)requiredStatistic.DetailsObject).GetComponent<Monster>().ID;
                return StatisticsManager.Instance.CheckStatisticMin(requiredStatistic.StatisticType, monsterID, requiredStatistic.MinCount);
            case EStatistic.SkillTypeLearned:
            case EStatistic.SkillTypeUsed:
            case EStatistic.TriggerTypeTriggered:
                int monsterType = (int)(((GameObject)requiredStatistic.DetailsObject).GetComponent<MonsterType>().Type);
                return StatisticsManager.Instance.CheckStatisticMin(requiredStatistic.StatisticType, monsterType, requiredStatistic.MinCount);
            case EStatistic.NPCInteraction:
                int npcID = (((DialogueCharacter)requiredStatistic.DetailsObject).CharacterID);
                return StatisticsManager.Instance.CheckStatisticMin(requiredStatistic.StatisticType, npcID, requiredStatistic.MinCount);
            case EStatistic.MaverickSkillLearned:
            case EStatistic.ItemsBoughtAtMerchant:
            case EStatistic.GoldSpentAtMerchant:
            case EStatistic.ElementalChallengeFailedCount:
            case EStatistic.LurkerTeethSpent:
                return StatisticsManager.Instance.CheckStatisticMin(requiredStatistic.StatisticType, 0, requiredStatistic.MinCount);
            case EStatistic.MapZoneChoice:
                return StatisticsManager.Instance.CheckStatisticMin(requiredStatistic.StatisticType, (int)requiredStatistic.detailsEPortalCustomization, requiredStatistic.MinCount);
            case EStatistic.AreaVisitedCount:
                return StatisticsManager.Instance.CheckStatisticMin(requiredStatistic.StatisticType, ((TilemapLevelBiome)requiredStatistic.DetailsObject).LevelID, requiredStatistic.MinCount);
            case EStatistic.SmallEventUsedCount:
                return StatisticsManager.Instance.CheckStatisticMin(requiredStatistic.StatisticType, ((GameObject)requiredStatistic.DetailsObject).GetComponent<SmallEventDialogueEventManager>().SmallEventID, requiredStatistic.MinCount);
            // Statistic types not listed here always pass.
            default:
                return true;
        }
    }
}
