/*
 * A ScriptableObject for one dialogue node: its speaker, text, editor position, open and close
 * events, choice and multiplicator settings, and conditions. GetDialogueText builds the displayed
 * line from LocalizedText, which must already be set, by picking a random variant or by filling in
 * tags in a fixed order: player-monster names first, then interaction variables, then earlier
 * selections. CheckConditions gates the node against inventory, team, progress and
 * current-interaction state. UpdateNode writes the editor's settings back into the asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialogueNodeData : ScriptableObject
{
    /// <summary>
    /// Identifies the node in NodeLinkData.BaseNodeGuid and TargetNodeGuid.
    /// </summary>
    public string Guid;
    public DialogueCharacter DialogueCharacter;

    [Localisation]
    public string DialogueText;
    /// <summary>
    /// Not serialized; it must be filled (for example from Loca.Localize(DialogueText)) before
    /// GetDialogueText runs.
    /// </summary>
    public string LocalizedText { get; set; }

    public Vector2 Position;

    public UnityEngine.Events.UnityEvent OnOpenDialogueNode;
    public UnityEngine.Events.UnityEvent OnCloseDialogueNode;

    public bool IsMultiplicatorNode;
    public int MultiplicatorChoiceCount;
    public DialogueMultiplicatorType MultiplicatorType;
    public EElement MultiplicatorElement;
    public int MultiplicatorMinimum;
    public bool BasedOnPreviousSelection;

    public bool IsChoiceEvent;

    public List<object> AdditionalChoiceData = new List<object>();

    public bool AllOptionsSmall;
    public bool LastOptionIsSmall;
    public bool EnableMonsterDetails;
    public bool HasRandomizedDialogueText;
    /// <summary>
    /// Variants picked together with LocalizedText when HasRandomizedDialogueText is set; each is
    /// localized after it is picked.
    /// </summary>
    public List<string> RandomizedDialogueText = new List<string>();
    public bool AutopickIfChoice;
    /// <summary>
    /// All entries must pass; an empty list passes.
    /// </summary>
    public List<DialogueNodeCondition> Conditions = new List<DialogueNodeCondition>();

    public DialogueNodeData() { }
    /// <summary>
    /// Conditions and both UnityEvents are assigned by reference, so the new node shares them with
    /// baseNode.
    /// </summary>
    public DialogueNodeData(DialogueNodeData baseNode)
    {
        Guid = baseNode.Guid;
        DialogueCharacter = baseNode.DialogueCharacter;
        DialogueText = baseNode.DialogueText;
        Position = baseNode.Position;
        OnOpenDialogueNode = baseNode.OnOpenDialogueNode;
        OnCloseDialogueNode = baseNode.OnCloseDialogueNode;
        IsMultiplicatorNode = baseNode.IsMultiplicatorNode;
        MultiplicatorChoiceCount = baseNode.MultiplicatorChoiceCount;
        MultiplicatorType = baseNode.MultiplicatorType;
        BasedOnPreviousSelection = baseNode.BasedOnPreviousSelection;
        IsChoiceEvent = baseNode.IsChoiceEvent;
        AllOptionsSmall = baseNode.AllOptionsSmall;
        LastOptionIsSmall = baseNode.LastOptionIsSmall;
        EnableMonsterDetails = baseNode.EnableMonsterDetails;
        AutopickIfChoice = baseNode.AutopickIfChoice;
        Conditions = baseNode.Conditions;
        LocalizedText = baseNode.LocalizedText;
    }

    /// <summary>
    /// Random mode ignores every placeholder tag; otherwise tags are replaced in order, and only
    /// selection tags are looked for after variable values have been inserted.
    /// </summary>
    public string GetDialogueText()
    {
        if (HasRandomizedDialogueText)
        {
            List<string> list = new List<string>(RandomizedDialogueText);
            list.Add(LocalizedText);
            // Empty strings are dropped so they can never be chosen.
            list = list.Where(x => x.Length > 0).ToList();
            if(list.Count == 0)
            {
                Debug.LogError("Dialogue Randomized Text: Couldn't find text options");
            }
            // Index is Round(r * (n - 1)); with 3 options, r below 0.25 gives 0, r from 0.25 to
            // 0.75 gives 1 and higher r gives 2, so the middle option is twice as likely.
            return Loca.Localize(list[UnityEngine.Mathf.RoundToInt(UnityEngine.Random.value * (list.Count - 1))]);
        }
        else
        {
            string dialogueText = ReplacePlaceholderNonSelectionText(LocalizedText);
            if (dialogueText.Contains("{var_"))
            {
                dialogueText = ReplaceVariableText(dialogueText);
            }
            if (dialogueText.Contains("{selection"))
            {
                return ReplacePlaceholderSelectionText(dialogueText);
            }
            return dialogueText;   
        }
    }

    public bool CheckConditions()
    {
        for (int i = 0; i < Conditions.Count; i++)
        {
            DialogueNodeCondition condition = Conditions[i];
            switch (condition.ConditionType)
            {
                case DialogueNodeCondition.DialogueConditionType.Gold:
                    if (!(InventoryManager.Instance.Gold >= condition.MinCount)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.SoulCount:
                    if (!(InventoryManager.Instance.MonsterSouls >= condition.MinCount)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.WaterMonster:
                    // A Wild monster satisfies every element condition.
                    if (!(MonsterManager.Instance.Active.Where(x => x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Water) || x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild)).Count() > 0)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.FireMonster:
                    if (!(MonsterManager.Instance.Active.Where(x => x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Fire) || x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild)).Count() > 0)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.EarthMonster:
                    if (!(MonsterManager.Instance.Active.Where(x => x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Earth) || x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild)).Count() > 0)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.WindMonster:
                    if (!(MonsterManager.Instance.Active.Where(x => x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wind) || x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild)).Count() > 0)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.CurrentInteractionConditionSuccessful:
                    // Ignores MinCount and reads only the current interaction's success flag.
                    if (!DialogueEventManager.CurrentInteraction.InteractionConditionSuccessful) return false; break;
                case DialogueNodeCondition.DialogueConditionType.EquipmentCount:
                    // Counts active monsters that have any equipment and compares the total with
                    // MinCount.
                    if (!(MonsterManager.Instance.Active.Where(x => x.Equipment.Equipment != null).Count() >= condition.MinCount)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.AetherCrystals:
                    if (!(ProgressManager.Instance.AetherCrystals >= condition.MinCount)) return false; break;
                case DialogueNodeCondition.DialogueConditionType.MonsterMinLevel:
                    if (!(MonsterManager.Instance.Active.Where(x => x.Level >= condition.MinCount).Count() > 0)) return false; break;
            }
        }

        return true;
    }

    /// <summary>
    /// Replaces every copy of the first "{PlayerMonster_X}" tag found with the name of the first
    /// active monster having element X or Wild; tags for other elements stay in place.
    /// </summary>
    private string ReplacePlaceholderNonSelectionText(string dialogueText)
    {
        string text = new String(dialogueText);
        
        string keyPlayerMonster = "{PlayerMonster_";
        if (text.Contains(keyPlayerMonster))
        {
            EElement playerMonsterElement;

            int indexOfTagStart = text.IndexOf(keyPlayerMonster);
            int indexOfTagEnd = text.IndexOf("}", indexOfTagStart);
            int indexOfStartElementString = indexOfTagStart + keyPlayerMonster.Length;
            string elementString = text.Substring(indexOfStartElementString, indexOfTagEnd - indexOfStartElementString);

            // Parsing ignores case; if it fails, the element keeps its default value.
            Enum.TryParse(elementString, true, out playerMonsterElement);

            string toRemove = keyPlayerMonster + elementString + "}";

            text = text.Replace(toRemove, MonsterManager.Instance.Active.Where(x => x.SkillManager.GetElements(EMonsterShift.Auto).Contains(playerMonsterElement) || x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Wild)).First().GetName());
        }
        return text;
    }

    /// <summary>
    /// Handles "{selectionN}" and "{selectionMonsterN}", one tag per recursive call; e.g.
    /// "{selectionMonster2}" reads 2 from index 17, just after the 10-character key and the 7
    /// characters of "Monster".
    /// </summary>
    private string ReplacePlaceholderSelectionText(string dialogueText)
    {
        string key = "{selection";
        int indexOfTagStart = dialogueText.IndexOf(key);
        int indexOfTagEnd = dialogueText.IndexOf("}");

        bool isMonster = false;
        if (dialogueText.Contains("Monster"))
        {
            int indexOfMonsterType = dialogueText.IndexOf("Monster", indexOfTagStart);
            if (indexOfMonsterType > indexOfTagStart && indexOfMonsterType < indexOfTagEnd)
            {
                isMonster = true;
            }
        }

        string valueString;
        if (isMonster)
        {
            string tmp = "Monster";
            valueString = dialogueText.Substring(indexOfTagStart + key.Length + tmp.Length, indexOfTagEnd - indexOfTagStart - tmp.Length - key.Length);
        }
        else
        {
            valueString = dialogueText.Substring(indexOfTagStart + key.Length, indexOfTagEnd - indexOfTagStart - key.Length);
        }

        int value = int.Parse(valueString);

        var selection = DialogueEventManager.CurrentInteraction.GetSelection(value);

        // A missing selection returns the text as is, leaving this tag and any later ones
        // unreplaced.
        if(selection == null)
        {
            return dialogueText;
        }

        // For the Monster form, an EquipmentManager selection is shown as its owning Monster; any
        // other selection falls through to the plain form.
        if(isMonster && selection as EquipmentManager != null)
        {
            dialogueText = dialogueText.Replace(key + "Monster" + valueString + "}", DialogueInteractable.GetNodeOptionText((selection as EquipmentManager).Monster));
        }
        else
        {
            dialogueText = dialogueText.Replace(key + valueString + "}", DialogueInteractable.GetNodeOptionText(selection));
        }

        if (dialogueText.Contains(key))
        {
            return ReplacePlaceholderSelectionText(dialogueText);
        }
        return dialogueText;
    }

    /// <summary>
    /// Resolves one tag per call and recurses until none remain; e.g. "{var_int_Gold}" gives type
    /// "int" and name "Gold".
    /// </summary>
    private string ReplaceVariableText(string dialogueText)
    {
        // {var_TYPE_NAME} - replace with current value of variable using TYPE and NAME

        string key = "{var_";
        int indexOfTagStart = dialogueText.IndexOf(key);
        int indexOfTagEnd = dialogueText.IndexOf("}", indexOfTagStart);

        // Searching from one character past the key keeps the type at least one character long.
        int indexSplit = dialogueText.IndexOf("_", indexOfTagStart + key.Length + 1);

        string type = dialogueText.Substring(indexOfTagStart + key.Length, indexSplit - (indexOfTagStart + key.Length));
        string name = dialogueText.Substring(indexSplit + 1, indexOfTagEnd - indexSplit - 1);

        string value = "";

        // An unknown type leaves value empty, so the tag is simply removed.
        switch (type)
        {
            case "string":
                value = DialogueEventManager.CurrentInteraction.GetVariableString(name);
                break;
            case "float":
                value = DialogueEventManager.CurrentInteraction.GetVariableFloat(name, false, 0).ToString();
                break;
            case "perc":
                // "perc" calls GetVariableFloat with its second argument set to true and appends a
                // percent sign.
                value = DialogueEventManager.CurrentInteraction.GetVariableFloat(name, true, 0).ToString() + "%";
                break;
            case "int":
                value = DialogueEventManager.CurrentInteraction.GetVariableInt(name).ToString();
                break;
        }

        dialogueText = dialogueText.Remove(indexOfTagStart, indexOfTagEnd - indexOfTagStart + 1);
        dialogueText = dialogueText.Insert(indexOfTagStart, value);
        if (dialogueText.Contains(key))
        {
            return ReplaceVariableText(dialogueText);
        }
        else
        {
            return dialogueText;
        }
    }

    /// <summary>
    /// Overwrites the settings the editor edits; HasRandomizedDialogueText, RandomizedDialogueText
    /// and the UnityEvents are not changed here.
    /// </summary>
    public void UpdateNode(DialogueCharacter character, string dialogueText, Vector2 position, bool isChoiceEvent, bool allOptionsSmall, bool lastOptionIsSmall, bool enableMonsterDetails, bool isMultiplicator, int multiplicatorChoiceCount, DialogueMultiplicatorType multiplicatorType, EElement multiplicatorElement, int multiplicatorMinimum, bool basedOnPreviousSelection, bool autopickIfChoice, List<DialogueNodeCondition> conditions)
    {
        DialogueCharacter = character;
        // The asset name follows the raw text, falling back to "Empty_node" when it is null.
        name = (dialogueText ?? "Empty_node");
        DialogueText = dialogueText;
        Position = position;
        IsChoiceEvent = isChoiceEvent;
        AllOptionsSmall = allOptionsSmall;
        LastOptionIsSmall = lastOptionIsSmall;
        EnableMonsterDetails = enableMonsterDetails;
        IsMultiplicatorNode = isMultiplicator;
        MultiplicatorChoiceCount = multiplicatorChoiceCount;
        MultiplicatorType = multiplicatorType;
        MultiplicatorElement = multiplicatorElement;
        MultiplicatorMinimum = multiplicatorMinimum;
        BasedOnPreviousSelection = basedOnPreviousSelection;
        AutopickIfChoice = autopickIfChoice;
        Conditions = conditions;
    }

    public enum DialogueMultiplicatorType
    {
        PlayerMonster,
        Perk,
        Action,
        Trait,
        Elements,
        Consumables,
        PlayerEquipment,
        EquipmentAny,
        EquipmentCommon,
        EquipmentRare,
        EquipmentEpic,
        PlayerArtifact,
        RandomAffixBasedOnMonster,
        MonsterSoulType,
        MonsterTypeBoon,
        ConsumablesUpgraded,
        RandomAffixBasedOnTeam,
        TormentsBlessingPerk,
        NectarPerks,
        MonsterType,
        PlayerMonsterWithMinLevel,
    }
}
