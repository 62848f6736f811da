/*
 * Keeps a list of integer counters for the current combat, each keyed by a skill instance, a
 * target monster and an identifier string. The Set, Increase and Get overloads all look entries up
 * through GetCombatVariable and create missing ones through InitVariable. In both, a null target
 * is replaced by the skill's owner before matching. Combat events zero or remove entries according
 * to each variable's reset type. Entries whose target belongs to the player are written to save
 * data and rebuilt on the bubble load. StartPreview and ClearPreviews snapshot the list and
 * restore it around action previews.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatVariablesManager : MonoBehaviour, ISaveFile
{
    /// <summary>
    /// Snapshot filled by StartPreview and put back by ClearPreviews; AddRange copies the
    /// references, so it holds the same CombatVariable objects as the live list.
    /// </summary>
    private List<CombatVariable> tempVariables = new List<CombatVariable>();

    /// <summary>
    /// Live list, created in Awake. Lookups scan it in order, so the first matching entry wins.
    /// </summary>
    public List<CombatVariable> Variables { get; set; }

    /// <summary>
    /// Resolves through the combat controller's CombatVariables reference rather than a static
    /// field, so it only works while that controller exists.
    /// </summary>
    public static CombatVariablesManager Instance
    {
        get
        {
            return CombatController.Instance.CombatVariables;
        }
    }

    private void Awake()
    {
        Variables = new List<CombatVariable>();
    }

    private void Start()
    {
        // Registers with the save system so that SaveData and the LoadData methods get called;
        // OnDestroy removes the registration again.
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }

    public void OnCombatEnd()
    {
        // Walks backwards so that RemoveAt does not shift entries that are still to be visited;
        // the other pruning loops use the same pattern.
        for (int i = Variables.Count - 1; i >= 0; i--)
        {
            CombatVariable variable = Variables[i];
            if (variable.ResetType == EVariableResetType.OnCombatEnd)
            {
                Variables.RemoveAt(i);
            }
        }
    }

    public void OnRoundStart()
    {
        for (int i = Variables.Count - 1; i >= 0; i--)
        {
            CombatVariable variable = Variables[i];
            // Round-start variables are zeroed but stay in the list, while the other reset types
            // are removed. A variable flagged to appear at round start becomes visible once, and
            // the flag is then cleared so it does not trigger again.
            if (variable.ResetType == EVariableResetType.OnRoundStart)
            {
                variable.Value = 0;
                if (variable.MakeDisplayedAtRoundStart)
                {
                    variable.IsDisplayed = true;
                    variable.MakeDisplayedAtRoundStart = false;
                }
            }
        }
    }

    public void FinishAction()
    {
        for (int i = Variables.Count - 1; i >= 0; i--)
        {
            CombatVariable variable = Variables[i];
            if (variable.ResetType == EVariableResetType.OnActionEnd)
            {
                Variables.RemoveAt(i);
            }
        }
    }

    public void OnMonsterDied(Monster monster)
    {
        for (int i = Variables.Count - 1; i >= 0; i--)
        {
            // Drops every variable aimed at the dead monster, whichever skill made it; variables
            // the monster's own skills put on other targets are kept.
            if (Variables[i].Target == monster)
            {
                Variables.RemoveAt(i);
            }
        }
    }

    public void OnSkillUnlearned(SkillInstance instance)
    {
        for (int i = Variables.Count - 1; i >= 0; i--)
        {
            // Matches by skill reference, so every variable the skill created goes, whatever its
            // target or identifier.
            if (Variables[i].Skill == instance)
            {
                Variables.RemoveAt(i);
            }
        }
    }

    public void Clear()
    {
        Variables.Clear();
    }

    /// <summary>
    /// Shorthand for a shown variable on the skill's owner with the empty identifier.
    /// </summary>
    public CombatVariable InitVariable(SkillInstance instance, EVariableResetType resetType = EVariableResetType.OnCombatEnd)
    {
        return InitVariable(instance, null, "", true, resetType);
    }

    /// <summary>
    /// Returns the existing variable for the key, or appends a new one starting at 0. An existing
    /// variable keeps its value and reset type, but it takes the new display flag and is
    /// re-enabled; resetType only matters on creation.
    /// </summary>
    public CombatVariable InitVariable(SkillInstance instance, Monster target, string identifier = "", bool isDisplayed = true, EVariableResetType resetType = EVariableResetType.OnCombatEnd)
    {
        // The same owner fallback as in GetCombatVariable, so the key that is created and the key
        // that is looked up agree.
        if (target == null)
        {
            target = instance.Owner;
        }

        CombatVariable variable = GetCombatVariable(instance, target, identifier);
        if (variable == null)
        {
            variable = new CombatVariable(instance, target, 0, identifier, isDisplayed, resetType);
            Variables.Add(variable);
        }
        variable.IsDisplayed = isDisplayed;
        variable.IsDisabled = false;

        return variable;
    }

    public CombatVariable SetVariable(SkillInstance instance, int value)
    {
        return SetVariable(instance, null, "", value);
    }

    public CombatVariable SetVariable(SkillInstance instance, Monster target, int value)
    {
        return SetVariable(instance, target, "", value);
    }

    public CombatVariable SetVariable(SkillInstance instance, string identifier, int value)
    {
        return SetVariable(instance, null, identifier, value);
    }

    /// <summary>
    /// Skill-less variable keyed by monster and identifier; the target must be non-null here, since
    /// with no skill there is no owner to fall back on.
    /// </summary>
    public CombatVariable SetVariable(Monster target, string identifier, int value)
    {
        return SetVariable(null, target, identifier, value);
    }

    /// <summary>
    /// A missing variable is created hidden with the combat-end reset type before its value is
    /// written; an existing one keeps its display flag and reset type.
    /// </summary>
    public CombatVariable SetVariable(SkillInstance instance, Monster target, string identifier, int value)
    {
        CombatVariable variable = GetCombatVariable(instance, target, identifier);
        if (variable == null)
        {
            variable = InitVariable(instance, target, identifier, false, EVariableResetType.OnCombatEnd);
        }
        variable.Value = value;

        return variable;
    }

    public CombatVariable IncreaseVariable(SkillInstance instance, int valueDelta)
    {
        return IncreaseVariable(instance, null, "", valueDelta);
    }

    public CombatVariable IncreaseVariable(SkillInstance instance, string identifier, int valueDelta)
    {
        return IncreaseVariable(instance, null, identifier, valueDelta);
    }

    /// <summary>
    /// Read-modify-write: a missing variable reads as 0, so with the default delta of 1 the first
    /// call creates it at 1 and the next call makes it 2.
    /// </summary>
    public CombatVariable IncreaseVariable(SkillInstance instance, Monster target, string identifier, int valueDelta = 1)
    {
        int oldValue = GetVariable(instance, target, identifier);
        return SetVariable(instance, target, identifier, (int)(oldValue + valueDelta));
    }

    public bool IncreaseAndCheckVariable(SkillInstance instance, int increase, int maxValue)
    {
        return IncreaseAndCheckVariable(instance, null, "", increase, maxValue);
    }

    /// <summary>
    /// Counter with rollover: adds increase, and if the total reaches maxValue, takes maxValue off
    /// once and returns true. Example: 2 plus 2 with max 3 gives 4, so 1 is stored and true
    /// returned; 0 plus 1 stores 1 and returns false. Only one maxValue is subtracted, so an
    /// increase of two maxValues or more leaves the stored value at or above maxValue.
    /// </summary>
    public bool IncreaseAndCheckVariable(SkillInstance instance, Monster target, string identifier, int increase, int maxValue)
    {
        CombatVariable variableInstance = GetCombatVariable(instance, target, identifier);
        if (variableInstance != null)
        {
            // A disabled variable neither counts up nor triggers. A missing one counts as 0 and is
            // created by SetVariable below.
            if (variableInstance.IsDisabled)
            {
                return false;
            }
        }

        int variable = GetVariable(instance, target, identifier);
        variable += increase;
        if (variable >= maxValue)
        {
            variable -= maxValue;
            SetVariable(instance, target, identifier, variable);
            return true;
        }
        SetVariable(instance, target, identifier, variable);
        return false;
    }

    /// <summary>
    /// Linear scan matching all three key parts. Identifiers are compared by string value. Returns
    /// null if nothing matches.
    /// </summary>
    public CombatVariable GetCombatVariable(SkillInstance instance, Monster target = null, string identifier = "")
    {
        if (target == null)
        {
            target = instance.Owner;
        }
        foreach (CombatVariable variable in Variables)
        {
            if (variable.Skill == instance && variable.Target == target && variable.Identifier == identifier)
            {
                return variable;
            }
        }

        return null;
    }

    public int GetVariable(SkillInstance instance, string identifier)
    {
        return GetVariable(instance, null, identifier);
    }

    public int GetVariable(SkillInstance instance, Monster target = null, string identifier = "")
    {
        // With no skill, no target and the empty identifier, 0 is returned without a lookup.
        if (instance == null && target == null && identifier == "")
        {
            return 0;
        }
        if (target == null)
        {
            target = instance.Owner;
        }
        CombatVariable combatVariable = GetCombatVariable(instance, target, identifier);
        if (combatVariable != null)
        {
            return combatVariable.Value;
        }
        // A missing variable reads as 0, the same as one stored at 0.
        return 0;
    }

    public int GetVariable(Monster target, string identifier)
    {
        return GetVariable(null, target, identifier);
    }

    public void SaveData(GameData data)
    {
        // The saved list is rebuilt from scratch on every save. Only variables whose target
        // belongs to the player are written, with skills and monsters stored as IDs.
        data.CombatVariables.Clear();
        foreach (CombatVariable variable in Variables)
        {
            if (variable.Target.BelongsToPlayer)
            {
                SerializableCombatVariable serializableCombatVariable = new SerializableCombatVariable();
                // A skill is stored as its source ID plus its owner's monster ID, which is the
                // pair LoadDataBubble uses to find it again; -1 means no skill.
                serializableCombatVariable.SkillId = variable.Skill != null ? variable.Skill.Source.ID : -1;
                serializableCombatVariable.SkillMonsterId = variable.Skill != null ? variable.Skill.Owner.ID : -1;
                serializableCombatVariable.TargetMonsterId = variable.Target != null ? variable.Target.ID : -1;
                serializableCombatVariable.IsDisplayed = variable.IsDisplayed;
                serializableCombatVariable.Value = variable.Value;
                serializableCombatVariable.ResetType = variable.ResetType;
                serializableCombatVariable.Identifier = variable.Identifier;
                data.CombatVariables.Add(serializableCombatVariable);
            }
        }
    }

    /// <summary>
    /// Core and run loads leave the variables alone and report success; they are restored only by
    /// the bubble load.
    /// </summary>
    public bool LoadDataCore(GameData data)
    {
        return true;
    }

    public bool LoadDataRun(GameData data)
    {
        return true;
    }

    public bool LoadDataBubble(GameData data)
    {
        // Empties the live list, then recreates each saved entry. An exception ends the loop, is
        // logged and returns false, and entries added before it stay in the list.
        Clear();
        try
        {
            foreach (SerializableCombatVariable variable in data.CombatVariables)
            {
                SkillInstance skill = null;
                Monster target = null;

                // Negative IDs mean none. A null target then falls back to the skill's owner
                // inside InitVariable.
                if (variable.TargetMonsterId >= 0)
                {
                    target = MonsterManager.Instance.GetMonster(variable.TargetMonsterId);
                }

                if (variable.SkillId >= 0 && variable.SkillMonsterId >= 0)
                {
                    Monster skillMonster = MonsterManager.Instance.GetMonster(variable.SkillMonsterId);
                    // For the Aethermancer the skill ID is looked up as a meta upgrade in the
                    // progress manager; other monsters look it up in their own skill manager.
                    if (skillMonster.IsAethermancer)
                    {
                        skill = ProgressManager.Instance.GetMetaUpgrade(variable.SkillId);
                    }
                    else
                    {
                        skill = skillMonster.SkillManager.GetSkill(variable.SkillId);
                    }
                }

                CombatVariable combatVariable = InitVariable(skill, target, variable.Identifier, variable.IsDisplayed, variable.ResetType);
                // Set after InitVariable, because InitVariable keeps an existing value or starts a
                // new one at 0.
                combatVariable.Value = variable.Value;
            }
            return true;
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex);
            Debug.LogError("There was a Problem loading the Run Data in the Combat Variables Manager");
            return false;
        }
    }

    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }

    /// <summary>
    /// Call before previewing an action, so that ClearPreviews can undo any variables the preview
    /// adds or removes.
    /// </summary>
    public void StartPreview()
    {
        tempVariables.Clear();
        tempVariables.AddRange(Variables);
    }

    public void ClearPreviews()
    {
        // Restores the snapshot, which drops anything added during the preview. The snapshot is
        // then emptied, so without a fresh StartPreview a second call leaves the list empty.
        Variables.Clear();
        Variables.AddRange(tempVariables);
        tempVariables.Clear();

        for (int i = 0; i < Variables.Count; i++)
        {
            // Each restored variable then reverts its own preview changes.
            Variables[i].ClearPreview();
        }
    }
}
